/*
 * Exposes the Java enum Style to managed code as a sealed wrapper whose fifteen static properties
 * each read one enum constant from its Java static field. Every read goes through the shared
 * _members table with a FIELD.signature key and wraps the returned local reference, with no
 * caching on the managed side. ValueOf and Values call the enum's own static valueOf and values
 * methods. The only constructor is internal and wraps an existing reference, so instances come
 * from Java.
 */
using System;
using Android.Runtime;

namespace Talravan.Spinkit {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.github.talravan.android.spinkit']/class[@name='Style']"
	[global::Android.Runtime.Register ("com/github/talravan/android/spinkit/Style", DoNotGenerateAcw=true)]
	public sealed class Style : global::Java.Lang.Enum {

		// Metadata.xml XPath field reference: path="/api/package[@name='com.github.talravan.android.spinkit']/class[@name='Style']/field[@name='CHASING_DOTS']"
		[Register ("CHASING_DOTS")]
		public static global::Talravan.Spinkit.Style ChasingDots {
			get {
				// Each read asks JNI for the static field again. The key is the Java constant
				// name, a dot, then the field's JNI type descriptor.
				global::Java.Interop.JniObjectReference __result = _members.StaticFields.GetObjectValue ("CHASING_DOTS.Lcom/github/talravan/android/spinkit/Style;");
				// TransferLocalRef hands the fresh local reference to the wrapper, so the getter
				// does not delete it itself.
				return global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Style> (__result.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.github.talravan.android.spinkit']/class[@name='Style']/field[@name='CIRCLE']"
		[Register ("CIRCLE")]
		public static global::Talravan.Spinkit.Style Circle {
			get {
				// Follows the same pattern as ChasingDots; only the constant name in the key
				// differs, and it must match the Java field name exactly.
				global::Java.Interop.JniObjectReference __result = _members.StaticFields.GetObjectValue ("CIRCLE.Lcom/github/talravan/android/spinkit/Style;");
				return global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Style> (__result.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.github.talravan.android.spinkit']/class[@name='Style']/field[@name='CUBE_GRID']"
		[Register ("CUBE_GRID")]
		public static global::Talravan.Spinkit.Style CubeGrid {
			get {
				global::Java.Interop.JniObjectReference __result = _members.StaticFields.GetObjectValue ("CUBE_GRID.Lcom/github/talravan/android/spinkit/Style;");
				return global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Style> (__result.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.github.talravan.android.spinkit']/class[@name='Style']/field[@name='DOUBLE_BOUNCE']"
		[Register ("DOUBLE_BOUNCE")]
		public static global::Talravan.Spinkit.Style DoubleBounce {
			get {
				global::Java.Interop.JniObjectReference __result = _members.StaticFields.GetObjectValue ("DOUBLE_BOUNCE.Lcom/github/talravan/android/spinkit/Style;");
				return global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Style> (__result.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.github.talravan.android.spinkit']/class[@name='Style']/field[@name='FADING_CIRCLE']"
		[Register ("FADING_CIRCLE")]
		public static global::Talravan.Spinkit.Style FadingCircle {
			get {
				global::Java.Interop.JniObjectReference __result = _members.StaticFields.GetObjectValue ("FADING_CIRCLE.Lcom/github/talravan/android/spinkit/Style;");
				return global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Style> (__result.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.github.talravan.android.spinkit']/class[@name='Style']/field[@name='FOLDING_CUBE']"
		[Register ("FOLDING_CUBE")]
		public static global::Talravan.Spinkit.Style FoldingCube {
			get {
				global::Java.Interop.JniObjectReference __result = _members.StaticFields.GetObjectValue ("FOLDING_CUBE.Lcom/github/talravan/android/spinkit/Style;");
				return global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Style> (__result.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.github.talravan.android.spinkit']/class[@name='Style']/field[@name='MULTIPLE_PULSE']"
		[Register ("MULTIPLE_PULSE")]
		public static global::Talravan.Spinkit.Style MultiplePulse {
			get {
				global::Java.Interop.JniObjectReference __result = _members.StaticFields.GetObjectValue ("MULTIPLE_PULSE.Lcom/github/talravan/android/spinkit/Style;");
				return global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Style> (__result.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.github.talravan.android.spinkit']/class[@name='Style']/field[@name='MULTIPLE_PULSE_RING']"
		[Register ("MULTIPLE_PULSE_RING")]
		public static global::Talravan.Spinkit.Style MultiplePulseRing {
			get {
				// The key uses the Java spelling MULTIPLE_PULSE_RING, with underscores, while the
				// property uses the managed PascalCase name.
				global::Java.Interop.JniObjectReference __result = _members.StaticFields.GetObjectValue ("MULTIPLE_PULSE_RING.Lcom/github/talravan/android/spinkit/Style;");
				return global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Style> (__result.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.github.talravan.android.spinkit']/class[@name='Style']/field[@name='PULSE']"
		[Register ("PULSE")]
		public static global::Talravan.Spinkit.Style Pulse {
			get {
				global::Java.Interop.JniObjectReference __result = _members.StaticFields.GetObjectValue ("PULSE.Lcom/github/talravan/android/spinkit/Style;");
				return global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Style> (__result.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.github.talravan.android.spinkit']/class[@name='Style']/field[@name='PULSE_RING']"
		[Register ("PULSE_RING")]
		public static global::Talravan.Spinkit.Style PulseRing {
			get {
				global::Java.Interop.JniObjectReference __result = _members.StaticFields.GetObjectValue ("PULSE_RING.Lcom/github/talravan/android/spinkit/Style;");
				return global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Style> (__result.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.github.talravan.android.spinkit']/class[@name='Style']/field[@name='ROTATING_CIRCLE']"
		[Register ("ROTATING_CIRCLE")]
		public static global::Talravan.Spinkit.Style RotatingCircle {
			get {
				global::Java.Interop.JniObjectReference __result = _members.StaticFields.GetObjectValue ("ROTATING_CIRCLE.Lcom/github/talravan/android/spinkit/Style;");
				return global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Style> (__result.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.github.talravan.android.spinkit']/class[@name='Style']/field[@name='ROTATING_PLANE']"
		[Register ("ROTATING_PLANE")]
		public static global::Talravan.Spinkit.Style RotatingPlane {
			get {
				global::Java.Interop.JniObjectReference __result = _members.StaticFields.GetObjectValue ("ROTATING_PLANE.Lcom/github/talravan/android/spinkit/Style;");
				return global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Style> (__result.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.github.talravan.android.spinkit']/class[@name='Style']/field[@name='THREE_BOUNCE']"
		[Register ("THREE_BOUNCE")]
		public static global::Talravan.Spinkit.Style ThreeBounce {
			get {
				global::Java.Interop.JniObjectReference __result = _members.StaticFields.GetObjectValue ("THREE_BOUNCE.Lcom/github/talravan/android/spinkit/Style;");
				return global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Style> (__result.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.github.talravan.android.spinkit']/class[@name='Style']/field[@name='WANDERING_CUBES']"
		[Register ("WANDERING_CUBES")]
		public static global::Talravan.Spinkit.Style WanderingCubes {
			get {
				global::Java.Interop.JniObjectReference __result = _members.StaticFields.GetObjectValue ("WANDERING_CUBES.Lcom/github/talravan/android/spinkit/Style;");
				return global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Style> (__result.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.github.talravan.android.spinkit']/class[@name='Style']/field[@name='WAVE']"
		[Register ("WAVE")]
		public static global::Talravan.Spinkit.Style Wave {
			get {
				// This is the last of the fifteen constants. A constant added to the Java enum
				// needs its own property with a matching key, or it is reachable only through
				// Values or ValueOf.
				global::Java.Interop.JniObjectReference __result = _members.StaticFields.GetObjectValue ("WAVE.Lcom/github/talravan/android/spinkit/Style;");
				return global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Style> (__result.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		/// <summary>
		/// Raw JNI handle of the Java Style class, taken from _members; new hides the member of the
		/// same name on the Enum base.
		/// </summary>
		internal new static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// Returns the Style member table, which the static field and method calls in this class
		/// also use.
		/// </summary>
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get {
				return _members;
			}
		}

		/// <summary>
		/// The threshold members always describe Style itself, and since the class is sealed there
		/// is no managed subclass.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Internal, so code outside the assembly cannot construct a Style wrapper directly.
		/// </summary>
		internal Style (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Shared by every property and method here; field and method keys resolve against the
		/// com/github/talravan/android/spinkit/Style class.
		/// </summary>
		static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/github/talravan/android/spinkit/Style", typeof (Style));
		// Metadata.xml XPath method reference: path="/api/package[@name='com.github.talravan.android.spinkit']/class[@name='Style']/method[@name='valueOf' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("valueOf", "(Ljava/lang/String;)Lcom/github/talravan/android/spinkit/Style;", "")]
		public static unsafe global::Talravan.Spinkit.Style ValueOf (string name)
		{
			const string __id = "valueOf.(Ljava/lang/String;)Lcom/github/talravan/android/spinkit/Style;";
			// Creates a Java string holding name as a local reference. The finally block deletes
			// it whether the call returns or throws, so repeated calls do not pile up local
			// references.
			IntPtr native_name = JNIEnv.NewString (name);
			try {
				global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_name);
				// A Java enum's valueOf is case-sensitive and fails on a name that matches no
				// constant: "WAVE" yields Wave, but "Wave" does not.
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				// The returned local reference is handed to the wrapper with TransferLocalRef
				// before the finally block runs.
				return global::Java.Lang.Object.GetObject<global::Talravan.Spinkit.Style> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_name);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.github.talravan.android.spinkit']/class[@name='Style']/method[@name='values' and count(parameter)=0]"
		[Register ("values", "()[Lcom/github/talravan/android/spinkit/Style;", "")]
		public static unsafe global::Talravan.Spinkit.Style[] Values ()
		{
			// values takes no parameters, so a null argument list is passed. Java returns the
			// constants in declaration order.
			const string __id = "values.()[Lcom/github/talravan/android/spinkit/Style;";
			// JNIEnv.GetArray turns the returned Java array into a managed array with Style as its
			// element type and takes over the array's local reference. The result is then cast
			// from Array to Style[].
			return (global::Talravan.Spinkit.Style[]) JNIEnv.GetArray (_members.StaticMethods.InvokeObjectMethod (__id, null).Handle, JniHandleOwnership.TransferLocalRef, typeof (global::Talravan.Spinkit.Style));
		}

	}
}
