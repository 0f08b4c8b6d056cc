/*
 * Binds the Java Sprite class, an abstract Drawable, to managed code so that each side can call
 * the other. Managed calls on a property or method go through the shared _members table, which
 * invokes the matching Java method by its JNI name and signature. Calls from Java into a managed
 * subclass's override come back through the static n_ callbacks. Each Register attribute names a
 * Get...Handler method that hands out one of these callbacks; the callback finds the managed
 * wrapper for the Java object and runs its member. SpriteInvoker stands in when a Java Sprite has
 * no known managed subclass, and it calls the abstract Java members directly.
 */
using System;
using System.Runtime.CompilerServices;
using Android.Runtime;

namespace Talravan.Spinkit.Sprites {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.github.talravan.android.spinkit.sprite']/class[@name='Sprite']"
	[global::Android.Runtime.Register ("com/github/talravan/android/spinkit/sprite/Sprite", DoNotGenerateAcw=true)]
	public abstract class Sprite : global::Android.Graphics.Drawables.Drawable {
		/// <summary>
		/// JNI handle of the Java Sprite class, looked up through _members; new hides the handle
		/// inherited from Drawable, so code in this type gets this class and not Drawable's.
		/// </summary>
		internal new static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// Returns this class's member table, so interop code in the base types resolves Sprite's
		/// Java methods and signatures rather than Drawable's.
		/// </summary>
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get {
				return _members;
			}
		}

		/// <summary>
		/// ThresholdClass and ThresholdType mark Sprite as the point where bound Java code ends;
		/// the interop layer compares them with the runtime type when it decides how to dispatch a
		/// call.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Used to wrap an existing Java object: the handle and ownership mode pass straight to the
		/// base, and no new Java instance is created.
		/// </summary>
		protected Sprite (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Shared by every member below, which look up Java methods through it by strings such as
		/// "getAlpha.()I", the method name joined to its JNI signature.
		/// </summary>
		static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/github/talravan/android/spinkit/sprite/Sprite", typeof (Sprite));

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.github.talravan.android.spinkit.sprite']/class[@name='Sprite']/constructor[@name='Sprite' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe Sprite ()
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A handle is already set when this object is being created as the peer of an existing
			// Java instance, so the constructor stops here and makes no second Java object.
			if (Handle != IntPtr.Zero)
				return;

			// Starts the Java no-argument constructor; passing GetType() lets a managed subclass
			// get its own Java class instead of the abstract Sprite, which cannot be instantiated.
			var __r = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			// The handle must be attached before FinishCreateInstance runs the constructor, so
			// these three calls must stay in this order; TransferLocalRef hands the local
			// reference over to this object.
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

		/// <summary>
		/// Created on first request and kept in a static field, so the delegate passed to JNI for
		/// getAlpha stays reachable once it exists.
		/// </summary>
		static Delegate cb_getAlpha;
#pragma warning disable 0169
		static Delegate GetGetAlphaHandler ()
		{
			if (cb_getAlpha == null)
				cb_getAlpha = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetAlpha);
			return cb_getAlpha;
		}

		/// <summary>
		/// Entry point when Java calls getAlpha on an object whose managed class overrides Alpha;
		/// DoNotTransfer wraps the caller's reference without taking ownership of it, and the
		/// managed value is returned.
		/// </summary>
		static int n_GetAlpha (IntPtr jnienv, IntPtr native__this)
		{
			global::Talravan.Spinkit.Sprites.Sprite __this = global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Sprites.Sprite> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.Alpha;
		}
#pragma warning restore 0169

		static Delegate cb_setAlpha_I;
#pragma warning disable 0169
		static Delegate GetSetAlpha_IHandler ()
		{
			if (cb_setAlpha_I == null)
				cb_setAlpha_I = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int>) n_SetAlpha_I);
			return cb_setAlpha_I;
		}

		/// <summary>
		/// Same path for setAlpha: the int from Java is assigned through the managed Alpha setter,
		/// so it reaches any override.
		/// </summary>
		static void n_SetAlpha_I (IntPtr jnienv, IntPtr native__this, int alpha)
		{
			global::Talravan.Spinkit.Sprites.Sprite __this = global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Sprites.Sprite> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.Alpha = alpha;
		}
#pragma warning restore 0169

		/// <summary>
		/// Overrides Drawable.Alpha by calling the Java getter and setter; for a managed subclass
		/// the virtual invoke calls Sprite's Java method non-virtually, so an override that calls
		/// base.Alpha reaches the Java body instead of looping back into itself.
		/// </summary>
		public override unsafe int Alpha {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.github.talravan.android.spinkit.sprite']/class[@name='Sprite']/method[@name='getAlpha' and count(parameter)=0]"
			[Register ("getAlpha", "()I", "GetGetAlphaHandler")]
			get {
				const string __id = "getAlpha.()I";
				return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
			}
			// Metadata.xml XPath method reference: path="/api/package[@name='com.github.talravan.android.spinkit.sprite']/class[@name='Sprite']/method[@name='setAlpha' and count(parameter)=1 and parameter[1][@type='int']]"
			[Register ("setAlpha", "(I)V", "GetSetAlpha_IHandler")]
			set {
				const string __id = "setAlpha.(I)V";
				// One argument slot on the stack, which holds the value only for this call; the
				// stack allocation is why the setter is unsafe.
				global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
				__args [0] = new JniArgumentValue (value);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			}
		}

		static Delegate cb_getAnimationDelay;
#pragma warning disable 0169
		static Delegate GetGetAnimationDelayHandler ()
		{
			if (cb_getAnimationDelay == null)
				cb_getAnimationDelay = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetAnimationDelay);
			return cb_getAnimationDelay;
		}

		static int n_GetAnimationDelay (IntPtr jnienv, IntPtr native__this)
		{
			global::Talravan.Spinkit.Sprites.Sprite __this = global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Sprites.Sprite> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.AnimationDelay;
		}
#pragma warning restore 0169

		/// <summary>
		/// Read-only here because Java's setAnimationDelay returns a Sprite rather than void, so it
		/// is bound as the SetAnimationDelay method below instead of as a property setter.
		/// </summary>
		public virtual unsafe int AnimationDelay {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.github.talravan.android.spinkit.sprite']/class[@name='Sprite']/method[@name='getAnimationDelay' and count(parameter)=0]"
			[Register ("getAnimationDelay", "()I", "GetGetAnimationDelayHandler")]
			get {
				const string __id = "getAnimationDelay.()I";
				return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
			}
		}

		static Delegate cb_setAnimationDelay_I;
#pragma warning disable 0169
		static Delegate GetSetAnimationDelay_IHandler ()
		{
			if (cb_setAnimationDelay_I == null)
				cb_setAnimationDelay_I = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int, IntPtr>) n_SetAnimationDelay_I);
			return cb_setAnimationDelay_I;
		}

		/// <summary>
		/// Java receives the result as a new local reference made from the Sprite that the managed
		/// override returns.
		/// </summary>
		static IntPtr n_SetAnimationDelay_I (IntPtr jnienv, IntPtr native__this, int animationDelay)
		{
			global::Talravan.Spinkit.Sprites.Sprite __this = global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Sprites.Sprite> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.SetAnimationDelay (animationDelay));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.github.talravan.android.spinkit.sprite']/class[@name='Sprite']/method[@name='setAnimationDelay' and count(parameter)=1 and parameter[1][@type='int']]"
		[Register ("setAnimationDelay", "(I)Lcom/github/talravan/android/spinkit/sprite/Sprite;", "GetSetAnimationDelay_IHandler")]
		public virtual unsafe global::Talravan.Spinkit.Sprites.Sprite SetAnimationDelay (int animationDelay)
		{
			const string __id = "setAnimationDelay.(I)Lcom/github/talravan/android/spinkit/sprite/Sprite;";
			global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
			__args [0] = new JniArgumentValue (animationDelay);
			// The signature promises a Sprite; the returned local reference is passed to
			// GetObject, which finds the existing managed wrapper for that Java object or creates
			// one, and takes ownership of the reference.
			var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
			return global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Sprites.Sprite> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		}

		static Delegate cb_getScale;
#pragma warning disable 0169
		static Delegate GetGetScaleHandler ()
		{
			if (cb_getScale == null)
				cb_getScale = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, float>) n_GetScale);
			return cb_getScale;
		}

		static float n_GetScale (IntPtr jnienv, IntPtr native__this)
		{
			global::Talravan.Spinkit.Sprites.Sprite __this = global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Sprites.Sprite> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.Scale;
		}
#pragma warning restore 0169

		static Delegate cb_setScale_F;
#pragma warning disable 0169
		static Delegate GetSetScale_FHandler ()
		{
			if (cb_setScale_F == null)
				cb_setScale_F = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, float>) n_SetScale_F);
			return cb_setScale_F;
		}

		static void n_SetScale_F (IntPtr jnienv, IntPtr native__this, float scale)
		{
			global::Talravan.Spinkit.Sprites.Sprite __this = global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Sprites.Sprite> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.Scale = scale;
		}
#pragma warning restore 0169

		public virtual unsafe float Scale {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.github.talravan.android.spinkit.sprite']/class[@name='Sprite']/method[@name='getScale' and count(parameter)=0]"
			[Register ("getScale", "()F", "GetGetScaleHandler")]
			get {
				const string __id = "getScale.()F";
				// Uses the single-precision invoke to match the F return type in the signature
				// "()F".
				return _members.InstanceMethods.InvokeVirtualSingleMethod (__id, this, null);
			}
			// Metadata.xml XPath method reference: path="/api/package[@name='com.github.talravan.android.spinkit.sprite']/class[@name='Sprite']/method[@name='setScale' and count(parameter)=1 and parameter[1][@type='float']]"
			[Register ("setScale", "(F)V", "GetSetScale_FHandler")]
			set {
				const string __id = "setScale.(F)V";
				global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
				__args [0] = new JniArgumentValue (value);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			}
		}

		static Delegate cb_getColor;
#pragma warning disable 0169
		static Delegate GetGetColorHandler ()
		{
			if (cb_getColor == null)
				cb_getColor = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetColor);
			return cb_getColor;
		}

		static int n_GetColor (IntPtr jnienv, IntPtr native__this)
		{
			global::Talravan.Spinkit.Sprites.Sprite __this = global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Sprites.Sprite> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.Color;
		}
#pragma warning restore 0169

		static Delegate cb_setColor_I;
#pragma warning disable 0169
		static Delegate GetSetColor_IHandler ()
		{
			if (cb_setColor_I == null)
				cb_setColor_I = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int>) n_SetColor_I);
			return cb_setColor_I;
		}

		static void n_SetColor_I (IntPtr jnienv, IntPtr native__this, int color)
		{
			global::Talravan.Spinkit.Sprites.Sprite __this = global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Sprites.Sprite> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.Color = color;
		}
#pragma warning restore 0169

		/// <summary>
		/// Abstract on both sides: a managed subclass supplies the color, and Java reaches it
		/// through n_GetColor and n_SetColor_I, while SpriteInvoker supplies a version that calls
		/// Java.
		/// </summary>
		public abstract int Color {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.github.talravan.android.spinkit.sprite']/class[@name='Sprite']/method[@name='getColor' and count(parameter)=0]"
			[Register ("getColor", "()I", "GetGetColorHandler")] get;
			// Metadata.xml XPath method reference: path="/api/package[@name='com.github.talravan.android.spinkit.sprite']/class[@name='Sprite']/method[@name='setColor' and count(parameter)=1 and parameter[1][@type='int']]"
			[Register ("setColor", "(I)V", "GetSetColor_IHandler")] set;
		}

		static Delegate cb_drawSelf_Landroid_graphics_Canvas_;
#pragma warning disable 0169
		static Delegate GetDrawSelf_Landroid_graphics_Canvas_Handler ()
		{
			if (cb_drawSelf_Landroid_graphics_Canvas_ == null)
				cb_drawSelf_Landroid_graphics_Canvas_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_DrawSelf_Landroid_graphics_Canvas_);
			return cb_drawSelf_Landroid_graphics_Canvas_;
		}

		/// <summary>
		/// Java's drawSelf call lands here for a managed subclass; both the sprite and the canvas
		/// are wrapped without taking ownership of Java's references before DrawSelf runs.
		/// </summary>
		static void n_DrawSelf_Landroid_graphics_Canvas_ (IntPtr jnienv, IntPtr native__this, IntPtr native_canvas)
		{
			global::Talravan.Spinkit.Sprites.Sprite __this = global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Sprites.Sprite> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.Graphics.Canvas canvas = global::Java.Lang.Object.GetObject<global::Android.Graphics.Canvas> (native_canvas, JniHandleOwnership.DoNotTransfer);
			__this.DrawSelf (canvas);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.github.talravan.android.spinkit.sprite']/class[@name='Sprite']/method[@name='drawSelf' and count(parameter)=1 and parameter[1][@type='android.graphics.Canvas']]"
		[Register ("drawSelf", "(Landroid/graphics/Canvas;)V", "GetDrawSelf_Landroid_graphics_Canvas_Handler")]
		protected abstract void DrawSelf (global::Android.Graphics.Canvas canvas);

		static Delegate cb_onCreateAnimation;
#pragma warning disable 0169
		static Delegate GetOnCreateAnimationHandler ()
		{
			if (cb_onCreateAnimation == null)
				cb_onCreateAnimation = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_OnCreateAnimation);
			return cb_onCreateAnimation;
		}

		/// <summary>
		/// Hands the managed subclass's ValueAnimator back to Java as a new local reference.
		/// </summary>
		static IntPtr n_OnCreateAnimation (IntPtr jnienv, IntPtr native__this)
		{
			global::Talravan.Spinkit.Sprites.Sprite __this = global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Sprites.Sprite> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.OnCreateAnimation ());
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.github.talravan.android.spinkit.sprite']/class[@name='Sprite']/method[@name='onCreateAnimation' and count(parameter)=0]"
		[Register ("onCreateAnimation", "()Landroid/animation/ValueAnimator;", "GetOnCreateAnimationHandler")]
		public abstract global::Android.Animation.ValueAnimator OnCreateAnimation ();

	}

	[global::Android.Runtime.Register ("com/github/talravan/android/spinkit/sprite/Sprite", DoNotGenerateAcw=true)]
	internal partial class SpriteInvoker : Sprite {

		/// <summary>
		/// SpriteInvoker is the concrete type used to wrap a Java Sprite whose managed subclass is
		/// not known, since the abstract Sprite cannot be created; this constructor only wraps the
		/// given handle.
		/// </summary>
		public SpriteInvoker (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer) {}

		/// <summary>
		/// Keyed to SpriteInvoker, so ThresholdType below reports the invoker type and not Sprite.
		/// </summary>
		static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/github/talravan/android/spinkit/sprite/Sprite", typeof (SpriteInvoker));

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		public override unsafe int Color {
			[Register ("getColor", "()I", "GetGetColorHandler")]
			get {
				const string __id = "getColor.()I";
				// Calls getColor on the Java object with an ordinary virtual dispatch, with no
				// non-virtual path, because Sprite declares the method without a body.
				return _members.InstanceMethods.InvokeAbstractInt32Method (__id, this, null);
			}
			[Register ("setColor", "(I)V", "GetSetColor_IHandler")]
			set {
				const string __id = "setColor.(I)V";
				global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
				__args [0] = new JniArgumentValue (value);
				_members.InstanceMethods.InvokeAbstractVoidMethod (__id, this, __args);
			}
		}

		[Register ("drawSelf", "(Landroid/graphics/Canvas;)V", "GetDrawSelf_Landroid_graphics_Canvas_Handler")]
		protected override unsafe void DrawSelf (global::Android.Graphics.Canvas canvas)
		{
			const string __id = "drawSelf.(Landroid/graphics/Canvas;)V";
			global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
			// A null canvas goes to Java as a null reference; otherwise the wrapper's JNI handle
			// is passed.
			__args [0] = new JniArgumentValue ((canvas == null) ? IntPtr.Zero : ((global::Java.Lang.Object) canvas).Handle);
			_members.InstanceMethods.InvokeAbstractVoidMethod (__id, this, __args);
			// Keeps the canvas wrapper from being collected until Java returns, so its handle
			// stays valid for the whole call.
			GC.KeepAlive (canvas);
		}

		[Register ("onCreateAnimation", "()Landroid/animation/ValueAnimator;", "GetOnCreateAnimationHandler")]
		public override unsafe global::Android.Animation.ValueAnimator OnCreateAnimation ()
		{
			const string __id = "onCreateAnimation.()Landroid/animation/ValueAnimator;";
			var __rm = _members.InstanceMethods.InvokeAbstractObjectMethod (__id, this, null);
			// TransferLocalRef lets the wrapper own and release the local reference that Java
			// returned.
			return global::Java.Lang.Object.GetObject<global::Android.Animation.ValueAnimator> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		}
	}
}
