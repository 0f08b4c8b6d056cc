/*
 * Shows the transfer held in TransferEx.CurrentTransfer, and lets the user change the quantity,
 * print a label and send it. OnCreate fills the views from the transfer and lists its history.
 * OnResume saves the label-printed flag and reloads the source site's inventory on a worker
 * thread. The quantity dialog checks new quantities against that inventory. Sending serializes the
 * transfer to a temp file and uploads it, then either keeps the remainder open and returns to the
 * details screen, or resets the transfer and returns to the start screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DrameTia;

namespace BelnoLix
{
	/// <summary>
	/// Lets other components start this screen through an implicit intent with this action.
	/// </summary>
	[IntentFilter(new[] { "elmetro.NewTrasnferSummary" }, Categories = new[] { "android.intent.category.DEFAULT" })]
	[Activity(Label = "Transfer Summary", MainLauncher = false, LaunchMode = LaunchMode.SingleTop, ScreenOrientation = ScreenOrientation.Portrait, Exported = true, ConfigurationChanges = (ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden | ConfigChanges.Orientation))]
	public class NewTransferSummaryActivity : ElmetroActivityEx
	{
		// Read once when the instance is constructed; every handler below changes this same object
		// and persists it with Save.
		TransferEx transfer = TransferEx.CurrentTransfer;

		TextView productNameTV;
		Button qtyButton;
		TextView weightTV;
		TextView uomTV;
		TextView lotTV;
		TextView expirationTV;
		TextView siteFromTV;
		TextView siteToTV;
		Button sendButton;
		Button printLabelButton;

		ListView listView;

		// Kept in ActivityState under "PickLabelsPrinted" as "1" or "0", so it survives leaving
		// and re-entering the screen.
		bool labelPrinted = false;

		// Stays null until the first UpdateInventory call finishes on its worker thread.
		List<SiteInventoryEx> inventories;

		// Binds the views, then copies the current transfer's fields into them; weight and
		// expiration are not used on this screen and are hidden.
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			InitializeActivity();

			weightTV.Visibility = ViewStates.Gone;
			expirationTV.Visibility = ViewStates.Gone;

			productNameTV.Text = transfer.Product.Name;
			qtyButton.Text = transfer.QtyToTransfer.ToString();
			uomTV.Text = "UoM: " + (transfer.UoM != null ? transfer.UoM.Name : "");
			lotTV.Text = transfer.ParameterValueToString();
			siteFromTV.Text = "From: " + transfer.SiteFrom.Name;
			siteToTV.Text = "To: " + transfer.SiteTo.Name;

			if (transfer.UoM == null)
				uomTV.Visibility = ViewStates.Gone;

			// The history holds the earlier partial sends of this same transfer, added in
			// SendButton_Click.
			listView.Adapter = new HistoryListAdapter(this, transfer.History);

			Intent.Dispose();
		}

		// Inflates the layout, restores the label flag from a saved state if one exists, and wires
		// the three click handlers.
		void InitializeActivity()
		{
			SetContentView(Resource.Layout.NewTransferSummaryLayout);

			RequestedOrientation = ScreenOrientation.Portrait;

			ActivityState state = ActivityState.GetState(GetType().FullName);
			if (state != null)
			{
				if (state.State.ContainsKey("PickLabelsPrinted"))
					labelPrinted = Convert.ToInt32(state.State["PickLabelsPrinted"]) > 0;
			}

			productNameTV = FindViewById<TextView>(Resource.Id.productNameTV);
			qtyButton = FindViewById<Button>(Resource.Id.qtyButton);
			weightTV = FindViewById<TextView>(Resource.Id.weightTV);
			uomTV = FindViewById<TextView>(Resource.Id.uomTV);
			lotTV = FindViewById<TextView>(Resource.Id.lotTV);
			expirationTV = FindViewById<TextView>(Resource.Id.expirationTV);
			siteFromTV = FindViewById<TextView>(Resource.Id.siteFromTV);
			siteToTV = FindViewById<TextView>(Resource.Id.siteToTV);
			sendButton = FindViewById<Button>(Resource.Id.sendButton);
			printLabelButton = FindViewById<Button>(Resource.Id.printLabelButton);
			listView = FindViewById<ListView>(Resource.Id.listView);

			sendButton.Click += SendButton_Click;
			printLabelButton.Click += PrintLabelButton_Click;
			qtyButton.Click += QtyTV_Click;
		}

		// Opens a modal dialog for editing QtyToTransfer; the lot, notes and weight parts of the
		// shared layout are hidden, and only the quantity can be changed.
		void QtyTV_Click(object sender, EventArgs e)
		{
			AlertDialog.Builder builder1 = new AlertDialog.Builder(this);
			builder1.SetTitle(transfer.Product.Name);

			LayoutInflater inflater2 = LayoutInflater.From(this);
			View view1 = inflater2.Inflate(Resource.Layout.ParLevelFix, null);

			TextView qtyTV = view1.FindViewById<TextView>(Resource.Id.qtyButton);
			qtyTV.Text = transfer.QtyToTransfer.ToString();
			qtyTV.SetSelectAllOnFocus(true);

			TextView weightTv1 = view1.FindViewById<TextView>(Resource.Id.weightTV);
			weightTv1.Visibility = ViewStates.Gone;

			Button uomButton = view1.FindViewById<Button>(Resource.Id.uomTV);
			LinearLayout uomLayout1 = view1.FindViewById<LinearLayout>(Resource.Id.uomLayout);

			if (transfer.UoM != null)
			{
				uomButton.Text = transfer.UoM.Name;
				uomButton.Tag = transfer.UoM.Id;
				// The unit is fixed to the transfer's UoM; its id goes in Tag and the button is
				// disabled.
				uomButton.Enabled = false;
			}
			else
			{
				uomLayout1.Visibility = ViewStates.Gone;
				uomButton.Tag = 0;
			}
			LinearLayout lotLayout2 = view1.FindViewById<LinearLayout>(Resource.Id.lotLayout);
			lotLayout2.Visibility = ViewStates.Gone;
			EditText notes1 = view1.FindViewById<EditText>(Resource.Id.notes);
			notes1.Visibility = ViewStates.Gone;

			qtyTV.RequestFocus();

			builder1.SetView(view1);
			builder1.SetPositiveButton(GetString(Resource.String.ok), (sender1, e1) => {

				try
				{
					// Text that is not a number throws here; the catch below logs it and nothing
					// is saved.
					double qty = Convert.ToDouble(qtyTV.Text);
					double qtyToUse = qty;
					// The entered quantity is in UoM units and inventory is in base units, so 3
					// with a Conversion of 12 is checked as 36.
					if (transfer.UoM != null)
						qtyToUse = qtyToUse * transfer.UoM.Conversion;

					// Matches the stock row on both product id and QR unique id, so stock of the
					// same product under another QR id is not counted.
					var inv = inventories.FirstOrDefault (x => x.ProductId == transfer.Product.Id && x.QRUniqueId == transfer.QrUniqueId);

					if (inv == null || inv.Qty < qtyToUse) {

						this.DisplayDialog (GetString (Resource.String.error), "You can transfer only " + (inv != null ? inv.Qty : 0).ToString () + " from " + TransferEx.CurrentTransfer.SiteFrom.Name + ". Do you want to adjust the qty and continue or cancel the process?", false, "Adjust", GetString (Resource.String.cancel), 
							(a, b) => {
								// Adjust converts the available stock back to UoM units, so 30 in
								// stock with a Conversion of 12 becomes 2.5; no stock gives 0.
								qty = inv != null ? inv.Qty : 0;
								if (qty > 0 && transfer.UoM != null)
									qty = qty / transfer.UoM.Conversion;

								transfer.QtyToTransfer = qty;
								transfer.Save();

								qtyButton.Text = transfer.QtyToTransfer.ToString ();
							}, 
							(a, b) => {
							});
						
						// Returning here keeps the rejected quantity from being saved; only the
						// Adjust choice changes the transfer.
						return;
					}

					transfer.QtyToTransfer = qty;

					transfer.Save();

					qtyButton.Text = transfer.QtyToTransfer.ToString ();
				}
				catch (Exception ex)
				{
					Logger.CreateLog(ex);
				}
			});

			builder1.SetNegativeButton(GetString(Resource.String.cancel), (sender1, e1) => {
			});
			builder1.SetCancelable(false);
			AlertDialog qtyDlg1 = builder1.Create();
			qtyDlg1.Show();
			// Opens the soft keyboard at once, so the preselected quantity can be typed over.
			qtyDlg1.Window.SetSoftInputMode(SoftInput.StateVisible);
		}


		// Saves this screen's state on the first resume only, then continues the activity chain
		// and refreshes the stock figures.
		protected override void OnResume()
		{
			base.OnResume ();

			// A logged-out session skips the state, navigation and inventory work.
			if (ElmetroActivityEx.loguedOut)
				return;

			try
			{
				ActivityState state = ActivityState.GetState(GetType().FullName);
				if (state == null)
				{
					state = new ActivityState();
					state.ActivityType = GetType().FullName;
					state.State["PickLabelsPrinted"] = labelPrinted ? "1" : "0";
					ActivityState.AddState(state);
				}
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
			}

			LoadNextActivity();

			UpdateInventory ();
		}

		// Loads source-site stock for the product in the background while a non-cancelable
		// progress dialog is shown.
		void UpdateInventory()
		{
			ProgressDialog progress = ProgressDialog.Show(this, "", "Loading", true);
			ThreadPool.QueueUserWorkItem(state =>
			{
				bool error = false;

				try
				{
					inventories = DataAccessEx.GetInventoryForSiteProduct(transfer.SiteFrom.Id, transfer.Product.Id.ToString());
				}
				catch (Exception ex)
				{
					Logger.CreateLog(ex);
					error = true;
				}
				finally
				{
					// The finally block hides the progress dialog on both success and failure, and
					// the UI work is posted to the main thread.
					RunOnUiThread(() => {

						progress.Dismiss ();

						if (error)
							this.DisplayDialog (GetString (Resource.String.error), "Error Updating Inventory");
					});
				}
			});
		}

		// Back asks for confirmation. Confirming undoes this screen's edits and returns to the
		// details screen.
		public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
			{
				this.DisplayDialog(GetString(Resource.String.lastChance), "If you go back you lose all the changes you did. Are you sure you want to continue?", false, GetString(Resource.String.yes), GetString(Resource.String.no),
					(a, b) =>
					{
						// Restores the full quantity and clears the destination, so the details
						// screen starts from the unsplit transfer.
						transfer.QtyToTransfer = transfer.Qty;
						transfer.SiteTo = null;
						transfer.Save();
						GoBackToDetails();
					},
					(a, b) =>
					{
					}
				);
			}

			return true;
		}

		// Returns to StartTransferActivity for the same source site after the transfer is fully
		// sent.
		void GoBack()
		{
			Type activityType = typeof(StartTransferActivity);

			var intent = new Intent(this, activityType);

			// Drops the saved activity states above the start screen, to match the ClearTop flag
			// that removes the activities above it.
			ActivityState.RemoveStatesUntilGetType(typeof(StartTransferActivity).FullName);

			intent.AddFlags(ActivityFlags.ClearTop);
			intent.PutExtra("SiteIdIntent", TransferEx.CurrentTransfer.SiteFrom.Id);
			StartActivity(intent);
		}

		// Returns to TransferDetailsActivity and removes the saved states and activities above it.
		void GoBackToDetails()
		{
			Type activityType = typeof(TransferDetailsActivity);
			Intent intent = new Intent(this, activityType);

			ActivityState.RemoveStatesUntilGetType(activityType.FullName);

			intent.AddFlags(ActivityFlags.ClearTop);
			StartActivity(intent);
		}

		// Writes the serialized transfer to a temp file and passes the file path to
		// DataAccessEx.SendTransfer on a worker thread, then reports the result on the UI thread.
		void SendButton_Click(object sender, EventArgs e)
		{
			ProgressDialog progress = ProgressDialog.Show(this, "", "Loading", true);
			ThreadPool.QueueUserWorkItem(state =>
		  {
				bool error = false;

				var tmpFile = System.IO.Path.GetTempFileName();

				try
				{
					System.IO.StreamWriter writer = new System.IO.StreamWriter(tmpFile);
					writer.WriteLine(transfer.Serialize());
					writer.Close();

					DataAccessEx.SendTransfer(tmpFile);
				}
				catch (Exception ex)
				{
					Logger.CreateLog(ex);
					error = true;
				}
				finally
				{
					// The temp file is deleted whether or not the send succeeded.
					if (System.IO.File.Exists(tmpFile))
						System.IO.File.Delete(tmpFile);

					RunOnUiThread(() =>
					{
						progress.Dismiss();

						if (error)
						{
							this.DisplayDialog(GetString(Resource.String.error), "Error sending the transfer");
						}
						else
						{
							this.DisplayDialog(GetString(Resource.String.sent), "Transfer sent successfully", GetString(Resource.String.ok),
							(a, b) =>
							{
								// A partial send is kept open: with Qty 10 and QtyToTransfer 4, a
								// history entry for 4 is added, Qty and QtyToTransfer become 6,
								// and the destination is cleared. Sending all 10 resets the
								// transfer instead.
								if (transfer.Qty > transfer.QtyToTransfer)
								{
									transfer.History.Add(new TransferHistory
									{
										SiteTo = transfer.SiteTo,
										Qty = transfer.QtyToTransfer,
										QrUniqueId = transfer.QrUniqueId,
										ParameterValues = transfer.ParameterValues
									});

									transfer.Qty -= transfer.QtyToTransfer;
									transfer.QtyToTransfer = transfer.Qty;
									transfer.SiteTo = null;
									// The remaining quantity gets a fresh UniqueId before it is
									// saved and sent again.
									transfer.UniqueId = Guid.NewGuid().ToString();
									transfer.Save();

									GoBackToDetails();
								}
								else
								{
									transfer.Reset();
									GoBack();
								}
							});
						}
					});
				}
			});
		}

		void PrintLabelButton_Click(object sender, EventArgs e)
		{
			PrinterProvider.PrintLabelDocument(this, PrintLabel);
		}

		// Print callback: an empty string means success, and any other string is the error text.
		// The label flag is set only after the printer reports success.
		string PrintLabel(int copies)
		{
			var printer = PrinterProvider.CurrentPrinter();

			var label1 = new LabelEx(transfer);

			var list1 = new List<LabelEx> { label1 };

			if (!printer.PrintLabel(list1, ZebraLabelType.Transfer, copies))
				return GetString(Resource.String.print_label_error);

			labelPrinted = true;

			var state = ActivityState.GetState(GetType().FullName);
			// The state exists only after OnResume has created it; without it, the flag stays in
			// memory only.
			if (state != null)
			{
				state.State["PickLabelsPrinted"] = labelPrinted ? "1" : "0";
				ActivityState.Save();
			}

			return string.Empty;
		}

		// Releases the native view wrappers and the list adapter, clears the fields, and forces a
		// garbage collection.
		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (productNameTV != null)
				productNameTV.Dispose();
			productNameTV = null;

			if (qtyButton != null)
				qtyButton.Dispose();
			qtyButton = null;

			if (weightTV != null)
				weightTV.Dispose();
			weightTV = null;

			if (uomTV != null)
				uomTV.Dispose();
			uomTV = null;

			if (lotTV != null)
				lotTV.Dispose();
			lotTV = null;

			if (expirationTV != null)
				expirationTV.Dispose();
			expirationTV = null;

			if (siteFromTV != null)
				siteFromTV.Dispose();
			siteFromTV = null;

			if (siteToTV != null)
				siteToTV.Dispose();
			siteToTV = null;

			if (sendButton != null)
				sendButton.Dispose();
			sendButton = null;

			if (printLabelButton != null)
				printLabelButton.Dispose();
			printLabelButton = null;

			if (listView.Adapter != null)
				listView.Adapter.Dispose();
			if (listView != null)
				listView.Dispose();
			listView = null;

			GC.Collect();
		}

		// Shows one row per earlier partial send: the destination site and the transferred
		// quantity.
		class HistoryListAdapter : BaseAdapter
		{
			NewTransferSummaryActivity activity;
			List<TransferHistory> history;

			public HistoryListAdapter(NewTransferSummaryActivity context, List<TransferHistory> sites)
				: base()
			{
				this.activity = context;
				history = sites;
			}

			public override int Count { get { return history.Count; } }

			public override Java.Lang.Object GetItem(int position)
			{
				return history[position];
			}

			public override long GetItemId(int position)
			{
				// The row position is the item id, since history entries have no id of their own.
				return position;
			}

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				bool newView = (convertView == null);
				// Reuses a recycled row if one is supplied, and inflates a new one otherwise.
				View view = convertView == null ? activity.LayoutInflater.Inflate(Resource.Layout.NewTransferHistoryItemLayout, parent, false) : convertView;

				TransferHistory transfer = history[position];

				TextView siteTV = view.FindViewById<TextView>(Resource.Id.transferTV);
				TextView qtyTV = view.FindViewById<TextView>(Resource.Id.qtyTV);
			
				siteTV.Text = transfer.SiteTo.Name;
				qtyTV.Text = "Transferred Qty: " + transfer.Qty.ToString();

				return view;
			}
		}
	}
}
