// Stand-in of Android's android.app.DatePickerDialog: an alert dialog holding a DatePicker, reporting the date on its positive button.
using System;
using Android.Content;
using Android.Widget;

namespace Android.App
{
	public partial class DatePickerDialog : AlertDialog
	{
		readonly IOnDateSetListener listener;

		public DatePickerDialog(Context context, IOnDateSetListener listener, int year, int monthOfYear, int dayOfMonth) : base(context)
		{
			this.listener = listener;
			DatePicker = new DatePicker(context);
			DatePicker.UpdateDate(year, monthOfYear, dayOfMonth);
			SetView(DatePicker);
			SetButton(DialogInterface.ButtonPositive, context.GetString(Android.Resource.String.Ok), (s, e) => ReportDate());
			SetButton(DialogInterface.ButtonNegative, context.GetString(Android.Resource.String.Cancel), (s, e) => Cancel());
		}

		public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : this(context, (IOnDateSetListener)null, year, monthOfYear, dayOfMonth)
		{
			if (callBack != null)
				DateSet += callBack;
		}

		public DatePicker DatePicker { get; private set; }

		public event EventHandler<DateSetEventArgs> DateSet;

		public void UpdateDate(int year, int month, int dayOfMonth)
		{
			DatePicker.UpdateDate(year, month, dayOfMonth);
		}

		void ReportDate()
		{
			int year = DatePicker.Year, month = DatePicker.Month, day = DatePicker.DayOfMonth;
			listener?.OnDateSet(DatePicker, year, month, day);
			DateSet?.Invoke(this, new DateSetEventArgs(year, month, day));
		}

		public partial interface IOnDateSetListener
		{
			void OnDateSet(DatePicker view, int year, int month, int dayOfMonth);
		}

		public partial class DateSetEventArgs : EventArgs
		{
			public DateSetEventArgs(int year, int monthOfYear, int dayOfMonth)
			{
				Year = year;
				MonthOfYear = monthOfYear;
				DayOfMonth = dayOfMonth;
			}

			public int Year { get; private set; }

			public int MonthOfYear { get; private set; }

			public int DayOfMonth { get; private set; }

			public DateTime Date => new DateTime(Year, MonthOfYear + 1, DayOfMonth);
		}
	}
}
