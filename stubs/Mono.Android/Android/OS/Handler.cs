// Stand-in of Android's android.os.Handler and Looper: posting to the main looper queues work on the host's UI queue.
using System;
using Android.App;

namespace Android.OS
{
	public partial class Looper : Java.Lang.Object
	{
		static readonly Looper main = new Looper();

		public static Looper MainLooper => main;

		public static Looper MyLooper() => Host.IsUiThread ? main : null;
	}

	public partial class Handler : Java.Lang.Object
	{
		public Handler() { }

		/// <summary>
		/// The looper is ignored, so posts go through Host.Post whichever looper is given; Android
		/// runs them on that looper's thread.
		/// </summary>
		public Handler(Looper looper) { }

		public bool Post(Action action)
		{
			Host.Post(action);
			return true;
		}

		public bool Post(Java.Lang.IRunnable r) => Post(r.Run);

		public bool PostDelayed(Action action, long delayMillis)
		{
			Host.PostDelayed(action, delayMillis);
			return true;
		}

		public bool PostDelayed(Java.Lang.IRunnable r, long delayMillis) => PostDelayed(r.Run, delayMillis);
	}

	public static partial class SystemClock
	{
		public static long ElapsedRealtime() => System.Environment.TickCount64;

		public static long UptimeMillis() => System.Environment.TickCount64;

		public static void Sleep(long ms) { System.Threading.Thread.Sleep((int)ms); }
	}
}
