/*
 * Describes how a skier looks: a dress index, two dress colours and a variant level. It is built
 * from profile properties, and a colour or index that cannot be parsed is left at its default.
 * Unity Color fields have no protobuf tags, so serialization callbacks copy the RGB parts into
 * float arrays before writing and clear them afterwards. After reading, the callbacks rebuild the
 * colours from those arrays. Alpha is not carried, and the three-argument Color constructor sets
 * it to 1 on restore.
 */
using App.Achievements;
using App.Registration;
using LightmapTransfer;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using ProtoBuf;
using System;
using System.Runtime.Serialization;
using UnityEngine;

namespace App.Controls
{
	[ProtoContract]
	public class SkierAppearance : TimeOffsetData
	{
		public SkierAppearance()
		{
		}

		public SkierAppearance(XmlDictionary<string> properties)
		{
			string text;
			if (properties.TryGetValue("DressColor1", out text))
			{
				try
				{
					// A malformed colour string is ignored, so DressColor1 keeps its default
					// value.
					this.DressColor1 = XmlProfile.ColorFromString(text);
				}
				catch (FormatException)
				{
				}
				catch (OverflowException)
				{
				}
			}
			if (properties.TryGetValue("DressColor2", out text))
			{
				try
				{
					this.DressColor2 = XmlProfile.ColorFromString(text);
				}
				catch (FormatException)
				{
				}
				catch (OverflowException)
				{
				}
			}
			string text2;
			if (properties.TryGetValue("Dress", out text2))
			{
				// When parsing fails, int.TryParse writes 0 into DressIndex.
				int.TryParse(text2, out this.DressIndex);
			}
			SkiEconomy economy = ServiceLocator.Get<SkiEconomy>();
			// Variant comes from the economy's ski level only when the economy is enabled;
			// otherwise it stays 0.
			if (economy.IsEnabled())
			{
				this.Variant = economy.GetSkiLevel();
			}
		}

		[OnDeserialized]
		private void RestoreColors()
		{
			// Both arrays must have been read with at least three entries each, or indexing them
			// throws.
			this.DressColor1 = new Color(this.dressColor1Values[0], this.dressColor1Values[1], this.dressColor1Values[2]);
			this.DressColor2 = new Color(this.dressColor2Values[0], this.dressColor2Values[1], this.dressColor2Values[2]);
			// The arrays are cleared so they exist only while serialization or deserialization is
			// in progress.
			this.dressColor2Values = null;
			this.dressColor1Values = null;
		}

		[OnSerialized]
		private void ClearColorValues()
		{
			this.dressColor1Values = null;
			this.dressColor2Values = null;
		}

		[OnSerializing]
		private void StoreColors()
		{
			// Fresh arrays are created on each serialization, holding the red, green and blue
			// parts in that order.
			this.dressColor1Values = new float[3];
			this.dressColor2Values = new float[3];
			this.dressColor1Values[0] = this.DressColor1.r;
			this.dressColor1Values[1] = this.DressColor1.g;
			this.dressColor1Values[2] = this.DressColor1.b;
			this.dressColor2Values[0] = this.DressColor2.r;
			this.dressColor2Values[1] = this.DressColor2.g;
			this.dressColor2Values[2] = this.DressColor2.b;
		}

		[ProtoMember(4)]
		public int DressIndex;

		public Color DressColor1;

		public Color DressColor2;

		[ProtoMember(5)]
		public int Variant;

		[ProtoMember(2)]
		private float[] dressColor1Values;

		[ProtoMember(3)]
		private float[] dressColor2Values;
	}
}
