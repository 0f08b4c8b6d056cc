// Stand-in of Android's android.widget.DatePicker: a year, month (0-based) and day within optional min/max dates (milliseconds since 1970).
using System;
using Android.Content;
using Android.Util;

namespace Android.Widget
{
	public partial class DatePicker : FrameLayout
	{
		static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		DateTime date = DateTime.Today;
		IOnDateChangedListener listener;

		public DatePicker(Context context) : base(context) { }

		public DatePicker(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public int Year => date.Year;

		public int Month => date.Month - 1;

		public int DayOfMonth => date.Day;

		public DateTime DateTime => date;

		long minDate = (long)(new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc) - Epoch).TotalMilliseconds;
		long maxDate = (long)(new DateTime(2100, 12, 31, 0, 0, 0, DateTimeKind.Utc) - Epoch).TotalMilliseconds;

		public long MinDate
		{
			get { return minDate; }
			set
			{
				minDate = value;
				date = Clamp(date.Year, date.Month - 1, date.Day);
			}
		}

		public long MaxDate
		{
			get { return maxDate; }
			set
			{
				maxDate = value;
				date = Clamp(date.Year, date.Month - 1, date.Day);
			}
		}

		public void Init(int year, int monthOfYear, int dayOfMonth, IOnDateChangedListener onDateChangedListener)
		{
			listener = onDateChangedListener;
			date = Clamp(year, monthOfYear, dayOfMonth);
		}

		public void UpdateDate(int year, int month, int dayOfMonth)
		{
			var old = date;
			date = Clamp(year, month, dayOfMonth);
			if (date != old && listener != null)
				listener.OnDateChanged(this, Year, Month, DayOfMonth);
		}

		DateTime Clamp(int year, int month, int day)
		{
			var d = new DateTime(year, 1, 1).AddMonths(month).AddDays(day - 1);
			var min = Epoch.AddMilliseconds(MinDate).Date;
			var max = Epoch.AddMilliseconds(MaxDate).Date;
			if (d < min)
				d = min;
			if (d > max)
				d = max;
			return d;
		}

		public interface IOnDateChangedListener
		{
			void OnDateChanged(DatePicker view, int year, int monthOfYear, int dayOfMonth);
		}
	}
}
