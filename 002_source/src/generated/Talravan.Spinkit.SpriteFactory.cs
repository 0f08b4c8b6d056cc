/*
 * Wraps the Java SpriteFactory class so managed code can ask it for a Sprite matching a Style
 * value. The static Create method sends the Style's handle through JNI to the static create method
 * and wraps the returned reference as a managed Sprite.
 */
using System;
using System.Runtime.CompilerServices;
using Android.Runtime;

namespace Talravan.Spinkit {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.github.talravan.android.spinkit']/class[@name='SpriteFactory']"
	[global::Android.Runtime.Register ("com/github/talravan/android/spinkit/SpriteFactory", DoNotGenerateAcw=true)]
	public class SpriteFactory : global::Java.Lang.Object {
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
		/// Wraps an existing Java reference rather than creating a new object.
		/// </summary>
		protected SpriteFactory (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/github/talravan/android/spinkit/SpriteFactory", typeof (SpriteFactory));




		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.github.talravan.android.spinkit']/class[@name='SpriteFactory']/constructor[@name='SpriteFactory' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe SpriteFactory ()
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Skips creation when a handle is already attached. Otherwise it runs the
			// empty-argument ()V constructor in the Start, SetHandle, Finish order, passing null
			// for the argument list.
			if (Handle != IntPtr.Zero)
				return;

			var __r = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.github.talravan.android.spinkit']/class[@name='SpriteFactory']/method[@name='create' and count(parameter)=1 and parameter[1][@type='com.github.talravan.android.spinkit.Style']]"
		[Register ("create", "(Lcom/github/talravan/android/spinkit/Style;)Lcom/github/talravan/android/spinkit/sprite/Sprite;", "")]
		public static unsafe global::Talravan.Spinkit.Sprites.Sprite Create (global::Talravan.Spinkit.Style style)
		{
			const string __id = "create.(Lcom/github/talravan/android/spinkit/Style;)Lcom/github/talravan/android/spinkit/sprite/Sprite;";

			global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
			// A null style is sent as a zero handle, which Java receives as null.
			__args [0] = new JniArgumentValue ((style == null) ? IntPtr.Zero : ((global::Java.Lang.Object) style).Handle);
			var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
			// TransferLocalRef makes the wrapper take over the local reference returned by the
			// static call.
			var __r = global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Sprites.Sprite> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			// Runs after the result is wrapped, so style stays reachable for the whole native
			// call.
			GC.KeepAlive (style);
			return __r;
		}

	}
}
