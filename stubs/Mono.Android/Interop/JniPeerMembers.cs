// Stand-in of Java.Interop's JniPeerMembers: a bound type's constructors, methods and fields by JNI member name and signature, answered by the Java VM stand-in.
using System;
using System.Reflection;

namespace Java.Interop
{
	public sealed class JniType
	{
		internal JniType(JavaClass type)
		{
			Class = type;
			PeerReference = new JniObjectReference(JavaVm.NewRef(type, JniObjectReferenceType.Global), JniObjectReferenceType.Global);
		}

		internal JavaClass Class { get; }

		public string Name => Class.Name;

		public JniObjectReference PeerReference { get; }

		public bool IsAssignableFrom(JniType c) => Class.IsAssignableFrom(c.Class);
	}

	public class JniPeerMembers
	{
		readonly object gate = new object();
		JniType peerType;

		public JniPeerMembers(string jniPeerTypeName, Type managedPeerType)
		{
			JniPeerTypeName = jniPeerTypeName;
			ManagedPeerType = managedPeerType;
			JavaVm.InitializeAssembly(managedPeerType.Assembly);
			InstanceMethods = new JniInstanceMethods(this);
			StaticMethods = new JniStaticMethods(this);
			StaticFields = new JniStaticFields(this);
		}

		public string JniPeerTypeName { get; }

		public Type ManagedPeerType { get; }

		public JniType JniPeerType
		{
			get
			{
				lock (gate)
					return peerType ?? (peerType = new JniType(JavaVm.FindClass(JniPeerTypeName)));
			}
		}

		public JniInstanceMethods InstanceMethods { get; }

		public JniStaticMethods StaticMethods { get; }

		public JniStaticFields StaticFields { get; }

		internal JavaClass ClassFor(Type declaringType)
		{
			if (declaringType != null && declaringType != ManagedPeerType)
			{
				Android.Runtime.RegisterAttribute r = declaringType.GetCustomAttribute<Android.Runtime.RegisterAttribute>(false);
				if (r != null && JavaVm.HasClass(r.Name))
					return JavaVm.FindClass(r.Name);
			}
			return JniPeerType.Class;
		}
	}

	public sealed class JniInstanceMethods
	{
		readonly JniPeerMembers members;

		internal JniInstanceMethods(JniPeerMembers members) { this.members = members; }

		static object Target(IJavaPeerable self)
		{
			if (self == null)
				throw new ArgumentNullException(nameof(self));
			return JavaVm.Resolve(self.PeerReference.Handle);
		}

		public unsafe JniObjectReference StartCreateInstance(string constructorSignature, Type declaringType, JniArgumentValue* parameters)
		{
			object allocated = JavaVm.AllocObject(members.ClassFor(declaringType));
			return new JniObjectReference(JavaVm.NewLocalRef(allocated), JniObjectReferenceType.Local);
		}

		public unsafe void FinishCreateInstance(string constructorSignature, IJavaPeerable self, JniArgumentValue* parameters)
		{
			object target = Target(self);
			JavaVm.CallConstructor(target, JavaVm.ClassOf(target), constructorSignature, parameters);
		}

		unsafe object Invoke(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters)
		{
			object target = Target(self);
			return JavaVm.CallMethod(target, JavaVm.ClassOf(target), encodedMember, parameters);
		}

		public unsafe void InvokeVirtualVoidMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => Invoke(encodedMember, self, parameters);

		public unsafe void InvokeAbstractVoidMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => Invoke(encodedMember, self, parameters);

		public unsafe bool InvokeVirtualBooleanMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => (bool)Invoke(encodedMember, self, parameters);

		public unsafe int InvokeVirtualInt32Method(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => (int)Invoke(encodedMember, self, parameters);

		public unsafe int InvokeAbstractInt32Method(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => (int)Invoke(encodedMember, self, parameters);

		public unsafe float InvokeVirtualSingleMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => (float)Invoke(encodedMember, self, parameters);

		public unsafe JniObjectReference InvokeVirtualObjectMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters)
		{
			return new JniObjectReference(JavaVm.NewLocalRef(Invoke(encodedMember, self, parameters)), JniObjectReferenceType.Local);
		}

		public unsafe JniObjectReference InvokeAbstractObjectMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters)
		{
			return InvokeVirtualObjectMethod(encodedMember, self, parameters);
		}

		/// <summary>
		/// Unlike JNI's nonvirtual call, which runs the implementation declared on the named class
		/// even if a subclass overrides it, this stub dispatches through InvokeVirtualObjectMethod,
		/// so the runtime class's override runs.
		/// </summary>
		public unsafe JniObjectReference InvokeNonvirtualObjectMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters)
		{
			return InvokeVirtualObjectMethod(encodedMember, self, parameters);
		}
	}

	public sealed class JniStaticMethods
	{
		readonly JniPeerMembers members;

		internal JniStaticMethods(JniPeerMembers members) { this.members = members; }

		unsafe object Invoke(string encodedMember, JniArgumentValue* parameters) => JavaVm.CallStaticMethod(members.JniPeerType.Class, encodedMember, parameters);

		public unsafe void InvokeVoidMethod(string encodedMember, JniArgumentValue* parameters) => Invoke(encodedMember, parameters);

		public unsafe int InvokeInt32Method(string encodedMember, JniArgumentValue* parameters) => (int)Invoke(encodedMember, parameters);

		public unsafe JniObjectReference InvokeObjectMethod(string encodedMember, JniArgumentValue* parameters)
		{
			return new JniObjectReference(JavaVm.NewLocalRef(Invoke(encodedMember, parameters)), JniObjectReferenceType.Local);
		}
	}

	public sealed class JniStaticFields
	{
		readonly JniPeerMembers members;

		internal JniStaticFields(JniPeerMembers members) { this.members = members; }

		public JniObjectReference GetObjectValue(string encodedMember)
		{
			return new JniObjectReference(JavaVm.NewLocalRef(JavaVm.GetStaticField(members.JniPeerType.Class, encodedMember)), JniObjectReferenceType.Local);
		}

		public int GetInt32Value(string encodedMember) => (int)JavaVm.GetStaticField(members.JniPeerType.Class, encodedMember);
	}
}

namespace Android.Runtime
{
	public class XAPeerMembers : Java.Interop.JniPeerMembers
	{
		public XAPeerMembers(string jniPeerTypeName, Type managedPeerType) : base(jniPeerTypeName, managedPeerType) { }

		/// <summary>
		/// The isInterface argument is ignored in this stub. Mono.Android passes it on to
		/// JniPeerMembers.
		/// </summary>
		public XAPeerMembers(string jniPeerTypeName, Type managedPeerType, bool isInterface) : base(jniPeerTypeName, managedPeerType) { }
	}
}
