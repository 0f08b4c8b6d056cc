// Stand-in of Java.Interop's references and argument values: handles into the Java VM stand-in's reference table.
using System;
using System.Runtime.InteropServices;

namespace Java.Interop
{
	public enum JniObjectReferenceType
	{
		Invalid = 0,
		Local = 1,
		Global = 2,
		WeakGlobal = 3,
	}

	public struct JniObjectReference
	{
		public JniObjectReference(IntPtr handle, JniObjectReferenceType type = JniObjectReferenceType.Invalid)
		{
			Handle = handle;
			Type = type;
		}

		public IntPtr Handle { get; }

		public JniObjectReferenceType Type { get; }

		public bool IsValid => Handle != IntPtr.Zero;

		public override string ToString() => "JniObjectReference(Handle=0x" + Handle.ToString("x") + ", Type=" + Type + ")";
	}

	[StructLayout(LayoutKind.Explicit)]
	public struct JniArgumentValue
	{
		[FieldOffset(0)] internal byte z;
		[FieldOffset(0)] internal sbyte b;
		[FieldOffset(0)] internal char c;
		[FieldOffset(0)] internal short s;
		[FieldOffset(0)] internal int i;
		[FieldOffset(0)] internal long j;
		[FieldOffset(0)] internal float f;
		[FieldOffset(0)] internal double d;
		[FieldOffset(0)] internal IntPtr l;

		public JniArgumentValue(bool value) : this() { z = value ? (byte)1 : (byte)0; }

		public JniArgumentValue(sbyte value) : this() { b = value; }

		public JniArgumentValue(char value) : this() { c = value; }

		public JniArgumentValue(short value) : this() { s = value; }

		public JniArgumentValue(int value) : this() { i = value; }

		public JniArgumentValue(long value) : this() { j = value; }

		public JniArgumentValue(float value) : this() { f = value; }

		public JniArgumentValue(double value) : this() { d = value; }

		public JniArgumentValue(IntPtr value) : this() { l = value; }

		public JniArgumentValue(JniObjectReference value) : this() { l = value.Handle; }

		public JniArgumentValue(IJavaPeerable value) : this() { l = value == null ? IntPtr.Zero : value.PeerReference.Handle; }
	}

	public interface IJavaPeerable
	{
		JniObjectReference PeerReference { get; }

		JniPeerMembers JniPeerMembers { get; }
	}

	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class JavaLibraryReferenceAttribute : Attribute
	{
		public JavaLibraryReferenceAttribute(string filename) { Filename = filename; }

		public string Filename { get; }
	}
}
