/*
 * Shows one line of an item receipt or PO with its product, on-hand, ordered, received and pending
 * figures, and lists that line's received details so they can be edited, deleted or labelled.
 * OnCreate finds the receipt and its master line from intent extras or the saved ActivityState,
 * and OnResume reloads the details on a worker thread before Refresh redraws the counters and list
 * on the UI thread. Adding or editing a quantity opens the receive-item activity for a result, and
 * OnActivityResult refreshes the list and highlights the detail it returns. A product scan
 * switches to the matching PO line, or offers to add one, and then opens the receive screen. The
 * isRunning flag, taken under lockedObject, keeps Back and Done from running GoBack a second time
 * while the first call is still in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using DrameTia;

namespace BelnoLix
{
	[Activity(Label = "@string/itemReceipt", LaunchMode = Android.Content.PM.LaunchMode.SingleTop, MainLauncher = false, 
		ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait,
		ConfigurationChanges = Android.Content.PM.ConfigChanges.Keyboard | Android.Content.PM.ConfigChanges.KeyboardHidden| Android.Content.PM.ConfigChanges.ScreenSize, 
		Exported=true)]
	[IntentFilter(new string[] {"elmetro.NewItemReceiptDetailsActivity"}, Categories = new string[] {"android.intent.category.DEFAULT"})]
	public class NewItemReceiptDetailsActivity : ElmetroScanActivityEx
	{
		// Request code for the receive-item activity, used for both adding and editing; an Ok
		// result refreshes the list and highlights the detail that comes back.
		const int addEditCode = 123;
		// Request code for check-in results; an Ok result only triggers Refresh.
		const int checkinCode = 1234;

		Button doneButton;
		Button checkInButton;

		TextView productNameTV;
		TextView onHandTV;
		TextView orderedTV;
		TextView receivedTV;
		TextView pendingTV;
		TextView upcTV;
		TextView pkgTV;
		TextView uomTV;

		Button addQtyButton;
		Button printLabelButton;

		ListView detailsList;

		ListAdapter adapter;

		string poUniqueId;
		string poMasterUniqueId;
		// Set from the intent and used once by UpdateDetails, which then clears it so later
		// resumes don't reopen the receive screen.
		bool fromScan = false;
		int palletId = 0;

		ItemReceiptEx po;
		// The PO detail whose UniqueId matches poMasterUniqueId; ScannerDoTheThing can replace it
		// with another line of the same PO.
		ItemReceiptMasterDetailEx master;

		// Set while GoBack runs from Back or Done, checked under lockedObject.
		bool isRunning;
		object lockedObject = new object();

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// Must run first, because the code below writes to the views it looks up.
			InitializeActivity();

			poUniqueId = Intent.GetStringExtra("PoIdIntent");
			poMasterUniqueId = Intent.GetStringExtra("MasterDetId");
			fromScan = Intent.GetIntExtra("FromScannerIntent", 0) > 0;
			palletId = Intent.GetIntExtra("FromScannerIntent", 0);

			// An empty PO id means the extras are missing, so both ids are taken from the
			// ActivityState saved for this activity type.
			if (string.IsNullOrEmpty(poUniqueId))
			{
				var state = ActivityState.GetState(this.GetType().FullName);
				if (state != null)
				{
					if (state.State.ContainsKey("PoIdIntent"))
						poUniqueId = Convert.ToString(state.State["PoIdIntent"]);

					if (state.State.ContainsKey("MasterDetId"))
						poMasterUniqueId = Convert.ToString(state.State["MasterDetId"]);
				}
			}

			po = ItemReceiptEx.Find(poUniqueId);
			master = po.Details.FirstOrDefault(x => x.UniqueId == poMasterUniqueId);

			productNameTV.Text = master.Product.Name;
			// A non-inventory product that has an item description shows that description instead
			// of the product name.
			if (master.Product.ItemType == ProductType.Non_Inventory && !string.IsNullOrEmpty(master.ItemDescription))
			{
				productNameTV.Text = master.ItemDescription;
			}
			upcTV.Text = "UPC: " + master.Product.UPC;
			// The package text comes from the product's "pkg" extra field, and the label is left
			// empty when it has no value.
			var pkg = DataAccess.GetSingleUDF("pkg", master.Product.Extrafields);
			pkgTV.Text = !String.IsNullOrEmpty(pkg) ? "Pkg: " + pkg : "";
			uomTV.Text = master.UoM != null ? "UoM: " + master.UoM.Name : "";

			if (master.Product.ItemType == ProductType.Non_Inventory)
				checkInButton.Visibility = ViewStates.Invisible;

			// The print button is removed only when the customization flag is on and the product
			// is non-inventory.
			printLabelButton.Visibility = Config.BrarenoCustomization && master.Product.ItemType == ProductType.Non_Inventory ? ViewStates.Gone : ViewStates.Visible;

			Intent.Dispose();
		}

		protected override void OnResume()
		{
			base.OnResume();

			// Runs on every resume, so changes made in child activities show up when control
			// returns here.
			UpdateDetails(fromScan);
		}

		void UpdateDetails(bool fromScan)
		{
			// The fetch runs on the thread pool. The finally block posts back to the UI thread, so
			// the progress dialog is dismissed whether or not the fetch threw.
			var p = ProgressDialog.Show(this, "", "Loading", true);
			ThreadPool.QueueUserWorkItem(delegate (object state)
			{
				WarehouseException exception = null;
				try
				{
					DataAccessEx.GetPODetails(po, master);
				}
				catch (WarehouseException exc)
				{
					Logger.CreateLog(exc);
					exception = exc;
				}
				finally
				{
					RunOnUiThread(delegate
					{
						p.Dismiss();

						if (exception != null)
						{
							ActivityExtensionMethods.DisplayDialog(this, GetString(Resource.String.error), exception.Message, GetString(Resource.String.ok),
								delegate (object sender, DialogClickEventArgs e)
								{
									// A transaction-status error goes back to the header activity
									// that fits the PO type, removes saved states down to it and
									// uses ClearTop. LineNotFound closes this screen with an Ok
									// result.
									if (exception.Type == WarehouseExceptionType.TransactionStatus)
									{
										Type activityType = typeof(NewPOHeaderActivity);

										if (po.Type == EntityTypeEx.ItemReceipt)
											activityType = typeof(ItemReceiptHeaderActivity);

										Intent intent = new Intent(this, activityType);
										ActivityState.RemoveStatesUntilGetType(activityType.FullName);
										intent.AddFlags(ActivityFlags.ClearTop);
										StartActivity(intent);
									}
									else if (exception.Type == WarehouseExceptionType.LineNotFound)
									{
										ContinueGoingBack();
									}
								}
							);

							// After an error, Refresh and the scan follow-up are skipped.
							return;
						}

						Refresh();

						if (fromScan)
						{
							// master.Product always matches master here, so this opens the receive
							// screen in scanner mode.
							ScannerDoTheThing(master.Product);
						}

						// Clears the field, which the lambda's parameter of the same name hides.
						this.fromScan = false;
					});
				}
			});
		}

		// Back runs GoBack once under the guard. The method returns true for every key, so all key
		// presses stop here.
		public override bool OnKeyDown([Android.Runtime.GeneratedEnum] Android.Views.Keycode keyCode, Android.Views.KeyEvent e)
		{
			if (keyCode == Keycode.Back)
			{
				lock(lockedObject)
				{
					if (isRunning)
						return true;

					isRunning = true;

					GoBack();
				}
				isRunning = false;
			}

			return true;
		}

		// A master line with nothing ordered and no received details is deleted before leaving.
		void GoBack()
		{
			if (master.TotalOrdered == 0 && master.Details.Count == 0)
				DataAccessEx.DeletePOMasterDetail(po, master);

			ContinueGoingBack();
		}

		void ContinueGoingBack()
		{
			Intent intent = new Intent();
			// Finishes with Result.Ok and an empty intent.
			SetResult(Result.Ok, intent);
			Finish();
		}

		void InitializeActivity()
		{
			SetContentView(Resource.Layout.atNewItemReceipt);

			RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

			doneButton = FindViewById<Button>(Resource.Id.doneButton);
			checkInButton = FindViewById<Button>(Resource.Id.checkInButton);
			productNameTV = FindViewById<TextView>(Resource.Id.productName);
			onHandTV = FindViewById<TextView>(Resource.Id.onHand);
			upcTV = FindViewById<TextView>(Resource.Id.upc);
			pkgTV = FindViewById<TextView>(Resource.Id.pkg);
			uomTV = FindViewById<TextView>(Resource.Id.uom);
			orderedTV = FindViewById<TextView>(Resource.Id.ordered);
			receivedTV = FindViewById<TextView>(Resource.Id.receivedQty);
			pendingTV = FindViewById<TextView>(Resource.Id.pending);

			addQtyButton = FindViewById<Button>(Resource.Id.addQtyButton);
			printLabelButton = FindViewById<Button>(Resource.Id.printButton);

			detailsList = FindViewById<ListView>(Resource.Id.detailsList);

			doneButton.Click += DoneButton_Click;
			printLabelButton.Click += PrintLabelButton_Click;
			addQtyButton.Click += AddQtyButton_Click;
			checkInButton.Visibility = ViewStates.Invisible;
		}

		void DoneButton_Click(object sender, EventArgs e)
		{
			lock (lockedObject)
			{
				if (isRunning)
					return;

				isRunning = true;
				GoBack();
			}

			isRunning = false;
		}

		void Refresh()
		{
			// Printing and check-in are enabled only when the line has at least one received
			// detail.
			printLabelButton.Enabled = checkInButton.Enabled = master.Details.Count > 0;
			
			var onHand = master.ProductOH;
			// On-hand is shown in the line's UoM. For example, ProductOH 24 with Conversion 12
			// shows 2, rounded to Config.Round digits.
			if (master.UoM != null)
			{
				onHand /= master.UoM.Conversion;
			}
			onHandTV.Text = string.Format("On Hand: {0}", Math.Round(onHand, Config.Round), master.UoMName);
			orderedTV.Text = string.Format("Ordered: {0}", master.TotalOrdered);
			receivedTV.Text = string.Format("Received: {0}", master.TotalReceived);
			var pending = master.Pending;
			// A negative pending value, such as -2, is shown as 0.
			pending = pending > 0 ? pending : 0;
			pendingTV.Text = string.Format("Pending: {0}", pending);

			// The adapter is rebuilt with new Line wrappers, so checkbox selections are cleared on
			// every refresh.
			adapter = new ListAdapter(this, master.Details.Select(x => new Line { Detail = x }).ToList());
			detailsList.Adapter = adapter;
		}

		void AddQtyButton_Click(object sender, EventArgs e)
		{
			AddQtyButton_Click(false);
		}

		// The activity type to open comes from ElmetroActivityManager. The scanner flag is sent as
		// the text "1" or "0".
		void AddQtyButton_Click(bool fromScanner)
		{
			Intent intent = new Intent(this, ElmetroActivityManager.GetTypeForReceiveItemActivity());
			intent.PutExtra("PoIdIntent", po.UniqueId);
			intent.PutExtra("MasterDetId", master.UniqueId);
			intent.PutExtra("FromScannerIntent", fromScanner ? "1" : "0");
			StartActivityForResult(intent, addEditCode);
		}

		// Deletes the detail and reloads the line on the thread pool. Besides the errors
		// UpdateDetails handles, LineLocked and DetailNotFound also close this screen.
		void DeleteDetail(ItemReceiptDetailEx detail)
		{
			var p = ProgressDialog.Show(this, "", "Loading", true);

			ThreadPool.QueueUserWorkItem(delegate (object state) { 

				WarehouseException exception = null;
				try
				{
					DataAccessEx.DeletePODetail(po, detail, master.UniqueId);
					DataAccessEx.GetPODetails(po, master);
				}
				catch (WarehouseException exc)
				{
					exception = exc;
				}

				RunOnUiThread(delegate
				{
					p.Dismiss();

					if (exception != null)
					{
						ActivityExtensionMethods.DisplayDialog(this, GetString(Resource.String.error), exception.Message, GetString(Resource.String.ok),
							delegate (object sender, DialogClickEventArgs e)
							{
								if (exception.Type == WarehouseExceptionType.TransactionStatus)
								{
									Type activityType = typeof (NewPOHeaderActivity);

									if (po.Type == EntityTypeEx.ItemReceipt)
										activityType = typeof (ItemReceiptHeaderActivity);

									Intent intent = new Intent(this, activityType);
									ActivityState.RemoveStatesUntilGetType(activityType.FullName);
									intent.AddFlags(ActivityFlags.ClearTop);
									StartActivity(intent);
								}
								else if (exception.Type == WarehouseExceptionType.LineNotFound
									|| exception.Type == WarehouseExceptionType.LineLocked
									|| exception.Type == WarehouseExceptionType.DetailNotFound)
								{
									ContinueGoingBack();
								}
							}
						);

						return;
					}

					Refresh();
				});
			});
		}

		// Passing the detail's id makes the receive screen edit that detail instead of adding a
		// new one.
		void EditDetail(ItemReceiptDetailEx detail)
		{
			Intent intent = new Intent(this, ElmetroActivityManager.GetTypeForReceiveItemActivity());
			intent.PutExtra("PoIdIntent", po.UniqueId);
			intent.PutExtra("MasterDetId", master.UniqueId);
			intent.PutExtra("PoDetIdIntent", detail.UniqueId);
			StartActivityForResult(intent, addEditCode);
		}

		protected override void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data)
		{
			if (requestCode == addEditCode)
			{
				if (resultCode == Result.Ok)
				{
					Refresh();

					// The id of the last detail saved on the receive screen, if any, is used to
					// highlight and scroll to that row.
					var lastPoDet = data.GetStringExtra("LastDetId");
					if (lastPoDet != null)
						SetViewToCurrentDetail(master.Details.FirstOrDefault(x => x.UniqueId == lastPoDet));
				}
			}
			else if (requestCode == checkinCode)
			{
				if (resultCode == Result.Ok)
				{
					Refresh();
				}
			}
		}

		void PrintLabelButton_Click(object sender, EventArgs e)
		{
			// PrintLabels is passed as a callback with the copy count. It returns an error text,
			// or an empty string once printing has finished.
			PrinterProvider.PrintLabelDocument(this, PrintLabels);
		}

		string PrintLabels(int copies)
		{
			var selectedLines = (detailsList.Adapter as ListAdapter).GetSelectedLines();

			// If any selected line has nothing received, the whole print is refused.
			if (selectedLines.Any(x => x.Detail.Received == 0))
			{
				return "Please select only the lines you already received";
			}

			// With no selection, every line is passed, and ContinuePrintingLabels skips lines that
			// have nothing received.
			if (selectedLines.Count == 0)
			{
				return ContinuePrintingLabels((detailsList.Adapter as ListAdapter).lines, copies);
			}
			else
			{
				return ContinuePrintingLabels(selectedLines, copies);
			}
		}

		string ContinuePrintingLabels(List<Line> lines, int copies)
		{
			var currentPrinter = PrinterProvider.CurrentPrinter();
			var details = new List<ItemReceiptDetailEx>();
			foreach (var det in lines.Select(x => x.Detail))
			{
				details.Add(det);
			}

			var toPrintList = new List<List<LabelEx>>();
			var toPrintBatch = new List<LabelEx>();
			foreach (var det in details)
			{
				if (det.Received == 0)
					continue;

				// One label object is built per detail and added to the batches once for each
				// copy.
				var label = new LabelEx(this.po, det);

				var numCopies = copies;

				// With per-quantity printing, the received amount is truncated. For example, 2
				// copies with 3.5 received gives 2 × 3 = 6 labels.
				if (Config.PrintLabelPerReceivedQty)
					numCopies = copies * (int)det.Received;

				for (var i = 0; i < numCopies; i++)
				{
					// Labels are split into batches by Config.MaxLabelToPrint, and a new batch
					// starts once the current one holds more than that limit.
					if (toPrintBatch.Count > Config.MaxLabelToPrint)
					{
						toPrintList.Add(toPrintBatch);
						toPrintBatch = new List<LabelEx>();
					}
					toPrintBatch.Add(label);
				}
			}

			// The last, possibly partial, batch is appended after the loop.
			toPrintList.Add(toPrintBatch);

			foreach (var batch in toPrintList)
			{
				// Copies are already expanded, so each batch is sent with a count of 1. The first
				// failure returns at once, and no detail is then marked as printed.
				if (!currentPrinter.PrintLabel(batch, ZebraLabelType.ItemReceipt, 1))
					return GetString(Resource.String.anErrorHappenedWhilePrintingTheLabels);
			}

			// Details are marked as labelled and saved only after every batch has printed.
			foreach (var det in details)
			{
				if (det.Received == 0)
					continue;

				det.LabelPrinted = true;
			}
			DataAccessEx.SetReceivedLabelPrinted(details);


			// The list is redrawn on the UI thread so that the "label printed" markers show.
			RunOnUiThread(() => {
				this.adapter.NotifyDataSetChanged();
			});

			return string.Empty;
		}

		// Derives from Java.Lang.Object so the adapter's GetItem can return it. Checked holds the
		// row's checkbox selection.
		class Line : Java.Lang.Object
		{
			public ItemReceiptDetailEx Detail { get; set; }
			public bool Checked { get; set; }
		}

		class ListAdapter : BaseAdapter
		{
			NewItemReceiptDetailsActivity activity;
			public List<Line> lines;

			public ListAdapter(NewItemReceiptDetailsActivity context, List<Line> lines)
			{
				this.activity = context;
				this.lines = lines;
			}


			public override int Count
			{
				get
				{
					return lines.Count;
				}
			}

			public override Java.Lang.Object GetItem(int position)
			{
				return lines[position];
			}

			public override long GetItemId(int position)
			{
				return position;
			}

			/// <summary>
			/// Rows are recycled. Click handlers are attached only to newly inflated views, but the
			/// tags are reset on every call, so a recycled handler acts on the row's current
			/// detail.
			/// </summary>
			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				bool isNew = convertView == null;
				View view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.atItemReceiptRow, parent, false);

				var line = lines[position];

				CheckBox checkBox = view.FindViewById<CheckBox>(Resource.Id.checkBox);
				TextView locationTV = view.FindViewById<TextView>(Resource.Id.location);
				TextView productIdentificationTV = view.FindViewById<TextView>(Resource.Id.productIdentification);
				TextView productParametersTv = view.FindViewById<TextView>(Resource.Id.productParameters);
				TextView commentTv = view.FindViewById<TextView>(Resource.Id.commentTextView);
				TextView labelPrintedLabel = view.FindViewById<TextView>(Resource.Id.labelPrintedLabel);
				var editButton = view.FindViewById<Button>(Resource.Id.editButton);
				var removeButton = view.FindViewById<Button>(Resource.Id.removeButton);

				checkBox.Checked = line.Checked;
				productIdentificationTV.Text = "Lot: " + line.Detail.Lot;
				productParametersTv.Text = line.Detail.ParameterValuesToString();
				locationTV.Text = "Location: " + line.Detail.Site.Name;
				// Location is hidden for non-inventory products, and the lot line is always
				// hidden.
				locationTV.Visibility = line.Detail.Product.ItemType == ProductType.Non_Inventory ? ViewStates.Gone : ViewStates.Visible;
				productIdentificationTV.Visibility = ViewStates.Gone;
				labelPrintedLabel.Visibility = line.Detail.LabelPrinted ? ViewStates.Visible : ViewStates.Gone;
				commentTv.Text = "Comment: " + line.Detail.Comment;
				commentTv.Visibility = String.IsNullOrEmpty(line.Detail.Comment) ? ViewStates.Gone : ViewStates.Visible;
				// The edit button shows the received quantity and opens that detail for editing.
				editButton.Text = line.Detail.Received.ToString();
				editButton.Tag = line.Detail;
				removeButton.Tag = line.Detail;
				checkBox.Tag = line;

				if (isNew)
				{
					editButton.Click += EditButton_Click;
					removeButton.Click += DeleteButton_Click;
					checkBox.Click += CheckBox_Click;
				}

				// Highlights the row that SetViewToCurrentDetail last selected.
				if (activity.currentPosition == position)
					view.SetBackgroundColor(Config.BlueColor);
				else
					view.SetBackgroundColor(Android.Graphics.Color.White);

				return view;
			}

			void CheckBox_Click(object sender, EventArgs e)
			{
				var checkBox = sender as CheckBox;
				var line = checkBox.Tag as Line;
				line.Checked = checkBox.Checked;
			}

			void DeleteButton_Click(object sender, EventArgs e)
			{
				var button = sender as Button;
				var detail = button.Tag as ItemReceiptDetailEx;
				activity.DeleteDetail(detail);
			}

			void EditButton_Click(object sender, EventArgs e)
			{
				var button = sender as Button;
				var detail = button.Tag as ItemReceiptDetailEx;
				activity.EditDetail(detail);
			}

			public List<Line> GetSelectedLines()
			{
				return lines.Where(x => x.Checked).ToList();
			}

			/// <summary>
			/// Checks every line whose label is not yet printed, unchecks the rest and redraws the
			/// list.
			/// </summary>
			public void SelectNoPrintedLabels()
			{
				foreach(var line in lines)
				{
					line.Checked = !line.Detail.LabelPrinted;
				}

				NotifyDataSetChanged();
			}
		}

		// Runs on the UI thread and marks the scanner as busy. When a product is found,
		// ScannerDoTheThing releases the scanner; otherwise it is released at the end, including
		// after an exception.
		public override void OnDecodeData(object sender, EventArgs e)
		{
			RunOnUiThread(() =>
			{
				Logger.CreateLog("NewItemReceiptDetailsActivity OnDecodeData");

				try
				{
					SetScannerWorking();

					string scanCode = (string) sender;

					ProductEx productEx = this.FindScannedProductEx(scanCode);

					if (productEx != null)
					{
						ScannerDoTheThing(productEx);
						return;
					}
				}
				catch (Exception exc)
				{
					ActivityExtensionMethods.ManageException(exc);
				}

				ReleaseScanner();
			});
		}

		// A scan of the current product opens the receive screen. Otherwise the PO's lines for the
		// scanned product decide the outcome: none found, exactly one, or several.
		void ScannerDoTheThing(ProductEx product)
		{

			if (product.Id == master.Product.Id)
			{
				AddQtyButton_Click(true);
				ReleaseScanner();
				return;
			}

			var newLines = po.Details.Where(x => x.Product.Id == product.Id).ToList();

			if (newLines.Count == 0)
			{
				// A product not in the PO is only warned about for non-item-receipt documents when
				// receiving more than ordered is off. Otherwise the user is asked whether to add
				// it as a new line.
				if (po.Type != EntityTypeEx.ItemReceipt && !Config.ReceiveMoreThanOrdered)
				{
					this.DisplayDialog(GetString(Resource.String.warning), "The scanned product is not in the PO.");
					ReleaseScanner();
				}
				else
				{
					this.DisplayDialog(GetString(Resource.String.warning), "The scanned product is not in the PO. Are you sure you want to continue receiving it?", false,
									GetString(Resource.String.yes), GetString(Resource.String.no), delegate (object sender, DialogClickEventArgs e)
									{
										// On "yes" the new master line is saved and made current.
										// The recursive call then matches the current product and
										// opens the receive screen.
										ItemReceiptMasterDetailEx newMaster = new ItemReceiptMasterDetailEx { Product = product };
										DataAccessEx.AddPOMasterDetail(po, newMaster);
										this.master = newMaster;

										productNameTV.Text = master.Product.Name;

										// Updates the saved state so that recreating the activity
										// restores this PO and product.
										var state = ActivityState.GetState(this.GetType().FullName);
										if (state != null)
										{
											state.State["PoIdIntent"] = this.poUniqueId;
											state.State["PoDetIdIntent"] = this.poMasterUniqueId;
											state.State["ProdIdIntent"] = master.Product.Id.ToString();
										}

										Refresh();
										ScannerDoTheThing(product);
									}, 
									delegate (object sender, DialogClickEventArgs e)
									{
									}
					);													
				}
			}
			else if (newLines.Count == 1)
			{
				// With exactly one match, the activity switches to that line. The recursive call
				// then takes the first branch and opens the receive screen.
				master = newLines[0];
				productNameTV.Text = master.Product.Name;

				var state = ActivityState.GetState(this.GetType().FullName);
				if (state != null)
				{
					state.State["PoIdIntent"] = this.poUniqueId;
					state.State["PoDetIdIntent"] = this.poMasterUniqueId;
					state.State["ProdIdIntent"] = master.Product.Id.ToString();
				}

				Refresh();
				ScannerDoTheThing(product);
			}
			else
			{
				// Several lines for the same product are not resolved here, so only the scanner is
				// released.
				ReleaseScanner();
			}
		}

		#region Cleaning

		// Disposes the cached views and the adapter, sets them to null and forces a garbage
		// collection.
		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (productNameTV != null)
			{
				productNameTV.Dispose();
				productNameTV = null;
			}

			if (onHandTV != null)
			{
				onHandTV.Dispose();
				onHandTV = null;
			}

			if (orderedTV != null)
			{
				orderedTV.Dispose();
				orderedTV = null;
			}

			if (receivedTV != null)
			{
				receivedTV.Dispose();
				receivedTV = null;
			}

			if (pendingTV != null)
			{
				pendingTV.Dispose();
				pendingTV = null;
			}

			if (upcTV != null)
			{
				upcTV.Dispose();
				upcTV = null;
			}

			if (pkgTV != null)
			{
				pkgTV.Dispose();
				pkgTV = null;
			}

			if (addQtyButton != null)
			{
				addQtyButton.Dispose();
				addQtyButton = null;
			}

			if (printLabelButton != null)
			{
				printLabelButton.Dispose();
				printLabelButton = null;
			}

			if (adapter != null)
			{
				adapter.Dispose();
				adapter = null;
			}

			if (detailsList != null)
			{
				detailsList.Dispose();
				detailsList = null;
			}

			GC.Collect();
		}

		#endregion

		// Index of the highlighted row in the adapter; -1 means no row is highlighted.
		int currentPosition = -1;
		// Finds the detail's row by UniqueId, skipping null ids, then reassigns the adapter,
		// scrolls to the row and redraws it highlighted. A null detail or no match changes
		// nothing, and exceptions are only logged.
		void SetViewToCurrentDetail(ItemReceiptDetailEx detail)
		{
			if (detail == null)
				return;

			try
			{
				var pos = -1;

				for (int i = 0; i < master.Details.Count; i++)
				{
					if (adapter.lines[i].Detail.UniqueId != null && adapter.lines[i].Detail.UniqueId == detail.UniqueId)
					{
						pos = i;
						break;
					}
				}

				if (pos != -1)
				{
					currentPosition = pos;
					detailsList.Adapter = adapter;
					detailsList.SetSelection(pos);
					adapter.NotifyDataSetChanged();
				}
			}
			catch (Exception exc)
			{
				Logger.CreateLog(exc);
			}
		}
	}
}
