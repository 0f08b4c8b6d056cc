// Stand-in of java.lang.Class and java.lang.reflect: reflection over the stand-in's managed types, Java member names matched to their C# names.
using System;
using System.Linq;
using System.Reflection;

namespace Java.Lang
{
	public partial class Object
	{
		public Class Class => new Class(GetType());
	}

	public sealed partial class Class : Object
	{
		const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;

		internal Class(Type type)
		{
			Type = type;
		}

		public Type Type { get; private set; }

		/// <summary>
		/// Gives the .NET full type name, for example with C# namespaces and '+' for nested types.
		/// java.lang.Class.getName gives the Java binary name.
		/// </summary>
		public string Name => Type.FullName;

		public string SimpleName => Type.Name;

		public Reflect.Field GetDeclaredField(string name)
		{
			var info = Type.GetField(name, Members);
			if (info == null)
				throw new NoSuchFieldException(name);
			return new Reflect.Field(info);
		}

		public Reflect.Method GetMethod(string name, params Class[] parameterTypes)
		{
			int count = parameterTypes?.Length ?? 0;
			// Matches the name ignoring case and checks only the parameter count, not the
			// parameter types, taking the first match. Java's getMethod needs an exact name and
			// exact parameter types.
			var method = Type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
				.FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == count);
			if (method == null)
				throw new NoSuchMethodException(name);
			return new Reflect.Method(method);
		}

		public override string ToString() => (Type.IsInterface ? "interface " : "class ") + Name;
	}

	public partial class ReflectiveOperationException : Exception
	{
		public ReflectiveOperationException(string message) : base(message) { }
	}

	public partial class NoSuchFieldException : ReflectiveOperationException
	{
		public NoSuchFieldException(string message) : base(message) { }
	}

	public partial class NoSuchMethodException : ReflectiveOperationException
	{
		public NoSuchMethodException(string message) : base(message) { }
	}
}

namespace Java.Lang.Reflect
{
	public sealed partial class Field : Java.Lang.Object
	{
		readonly FieldInfo info;

		internal Field(FieldInfo info)
		{
			this.info = info;
		}

		public bool Accessible { get; set; }

		public string Name => info.Name;

		public Java.Lang.Object Get(Java.Lang.Object obj)
		{
			if (!info.IsPublic && !Accessible)
				throw new IllegalAccessException(info.Name);
			return Wrap(info.GetValue(info.IsStatic ? null : (object)obj));
		}

		internal static Java.Lang.Object Wrap(object value)
		{
			switch (value)
			{
				case null:
					return null;
				case Java.Lang.Object o:
					return o;
				case string s:
					return new Java.Lang.String(s);
				case int i:
					return new Java.Lang.Integer(i);
				default:
					return new Java.Lang.String(value.ToString());
			}
		}
	}

	public sealed partial class Method : Java.Lang.Object
	{
		readonly MethodInfo method;

		internal Method(MethodInfo method)
		{
			this.method = method;
		}

		public string Name => method.Name;

		public Java.Lang.Object Invoke(Java.Lang.Object receiver, params Java.Lang.Object[] args)
		{
			try
			{
				return Field.Wrap(method.Invoke(method.IsStatic ? null : receiver, args ?? new object[0]));
			}
			catch (TargetInvocationException e)
			{
				throw new InvocationTargetException(e.InnerException);
			}
		}
	}

	public partial class InvocationTargetException : Java.Lang.ReflectiveOperationException
	{
		public InvocationTargetException(System.Exception cause) : base(cause?.Message) { }
	}

	public partial class IllegalAccessException : Java.Lang.ReflectiveOperationException
	{
		public IllegalAccessException(string message) : base(message) { }
	}
}
