/*
 * Wraps an Android DatePickerDialog in a DialogFragment that opens on a given date and passes the
 * picked date straight to a listener supplied by the caller, with an optional earliest selectable
 * day.
 */
namespace BelnoLix
{
	using System;
	using Android.App;
	using Android.Content;
	using Android.OS;
	using Java.Lang;

	public class DatePickerDialogFragment : DialogFragment
	{
		private readonly Context _context;

		private readonly DatePickerDialog.IOnDateSetListener _listener;

		/// <summary>
		/// The three-argument constructor leaves this at DateTime.MinValue, and OnCreateDialog
		/// treats that value as no lower bound.
		/// </summary>
		private DateTime _minDate;

		public DateTime Date { get; set; }

		public DatePickerDialogFragment(Context context, DateTime date, DatePickerDialog.IOnDateSetListener listener)
		{
			_context = context;
			Date = date;
			_listener = listener;
		}

		public DatePickerDialogFragment(Context context, DateTime date, DatePickerDialog.IOnDateSetListener listener, DateTime minDate)
		{
			_context = context;
			Date = date;
			_listener = listener;
			_minDate = minDate;
		}

		public override Dialog OnCreateDialog(Bundle savedState)
		{
			// Android months are zero-based, so March (Month 3) is passed as 2.
			var datePickerDialog = new DatePickerDialog(_context, _listener, Date.Year, Date.Month - 1, Date.Day);
			if (_minDate != DateTime.MinValue)
				datePickerDialog.DatePicker.MinDate = (long)(_minDate - new DateTime(1970, 1, 1)).TotalMilliseconds;

			return datePickerDialog;
		}
	}
}
