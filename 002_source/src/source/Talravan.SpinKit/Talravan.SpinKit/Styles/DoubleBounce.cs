/*
 * Wraps a Java class as a .NET type so managed code can construct it and call its onCreateChild
 * method through JNI. The public constructor creates the Java object unless a handle is already
 * set. OnCreateChild calls the Java method and copies the returned array into managed Sprite
 * objects. In the other direction, n_OnCreateChild lets Java reach a managed override. The static
 * _members table supplies the class lookups for both the constructor and OnCreateChild.
 */
using System;
using Android.Runtime;
using Java.Interop;
using Talravan.Spinkit.Sprites;

namespace Talravan.Spinkit.Styles
{
	[global::Android.Runtime.Register ("com/github/talravan/android/spinkit/style/DoubleBounce", DoNotGenerateAcw=true)]
	public class DoubleBounce : global::Talravan.Spinkit.Sprites.SpriteContainer {
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/github/talravan/android/spinkit/style/DoubleBounce", typeof (DoubleBounce));
		internal static new IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		protected DoubleBounce (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		[Register (".ctor", "()V", "")]
		public unsafe DoubleBounce () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A handle that is already set means the Java object exists, so returning here avoids
			// creating a second one.
			if (Handle != IntPtr.Zero)
				return;

			var __o = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			SetHandle (__o.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}
		static Delegate cb_onCreateChild;
#pragma warning disable 0169
		static Delegate GetOnCreateChildHandler ()
		{
			// The delegate is built on the first request and cached, so every later call returns
			// the same delegate.
			if (cb_onCreateChild == null)
				cb_onCreateChild = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_OnCreateChild);
			return cb_onCreateChild;
		}

		static IntPtr n_OnCreateChild (IntPtr jnienv, IntPtr native__this)
		{
			// Looks up the managed wrapper without taking ownership of the Java reference, so any
			// managed override of OnCreateChild runs, then copies its result into a new Java
			// array.
			return JNIEnv.NewArray (global::Java.Lang.Object.GetObject<DoubleBounce> (jnienv, native__this, JniHandleOwnership.DoNotTransfer).OnCreateChild ());
		}
#pragma warning restore 0169

		[global::Android.Runtime.Register ("onCreateChild", "()[Lcom/github/talravan/android/spinkit/sprite/Sprite;", "GetOnCreateChildHandler")]
		public override unsafe global::Talravan.Spinkit.Sprites.Sprite[] OnCreateChild ()
		{
			// TransferLocalRef hands the returned local reference to the conversion, which
			// releases it after copying the elements.
			return (global::Talravan.Spinkit.Sprites.Sprite[]) JNIEnv.GetArray (_members.InstanceMethods.InvokeVirtualObjectMethod ("onCreateChild.()[Lcom/github/talravan/android/spinkit/sprite/Sprite;", this, null).Handle, JniHandleOwnership.TransferLocalRef, typeof (global::Talravan.Spinkit.Sprites.Sprite));
		}
	}
}
