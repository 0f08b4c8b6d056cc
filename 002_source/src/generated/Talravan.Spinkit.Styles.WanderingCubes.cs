/*
 * Binds the Java WanderingCubes style, a SpriteContainer, so that managed code can create one and
 * read its child sprites. Managed calls go through _members by JNI signature. When Java asks a
 * managed subclass for its children, n_OnCreateChild runs the override and converts its array back
 * for Java.
 */
using System;
using System.Runtime.CompilerServices;
using Android.Runtime;

namespace Talravan.Spinkit.Styles {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.github.talravan.android.spinkit.style']/class[@name='WanderingCubes']"
	[global::Android.Runtime.Register ("com/github/talravan/android/spinkit/style/WanderingCubes", DoNotGenerateAcw=true)]
	public class WanderingCubes : global::Talravan.Spinkit.Sprites.SpriteContainer {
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

		protected WanderingCubes (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/github/talravan/android/spinkit/style/WanderingCubes", typeof (WanderingCubes));

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.github.talravan.android.spinkit.style']/class[@name='WanderingCubes']/constructor[@name='WanderingCubes' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe WanderingCubes ()
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Already set when wrapping a Java-made object, so no second Java instance is created.
			if (Handle != IntPtr.Zero)
				return;

			var __r = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

		/// <summary>
		/// Cached on first request, so the delegate registered for onCreateChild stays reachable.
		/// </summary>
		static Delegate cb_onCreateChild;
#pragma warning disable 0169
		static Delegate GetOnCreateChildHandler ()
		{
			if (cb_onCreateChild == null)
				cb_onCreateChild = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_OnCreateChild);
			return cb_onCreateChild;
		}

		static IntPtr n_OnCreateChild (IntPtr jnienv, IntPtr native__this)
		{
			global::Talravan.Spinkit.Styles.WanderingCubes __this = global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Styles.WanderingCubes> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// JNIEnv.NewArray builds a new Java array from the managed Sprite array that the
			// override returns.
			return JNIEnv.NewArray (__this.OnCreateChild ());
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.github.talravan.android.spinkit.style']/class[@name='WanderingCubes']/method[@name='onCreateChild' and count(parameter)=0]"
		[Register ("onCreateChild", "()[Lcom/github/talravan/android/spinkit/sprite/Sprite;", "GetOnCreateChildHandler")]
		public override unsafe global::Talravan.Spinkit.Sprites.Sprite[] OnCreateChild ()
		{
			const string __id = "onCreateChild.()[Lcom/github/talravan/android/spinkit/sprite/Sprite;";
			// The Java array comes back as a local reference; GetArray takes it over and converts
			// it to a managed array of element type Sprite, and the cast gives that array its
			// static type.
			return (global::Talravan.Spinkit.Sprites.Sprite[]) JNIEnv.GetArray (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef, typeof (global::Talravan.Spinkit.Sprites.Sprite));
		}

	}
}
