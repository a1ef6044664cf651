using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Configuration;

namespace App.Globals
{
	/// <summary>
	/// Reads and writes the game's XML files (configuration sections, project settings, version info, profiles).
	/// A file's root element names its class (the class's XmlType); classes marked [XmlDynamicType] may stand for their base class.
	/// </summary>
	public static class XmlTools
	{
		private const string ResourcesFolder = "Assets/Resources/";

		private static Dictionary<string, Type> typesByName;

		private static Type[] dynamicTypes;

		private static Dictionary<Type, XmlSerializer> serializers = new Dictionary<Type, XmlSerializer>();

		static XmlTools()
		{
			ProtobufSerializer.RegisterSubTypes();
		}

		/// <summary>
		/// Loads an XML file; paths under Assets/Resources/ are read through Resources.
		/// </summary>
		public static T LoadXml<T>(string path, bool logErrors) where T : class
		{
			DataSource source;
			if (path.StartsWith(ResourcesFolder))
			{
				source = new ResourcesDataSource(path, logErrors);
			}
			else
			{
				source = new FileDataSource(path, logErrors);
			}
			string xml = source.ReadText();
			if (xml == null)
			{
				if (logErrors)
				{
					Global.LogErrorMessage("XmlTools.LoadXml: could not read '" + path + "'", null);
				}
				return null;
			}
			return LoadXmlFromString(xml, typeof(T), logErrors) as T;
		}

		/// <summary>
		/// Deserializes XML text. The class is the one named by the root element when it fits the given type (or when no type is given).
		/// </summary>
		public static object LoadXmlFromString(string xml, Type type, bool logErrors, Type[] extraTypes = null)
		{
			try
			{
				Type rootType = GetTypeOfRoot(xml);
				if (rootType != null && (type == null || type.IsAssignableFrom(rootType)))
				{
					type = rootType;
				}
				if (type == null)
				{
					if (logErrors)
					{
						Global.LogErrorMessage("XmlTools.LoadXmlFromString: no class for the root element of '" + Shorten(xml) + "'", null);
					}
					return null;
				}
				using (StringReader reader = new StringReader(xml))
				{
					return GetSerializer(type, extraTypes).Deserialize(reader);
				}
			}
			catch (Exception e)
			{
				if (logErrors)
				{
					Global.LogErrorException("XmlTools.LoadXmlFromString failed for '" + Shorten(xml) + "'", e.InnerException ?? e, null);
				}
				return null;
			}
		}

		/// <summary>
		/// Writes the object as XML to the file, creating its folder.
		/// </summary>
		public static void SaveXml(string path, object data)
		{
			string folder = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(folder))
			{
				Directory.CreateDirectory(folder);
			}
			File.WriteAllBytes(path, Serialize(data, new UTF8Encoding(false)));
		}

		/// <summary>
		/// Returns the object written as XML in 7-bit text (other characters as character references), as the device storage keeps it.
		/// </summary>
		public static string SaveXmlToString(object data)
		{
			return Encoding.ASCII.GetString(Serialize(data, Encoding.ASCII));
		}

		private static byte[] Serialize(object data, Encoding encoding)
		{
			XmlWriterSettings settings = new XmlWriterSettings { Indent = true, IndentChars = "\t", Encoding = encoding };
			using (MemoryStream stream = new MemoryStream())
			{
				using (XmlWriter writer = XmlWriter.Create(stream, settings))
				{
					GetSerializer(data.GetType(), null).Serialize(writer, data);
				}
				return stream.ToArray();
			}
		}

		/// <summary>
		/// Name of the class in XML: its XmlType name, else the class name.
		/// </summary>
		public static string GetXmlTypeName(Type type)
		{
			XmlTypeAttribute attribute = (XmlTypeAttribute)Attribute.GetCustomAttribute(type, typeof(XmlTypeAttribute), false);
			if (attribute != null && !string.IsNullOrEmpty(attribute.TypeName))
			{
				return attribute.TypeName;
			}
			return type.Name;
		}

		private static XmlSerializer GetSerializer(Type type, Type[] extraTypes)
		{
			if (extraTypes != null && extraTypes.Length > 0)
			{
				return new XmlSerializer(type, GetDynamicTypes(type).Concat(extraTypes).Distinct().ToArray());
			}
			XmlSerializer serializer;
			if (!serializers.TryGetValue(type, out serializer))
			{
				serializer = new XmlSerializer(type, GetDynamicTypes(type));
				serializers.Add(type, serializer);
			}
			return serializer;
		}

		/// <summary>
		/// The [XmlDynamicType] classes that may stand in the type's document: those derived from a class its members hold.
		/// </summary>
		private static Type[] GetDynamicTypes(Type type)
		{
			if (dynamicTypes == null)
			{
				dynamicTypes = typeof(XmlTools).Assembly.GetTypes()
					.Where(k => Attribute.IsDefined(k, typeof(XmlDynamicTypeAttribute), false))
					.OrderBy(k => k.FullName)
					.ToArray();
			}
			HashSet<Type> reachable = new HashSet<Type>();
			List<Type> result = new List<Type>();
			Queue<Type> pending = new Queue<Type>();
			pending.Enqueue(type);
			while (pending.Count > 0)
			{
				Type current = pending.Dequeue();
				if (current == null || current.IsPrimitive || current == typeof(string) || !reachable.Add(current))
				{
					continue;
				}
				foreach (Type dynamicType in dynamicTypes)
				{
					if (dynamicType != type && !result.Contains(dynamicType) && dynamicType.IsSubclassOf(current))
					{
						result.Add(dynamicType);
						pending.Enqueue(dynamicType);
					}
				}
				if (current.IsArray)
				{
					pending.Enqueue(current.GetElementType());
					continue;
				}
				if (current.IsGenericType)
				{
					foreach (Type argument in current.GetGenericArguments())
					{
						pending.Enqueue(argument);
					}
				}
				if (current.Assembly != typeof(XmlTools).Assembly)
				{
					continue;
				}
				pending.Enqueue(current.BaseType);
				foreach (FieldInfo field in current.GetFields(BindingFlags.Public | BindingFlags.Instance))
				{
					pending.Enqueue(field.FieldType);
				}
				foreach (PropertyInfo property in current.GetProperties(BindingFlags.Public | BindingFlags.Instance))
				{
					pending.Enqueue(property.PropertyType);
				}
			}
			return result.ToArray();
		}

		private static Type GetTypeOfRoot(string xml)
		{
			string root;
			using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
			{
				reader.MoveToContent();
				root = reader.LocalName;
			}
			if (typesByName == null)
			{
				typesByName = new Dictionary<string, Type>();
				foreach (Type type in typeof(XmlTools).Assembly.GetTypes().Where(k => k.IsClass && !k.IsAbstract && !k.IsGenericTypeDefinition && Attribute.IsDefined(k, typeof(XmlTypeAttribute), false)).OrderBy(k => typeof(XmlSection).IsAssignableFrom(k) ? 0 : 1))
				{
					string name = GetXmlTypeName(type);
					if (!typesByName.ContainsKey(name))
					{
						typesByName.Add(name, type);
					}
				}
			}
			Type result;
			return typesByName.TryGetValue(root, out result) ? result : null;
		}

		private static string Shorten(string xml)
		{
			return xml.Length > 80 ? xml.Substring(0, 80) + "..." : xml;
		}
	}
}
