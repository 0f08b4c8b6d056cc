// Stand-in of Android's android.app.Application: the one application context of the hosted app.
using System;
using Android.Content;

namespace Android.App
{
	public partial class Application : ContextWrapper
	{
		static Application instance;

		public Application() { }

		protected Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }

		internal static Application Instance => instance ?? (instance = new Application());

		public static Context Context => Instance;

		public override Context ApplicationContext => this;

		public virtual void OnCreate() { }
	}
}
