// Stand-in of lsjwzh's MaterialLoadingProgressBar CircleProgressBar: a round progress view keeping progress, max, colours and text setting.
using System;
using Android.Content;
using Android.Util;
using Android.Widget;

namespace Lsjwzh.Widget.MaterialLoadingProgressBar
{
	public partial class CircleProgressBar : ImageView
	{
		readonly object sync = new object();
		int progress;
		int max = 100;

		public CircleProgressBar(Context context) : base(context) { }

		public CircleProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public CircleProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		public int Progress
		{
			get { lock (sync) return progress; }
			set
			{
				lock (sync)
				{
					if (max > 0)
						progress = value;
				}
				Invalidate();
			}
		}

		public int Max
		{
			get { lock (sync) return max; }
			set { lock (sync) max = value; }
		}

		public bool ShowProgressText { get; set; }

		public bool ShowArrow { get; set; }

		public bool CircleBackgroundEnabled { get; set; } = true;

		public int[] ColorSchemeResources { get; private set; } = new int[0];

		public int[] ColorSchemeColors { get; private set; } = new int[0];

		// What the view draws in its centre: "NN%" of max when the text is on, nothing otherwise.
		public string ProgressText
		{
			get
			{
				if (!ShowProgressText)
					return string.Empty;
				int m = Max;
				return (m > 0 ? Progress * 100 / m : 0) + "%";
			}
		}

		public void SetColorSchemeResources(params int[] colorResIds)
		{
			ColorSchemeResources = colorResIds ?? new int[0];
			var colors = new int[ColorSchemeResources.Length];
			for (int i = 0; i < colors.Length; i++)
			{
				try
				{
					colors[i] = Context.Resources.GetColor(ColorSchemeResources[i]);
				}
				catch (Exception)
				{
					colors[i] = 0;
				}
			}
			ColorSchemeColors = colors;
		}

		public void SetColorSchemeColors(params int[] colors)
		{
			ColorSchemeColors = colors ?? new int[0];
		}
	}
}
