// Stand-in of Android's android.widget.ProgressBar: progress within 0..Max, or indeterminate.
using System;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public partial class ProgressBar : View
	{
		int progress;
		int max = 100;

		public ProgressBar(Context context) : base(context) { }

		public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		public bool Indeterminate { get; set; }

		public int Max
		{
			get { return max; }
			set
			{
				max = Math.Max(0, value);
				if (progress > max)
					progress = max;
			}
		}

		public int Progress
		{
			get { return Indeterminate ? 0 : progress; }
			set { progress = Math.Max(0, Math.Min(max, value)); }
		}

		public void IncrementProgressBy(int diff) { Progress = progress + diff; }
	}
}
