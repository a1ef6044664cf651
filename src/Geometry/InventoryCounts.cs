/*
 * A map from item name to count, stored through the XmlDictionary base and tagged for
 * protobuf-net. Its text form is "key,count,key,count,...,rest", where the last field carries
 * extra text through Parse and Serialize. Additions clamp counts at zero.
 */
using System;
using System.IO;
using ProtoBuf;
using App.Globals;

namespace Geometry
{
		[ProtoContract]
		public class InventoryCounts : XmlDictionary<int>
		{
			public void MergeFrom(InventoryCounts invItems)
			{
				// A "*" key in the incoming items wipes all existing counts before the merge; the
				// "*" entry is then added like any other key.
				if (invItems.Dictionary.ContainsKey("*"))
				{
					this.ClearAll();
				}
				foreach (string current in invItems.Dictionary.Keys)
				{
					int amount = invItems[current];
					this.AddAmount(current, amount);
				}
			}

			public void ClearAll()
			{
				this.Entries.Clear();
			}

			public static InventoryCounts Parse(string str, out string theRest)
			{
				InventoryCounts inAppInventoryItems = new InventoryCounts();
				string[] array = str.Split(new char[]
				{
					','
				});
				int i = 0;
				// Reads key/count pairs while a full pair remains. E.g. "a,2,b,5,x" gives five
				// fields, sets a=2 and b=5, and leaves i at 4, so theRest is "x". Pairs with a
				// non-numeric count are skipped.
				for (; i + 1 < array.Length; i += 2)
				{
					string key = array[i];
					string s = array[i + 1];
					int amount;
					if (!int.TryParse(s, out amount))
					{
						Global.LogErrorMessage("failed to parse number '" + str, null);
					}
					else
					{
						inAppInventoryItems.SetAmount(key, amount);
					}
				}
				// An even field count leaves no final field, so this is logged as an error and
				// theRest is empty.
				if (i >= array.Length)
				{
					Global.LogErrorMessage("failed to deserialize InAppInventoryItems '" + str + "'", null);
					theRest = string.Empty;
				}
				else
				{
					theRest = array[i];
				}
				return inAppInventoryItems;
			}

			public int GetAmount(string key)
			{
				if (this.Entries.ContainsKey(key))
				{
					return this[key];
				}
				return 0;
			}

			public string Serialize(string theRest)
			{
				StringWriter stringWriter = new StringWriter();
				// Every entry ends with a comma, so theRest always becomes the last field that
				// Parse hands back.
				foreach (string value in this.Dictionary.Keys)
				{
					stringWriter.Write(value);
					stringWriter.Write(",");
					stringWriter.Write(this.Dictionary[value]);
					stringWriter.Write(",");
				}
				stringWriter.Write(theRest);
				return stringWriter.ToString();
			}

			public void SetAmount(string key, int amount)
			{
				this[key] = amount;
			}

			/// <summary>
			/// E.g. an existing 3 plus -5 stores 0, and a new key added with -2 stores 0.
			/// </summary>
			internal void AddAmount(string key, int amount)
			{
				if (this.Entries.ContainsKey(key))
				{
					this[key] += amount;
					if (this[key] < 0)
					{
						this[key] = 0;
					}
				}
				else
				{
					this[key] = ((amount >= 0) ? amount : 0);
				}
			}
		}
}
