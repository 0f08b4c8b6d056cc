// Stand-in of the Java VM behind JNI: Java classes are plain C# classes marked [JavaClass], found by JNI name; handles index a reference table.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace Java.Interop
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = false)]
	public sealed class JavaClassAttribute : Attribute
	{
		public JavaClassAttribute(string name) { Name = name; }

		public string Name { get; }
	}

	[JavaClass("java/lang/Object")]
	public class JavaObject
	{
		public virtual string toString() => getClass().getName() + "@" + hashCode().ToString("x");

		public virtual int hashCode() => RuntimeHelpers.GetHashCode(this);

		public virtual bool equals(JavaObject other) => ReferenceEquals(this, other);

		public JavaClass getClass() => JavaVm.ClassOf(this);
	}

	[JavaClass("java/lang/Class")]
	public sealed class JavaClass : JavaObject
	{
		readonly Dictionary<string, MethodBase> members = new Dictionary<string, MethodBase>();

		internal JavaClass(string name, Type modelType, JavaClass superclass)
		{
			Name = name;
			ModelType = modelType;
			Superclass = superclass;
		}

		public string Name { get; }

		public Type ModelType { get; }

		public JavaClass Superclass { get; }

		public string getName() => Name.Replace('/', '.');

		public override string toString() => "class " + getName();

		public bool IsAssignableFrom(JavaClass other)
		{
			for (JavaClass c = other; c != null; c = c.Superclass)
				if (c == this)
					return true;
			return false;
		}

		internal MethodBase FindMember(string key)
		{
			lock (members)
			{
				if (members.Count == 0 && ModelType != null)
				{
					const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
					foreach (ConstructorInfo c in ModelType.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
						members.TryAdd(JavaVm.Signature(c.GetParameters(), typeof(void)), c);
					for (Type t = ModelType; t != null && t != typeof(object); t = t.BaseType)
						foreach (MethodInfo m in t.GetMethods(flags | BindingFlags.DeclaredOnly))
							if (!m.IsPrivate || t == ModelType)
								members.TryAdd(m.Name + "." + JavaVm.Signature(m.GetParameters(), m.ReturnType), m);
				}
				members.TryGetValue(key, out MethodBase found);
				return found;
			}
		}
	}

	public static class JavaVm
	{
		struct Reference
		{
			public object Target;
			public JniObjectReferenceType Type;
		}

		static readonly object gate = new object();
		static readonly Dictionary<IntPtr, Reference> references = new Dictionary<IntPtr, Reference>();
		static readonly Dictionary<object, Java.Lang.Object> peers = new Dictionary<object, Java.Lang.Object>(ReferenceEqualityComparer.Instance);
		static readonly Dictionary<string, JavaClass> classes = new Dictionary<string, JavaClass>();
		static readonly Dictionary<string, Type> modelTypes = new Dictionary<string, Type>();
		static readonly HashSet<Assembly> initialized = new HashSet<Assembly>();
		static long nextHandle = 0x1000;

		static JavaVm()
		{
			LoadLibrary(typeof(JavaVm).Assembly);
		}

		public static void LoadLibrary(Assembly library)
		{
			lock (gate)
			{
				foreach (Type t in library.GetTypes())
				{
					JavaClassAttribute a = t.GetCustomAttribute<JavaClassAttribute>(false);
					if (a != null)
						modelTypes[a.Name] = t;
				}
			}
		}

		// What the Android runtime does for each assembly it meets: load the Java libraries the assembly carries and register its type mappings.
		public static void InitializeAssembly(Assembly assembly)
		{
			lock (gate)
			{
				if (!initialized.Add(assembly))
					return;
			}
			foreach (JavaLibraryReferenceAttribute library in assembly.GetCustomAttributes<JavaLibraryReferenceAttribute>())
				LoadLibrary(Assembly.Load(new AssemblyName(System.IO.Path.GetFileNameWithoutExtension(library.Filename))));
			Type registrations = assembly.GetType("Java.Interop.__TypeRegistrations");
			MethodInfo register = registrations?.GetMethod("RegisterPackages", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
			register?.Invoke(null, null);
		}

		public static JavaClass FindClass(string name)
		{
			lock (gate)
			{
				if (classes.TryGetValue(name, out JavaClass found))
					return found;
				if (name.StartsWith("["))
					found = new JavaClass(name, null, FindClass("java/lang/Object"));
				else
				{
					if (!modelTypes.TryGetValue(name, out Type model))
						throw new TypeLoadException("java.lang.NoClassDefFoundError: " + name);
					JavaClass super = null;
					for (Type b = model.BaseType; b != null && super == null; b = b.BaseType)
					{
						JavaClassAttribute a = b.GetCustomAttribute<JavaClassAttribute>(false);
						if (a != null)
							super = FindClass(a.Name);
					}
					found = new JavaClass(name, model, super);
				}
				classes[name] = found;
				return found;
			}
		}

		public static bool HasClass(string name)
		{
			lock (gate)
				return modelTypes.ContainsKey(name);
		}

		public static JavaClass ClassOf(object target)
		{
			switch (target)
			{
				case null:
					return null;
				case string _:
					return FindClass("java/lang/String");
				case JavaClass _:
					return FindClass("java/lang/Class");
				case Array a:
					return FindClass("[" + TypeSignature(a.GetType().GetElementType()));
			}
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				JavaClassAttribute a = t.GetCustomAttribute<JavaClassAttribute>(false);
				if (a != null)
					return FindClass(a.Name);
			}
			return FindClass("java/lang/Object");
		}

		// References

		public static IntPtr NewRef(object target, JniObjectReferenceType type)
		{
			if (target == null)
				return IntPtr.Zero;
			lock (gate)
			{
				// Handles count up from 0x1000 in steps of 4 and stay valid until DeleteRef.
				// Unlike JNI, local references are not freed when a native call returns, and their
				// number is not capped.
				IntPtr handle = new IntPtr(nextHandle += 4);
				references[handle] = new Reference { Target = target, Type = type };
				return handle;
			}
		}

		public static IntPtr NewLocalRef(object target) => NewRef(target, JniObjectReferenceType.Local);

		public static object Resolve(IntPtr handle)
		{
			if (handle == IntPtr.Zero)
				return null;
			lock (gate)
			{
				if (!references.TryGetValue(handle, out Reference r))
					throw new InvalidOperationException("JNI ERROR: invalid reference 0x" + handle.ToString("x"));
				return r.Target;
			}
		}

		public static T Resolve<T>(IntPtr handle) where T : class => (T)Resolve(handle);

		public static void DeleteRef(IntPtr handle)
		{
			// Any kind of reference, and even an unknown handle, is removed without complaint,
			// whereas JNI expects the matching delete call for each reference type.
			if (handle == IntPtr.Zero)
				return;
			lock (gate)
				references.Remove(handle);
		}

		public static int ReferenceCount
		{
			get { lock (gate) return references.Count; }
		}

		// Peers: the managed object that stands for a Java object

		public static Java.Lang.Object PeerOf(object target)
		{
			if (target == null)
				return null;
			lock (gate)
			{
				peers.TryGetValue(target, out Java.Lang.Object peer);
				return peer;
			}
		}

		internal static void SetPeer(object target, Java.Lang.Object peer)
		{
			lock (gate)
			{
				if (peer == null)
					peers.Remove(target);
				else
					peers[target] = peer;
			}
		}

		// A plain stand-in object gets a Java object of the nearest Java class it stands for.
		internal static IntPtr Attach(Java.Lang.Object managed)
		{
			JavaObject target = null;
			foreach (string name in JavaNamesOf(managed.GetType()))
				if (HasClass(name))
				{
					// The Java object is made without running any constructor, so its fields keep
					// default values (a View's context is null). Mono.Android instead runs the
					// Java constructor when a peer is created.
					target = (JavaObject)RuntimeHelpers.GetUninitializedObject(FindClass(name).ModelType);
					break;
				}
			target = target ?? new JavaObject();
			SetPeer(target, managed);
			return NewRef(target, JniObjectReferenceType.Global);
		}

		static IEnumerable<string> JavaNamesOf(Type type)
		{
			for (Type t = type; t != null; t = t.BaseType)
			{
				Android.Runtime.RegisterAttribute r = t.GetCustomAttribute<Android.Runtime.RegisterAttribute>(false);
				if (r != null)
					yield return r.Name;
				if (t.Namespace != null && (t.Namespace.StartsWith("Android.") || t.Namespace.StartsWith("Java.")))
					yield return t.Namespace.ToLowerInvariant().Replace('.', '/') + "/" + t.Name;
			}
			foreach (Type i in type.GetInterfaces())
				if (i.Namespace != null && i.Namespace.StartsWith("Android.") && i.Name.StartsWith("I"))
					yield return i.Namespace.ToLowerInvariant().Replace('.', '/') + "/" + i.Name.Substring(1);
		}

		// Members

		public static string TypeSignature(Type t)
		{
			if (t == typeof(void)) return "V";
			if (t == typeof(bool)) return "Z";
			if (t == typeof(sbyte)) return "B";
			if (t == typeof(char)) return "C";
			if (t == typeof(short)) return "S";
			if (t == typeof(int)) return "I";
			if (t == typeof(long)) return "J";
			if (t == typeof(float)) return "F";
			if (t == typeof(double)) return "D";
			if (t == typeof(string)) return "Ljava/lang/String;";
			if (t.IsArray) return "[" + TypeSignature(t.GetElementType());
			for (Type b = t; b != null; b = b.BaseType)
			{
				JavaClassAttribute a = b.GetCustomAttribute<JavaClassAttribute>(false);
				if (a != null)
					return "L" + a.Name + ";";
			}
			return "Ljava/lang/Object;";
		}

		internal static string Signature(ParameterInfo[] parameters, Type returnType)
		{
			return "(" + string.Concat(parameters.Select(p => TypeSignature(p.ParameterType))) + ")" + TypeSignature(returnType);
		}

		static MethodBase Member(JavaClass type, string key)
		{
			MethodBase m = type.FindMember(key);
			if (m == null)
				throw new MissingMethodException("java.lang.NoSuchMethodError: " + type.getName() + "." + key);
			return m;
		}

		static unsafe object[] Arguments(MethodBase m, JniArgumentValue* args)
		{
			ParameterInfo[] ps = m.GetParameters();
			object[] values = new object[ps.Length];
			for (int i = 0; i < ps.Length; i++)
			{
				Type t = ps[i].ParameterType;
				JniArgumentValue a = args[i];
				if (t == typeof(bool)) values[i] = a.z != 0;
				else if (t == typeof(sbyte)) values[i] = a.b;
				else if (t == typeof(char)) values[i] = a.c;
				else if (t == typeof(short)) values[i] = a.s;
				else if (t == typeof(int)) values[i] = a.i;
				else if (t == typeof(long)) values[i] = a.j;
				else if (t == typeof(float)) values[i] = a.f;
				else if (t == typeof(double)) values[i] = a.d;
				else values[i] = Resolve(a.l);
			}
			return values;
		}

		static object Call(MethodBase m, object self, object[] values)
		{
			try
			{
				return m.Invoke(self, values);
			}
			catch (TargetInvocationException e) when (e.InnerException != null)
			{
				// The exception from the Java-side method is rethrown at once with its stack
				// trace, where JNI leaves a pending Java exception for the caller to check.
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}

		public static object AllocObject(JavaClass type)
		{
			if (type.ModelType == null || type.ModelType.IsAbstract)
				throw new MemberAccessException("java.lang.InstantiationException: " + type.getName());
			return RuntimeHelpers.GetUninitializedObject(type.ModelType);
		}

		public static unsafe void CallConstructor(object self, JavaClass type, string signature, JniArgumentValue* args)
		{
			MethodBase ctor = Member(type, signature);
			Call(ctor, self, Arguments(ctor, args));
		}

		public static unsafe object CallMethod(object self, JavaClass type, string encodedMember, JniArgumentValue* args)
		{
			if (self == null)
				throw new NullReferenceException("java.lang.NullPointerException: " + encodedMember);
			MethodBase m = Member(type, encodedMember);
			return Call(m, m.IsStatic ? null : self, Arguments(m, args));
		}

		public static unsafe object CallStaticMethod(JavaClass type, string encodedMember, JniArgumentValue* args)
		{
			MethodBase m = Member(type, encodedMember);
			return Call(m, null, Arguments(m, args));
		}

		public static object GetStaticField(JavaClass type, string encodedMember)
		{
			int dot = encodedMember.IndexOf('.');
			string name = encodedMember.Substring(0, dot);
			string signature = encodedMember.Substring(dot + 1);
			FieldInfo f = type.ModelType?.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy);
			if (f == null || TypeSignature(f.FieldType) != signature)
				throw new MissingFieldException("java.lang.NoSuchFieldError: " + type.getName() + "." + encodedMember);
			return f.GetValue(null);
		}
	}
}
