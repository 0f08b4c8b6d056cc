/*
 * Wraps a Java class as a .NET type built on CircleSprite, adding only construction and the JNI
 * type data the runtime uses to find the Java class. All behaviour comes from the base type.
 */
using System;
using Android.Runtime;
using Java.Interop;
using Talravan.Spinkit.Sprites;

namespace Talravan.Spinkit.Styles
{
	[global::Android.Runtime.Register ("com/github/talravan/android/spinkit/style/Pulse", DoNotGenerateAcw=true)]
	public class Pulse : global::Talravan.Spinkit.Sprites.CircleSprite {
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/github/talravan/android/spinkit/style/Pulse", typeof (Pulse));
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

		/// <summary>
		/// Wraps an existing Java object, and transfer tells the base type whether it takes
		/// ownership of the reference.
		/// </summary>
		protected Pulse (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		[Register (".ctor", "()V", "")]
		public unsafe Pulse () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (Handle != IntPtr.Zero)
				return;

			// The Java object is allocated and its handle attached here, then FinishCreateInstance
			// runs the no-argument Java constructor on it.
			var __o = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			SetHandle (__o.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}
	}
}
