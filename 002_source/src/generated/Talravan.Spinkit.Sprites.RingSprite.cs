/*
 * Exposes the concrete Java RingSprite, a ShapeSprite, to C#. C# calls to OnCreateAnimation go to
 * Java through _members. When Java calls onCreateAnimation on an instance with a managed override,
 * the runtime uses GetOnCreateAnimationHandler, named in the Register attribute, whose delegate
 * runs n_OnCreateAnimation and so reaches the override.
 */
using System;
using System.Runtime.CompilerServices;
using Android.Runtime;

namespace Talravan.Spinkit.Sprites {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.github.talravan.android.spinkit.sprite']/class[@name='RingSprite']"
	[global::Android.Runtime.Register ("com/github/talravan/android/spinkit/sprite/RingSprite", DoNotGenerateAcw=true)]
	public class RingSprite : global::Talravan.Spinkit.Sprites.ShapeSprite {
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
		/// Wraps an existing Java RingSprite instead of creating one.
		/// </summary>
		protected RingSprite (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/github/talravan/android/spinkit/sprite/RingSprite", typeof (RingSprite));

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.github.talravan.android.spinkit.sprite']/class[@name='RingSprite']/constructor[@name='RingSprite' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe RingSprite ()
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Creation runs only when no handle exists and makes a Java object of the class
			// registered for GetType().
			if (Handle != IntPtr.Zero)
				return;

			var __r = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

		/// <summary>
		/// Built once on first request and reused afterwards.
		/// </summary>
		static Delegate cb_onCreateAnimation;
#pragma warning disable 0169
		static Delegate GetOnCreateAnimationHandler ()
		{
			if (cb_onCreateAnimation == null)
				cb_onCreateAnimation = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_OnCreateAnimation);
			return cb_onCreateAnimation;
		}

		/// <summary>
		/// Looks up the managed peer without taking ownership of the caller's reference, calls the
		/// virtual OnCreateAnimation, and returns the result to Java as a new local reference.
		/// </summary>
		static IntPtr n_OnCreateAnimation (IntPtr jnienv, IntPtr native__this)
		{
			global::Talravan.Spinkit.Sprites.RingSprite __this = global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Sprites.RingSprite> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.OnCreateAnimation ());
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.github.talravan.android.spinkit.sprite']/class[@name='RingSprite']/method[@name='onCreateAnimation' and count(parameter)=0]"
		[Register ("onCreateAnimation", "()Landroid/animation/ValueAnimator;", "GetOnCreateAnimationHandler")]
		public override unsafe global::Android.Animation.ValueAnimator OnCreateAnimation ()
		{
			const string __id = "onCreateAnimation.()Landroid/animation/ValueAnimator;";
			// When this peer's type is a managed subclass, the Java method is called
			// non-virtually, so an override that calls base reaches Java's implementation instead
			// of itself.
			var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
			// TransferLocalRef gives the local reference to the returned wrapper, which releases
			// it.
			return global::Java.Lang.Object.GetObject<global::Android.Animation.ValueAnimator> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		}

	}
}
