/*
 * Shows the lines of the current check-in as a list and lets the user change or remove each line's
 * quantity, print labels for all lines, or continue to the location step. OnCreate binds the
 * views, loads the check-in with CheckInEx.LoadCurrentCheckIn and passes its Details list to the
 * nested ListAdapter. The adapter edits those same detail objects and that same list, so
 * PrintLabel and the Save on continue see every edit. Pressing Back asks for confirmation, then
 * deletes the stored check-in and returns to NewCheckInActivity.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using System.Collections.Generic;
using Android.Widget;
using DrameTia;

namespace BelnoLix
{
    /// <summary>
    /// Because of ConfigurationChanges, rotation and locale changes do not recreate the activity,
    /// so the loaded checkIn field is kept; the intent filter lets other code start this screen by
    /// its action name.
    /// </summary>
    [Activity(Label = "Check In Site", MainLauncher = false, ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.Locale, Exported = true, LaunchMode = Android.Content.PM.LaunchMode.SingleTop, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    [IntentFilter(new string[] { "elmetro.NewCheckInDetailsList" }, Categories = new[] { Android.Content.Intent.CategoryDefault })]
    public class NewCheckInDetailListActivity : ElmetroScanActivityEx
    {
        // The nested ListAdapter reads this private field through its activity reference to find
        // and remove lines.
        CheckInEx checkIn;
        Button printLabel;
        Button continueBtn;
        ListView listViewCheckInDetails;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            InitializeActivity();

            checkIn = CheckInEx.LoadCurrentCheckIn();

            // The adapter gets the list itself rather than a copy, so removals made in the adapter
            // change checkIn.Details.
            listViewCheckInDetails.Adapter = new ListAdapter(this, checkIn.Details);
        }

        private void InitializeActivity()
        {
            SetContentView(Resource.Layout.NewCheckInDetailListActivity);

            printLabel = FindViewById<Button>(Resource.Id.printLabelBtn);
            continueBtn = FindViewById<Button>(Resource.Id.continueBtn);
            listViewCheckInDetails = FindViewById<ListView>(Resource.Id.listViewCheckInDetails);

            printLabel.Click += PrintLabel_Click;
            continueBtn.Click += ContinueBtnClick;
        }

        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                // The stored check-in is discarded only when the user picks yes; the empty cancel
                // handler leaves the screen as it is.
                this.DisplayDialog(GetString(Resource.String.warning), "Going back will make you lose the selected product. Do you want to continue?", false, okTitle: GetString(Resource.String.yes), cancelTitle: GetString(Resource.String.no), okHandler: (a, b) =>
                {
                    GoBack();
                }, cancelHandler: (a, b) =>
                {
                });
            }

            // Every key event is reported as handled, so the default Back navigation never runs
            // here.
            return true;
        }

        void GoBack()
        {
            // The stored check-in is deleted before navigating, so NewCheckInActivity starts
            // without it.
            CheckInEx.Delete();
            var type = typeof(NewCheckInActivity);
            Intent newIntent = new Intent(this, type);
            // Recorded states are dropped back to NewCheckInActivity, and ClearTop finishes the
            // activities above its existing instance.
            ActivityState.RemoveStatesUntilGetType(type.FullName);
            newIntent.AddFlags(ActivityFlags.ClearTop);
            StartActivity(newIntent);
        }

        private void PrintLabel_Click(object sender, EventArgs e)
        {
            // PrintLabel is passed as a callback taking the copy count; it returns an empty string
            // on success or the failure message.
            PrinterProvider.PrintLabelDocument(this, PrintLabel);
        }

        private string PrintLabel(int copies)
        {
            var printer = PrinterProvider.CurrentPrinter();

            var labels = new List<LabelEx>();

            checkIn.Details.ForEach(item =>
            {
                labels.Add(new LabelEx(item));
            });

            // Each batch holds at most Config.MaxLabelToPrint labels, for example 3 details, 2
            // copies and a limit of 4 give 6 labels in batches of 4 and 2.
            List<List<LabelEx>> listPerCopy = new List<List<LabelEx>>();

            var sourceLabels = labels;
            labels = new List<LabelEx>();

            for (int i = 0; i < copies; i++)
            {
                foreach (var label in sourceLabels)
                {
                    // A batch is closed only when the next label would overflow it, so copies of
                    // one line can be split across batches.
                    if (labels.Count >= Config.MaxLabelToPrint)
                    {
                        listPerCopy.Add(labels);
                        labels = new List<LabelEx>();
                    }
                    labels.Add(label);
                }
            }

            // The last batch is always added, so with no details or zero copies one empty batch is
            // still sent.
            listPerCopy.Add(labels);

            foreach (var item in listPerCopy)
            {
                // Copies are already expanded into the batches, so each batch prints once; the
                // first failure stops the loop and later batches are not sent.
                if (!printer.PrintLabel(item, ZebraLabelType.CheckIn, 1))
                    return GetString(Resource.String.printingfailed);
            }

            return string.Empty;
        }

        private void ContinueBtnClick(object sender, EventArgs e)
        {
            // The edited quantities are saved before moving on to the location step.
            checkIn.Save();
            StartActivity(new Intent(this, typeof(NewCheckInLocationActivity)));
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            printLabel?.Dispose();
            printLabel = null;

            continueBtn?.Dispose();
            continueBtn = null;

            listViewCheckInDetails?.Dispose();
            listViewCheckInDetails = null;

            GC.Collect();
        }               

    // Binds each CheckInExDetail to a DoubleText2 row; the detail is stored in the Tag of the row
    // and its button so one shared handler knows which line was tapped.
    class ListAdapter : BaseAdapter
    {
        NewCheckInDetailListActivity activity;
		List<CheckInExDetail> checkInExDetails;

		public ListAdapter(NewCheckInDetailListActivity context, List<CheckInExDetail> checkInExDetails)
		{
			activity = context;
			this.checkInExDetails = checkInExDetails;
		}

		public override int Count { get { return checkInExDetails.Count; } }

		public override Java.Lang.Object GetItem(int position)
		{
			return checkInExDetails[position];
		}

		public override long GetItemId(int position)
		{
			return checkInExDetails[position].Product.Id;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
            // The click handler is attached only to newly inflated rows; recycled rows keep their
            // handler, and resetting the Tag below points it at the current item.
            bool newView = convertView == null;
			View view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.DoubleText2, parent, false);

			var item = checkInExDetails[position];

			var product = view.FindViewById<TextView>(Resource.Id.text1);
            var UoM = view.FindViewById<TextView>(Resource.Id.text2);
            var parameter = view.FindViewById<TextView>(Resource.Id.text3);
			var qtyBtn = view.FindViewById<Button>(Resource.Id.button1);

			product.Text = item.Product.Name;
            UoM.Text = "UoM: "+(item.UoM != null ? item.UoM.Name : "");
            parameter.Text = item.ParameterValueToString();

            qtyBtn.Text = item.QtyToTransfer.ToString();

			view.Tag = item;
			qtyBtn.Tag = item;

            if (newView)
            {
                qtyBtn.Click += QtyBtnClick;
            }

            return view;
		}

		void QtyBtnClick(object sender, EventArgs e)
		{
			Button qtyButton = sender as Button;

			CheckInExDetail checkIn = qtyButton.Tag as CheckInExDetail;

			var alert = new AlertDialog.Builder(activity);
			alert.SetTitle(checkIn.Product.Name);

			LayoutInflater inflater = LayoutInflater.From(activity);
			View layout = inflater.Inflate(Resource.Layout.EditTextQtyDialog, null);
			var qtyTV = layout.FindViewById<TextView>(Resource.Id.editText1);
			qtyTV.Text = checkIn.QtyToTransfer.ToString();
			qtyTV.SetSelectAllOnFocus(true);

			// The shared quantity dialog layout is reduced to its quantity field by hiding the
			// extra lines and the notes box.
			var line1 = layout.FindViewById<LinearLayout>(Resource.Id.line1);
			line1.Visibility = ViewStates.Gone;

			var line2 = layout.FindViewById<LinearLayout>(Resource.Id.line2);
			line2.Visibility = ViewStates.Gone;

			var line3 = layout.FindViewById<LinearLayout>(Resource.Id.line3);
			line3.Visibility = ViewStates.Gone;

			var txtNotes = layout.FindViewById<EditText>(Resource.Id.dialogQtyEditText);
		    txtNotes.Visibility = ViewStates.Gone;

			qtyTV.RequestFocus();

			alert.SetView(layout);

			alert.SetPositiveButton(activity.GetString(Resource.String.ok), (senderAlert, args) =>
			{
				try
				{
					double qty = Convert.ToDouble(qtyTV.Text);

					if (qty > 0)
					{
						// For example, with 5 available and 8 entered, Adjust keeps 5 and
						// refreshes the button; the 8 is never applied.
						if (checkIn.QtyToTransfer < qty)
						{
							activity.DisplayDialog(activity.GetString(Resource.String.warning), "You can move only " + checkIn.QtyToTransfer.ToString() + " from " + checkIn.SiteFrom.Name + ". Do you want to adjust the qty and continue or cancel the process?", false, okTitle: "Adjust", cancelTitle: activity.GetString(Resource.String.cancel), okHandler: (a, b) =>
							{
								qty = checkIn.QtyToTransfer;

								checkIn.QtyToTransfer = qty;
								qtyButton.Text = checkIn.QtyToTransfer.ToString();
							}, cancelHandler: (a, b) =>
							{
								return;
							});

							return;
						}

						checkIn.QtyToTransfer = qty;

						// The matching line is found in the activity's list by product id and
						// sales order.
						var index = activity.checkIn.Details.FindIndex(item => item.Product.Id == checkIn.Product.Id && item.SalesOrder == checkIn.SalesOrder);
						if (qty > 0)
							activity.checkIn.Details[index].QtyToTransfer = qty;

						qtyButton.Text = checkIn.QtyToTransfer.ToString();
					}
					else
					{
						// A zero or negative quantity removes the line from the shared list, so it
						// drops out of the list view, the labels and the save.
						qtyButton.Text = "+";
						activity.checkIn.Details.Remove(checkIn);
						NotifyDataSetChanged();
					}

				}
				catch (Exception error)
				{
					Logger.CreateLog(error);
				}
			});

			alert.SetNegativeButton(activity.GetString(Resource.String.cancel), (senderAlert, args) =>
			{
			});

			alert.SetCancelable(false);

			Dialog dialog = alert.Create();
			dialog.Show();

			// The soft keyboard is forced open so the quantity can be typed at once.
			dialog.Window.SetSoftInputMode(SoftInput.StateAlwaysVisible);
		}
	}
    }
}
