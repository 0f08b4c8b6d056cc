// Stand-in of HotBitmapGG's RingProgressBar: a ring progress view that tells its listener when progress reaches max.
using System;
using Android.Content;
using Android.Util;
using Android.Views;

namespace NetOpen.HotBitmapGG.Library
{
	public partial class RingProgressBar : View
	{
		public interface IOnProgressListener
		{
			void OnProgressToComplete();
		}

		readonly object sync = new object();
		int progress;
		int max = 100;
		IOnProgressListener listener;

		public RingProgressBar(Context context) : base(context) { }

		public RingProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public RingProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		public int Max
		{
			get { lock (sync) return max; }
			set
			{
				if (value < 0)
					throw new ArgumentException("The max progress of 0");
				lock (sync) max = value;
			}
		}

		public int Progress
		{
			get { lock (sync) return progress; }
			set
			{
				if (value < 0)
					throw new ArgumentException("The progress of 0");
				bool complete;
				lock (sync)
				{
					if (value > max)
						value = max;
					progress = value;
					complete = progress == max;
				}
				// No OnDraw is defined in this stub, so this class paints no ring or percentage
				// text, which the library's view draws in onDraw.
				PostInvalidate();
				if (complete && listener != null)
					listener.OnProgressToComplete();
			}
		}

		public bool ShowProgressText { get; set; } = true;

		public string ProgressText
		{
			get
			{
				int m = Max;
				return ShowProgressText ? (m > 0 ? Progress * 100 / m : 0) + "%" : string.Empty;
			}
		}

		public void SetOnProgressListener(IOnProgressListener l)
		{
			listener = l;
		}
	}
}
