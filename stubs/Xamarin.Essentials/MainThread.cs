// Stand-in of Xamarin.Essentials' MainThread: runs work on the app's UI queue.
using System;

namespace Xamarin.Essentials
{
	public static partial class MainThread
	{
		public static void BeginInvokeOnMainThread(Action action)
		{
			Android.App.Host.Post(action);
		}
	}
}
