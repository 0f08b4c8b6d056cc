/*
 * Exposes an abstract Java sprite container class to C# so managed code can call it and subclass
 * it. Each Java method gets a managed wrapper that calls into Java through JNI using the shared
 * _members table. Each also gets a static n_ callback and a lazily cached delegate, which Java
 * uses to call back into managed overrides. The Register attributes link every member to its Java
 * name, its JNI signature and the handler method that builds its callback delegate.
 * SpriteContainerInvoker is a concrete subclass that can wrap Java instances of the abstract class
 * and forwards OnCreateChild to Java. Sprite arrays cross the boundary as JNI arrays, and their
 * elements are copied back after each call.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Talravan.Spinkit.Sprites {

	/// <java-name>com/github/talravan/android/spinkit/sprite/SpriteContainer</java-name>
	[global::Android.Runtime.Register ("com/github/talravan/android/spinkit/sprite/SpriteContainer", DoNotGenerateAcw=true)]
	public abstract class SpriteContainer : global::Talravan.Spinkit.Sprites.Sprite {
		/// <summary>
		/// Binds the Java class name to this managed type; every wrapper below looks up its Java
		/// method here by a name-plus-signature key, so those keys must match the Java class
		/// exactly.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/github/talravan/android/spinkit/sprite/SpriteContainer", typeof (SpriteContainer));

		/// <summary>
		/// Raw JNI handle of the Java class, read from _members; the new modifier hides the
		/// inherited member of the same name.
		/// </summary>
		internal static new IntPtr class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		/// <summary>
		/// Returning this type's table makes the Invoke helpers resolve methods against this Java
		/// class rather than the base Sprite class.
		/// </summary>
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// The Java class handle and, below, the managed type mark where this wrapper's bindings
		/// begin within the class hierarchy.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an existing Java object; transfer says whether this instance takes over the given
		/// reference or leaves it with the caller.
		/// </summary>
		protected SpriteContainer (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		/// <summary>
		/// A zero handle is passed to the base, so no Java object exists until the body creates
		/// one.
		/// </summary>
		[global::Android.Runtime.Register (".ctor", "()V", "")]
		public unsafe SpriteContainer () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			const string __id = "()V";

			// A derived constructor may already have bound a Java object; returning here avoids
			// creating a second one.
			if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
				return;

			try {
				// Creation uses the runtime type from GetType, so a managed subclass is created as
				// its own Java peer rather than as the abstract class.
				var __r = _members.InstanceMethods.StartCreateInstance (__id, ((object) this).GetType (), null);
				// The new local reference is taken over before FinishCreateInstance runs, so the
				// instance already owns its handle when the "()V" constructor completes.
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance (__id, this, null);
			} finally {
			}
		}

		/// <summary>
		/// Holds the callback delegate once the handler below has created it; later registrations
		/// reuse the same delegate.
		/// </summary>
		static Delegate? cb_getChildCount;
#pragma warning disable 0169
		/// <summary>
		/// Reached only by name through the Register attribute on ChildCount, which is why the
		/// unused-member warning is suppressed around it.
		/// </summary>
		static Delegate GetGetChildCountHandler ()
		{
			if (cb_getChildCount == null)
				cb_getChildCount = JNINativeWrapper.CreateDelegate (new Func<IntPtr, IntPtr, int> (n_GetChildCount));
			return cb_getChildCount;
		}

		/// <summary>
		/// Entry point when Java calls getChildCount on an object that has a managed peer; the
		/// lookup does not take ownership of native__this, and reading ChildCount lets a managed
		/// override answer.
		/// </summary>
		static int n_GetChildCount (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Sprites.SpriteContainer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.ChildCount;
		}
#pragma warning restore 0169

		/// <java-name>
		/// getChildCount
		/// </java-name>
		public virtual unsafe int ChildCount {
			[global::Android.Runtime.Register ("getChildCount", "()I", "GetGetChildCountHandler")]
			get {
				// The key is the Java method name plus its JNI signature: no arguments, int
				// result.
				const string __id = "getChildCount.()I";
				
				try {
					// The call dispatches virtually, so a Java subclass override is the one that
					// runs.
					return _members.InstanceMethods.InvokeVirtualInt32Method  (__id, this, null);
				} finally {
				}
			}
		}

		static Delegate? cb_getColor;
#pragma warning disable 0169
		static Delegate GetGetColorHandler ()
		{
			if (cb_getColor == null)
				cb_getColor = JNINativeWrapper.CreateDelegate (new Func<IntPtr, IntPtr, int> (n_GetColor));
			return cb_getColor;
		}

		/// <summary>
		/// Java-to-managed path for getColor; it returns the value of the managed Color property.
		/// </summary>
		static int n_GetColor (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Sprites.SpriteContainer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.Color;
		}
#pragma warning restore 0169

		static Delegate? cb_setColor_I;
#pragma warning disable 0169
		static Delegate GetSetColor_IHandler ()
		{
			if (cb_setColor_I == null)
				cb_setColor_I = JNINativeWrapper.CreateDelegate (new Action<IntPtr, IntPtr, int> (n_SetColor_I));
			return cb_setColor_I;
		}

		/// <summary>
		/// Java-to-managed path for setColor; the int passes through unchanged to the managed
		/// setter.
		/// </summary>
		static void n_SetColor_I (IntPtr jnienv, IntPtr native__this, int color)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Sprites.SpriteContainer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			__this.Color = color;
		}
#pragma warning restore 0169

		/// <java-name>
		/// getColor
		/// </java-name>
		public override unsafe int Color {
			// The getter and setter are registered separately, each with its own Java method and
			// handler.
			[global::Android.Runtime.Register ("getColor", "()I", "GetGetColorHandler")]
			get {
				const string __id = "getColor.()I";
				
				try {
					return _members.InstanceMethods.InvokeVirtualInt32Method  (__id, this, null);
				} finally {
				}
			}
			[global::Android.Runtime.Register ("setColor", "(I)V", "GetSetColor_IHandler")]
			set {
				const string __id = "setColor.(I)V";
				
				try {
					// One stack-allocated argument slot carries the int to Java without any heap
					// allocation.
					global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
					__args [0] = new global::Java.Interop.JniArgumentValue (value);
					_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
				} finally {
				}
			}
		}

		static Delegate? cb_drawChild_Landroid_graphics_Canvas_;
#pragma warning disable 0169
		static Delegate GetDrawChild_Landroid_graphics_Canvas_Handler ()
		{
			if (cb_drawChild_Landroid_graphics_Canvas_ == null)
				cb_drawChild_Landroid_graphics_Canvas_ = JNINativeWrapper.CreateDelegate (new Action<IntPtr, IntPtr, IntPtr> (n_DrawChild_Landroid_graphics_Canvas_));
			return cb_drawChild_Landroid_graphics_Canvas_;
		}

		/// <summary>
		/// The canvas handle is wrapped without taking ownership, because Java still owns that
		/// reference.
		/// </summary>
		static void n_DrawChild_Landroid_graphics_Canvas_ (IntPtr jnienv, IntPtr native__this, IntPtr native_canvas)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Sprites.SpriteContainer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			var canvas = global::Java.Lang.Object.GetObject<global::Android.Graphics.Canvas> (native_canvas, JniHandleOwnership.DoNotTransfer);
			__this.DrawChild (canvas);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.github.talravan.android.spinkit.sprite']/class[@name='SpriteContainer']/method[@name='drawChild' and count(parameter)=1 and parameter[1][@type='android.graphics.Canvas']]"
		[global::Android.Runtime.Register ("drawChild", "(Landroid/graphics/Canvas;)V", "GetDrawChild_Landroid_graphics_Canvas_Handler")]
		public virtual unsafe void DrawChild (global::Android.Graphics.Canvas? canvas)
		{
			// Signature: a single Canvas argument and no return value.
			const string __id = "drawChild.(Landroid/graphics/Canvas;)V";
			
			try {
				global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
				// A null canvas is sent as a zero handle, so the Java method receives null.
				__args [0] = new global::Java.Interop.JniArgumentValue ((canvas == null) ? global::System.IntPtr.Zero : ((global::Java.Lang.Object) canvas).Handle);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
			}
		}

		static Delegate? cb_drawSelf_Landroid_graphics_Canvas_;
#pragma warning disable 0169
		static Delegate GetDrawSelf_Landroid_graphics_Canvas_Handler ()
		{
			if (cb_drawSelf_Landroid_graphics_Canvas_ == null)
				cb_drawSelf_Landroid_graphics_Canvas_ = JNINativeWrapper.CreateDelegate (new Action<IntPtr, IntPtr, IntPtr> (n_DrawSelf_Landroid_graphics_Canvas_));
			return cb_drawSelf_Landroid_graphics_Canvas_;
		}

		/// <summary>
		/// Lets Java reach a managed DrawSelf override with the wrapped canvas.
		/// </summary>
		static void n_DrawSelf_Landroid_graphics_Canvas_ (IntPtr jnienv, IntPtr native__this, IntPtr native_canvas)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Sprites.SpriteContainer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			var canvas = global::Java.Lang.Object.GetObject<global::Android.Graphics.Canvas> (native_canvas, JniHandleOwnership.DoNotTransfer);
			__this.DrawSelf (canvas);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.github.talravan.android.spinkit.sprite']/class[@name='SpriteContainer']/method[@name='drawSelf' and count(parameter)=1 and parameter[1][@type='android.graphics.Canvas']]"
		[global::Android.Runtime.Register ("drawSelf", "(Landroid/graphics/Canvas;)V", "GetDrawSelf_Landroid_graphics_Canvas_Handler")]
		protected override unsafe void DrawSelf (global::Android.Graphics.Canvas? canvas)
		{
			const string __id = "drawSelf.(Landroid/graphics/Canvas;)V";
			
			try {
				global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
				__args [0] = new global::Java.Interop.JniArgumentValue ((canvas == null) ? global::System.IntPtr.Zero : ((global::Java.Lang.Object) canvas).Handle);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
			}
		}

		static Delegate? cb_getChildAt_I;
#pragma warning disable 0169
		static Delegate GetGetChildAt_IHandler ()
		{
			if (cb_getChildAt_I == null)
				cb_getChildAt_I = JNINativeWrapper.CreateDelegate (new Func<IntPtr, IntPtr, int, IntPtr> (n_GetChildAt_I));
			return cb_getChildAt_I;
		}

		/// <summary>
		/// Called from Java for getChildAt; the managed result is returned as a fresh local
		/// reference, or zero when it is null.
		/// </summary>
		static IntPtr n_GetChildAt_I (IntPtr jnienv, IntPtr native__this, int index)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Sprites.SpriteContainer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.ToLocalJniHandle (__this.GetChildAt (index));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.github.talravan.android.spinkit.sprite']/class[@name='SpriteContainer']/method[@name='getChildAt' and count(parameter)=1 and parameter[1][@type='int']]"
		[global::Android.Runtime.Register ("getChildAt", "(I)Lcom/github/talravan/android/spinkit/sprite/Sprite;", "GetGetChildAt_IHandler")]
		public virtual unsafe global::Talravan.Spinkit.Sprites.Sprite GetChildAt (int index)
		{
			const string __id = "getChildAt.(I)Lcom/github/talravan/android/spinkit/sprite/Sprite;";
			
			try {
				global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
				// The index is passed through unchanged; range handling is left to the Java
				// method.
				__args [0] = new global::Java.Interop.JniArgumentValue (index);
				// TransferLocalRef makes the returned wrapper own the reference that the call
				// produced, so it is released together with the wrapper.
				return global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Sprites.Sprite> (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args).Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
			}
		}

		static Delegate? cb_onChildCreated_arrayLcom_github_talravan_android_spinkit_sprite_Sprite_;
#pragma warning disable 0169
		static Delegate GetOnChildCreated_arrayLcom_github_talravan_android_spinkit_sprite_Sprite_Handler ()
		{
			if (cb_onChildCreated_arrayLcom_github_talravan_android_spinkit_sprite_Sprite_ == null)
				cb_onChildCreated_arrayLcom_github_talravan_android_spinkit_sprite_Sprite_ = JNINativeWrapper.CreateDelegate (new Action<IntPtr, IntPtr, IntPtr> (n_OnChildCreated_arrayLcom_github_talravan_android_spinkit_sprite_Sprite_));
			return cb_onChildCreated_arrayLcom_github_talravan_android_spinkit_sprite_Sprite_;
		}

		/// <summary>
		/// Java passes a Sprite array that is copied into a new managed array before the managed
		/// method runs.
		/// </summary>
		static void n_OnChildCreated_arrayLcom_github_talravan_android_spinkit_sprite_Sprite_ (IntPtr jnienv, IntPtr native__this, IntPtr native_sprites)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Sprites.SpriteContainer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			var sprites = (global::Talravan.Spinkit.Sprites.Sprite[]) JNIEnv.GetArray (native_sprites, JniHandleOwnership.DoNotTransfer, typeof (global::Talravan.Spinkit.Sprites.Sprite));
			__this.OnChildCreated (sprites);
			// Elements the managed override replaced in its array are written back into the Java
			// array, so the Java caller sees them.
			if (sprites != null)
				JNIEnv.CopyArray<global::Talravan.Spinkit.Sprites.Sprite> (sprites, native_sprites);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.github.talravan.android.spinkit.sprite']/class[@name='SpriteContainer']/method[@name='onChildCreated' and count(parameter)=1 and parameter[1][@type='com.github.talravan.android.spinkit.sprite.Sprite...']]"
		[global::Android.Runtime.Register ("onChildCreated", "([Lcom/github/talravan/android/spinkit/sprite/Sprite;)V", "GetOnChildCreated_arrayLcom_github_talravan_android_spinkit_sprite_Sprite_Handler")]
		public virtual unsafe void OnChildCreated (params global::Talravan.Spinkit.Sprites.Sprite [] sprites)
		{
			// Because of params, OnChildCreated(a, b) builds a two-element array, and that becomes
			// a two-element Java array.
			const string __id = "onChildCreated.([Lcom/github/talravan/android/spinkit/sprite/Sprite;)V";
			
			// The Java array is a local reference created from the managed array, and it must be
			// deleted once the call finishes.
			IntPtr native_sprites = JNIEnv.NewArray<global::Talravan.Spinkit.Sprites.Sprite> (sprites);
			try {
				global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
				__args [0] = new global::Java.Interop.JniArgumentValue (native_sprites);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				// This block runs even when the Java call throws; changes Java made to the
				// elements reach the managed array before the local reference is freed.
				if (sprites != null) {
					JNIEnv.CopyArray<global::Talravan.Spinkit.Sprites.Sprite> (native_sprites, sprites);
					JNIEnv.DeleteLocalRef (native_sprites);
				}
			}
		}

		static Delegate? cb_onCreateAnimation;
#pragma warning disable 0169
		static Delegate GetOnCreateAnimationHandler ()
		{
			if (cb_onCreateAnimation == null)
				cb_onCreateAnimation = JNINativeWrapper.CreateDelegate (new Func<IntPtr, IntPtr, IntPtr> (n_OnCreateAnimation));
			return cb_onCreateAnimation;
		}

		/// <summary>
		/// Returns the managed override's animator to Java as a new local reference.
		/// </summary>
		static IntPtr n_OnCreateAnimation (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Sprites.SpriteContainer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.ToLocalJniHandle (__this.OnCreateAnimation ());
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.github.talravan.android.spinkit.sprite']/class[@name='SpriteContainer']/method[@name='onCreateAnimation' and count(parameter)=0]"
		[global::Android.Runtime.Register ("onCreateAnimation", "()Landroid/animation/ValueAnimator;", "GetOnCreateAnimationHandler")]
		public override unsafe global::Android.Animation.ValueAnimator? OnCreateAnimation ()
		{
			// Signature: no arguments and a ValueAnimator result, which the nullable return type
			// allows to be null.
			const string __id = "onCreateAnimation.()Landroid/animation/ValueAnimator;";
			
			try {
				// Ownership of the returned local reference passes to the wrapper object.
				return global::Java.Lang.Object.GetObject<global::Android.Animation.ValueAnimator> (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
			}
		}

		static Delegate? cb_onCreateChild;
#pragma warning disable 0169
		static Delegate GetOnCreateChildHandler ()
		{
			if (cb_onCreateChild == null)
				cb_onCreateChild = JNINativeWrapper.CreateDelegate (new Func<IntPtr, IntPtr, IntPtr> (n_OnCreateChild));
			return cb_onCreateChild;
		}

		/// <summary>
		/// The array that the managed OnCreateChild override returns becomes a new Java array,
		/// which goes back to the Java caller.
		/// </summary>
		static IntPtr n_OnCreateChild (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Sprites.SpriteContainer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.NewArray<global::Talravan.Spinkit.Sprites.Sprite> (__this.OnCreateChild ());
		}
#pragma warning restore 0169

		/// <java-name>
		/// onCreateChild
		/// </java-name>
		[global::Android.Runtime.Register ("onCreateChild", "()[Lcom/github/talravan/android/spinkit/sprite/Sprite;", "GetOnCreateChildHandler")]
		public abstract global::Talravan.Spinkit.Sprites.Sprite [] OnCreateChild ();
	}
	
	
	/// <summary>
	/// Registered under the same Java class name as SpriteContainer, so both names refer to one
	/// Java class.
	/// </summary>
	[global::Android.Runtime.Register ("com/github/talravan/android/spinkit/sprite/SpriteContainer", DoNotGenerateAcw=true)]
	internal class SpriteContainerInvoker : global::Talravan.Spinkit.Sprites.SpriteContainer {
		/// <summary>
		/// Wraps a Java object whose concrete class has no managed subclass, using the reference
		/// handling that transfer specifies.
		/// </summary>
		public SpriteContainerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer)
		{
		}
		
		/// <summary>
		/// A separate table keyed to the invoker type, so ManagedPeerType reports
		/// SpriteContainerInvoker rather than SpriteContainer.
		/// </summary>
		static readonly JniPeerMembers _members =  new XAPeerMembers ("com/github/talravan/android/spinkit/sprite/SpriteContainer", typeof (SpriteContainerInvoker));
		
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}
		
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}
		
		[global::Android.Runtime.Register ("onCreateChild", "()[Lcom/github/talravan/android/spinkit/sprite/Sprite;", "GetOnCreateChildHandler")]
		public override unsafe global::Talravan.Spinkit.Sprites.Sprite[] OnCreateChild ()
		{
			// The key must match the abstract Java declaration: no arguments, a Sprite array
			// result.
			const string __id = "onCreateChild.()[Lcom/github/talravan/android/spinkit/sprite/Sprite;";
			
			try {
				// Because the method is abstract, the call dispatches to the Java object's own
				// implementation; the returned array is copied into managed form and its local
				// reference is released.
				return (global::Talravan.Spinkit.Sprites.Sprite[]) JNIEnv.GetArray (_members.InstanceMethods.InvokeAbstractObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef, typeof (global::Talravan.Spinkit.Sprites.Sprite));
			} finally {
			}
		}
	}
}
