// Stand-in of the Unity engine: AndroidJavaObject, AndroidJavaClass and AndroidJNI, handing each call to the plugin stand-in registered under the Java class name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static partial class EngineHost
	{
		private static readonly Dictionary<string, Type> s_JavaClasses = new Dictionary<string, Type>();

		/// <summary>Registers the stand-in type that answers for a Java class (e.g. "com.example.Plugin"; a simple name such as "Plugin" answers in every package).</summary>
		public static void RegisterJavaClass(string javaClassName, Type pluginType)
		{
			lock (s_JavaClasses)
				s_JavaClasses[javaClassName] = pluginType;
		}

		internal static Type JavaClass(string javaClassName)
		{
			lock (s_JavaClasses)
			{
				Type t;
				if (javaClassName == null)
					return null;
				if (s_JavaClasses.TryGetValue(javaClassName, out t))
					return t;
				// a stand-in registered under the simple class name answers for that class in any package
				return s_JavaClasses.TryGetValue(javaClassName.Substring(javaClassName.LastIndexOf('.') + 1), out t) ? t : null;
			}
		}
	}

	public partial class AndroidJavaException : Exception
	{
		public AndroidJavaException(string message) : base(message) { }
		public AndroidJavaException(string message, Exception inner) : base(message, inner) { }
	}

	public partial class AndroidJavaObject : IDisposable
	{
		private readonly Type m_Type;
		private readonly object m_Instance;
		private readonly string m_ClassName;

		public AndroidJavaObject(string className, params object[] args)
		{
			m_ClassName = className;
			m_Type = ResolveClass(className);
			if (!(this is AndroidJavaClass))
				m_Instance = Construct(m_Type, args ?? new object[0]);
		}

		internal AndroidJavaObject(Type type, object instance, string className)
		{
			m_Type = type;
			m_Instance = instance;
			m_ClassName = className;
		}

		private static Type ResolveClass(string className)
		{
			Type t = EngineHost.JavaClass(className);
			if (t == null)
				throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
			return t;
		}

		private static object Construct(Type type, object[] args)
		{
			foreach (ConstructorInfo c in type.GetConstructors())
			{
				object[] converted;
				if (Fits(c.GetParameters(), args, out converted))
					return c.Invoke(converted);
			}
			if (args.Length > 0 && type.GetConstructor(Type.EmptyTypes) != null)
				return Activator.CreateInstance(type);
			throw new AndroidJavaException("java.lang.NoSuchMethodError: no constructor of " + type.Name + " with " + args.Length + " arguments");
		}

		private static bool Fits(ParameterInfo[] ps, object[] args, out object[] converted)
		{
			converted = null;
			bool paramsArray = ps.Length > 0 && ps[ps.Length - 1].IsDefined(typeof(ParamArrayAttribute), false);
			if (!paramsArray && ps.Length != args.Length)
				return false;
			if (paramsArray && args.Length < ps.Length - 1)
				return false;
			object[] result = new object[ps.Length];
			int fixedCount = paramsArray ? ps.Length - 1 : ps.Length;
			for (int i = 0; i < fixedCount; i++)
			{
				object v;
				if (!Convert(args[i], ps[i].ParameterType, out v))
					return false;
				result[i] = v;
			}
			if (paramsArray)
			{
				Type et = ps[ps.Length - 1].ParameterType.GetElementType();
				Array rest = Array.CreateInstance(et, args.Length - fixedCount);
				for (int i = fixedCount; i < args.Length; i++)
				{
					object v;
					if (!Convert(args[i], et, out v))
						return false;
					rest.SetValue(v, i - fixedCount);
				}
				result[ps.Length - 1] = rest;
			}
			converted = result;
			return true;
		}

		private static bool Convert(object value, Type target, out object result)
		{
			result = value;
			if (value == null)
				return !target.IsValueType;
			if (target.IsInstanceOfType(value))
				return true;
			AndroidJavaObject jo = value as AndroidJavaObject;
			if (jo != null && jo.m_Instance != null && target.IsInstanceOfType(jo.m_Instance))
			{
				result = jo.m_Instance;
				return true;
			}
			if (value is IConvertible && (target.IsPrimitive || target == typeof(string)))
			{
				try
				{
					result = System.Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
					return true;
				}
				catch (Exception)
				{
					return false;
				}
			}
			return false;
		}

		private object InvokeMember(string methodName, object[] args, bool isStatic)
		{
			args = args ?? new object[0];
			BindingFlags flags = BindingFlags.Public | (isStatic ? BindingFlags.Static : BindingFlags.Instance | BindingFlags.Static);
			object target = isStatic ? null : m_Instance;
			foreach (MethodInfo m in m_Type.GetMethods(flags).Where(m => m.Name == methodName))
			{
				object[] converted;
				if (!Fits(m.GetParameters(), args, out converted))
					continue;
				try
				{
					return m.Invoke(m.IsStatic ? null : target, converted);
				}
				catch (TargetInvocationException e)
				{
					throw new AndroidJavaException((e.InnerException ?? e).GetType().FullName + ": " + (e.InnerException ?? e).Message, e.InnerException ?? e);
				}
			}
			if (args.Length == 0)
			{
				PropertyInfo p = m_Type.GetProperty(methodName, flags);
				if (p != null)
					return p.GetValue(p.GetGetMethod().IsStatic ? null : target);
				FieldInfo f = m_Type.GetField(methodName, flags);
				if (f != null)
					return f.GetValue(f.IsStatic ? null : target);
			}
			throw new AndroidJavaException("java.lang.NoSuchMethodError: no method with name='" + methodName + "' in class " + m_ClassName);
		}

		private static T ToResult<T>(object value)
		{
			if (value == null)
				return default(T);
			if (value is T)
				return (T)value;
			if (typeof(T) == typeof(AndroidJavaObject))
				return (T)(object)new AndroidJavaObject(value.GetType(), value, value.GetType().FullName);
			if (typeof(T) == typeof(string))
				return (T)(object)value.ToString();
			return (T)System.Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
		}

		public void Call(string methodName, params object[] args) { InvokeMember(methodName, args, false); }
		public T Call<T>(string methodName, params object[] args) { return ToResult<T>(InvokeMember(methodName, args, false)); }
		public T GetStatic<T>(string fieldName) { return ToResult<T>(InvokeMember(fieldName, null, true)); }

		public void Dispose() { }
	}

	public partial class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}

	public sealed partial class AndroidJNI
	{
		public static int AttachCurrentThread() { return 0; }
		public static void ExceptionClear() { }

		/// <summary>A non-zero handle when a plugin stand-in answers for the class, zero (after a pending exception, as JNI does) otherwise.</summary>
		public static IntPtr FindClass(string name)
		{
			string javaName = name == null ? null : name.Replace('/', '.');
			return EngineHost.JavaClass(javaName) != null ? new IntPtr(javaName.GetHashCode() | 1) : IntPtr.Zero;
		}
	}
}
