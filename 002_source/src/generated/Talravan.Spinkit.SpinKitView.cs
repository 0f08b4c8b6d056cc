/*
 * Wraps the Java SpinKitView, a ProgressBar subclass, so managed code can create it and call
 * setColor and setIndeterminateDrawable through JNI. All calls go through the static _members
 * table, which holds the Java class and resolves members by name-plus-signature strings. Each
 * public constructor creates the Java object only when no handle is attached yet, then binds the
 * returned reference to the wrapper. Each method also has two static helpers: a cached delegate
 * factory named in its Register attribute, and an n_ callback. The callback finds the managed
 * wrapper for a Java this and calls the virtual method, so a managed override runs when Java calls
 * in.
 */
using System;
using System.Runtime.CompilerServices;
using Android.Runtime;

namespace Talravan.Spinkit {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.github.talravan.android.spinkit']/class[@name='SpinKitView']"
	[global::Android.Runtime.Register ("com/github/talravan/android/spinkit/SpinKitView", DoNotGenerateAcw=true)]
	public class SpinKitView : global::Android.Widget.ProgressBar {
		/// <summary>
		/// Raw JNI handle of the Java SpinKitView class, read from _members; new hides the
		/// ProgressBar member of the same name.
		/// </summary>
		internal new static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// Overriding this gives every instance the SpinKitView member table rather than the one
		/// belonging to ProgressBar.
		/// </summary>
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get {
				return _members;
			}
		}

		/// <summary>
		/// Both threshold members come from _members, so they always name SpinKitView itself, even
		/// when the instance is a managed subclass.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps a Java reference that already exists instead of creating one; transfer states
		/// whether the wrapper takes ownership of that handle.
		/// </summary>
		protected SpinKitView (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Static and shared by all instances; the constructors and methods below look up members
		/// in it by their name.signature strings.
		/// </summary>
		static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/github/talravan/android/spinkit/SpinKitView", typeof (SpinKitView));




		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.github.talravan.android.spinkit']/class[@name='SpinKitView']/constructor[@name='SpinKitView' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
		[Register (".ctor", "(Landroid/content/Context;)V", "")]
		public unsafe SpinKitView (global::Android.Content.Context context)
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A non-zero handle means a Java object is already attached, and creating another
			// would give one wrapper two Java peers. The base call passes IntPtr.Zero, so a plain
			// construction reaches the code below.
			if (Handle != IntPtr.Zero)
				return;

			global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
			// A null context is sent as a zero handle, which Java receives as null.
			__args [0] = new JniArgumentValue ((context == null) ? IntPtr.Zero : ((global::Java.Lang.Object) context).Handle);
			// GetType() passes the runtime type, so a managed subclass is reported rather than
			// SpinKitView. The three steps keep this order: StartCreateInstance yields the new
			// reference, SetHandle binds it and takes over the local reference, and
			// FinishCreateInstance then runs with the same signature and arguments.
			var __r = _members.InstanceMethods.StartCreateInstance ("(Landroid/content/Context;)V", GetType (), __args);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("(Landroid/content/Context;)V", this, __args);
			// Keeps the managed context reachable until the native call has finished, so its
			// handle is not released while the call is in progress.
			GC.KeepAlive (context);
		}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.github.talravan.android.spinkit']/class[@name='SpinKitView']/constructor[@name='SpinKitView' and count(parameter)=2 and parameter[1][@type='android.content.Context'] and parameter[2][@type='android.util.AttributeSet']]"
		[Register (".ctor", "(Landroid/content/Context;Landroid/util/AttributeSet;)V", "")]
		public unsafe SpinKitView (global::Android.Content.Context context, global::Android.Util.IAttributeSet attrs)
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Uses the same construction sequence as the one-argument constructor. The signature
			// string must match the argument count and types exactly, here a Context followed by
			// an AttributeSet.
			if (Handle != IntPtr.Zero)
				return;

			global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [2];
			__args [0] = new JniArgumentValue ((context == null) ? IntPtr.Zero : ((global::Java.Lang.Object) context).Handle);
			__args [1] = new JniArgumentValue ((attrs == null) ? IntPtr.Zero : ((global::Java.Lang.Object) attrs).Handle);
			var __r = _members.InstanceMethods.StartCreateInstance ("(Landroid/content/Context;Landroid/util/AttributeSet;)V", GetType (), __args);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("(Landroid/content/Context;Landroid/util/AttributeSet;)V", this, __args);
			GC.KeepAlive (context);
			GC.KeepAlive (attrs);
		}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.github.talravan.android.spinkit']/class[@name='SpinKitView']/constructor[@name='SpinKitView' and count(parameter)=3 and parameter[1][@type='android.content.Context'] and parameter[2][@type='android.util.AttributeSet'] and parameter[3][@type='int']]"
		[Register (".ctor", "(Landroid/content/Context;Landroid/util/AttributeSet;I)V", "")]
		public unsafe SpinKitView (global::Android.Content.Context context, global::Android.Util.IAttributeSet attrs, int defStyleAttr)
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (Handle != IntPtr.Zero)
				return;

			global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [3];
			__args [0] = new JniArgumentValue ((context == null) ? IntPtr.Zero : ((global::Java.Lang.Object) context).Handle);
			__args [1] = new JniArgumentValue ((attrs == null) ? IntPtr.Zero : ((global::Java.Lang.Object) attrs).Handle);
			__args [2] = new JniArgumentValue (defStyleAttr);
			var __r = _members.InstanceMethods.StartCreateInstance ("(Landroid/content/Context;Landroid/util/AttributeSet;I)V", GetType (), __args);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("(Landroid/content/Context;Landroid/util/AttributeSet;I)V", this, __args);
			// Only the reference arguments need GC.KeepAlive; defStyleAttr is passed by value.
			GC.KeepAlive (context);
			GC.KeepAlive (attrs);
		}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.github.talravan.android.spinkit']/class[@name='SpinKitView']/constructor[@name='SpinKitView' and count(parameter)=4 and parameter[1][@type='android.content.Context'] and parameter[2][@type='android.util.AttributeSet'] and parameter[3][@type='int'] and parameter[4][@type='int']]"
		[Register (".ctor", "(Landroid/content/Context;Landroid/util/AttributeSet;II)V", "")]
		public unsafe SpinKitView (global::Android.Content.Context context, global::Android.Util.IAttributeSet attrs, int defStyleAttr, int defStyleRes)
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (Handle != IntPtr.Zero)
				return;

			global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [4];
			__args [0] = new JniArgumentValue ((context == null) ? IntPtr.Zero : ((global::Java.Lang.Object) context).Handle);
			__args [1] = new JniArgumentValue ((attrs == null) ? IntPtr.Zero : ((global::Java.Lang.Object) attrs).Handle);
			__args [2] = new JniArgumentValue (defStyleAttr);
			// With four arguments the signature ends in II, matching defStyleAttr and defStyleRes
			// in that order.
			__args [3] = new JniArgumentValue (defStyleRes);
			var __r = _members.InstanceMethods.StartCreateInstance ("(Landroid/content/Context;Landroid/util/AttributeSet;II)V", GetType (), __args);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("(Landroid/content/Context;Landroid/util/AttributeSet;II)V", this, __args);
			GC.KeepAlive (context);
			GC.KeepAlive (attrs);
		}
		/// <summary>
		/// Cached callback delegate, created on the first request and reused afterwards.
		/// </summary>
		static Delegate cb_setColor_I;
#pragma warning disable 0169
		/// <summary>
		/// The string in SetColor's Register attribute is the only reference to this method, which
		/// is why the unused-member warning is switched off around it.
		/// </summary>
		static Delegate GetSetColor_IHandler ()
		{
			if (cb_setColor_I == null)
				cb_setColor_I = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int>) n_SetColor_I);
			return cb_setColor_I;
		}

		/// <summary>
		/// DoNotTransfer leaves the incoming this reference owned by the caller. Because SetColor
		/// is virtual, a managed subclass override runs here.
		/// </summary>
		static void n_SetColor_I (IntPtr jnienv, IntPtr native__this, int color)
		{
			global::Talravan.Spinkit.SpinKitView __this = global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.SpinKitView> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.SetColor (color);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.github.talravan.android.spinkit']/class[@name='SpinKitView']/method[@name='setColor' and count(parameter)=1 and parameter[1][@type='int']]"
		[Register ("setColor", "(I)V", "GetSetColor_IHandler")]
		public virtual unsafe void SetColor (int color)
		{
			// The id joins the Java method name and its JNI signature with a dot; (I)V means one
			// int argument and no return value.
			const string __id = "setColor.(I)V";

			global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
			__args [0] = new JniArgumentValue (color);
			// A virtual invocation, so an override of setColor on the Java side takes effect.
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
		}
		/// <summary>
		/// Cached delegate for the setIndeterminateDrawable callback, built once by the handler
		/// below.
		/// </summary>
		static Delegate cb_setIndeterminateDrawable_Lcom_github_talravan_android_spinkit_sprite_Sprite_;
#pragma warning disable 0169
		static Delegate GetSetIndeterminateDrawable_Lcom_github_talravan_android_spinkit_sprite_Sprite_Handler ()
		{
			if (cb_setIndeterminateDrawable_Lcom_github_talravan_android_spinkit_sprite_Sprite_ == null)
				cb_setIndeterminateDrawable_Lcom_github_talravan_android_spinkit_sprite_Sprite_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetIndeterminateDrawable_Lcom_github_talravan_android_spinkit_sprite_Sprite_);
			return cb_setIndeterminateDrawable_Lcom_github_talravan_android_spinkit_sprite_Sprite_;
		}

		static void n_SetIndeterminateDrawable_Lcom_github_talravan_android_spinkit_sprite_Sprite_ (IntPtr jnienv, IntPtr native__this, IntPtr native_d)
		{
			global::Talravan.Spinkit.SpinKitView __this = global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.SpinKitView> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The Sprite argument is wrapped without taking ownership, just like this.
			global::Talravan.Spinkit.Sprites.Sprite d = global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Sprites.Sprite> (native_d, JniHandleOwnership.DoNotTransfer);
			__this.SetIndeterminateDrawable (d);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.github.talravan.android.spinkit']/class[@name='SpinKitView']/method[@name='setIndeterminateDrawable' and count(parameter)=1 and parameter[1][@type='com.github.talravan.android.spinkit.sprite.Sprite']]"
		[Register ("setIndeterminateDrawable", "(Lcom/github/talravan/android/spinkit/sprite/Sprite;)V", "GetSetIndeterminateDrawable_Lcom_github_talravan_android_spinkit_sprite_Sprite_Handler")]
		public virtual unsafe void SetIndeterminateDrawable (global::Talravan.Spinkit.Sprites.Sprite d)
		{
			const string __id = "setIndeterminateDrawable.(Lcom/github/talravan/android/spinkit/sprite/Sprite;)V";

			global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
			// A null sprite is sent as a zero handle, which Java receives as null.
			__args [0] = new JniArgumentValue ((d == null) ? IntPtr.Zero : ((global::Java.Lang.Object) d).Handle);
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			// Keeps d alive until after the call, so its handle stays valid while Java runs.
			GC.KeepAlive (d);
		}

	}
}
