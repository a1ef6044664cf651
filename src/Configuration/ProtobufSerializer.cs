using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.Globals;
using ProtoBuf;
using ProtoBuf.Meta;

namespace Configuration
{
	/// <summary>
	/// Reads and writes objects in the protobuf format (configuration sections as .protobuf.bytes, live asset archives, saved states).
	/// </summary>
	public static class ProtobufSerializer
	{
		private const string ProtoSuffix = ".protobuf.bytes";

		/// <summary>Field numbers given to the subclasses that the contracts do not name with ProtoInclude.</summary>
		private const int FirstSubTypeField = 1000;

		private static bool subTypesRegistered;

		private static HashSet<string> loadedXmlPaths = new HashSet<string>();

		static ProtobufSerializer()
		{
			RegisterSubTypes();
		}

		/// <summary>
		/// Tells the protobuf model about every contract class derived from another contract class, so that a base class
		/// (XmlSection, XmlOfflineProfile, ...) reads and writes its subclasses.
		/// </summary>
		public static void RegisterSubTypes()
		{
			if (subTypesRegistered)
			{
				return;
			}
			subTypesRegistered = true;
			IEnumerable<Type> contracts = typeof(ProtobufSerializer).Assembly.GetTypes()
				.Where(k => k.IsClass && !k.IsGenericTypeDefinition && Attribute.IsDefined(k, typeof(ProtoContractAttribute), false))
				.OrderBy(k => k.FullName);
			Dictionary<Type, int> nextField = new Dictionary<Type, int>();
			foreach (Type type in contracts)
			{
				Type baseType = type.BaseType;
				if (baseType == null || !Attribute.IsDefined(baseType, typeof(ProtoContractAttribute), false))
				{
					continue;
				}
				bool included = baseType.GetCustomAttributes(typeof(ProtoIncludeAttribute), false).Cast<ProtoIncludeAttribute>().Any(k => k.KnownType == type);
				if (included)
				{
					continue;
				}
				int field;
				if (!nextField.TryGetValue(baseType, out field))
				{
					field = FirstSubTypeField;
				}
				nextField[baseType] = field + 1;
				try
				{
					RuntimeTypeModel.Default[baseType].AddSubType(field, type);
				}
				catch (Exception e)
				{
					Global.LogErrorException("ProtobufSerializer: could not register " + type.Name + " as subtype of " + baseType.Name, e, null);
				}
			}
		}

		public static byte[] Serialize(object data)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				RuntimeTypeModel.Default.Serialize(stream, data);
				return stream.ToArray();
			}
		}

		/// <summary>
		/// Reads an object from protobuf bytes; null (logged) if the bytes are not one.
		/// </summary>
		public static T Deserialize<T>(byte[] data) where T : class
		{
			if (data == null)
			{
				return null;
			}
			try
			{
				using (MemoryStream stream = new MemoryStream(data))
				{
					return RuntimeTypeModel.Default.Deserialize(stream, null, typeof(T)) as T;
				}
			}
			catch (Exception e)
			{
				Global.LogErrorException("ProtobufSerializer: could not read " + typeof(T).Name, e, null);
				return null;
			}
		}

		/// <summary>
		/// Reads an object from protobuf bytes written as base64 text.
		/// </summary>
		public static T Deserialize<T>(string base64) where T : class
		{
			if (string.IsNullOrEmpty(base64))
			{
				return null;
			}
			byte[] data;
			try
			{
				data = Convert.FromBase64String(base64);
			}
			catch (FormatException e)
			{
				Global.LogErrorException("ProtobufSerializer: not base64", e, null);
				return null;
			}
			return Deserialize<T>(data);
		}

		/// <summary>
		/// Reads an object from a protobuf file and remembers the XML file that it replaces.
		/// </summary>
		public static T Deserialize<T>(DataSource source) where T : class
		{
			T result = Deserialize<T>(source.ReadBytes());
			if (result != null)
			{
				loadedXmlPaths.Add(XmlPathOf(source.Location));
			}
			return result;
		}

		/// <summary>
		/// The XML file that a .protobuf.bytes file was made from.
		/// </summary>
		public static string XmlPathOf(string protoPath)
		{
			if (protoPath.EndsWith(ProtoSuffix, StringComparison.OrdinalIgnoreCase))
			{
				return protoPath.Substring(0, protoPath.Length - ProtoSuffix.Length) + ".xml";
			}
			return protoPath;
		}

		/// <summary>
		/// The XML files whose protobuf form has been loaded.
		/// </summary>
		public static ICollection<string> LoadedXmlPaths()
		{
			return loadedXmlPaths;
		}
	}
}
