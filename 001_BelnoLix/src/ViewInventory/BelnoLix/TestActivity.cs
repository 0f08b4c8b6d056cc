/*
 * Test screen that animates a circle progress bar from 0 to 100 on a background task, one step
 * every 100 ms, for about ten seconds. ProgressBar1 runs the same loop for a ring progress bar and
 * registers this activity as its progress listener.
 */
using System;
using System.Threading.Tasks;
using System.Threading;

using Android.App;
using Android.OS;

using NetOpen.HotBitmapGG.Library;
using Lsjwzh.Widget.MaterialLoadingProgressBar;

using Xamarin.Essentials;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;

namespace BelnoLix
{
	[Activity(Label = "TestActivity")]
	public class TestActivity : Activity, RingProgressBar.IOnProgressListener
	{
		RingProgressBar progressBar;
		CircleProgressBar progress2;

		protected async override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.TestActivity);

			ProgressBar2();
		}

		private async void ProgressBar2()
		{
			progress2 = FindViewById<CircleProgressBar>(Resource.Id.progress2);
			progress2.SetColorSchemeResources(global::Android.Resource.Color.HoloGreenLight, global::Android.Resource.Color.HoloOrangeLight, global::Android.Resource.Color.HoloRedLight);

			int progress = 0;
			await Task.Run(() =>
			{
				// The loop and the progress check both cap the count at 100 steps.
				for (int i = 0; i < 100; i++)
				{
					if (progress < 100)
					{
						Thread.Sleep(100);

						progress2.Progress = ++progress;
					}
				}
			});
		}

		private async void ProgressBar1()
		{
			progressBar.SetOnProgressListener(this);

			int progress = 0;

			await Task.Run(() =>
			{
				for (int i = 0; i < 100; i++)
				{
					if (progress < 100)
					{
						Thread.Sleep(100);

						progressBar.Progress = ++progress;
					}
				}
			});
		}

		public void OnProgressToComplete()
		{
		}
	}
}
