/*
 * Exposes the abstract Java ShapeSprite to C#, with its colour, used-colour and drawSelf members.
 * Each bound member works in two directions. The C# body calls the Java method through _members,
 * and a static n_ method, reached through the handler named in its Register attribute, lets Java
 * call back into a managed override. The internal invoker wraps Java objects of this abstract
 * class and forwards OnCreateAnimation to them.
 */
using System;
using System.Runtime.CompilerServices;
using Android.Runtime;

namespace Talravan.Spinkit.Sprites {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.github.talravan.android.spinkit.sprite']/class[@name='ShapeSprite']"
	[global::Android.Runtime.Register ("com/github/talravan/android/spinkit/sprite/ShapeSprite", DoNotGenerateAcw=true)]
	public abstract class ShapeSprite : global::Talravan.Spinkit.Sprites.Sprite {
		/// <summary>
		/// new hides the inherited class_ref, so this class reports its own Java class handle.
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

		/// <summary>
		/// ThresholdClass and ThresholdType return this class's Java handle and managed type, which
		/// the runtime uses to tell this class apart from managed subclasses.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		protected ShapeSprite (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/github/talravan/android/spinkit/sprite/ShapeSprite", typeof (ShapeSprite));

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.github.talravan.android.spinkit.sprite']/class[@name='ShapeSprite']/constructor[@name='ShapeSprite' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe ShapeSprite ()
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (Handle != IntPtr.Zero)
				return;

			// Using GetType() means a C# subclass gets a Java object of its own registered class.
			// SetHandle between the start and finish steps ties that object to this peer before
			// the finish step completes it.
			var __r = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

		/// <summary>
		/// Delegates for Java-to-C# calls are created on the first handler request and kept in
		/// these static fields.
		/// </summary>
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
			// DoNotTransfer: the reference belongs to the Java caller, so the peer lookup must not
			// free it.
			global::Talravan.Spinkit.Sprites.ShapeSprite __this = global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Sprites.ShapeSprite> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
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
			global::Talravan.Spinkit.Sprites.ShapeSprite __this = global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Sprites.ShapeSprite> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.Color = color;
		}
#pragma warning restore 0169

		/// <summary>
		/// Overrides the base Color: the getter calls Java getColor, and the setter passes the int
		/// to setColor.
		/// </summary>
		public override unsafe int Color {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.github.talravan.android.spinkit.sprite']/class[@name='ShapeSprite']/method[@name='getColor' and count(parameter)=0]"
			[Register ("getColor", "()I", "GetGetColorHandler")]
			get {
				const string __id = "getColor.()I";
				return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
			}
			// Metadata.xml XPath method reference: path="/api/package[@name='com.github.talravan.android.spinkit.sprite']/class[@name='ShapeSprite']/method[@name='setColor' and count(parameter)=1 and parameter[1][@type='int']]"
			[Register ("setColor", "(I)V", "GetSetColor_IHandler")]
			set {
				const string __id = "setColor.(I)V";
				// One argument slot on the stack, valid until this setter returns, which covers
				// the synchronous call.
				global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
				__args [0] = new JniArgumentValue (value);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			}
		}

		static Delegate cb_getUseColor;
#pragma warning disable 0169
		static Delegate GetGetUseColorHandler ()
		{
			if (cb_getUseColor == null)
				cb_getUseColor = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetUseColor);
			return cb_getUseColor;
		}

		static int n_GetUseColor (IntPtr jnienv, IntPtr native__this)
		{
			global::Talravan.Spinkit.Sprites.ShapeSprite __this = global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Sprites.ShapeSprite> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.UseColor;
		}
#pragma warning restore 0169

		/// <summary>
		/// Read-only from C#: only getUseColor is bound, so there is no setter to override.
		/// </summary>
		public virtual unsafe int UseColor {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.github.talravan.android.spinkit.sprite']/class[@name='ShapeSprite']/method[@name='getUseColor' and count(parameter)=0]"
			[Register ("getUseColor", "()I", "GetGetUseColorHandler")]
			get {
				const string __id = "getUseColor.()I";
				return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
			}
		}

		static Delegate cb_drawSelf_Landroid_graphics_Canvas_;
#pragma warning disable 0169
		static Delegate GetDrawSelf_Landroid_graphics_Canvas_Handler ()
		{
			if (cb_drawSelf_Landroid_graphics_Canvas_ == null)
				cb_drawSelf_Landroid_graphics_Canvas_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_DrawSelf_Landroid_graphics_Canvas_);
			return cb_drawSelf_Landroid_graphics_Canvas_;
		}

		static void n_DrawSelf_Landroid_graphics_Canvas_ (IntPtr jnienv, IntPtr native__this, IntPtr native_canvas)
		{
			global::Talravan.Spinkit.Sprites.ShapeSprite __this = global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Sprites.ShapeSprite> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The canvas reference also stays with the Java caller, so it is wrapped without
			// taking ownership.
			global::Android.Graphics.Canvas canvas = global::Java.Lang.Object.GetObject<global::Android.Graphics.Canvas> (native_canvas, JniHandleOwnership.DoNotTransfer);
			__this.DrawSelf (canvas);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.github.talravan.android.spinkit.sprite']/class[@name='ShapeSprite']/method[@name='drawSelf' and count(parameter)=1 and parameter[1][@type='android.graphics.Canvas']]"
		[Register ("drawSelf", "(Landroid/graphics/Canvas;)V", "GetDrawSelf_Landroid_graphics_Canvas_Handler")]
		protected override unsafe void DrawSelf (global::Android.Graphics.Canvas canvas)
		{
			const string __id = "drawSelf.(Landroid/graphics/Canvas;)V";
			global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
			// A null canvas is sent as a zero handle, which Java sees as null.
			__args [0] = new JniArgumentValue ((canvas == null) ? IntPtr.Zero : ((global::Java.Lang.Object) canvas).Handle);
			// When this peer is a managed subclass, the call is made non-virtually, so an override
			// that calls base reaches Java's drawSelf rather than itself.
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			// Keeps the canvas wrapper reachable until the Java call returns, so its handle cannot
			// be released while Java uses it.
			GC.KeepAlive (canvas);
		}

	}

	[global::Android.Runtime.Register ("com/github/talravan/android/spinkit/sprite/ShapeSprite", DoNotGenerateAcw=true)]
	internal partial class ShapeSpriteInvoker : ShapeSprite {

		/// <summary>
		/// Gives the runtime a concrete type to create when it wraps a Java ShapeSprite, since
		/// ShapeSprite itself is abstract.
		/// </summary>
		public ShapeSpriteInvoker (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer) {}

		static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/github/talravan/android/spinkit/sprite/ShapeSprite", typeof (ShapeSpriteInvoker));

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// InvokeAbstractObjectMethod dispatches to the Java object's own onCreateAnimation, and
		/// the wrapper takes over the returned local reference and releases it.
		/// </summary>
		[Register ("onCreateAnimation", "()Landroid/animation/ValueAnimator;", "GetOnCreateAnimationHandler")]
		public override unsafe global::Android.Animation.ValueAnimator OnCreateAnimation ()
		{
			const string __id = "onCreateAnimation.()Landroid/animation/ValueAnimator;";
			var __rm = _members.InstanceMethods.InvokeAbstractObjectMethod (__id, this, null);
			return global::Java.Lang.Object.GetObject<global::Android.Animation.ValueAnimator> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		}
	}
}
