/*
 * Exposes the Java class CircleLayoutContainer, an abstract SpriteContainer, to C#. The static
 * _members ties the Java class name to the managed type, and the overrides below hand it to the
 * runtime so calls resolve against this class. The internal invoker is the concrete type used to
 * wrap a Java object of this abstract class, and it forwards OnCreateChild to the Java method.
 */
using System;
using System.Runtime.CompilerServices;
using Android.Runtime;

namespace Talravan.Spinkit.Sprites {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.github.talravan.android.spinkit.sprite']/class[@name='CircleLayoutContainer']"
	[global::Android.Runtime.Register ("com/github/talravan/android/spinkit/sprite/CircleLayoutContainer", DoNotGenerateAcw=true)]
	public abstract class CircleLayoutContainer : global::Talravan.Spinkit.Sprites.SpriteContainer {
		/// <summary>
		/// new hides the base class_ref, so code in this class gets this Java class's handle.
		/// </summary>
		internal new static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get {
				return _members;
			}
		}

		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an existing Java object; transfer says whether the peer takes over the reference.
		/// </summary>
		protected CircleLayoutContainer (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/github/talravan/android/spinkit/sprite/CircleLayoutContainer", typeof (CircleLayoutContainer));

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.github.talravan.android.spinkit.sprite']/class[@name='CircleLayoutContainer']/constructor[@name='CircleLayoutContainer' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe CircleLayoutContainer ()
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A handle already set by the base chain means the Java object exists, so no second
			// one is created.
			if (Handle != IntPtr.Zero)
				return;

			// Creation uses GetType(), so a managed subclass gets a Java object of its own
			// registered class; the handle is set between the start and finish steps.
			var __r = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

	}

	[global::Android.Runtime.Register ("com/github/talravan/android/spinkit/sprite/CircleLayoutContainer", DoNotGenerateAcw=true)]
	internal partial class CircleLayoutContainerInvoker : CircleLayoutContainer {

		public CircleLayoutContainerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer) {}

		static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/github/talravan/android/spinkit/sprite/CircleLayoutContainer", typeof (CircleLayoutContainerInvoker));

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		[Register ("onCreateChild", "()[Lcom/github/talravan/android/spinkit/sprite/Sprite;", "GetOnCreateChildHandler")]
		public override unsafe global::Talravan.Spinkit.Sprites.Sprite[] OnCreateChild ()
		{
			// InvokeAbstractObjectMethod calls the Java object's own onCreateChild. The returned
			// local array reference is converted to Sprite[] and released through
			// TransferLocalRef.
			const string __id = "onCreateChild.()[Lcom/github/talravan/android/spinkit/sprite/Sprite;";
			return (global::Talravan.Spinkit.Sprites.Sprite[]) JNIEnv.GetArray (_members.InstanceMethods.InvokeAbstractObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef, typeof (global::Talravan.Spinkit.Sprites.Sprite));
		}
	}
}
