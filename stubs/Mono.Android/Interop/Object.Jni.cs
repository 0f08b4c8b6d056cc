// Stand-in of Mono.Android's Java.Lang.Object peer plumbing (Handle, JNI constructor, GetObject) and Java.Lang.Enum, over the Java VM stand-in.
using System;
using System.Reflection;
using Android.Runtime;
using Java.Interop;

namespace Java.Lang
{
	public partial class Object : IJavaObject, IJavaPeerable
	{
		static readonly JniPeerMembers _members = new XAPeerMembers("java/lang/Object", typeof(Object));

		IntPtr handle;

		protected Object(IntPtr handle, JniHandleOwnership transfer)
		{
			SetHandle(handle, transfer);
		}

		public IntPtr Handle
		{
			get
			{
				// Unlike Mono.Android, whose Handle only returns the stored handle, this stub
				// creates and attaches a Java-side object on the first read. It does this only for
				// instances whose JniPeerMembers is the base java/lang/Object set, and only while
				// no handle is held.
				if (handle == IntPtr.Zero && ReferenceEquals(JniPeerMembers, _members))
					SetHandle(JavaVm.Attach(this), JniHandleOwnership.TransferGlobalRef);
				return handle;
			}
		}

		public JniObjectReference PeerReference => new JniObjectReference(Handle, JniObjectReferenceType.Global);

		public virtual JniPeerMembers JniPeerMembers => _members;

		protected virtual IntPtr ThresholdClass => _members.JniPeerType.PeerReference.Handle;

		protected virtual Type ThresholdType => _members.ManagedPeerType;

		protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
		{
			if (value == IntPtr.Zero)
			{
				handle = IntPtr.Zero;
				return;
			}
			object target = JavaVm.Resolve(value);
			handle = JavaVm.NewRef(target, JniObjectReferenceType.Global);
			JNIEnv.Release(value, transfer);
			JavaVm.SetPeer(target, this);
		}

		public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject
		{
			return GetObject<T>(handle, transfer);
		}

		public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject
		{
			return (T)GetObject(handle, transfer, typeof(T));
		}

		public static IJavaObject GetObject(IntPtr handle, JniHandleOwnership transfer, Type type)
		{
			if (handle == IntPtr.Zero)
				return null;
			object target = JavaVm.Resolve(handle);
			IJavaObject peer = JavaVm.PeerOf(target);
			if (peer != null)
				JNIEnv.Release(handle, transfer);
			else if (target is string s)
			{
				peer = new String(s);
				JNIEnv.Release(handle, transfer);
			}
			else
				peer = Activate(handle, transfer, target, type ?? typeof(Object));
			if (type != null && !type.IsInstanceOfType(peer))
				throw new InvalidCastException("Unable to convert instance of type '" + peer.GetType().FullName + "' to type '" + type.FullName + "'.");
			return peer;
		}

		static IJavaObject Activate(IntPtr handle, JniHandleOwnership transfer, object target, Type type)
		{
			Type chosen = null;
			for (JavaClass c = JavaVm.ClassOf(target); c != null && chosen == null; c = c.Superclass)
			{
				Type t = TypeManager.GetJavaToManagedType(c.Name);
				if (t != null && type.IsAssignableFrom(t))
					chosen = t;
			}
			chosen = chosen ?? type;
			if (chosen.IsAbstract || chosen.IsInterface)
				chosen = chosen.Assembly.GetType(chosen.FullName + "Invoker") ?? throw new NotSupportedException("No invoker for abstract type " + chosen.FullName);
			ConstructorInfo ctor = chosen.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(IntPtr), typeof(JniHandleOwnership) }, null);
			if (ctor == null)
				throw new NotSupportedException("Unable to activate instance of type " + chosen.FullName + " from native handle 0x" + handle.ToString("x"));
			return (IJavaObject)ctor.Invoke(new object[] { handle, transfer });
		}
	}

	[Register("java/lang/Enum", DoNotGenerateAcw = true)]
	public abstract partial class Enum : Object
	{
		static readonly JniPeerMembers _members = new XAPeerMembers("java/lang/Enum", typeof(Enum));

		protected Enum(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public override JniPeerMembers JniPeerMembers => _members;

		protected override IntPtr ThresholdClass => _members.JniPeerType.PeerReference.Handle;

		protected override Type ThresholdType => _members.ManagedPeerType;

		public unsafe string Name()
		{
			return JNIEnv.GetString(_members.InstanceMethods.InvokeVirtualObjectMethod("name.()Ljava/lang/String;", this, null).Handle, JniHandleOwnership.TransferLocalRef);
		}

		public unsafe int Ordinal()
		{
			return _members.InstanceMethods.InvokeVirtualInt32Method("ordinal.()I", this, null);
		}

		public override unsafe string ToString()
		{
			return JNIEnv.GetString(_members.InstanceMethods.InvokeVirtualObjectMethod("toString.()Ljava/lang/String;", this, null).Handle, JniHandleOwnership.TransferLocalRef);
		}
	}
}
