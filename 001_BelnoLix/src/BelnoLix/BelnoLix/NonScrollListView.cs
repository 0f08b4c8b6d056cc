/*
 * A ListView that sizes itself to the full height of its rows, so it does not scroll by itself.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;

namespace BelnoLix
{
	public class NonScrollListView : ListView
	{
		public NonScrollListView(Android.Content.Context context)
			: base(context)
		{
		}

		public NonScrollListView(Android.Content.Context context, Android.Util.IAttributeSet attrs)
			: base(context, attrs)
		{
		}

		public NonScrollListView(Android.Content.Context context, Android.Util.IAttributeSet attrs, int defStyle)
			: base(context, attrs, defStyle)
		{			
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			// AT_MOST with the largest size a MeasureSpec can hold (the size uses 30 bits, hence
			// >> 2) lets every row be measured. The result is then written into the layout params.
			int expandSpec = MeasureSpec.MakeMeasureSpec(Int32.MaxValue >> 2, MeasureSpecMode.AtMost);
			base.OnMeasure(widthMeasureSpec, expandSpec);

			ViewGroup.LayoutParams prams = this.LayoutParameters;
			prams.Height = this.MeasuredHeight;
		}
	}
}
