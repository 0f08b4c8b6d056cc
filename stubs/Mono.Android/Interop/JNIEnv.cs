// Stand-in of Mono.Android's Android.Runtime.JNIEnv: strings, arrays and references over the Java VM stand-in.
using System;
using System.Reflection;
using Java.Interop;

namespace Android.Runtime
{
	public static partial class JNIEnv
	{
		/// <summary>
		/// Always zero here, unlike Mono.Android, where it is the current thread's JNIEnv pointer.
		/// </summary>
		public static IntPtr Handle => IntPtr.Zero;

		public static IntPtr NewString(string text) => JavaVm.NewLocalRef(text);

		public static string GetString(IntPtr value, JniHandleOwnership transfer)
		{
			string s = (string)JavaVm.Resolve(value);
			Release(value, transfer);
			return s;
		}

		public static IntPtr NewGlobalRef(IntPtr jobject) => JavaVm.NewRef(JavaVm.Resolve(jobject), JniObjectReferenceType.Global);

		public static IntPtr NewLocalRef(IntPtr jobject) => JavaVm.NewLocalRef(JavaVm.Resolve(jobject));

		/// <summary>
		/// This and DeleteGlobalRef both just drop the handle from the reference table, without
		/// checking which kind of reference it is.
		/// </summary>
		public static void DeleteLocalRef(IntPtr jobject) => JavaVm.DeleteRef(jobject);

		public static void DeleteGlobalRef(IntPtr jobject) => JavaVm.DeleteRef(jobject);

		public static IntPtr FindClass(string classname) => JavaVm.NewLocalRef(JavaVm.FindClass(classname));

		public static IntPtr GetObjectClass(IntPtr jobject) => JavaVm.NewLocalRef(JavaVm.ClassOf(JavaVm.Resolve(jobject)));

		public static bool IsInstanceOf(IntPtr obj, IntPtr clazz)
		{
			return ((JavaClass)JavaVm.Resolve(clazz)).IsAssignableFrom(JavaVm.ClassOf(JavaVm.Resolve(obj)));
		}

		public static int GetArrayLength(IntPtr array_ptr) => ((Array)JavaVm.Resolve(array_ptr)).Length;

		public static IntPtr ToLocalJniHandle(IJavaObject value)
		{
			return value == null ? IntPtr.Zero : JavaVm.NewLocalRef(JavaVm.Resolve(value.Handle));
		}

		internal static void Release(IntPtr handle, JniHandleOwnership transfer)
		{
			if (transfer != JniHandleOwnership.DoNotTransfer)
				JavaVm.DeleteRef(handle);
		}

		static bool IsPlain(Type t) => t.IsPrimitive || t == typeof(string);

		static object ToJava(object value)
		{
			if (value is IJavaObject peer)
				return JavaVm.Resolve(peer.Handle);
			return value;
		}

		static object ToManaged(object value, Type elementType)
		{
			if (value == null || IsPlain(elementType))
				return value;
			return Java.Lang.Object.GetObject(JavaVm.NewLocalRef(value), JniHandleOwnership.TransferLocalRef, elementType);
		}

		static Type JavaElementType(Type managed)
		{
			if (IsPlain(managed))
				return managed;
			for (Type t = managed; t != null; t = t.BaseType)
			{
				RegisterAttribute r = t.GetCustomAttribute<RegisterAttribute>(false);
				if (r != null && JavaVm.HasClass(r.Name))
					return JavaVm.FindClass(r.Name).ModelType;
			}
			return typeof(JavaObject);
		}

		public static Array GetArray(IntPtr array_ptr, JniHandleOwnership transfer, Type element_type)
		{
			if (array_ptr == IntPtr.Zero)
				return null;
			Array source = (Array)JavaVm.Resolve(array_ptr);
			Type elementType = element_type ?? typeof(Java.Lang.Object);
			Array result = Array.CreateInstance(elementType, source.Length);
			for (int i = 0; i < source.Length; i++)
				result.SetValue(ToManaged(source.GetValue(i), elementType), i);
			Release(array_ptr, transfer);
			return result;
		}

		public static T[] GetArray<T>(IntPtr array_ptr) => (T[])GetArray(array_ptr, JniHandleOwnership.DoNotTransfer, typeof(T));

		public static IntPtr NewArray<T>(T[] array)
		{
			if (array == null)
				return IntPtr.Zero;
			Array java = Array.CreateInstance(JavaElementType(typeof(T)), array.Length);
			for (int i = 0; i < array.Length; i++)
				java.SetValue(ToJava(array[i]), i);
			return JavaVm.NewLocalRef(java);
		}

		public static void CopyArray<T>(IntPtr src, T[] dest)
		{
			Array source = (Array)JavaVm.Resolve(src);
			for (int i = 0; i < dest.Length && i < source.Length; i++)
				dest[i] = (T)ToManaged(source.GetValue(i), typeof(T));
		}

		public static void CopyArray<T>(T[] src, IntPtr dest)
		{
			Array target = (Array)JavaVm.Resolve(dest);
			for (int i = 0; i < src.Length && i < target.Length; i++)
				target.SetValue(ToJava(src[i]), i);
		}
	}
}
