// Stand-in of Android's android.animation.ValueAnimator (managed side): an int animation whose first and last frames run on the host's UI queue.
using System;
using Android.App;

namespace Android.Animation
{
	public partial class ValueAnimator
	{
		int[] values;

		public ValueAnimator() { }

		public static ValueAnimator OfInt(params int[] values) => new ValueAnimator { values = values };

		public Java.Lang.Object AnimatedValue { get; private set; }

		public long Duration { get; private set; } = 300;

		public bool IsRunning { get; private set; }

		public event EventHandler<AnimatorUpdateEventArgs> Update;

		public ValueAnimator SetDuration(long duration)
		{
			Duration = duration;
			return this;
		}

		public void Start()
		{
			IsRunning = true;
			// Delivers just the first value now and the last after Duration; Android also sends
			// interpolated frames in between.
			Frame(values[0]);
			Host.PostDelayed(() =>
			{
				Frame(values[values.Length - 1]);
				IsRunning = false;
			}, Duration);
		}

		void Frame(int value)
		{
			AnimatedValue = new Java.Lang.Integer(value);
			Update?.Invoke(this, new AnimatorUpdateEventArgs(this));
		}

		public partial class AnimatorUpdateEventArgs : EventArgs
		{
			public AnimatorUpdateEventArgs(ValueAnimator animation)
			{
				Animation = animation;
			}

			public ValueAnimator Animation { get; private set; }
		}
	}
}
