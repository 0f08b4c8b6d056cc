/*
 * Shows an Android date picker in a DialogFragment that acts as its own date-set listener and
 * republishes the chosen day through the DateSet event as a DateTime. A Date of DateTime.MinValue
 * opens the picker on today. The optional minimum blocks that day and every day before it.
 */
namespace BelnoLix
{
	using System;
	using Android.App;
	using Android.Content;
	using Android.OS;
	using Android.Widget;

	public class DatePickerDialogFragmentEX : DialogFragment, DatePickerDialog.IOnDateSetListener
	{
		private readonly Context _context;

		private DateTime _minDate;

		public DateTime Date { get; set; }

		public event EventHandler DateSet;

		public DatePickerDialogFragmentEX(Context context, DateTime date)
		{
			_context = context;
			Date = date;
			if (Date == DateTime.MinValue)
				Date = DateTime.Today;
			if (Date == DateTime.MaxValue)
				Date = DateTime.Today;
		}
		public DatePickerDialogFragmentEX(Context context, DateTime date, DateTime minDate)
		{
			_context = context;
			Date = date;
			if (Date == DateTime.MinValue)
				Date = DateTime.Today;

			_minDate = minDate;
		}

		public override Dialog OnCreateDialog(Bundle savedState)
		{
			var datePickerDialog = new DatePickerDialog(_context, this, Date.Year, Date.Month - 1, Date.Day);
			if (_minDate != DateTime.MinValue)
			{
				// Moving the bound forward one day makes the first selectable day the one after
				// minDate, so a minDate of 10 May allows 11 May onward.
				_minDate = _minDate.AddDays(1);
				datePickerDialog.DatePicker.MinDate = (long)(_minDate - new DateTime(1970, 1, 1)).TotalMilliseconds;
			}

			return datePickerDialog;
		}

		public void OnDateSet(DatePicker view, int year, int month, int dayOfMonth)
		{
			// Adds one to Android's zero-based month, so month 4 becomes May. The DateTime is sent
			// as the sender argument with null event args, so handlers must cast sender to read
			// the date.
			DateSet?.Invoke(new DateTime(year, month + 1, dayOfMonth), null);
		}
	}
}
