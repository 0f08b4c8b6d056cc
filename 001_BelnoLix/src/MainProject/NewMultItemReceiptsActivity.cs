/*
 * Shows several purchase-order item receipts as one list, grouped by product and unit of measure,
 * and lets the user search, scan, print and send them. OnCreate takes the receipt ids from the
 * intent, or from saved ActivityState when present, and loads each receipt. OnResume records that
 * state and calls Refresh, which builds the ProductLine groups on a worker thread; UpdateUi then
 * binds them through ProdLineAdapter and DetailsAdapter. A scanned barcode goes through
 * ScannerDoTheThing, SelectUoM, SelectPO and SelectSoli to reach GoToLineDetails. Printing and
 * sending run on the thread pool and report back on the UI thread, and GoBack and refresh delete
 * the local receipts before they navigate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DrameTia;
using SQLite;

namespace BelnoLix
{
	/// <summary>
	/// Orientation, locale and screen-size changes are declared as handled by the activity, so
	/// Android does not recreate it and the loaded fields survive rotation.
	/// </summary>
	[Activity (Label = "Receiving Group", MainLauncher = false, ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait, LaunchMode = global::Android.Content.PM.LaunchMode.SingleTop, ConfigurationChanges = ((global::Android.Content.PM.ConfigChanges) ((global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.Locale) | global::Android.Content.PM.ConfigChanges.ScreenSize)), Exported = true)]			
	[IntentFilter(new String[] {"elmetro.NewMultItemReceipts"}, Categories=new String[]{"android.intent.category.DEFAULT"})]
	public class NewMultItemReceiptsActivity : ElmetroScanActivityEx
	{
		// Receipts loaded in OnCreate. Refresh, printing and sending all walk this list. Its order
		// is also the order of the PO picker in ScannerDoTheThing, whose chosen index is read back
		// from it.
		List<ItemReceiptEx> itemReceipts = new List<ItemReceiptEx>();
		Button sendButton;
		Button printButton;
		Button refreshButton;
		SearchView searchView;
		ListView detailsLV;
		Button searchBybtn;
		// Comma-separated unique ids of the receipts, passed on unchanged to the loading screen
		// and the reason screen.
		string poUniqueIds;
		string groupUniqueId;
		// Lower-cased search text; an empty value makes Filter return every group.
		string searchCriteria = "";
		// Groups built by Refresh. Each Refresh replaces the list and all of its Line objects, so
		// checkbox selections do not carry over from one refresh to the next.
		List<ProductLine> lines = new List<ProductLine>();
			
		// Intent extras are read first and then overridden by any saved ActivityState, so the
		// stored ids win when the screen is revisited. The ids extra or the saved state must be
		// present, because the value is split without a null check. Ids with no matching receipt
		// are skipped, and the Intent is disposed at the end, so later code uses only the fields.
		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			InitializeActivity ();

			poUniqueIds = Intent.GetStringExtra ("PoIdsIntent");
			groupUniqueId = Intent.GetStringExtra ("PoGroupId");

			var activityState = ActivityState.GetState (this.GetType ().FullName);
			if (activityState != null) {
				if (activityState.State.ContainsKey ("PoIdsIntent"))
					poUniqueIds = Convert.ToString (activityState.State ["PoIdsIntent"]);
				if (activityState.State.ContainsKey ("PoGroupId"))
					groupUniqueId = Convert.ToString (activityState.State ["PoGroupId"]);
			}

			var idsSplit = poUniqueIds.Split (',');
			foreach (var item in idsSplit) {
				var po = ItemReceiptEx.Find (item);
				if (po != null)
					itemReceipts.Add (po);
			}

			Intent.Dispose ();
		}

		// Indexes used by searchBy and Filter: 0 is PO number, 1 is product, 2 is inventory
		// parameter. The default of 1 matches the "Product" hint set in InitializeActivity.
		List<string> searchOptions = new List<string> () { "PO Number", "Product", "Inventory Parameter" };
		int searchBy = 1;

		// Binds the views and attaches every handler. It runs before the intent is read, so the
		// handlers exist before any data is loaded.
		void InitializeActivity ()
		{
			SetContentView (Resource.Layout.newmultitemreceipt);

			RequestedOrientation = global::Android.Content.PM.ScreenOrientation.Portrait;

			sendButton = FindViewById<Button> (Resource.Id.sendButton);
			printButton = FindViewById<Button> (Resource.Id.printButton);
			searchView = FindViewById<SearchView> (Resource.Id.searchView);
			detailsLV = FindViewById<ListView> (Resource.Id.detailsLV);
			searchBybtn = FindViewById<Button> (Resource.Id.searchBybtn);

			searchView.SetIconifiedByDefault (true);
			searchView.SetQueryHint ("Product");
			searchView.QueryTextChange += SearchBar_QueryTextChange;

			sendButton.Click += SendButton_Click;
			printButton.Click += PrintButton_Click;
			searchBybtn.Click += SearchBybtn_Click;

			refreshButton = FindViewById<Button> (Resource.Id.refreshButton);
			refreshButton.Click += RefreshButton_Click;
		}

		// Deletes the local receipts, trims the activity state stack back to NewPOHeaderActivity,
		// and starts the loading screen with the same ids and group id so that it can fetch the
		// receipts again.
		void RefreshButton_Click (object sender, EventArgs e)
		{
			foreach (var item in itemReceipts)
				item.Delete ();

			var originalVisited = typeof (NewPOHeaderActivity);
			Intent intent = new Intent (this, typeof(LoadingForMultipleItemReceipt));
			ActivityState.RemoveStatesUntilGetType (originalVisited.FullName);

			intent.AddFlags (ActivityFlags.ClearTop);
			intent.PutExtra ("PoIdsIntent", poUniqueIds);
			intent.PutExtra ("PoGroupId", groupUniqueId);

			StartActivity (intent);
		}

		// idxOption is a local copy, so a radio choice only takes effect on OK; Cancel leaves
		// searchBy unchanged.
		void SearchBybtn_Click (object sender, EventArgs e)
		{
			Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder (this);
			builder.SetTitle ("Search By");

			var idxOption = searchBy;

			builder.SetSingleChoiceItems (searchOptions.ToArray (), idxOption, delegate(object s, Android.Content.DialogClickEventArgs args) {
				idxOption = args.Which;
			});
			builder.SetCancelable (false);
			builder.SetPositiveButton (GetString (Resource.String.ok), delegate(object s, Android.Content.DialogClickEventArgs args) {
				searchBy = idxOption;
				searchView.SetQueryHint (searchOptions [searchBy]);

				// The list is filtered again only when there is search text, because Filter
				// returns every group with an empty criterion whatever the mode.
				if (!string.IsNullOrEmpty (searchCriteria)) {
					adapter = new ProdLineAdapter (this, Filter ());
					detailsLV.Adapter = adapter;
				}
			});
			builder.SetNegativeButton (GetString (Resource.String.cancel), delegate(object s, Android.Content.DialogClickEventArgs args) {
			});

			var dlg = builder.Create ();
			dlg.Show ();
		}

		// Does nothing after logout. Otherwise it registers this activity's ids in ActivityState
		// once per activity type and then refreshes on every resume, so quantities changed on the
		// detail screens show up when the user comes back.
		protected override void OnResume ()
		{
			base.OnResume ();

			if (ElmetroActivityEx.loguedOut)
				return;

			try {
				var activityState = ActivityState.GetState (this.GetType ().FullName);
				if (activityState == null) {
					activityState = new ActivityState ();
					activityState.ActivityType = this.GetType ().FullName;
					activityState.State ["PoIdsIntent"] = poUniqueIds;
					activityState.State ["PoGroupId"] = groupUniqueId;
					ActivityState.AddState (activityState);
				}

			} catch (Exception ex) {
				Logger.CreateLog (ex);
			}

			Refresh ();
		}

		// Locked by Refresh and by DetailsAdapter.ItemClick.
		object lockObject = new object ();

		// Shows a progress dialog, then loads each receipt's master details and groups them on a
		// thread-pool thread. Only WarehouseException is caught. The finally block always returns
		// to the UI thread to dismiss the dialog, and it either shows the error or calls UpdateUi.
		void Refresh ()
		{
			lock (lockObject) {
				var dlg = ProgressDialog.Show (this, "", GetString (Resource.String.i_working), true);

				WarehouseException gex = null;

				ThreadPool.QueueUserWorkItem (state =>
				{
					try {
					lines = new List<ProductLine> ();

					foreach (var po in itemReceipts) {
							DataAccessEx.GetPOMasterDetails (po);

						foreach (var det in po.Details) {
							var lineDet = new Line () {
								PO = po,
								Detail = det
							};

							// Grouping key is product id plus UoM id, with a null UoM counted as
							// 0. For example, product 7 in UoM 3 on two POs gives one group with
							// two Lines, and product 7 in UoM 4 gives a second group.
							var prodLine = lines.FirstOrDefault (x => x.Product.Id == det.Product.Id && (x.UoM?.Id ?? 0) == (det.UoM?.Id ?? 0));
							if (prodLine == null) {
								prodLine = new ProductLine () {
									Product = det.Product,
									Lines = new List<Line> (),
									UoM = det.UoM
								};
									lines.Add (prodLine);
							}

							prodLine.Lines.Add (lineDet);
						}
					}
				} catch (WarehouseException wh) {
						gex = wh;
						Logger.CreateLog (gex);
					}
					finally
					{
						RunOnUiThread (() => {
							dlg.Dismiss ();

							// On error the old list stays bound. A TransactionStatus error also
							// leaves the screen once the user presses OK.
							if (gex != null) {
								this.DisplayDialog (GetString (Resource.String.error), gex.Message, GetString (Resource.String.ok), (sender, args) => {
									if (gex.Type == WarehouseExceptionType.TransactionStatus)
										GoBack ();
								});
								return;
							}

							UpdateUi ();
						});
					}			
			});
		}
	}

		// The send button turns red when every group reports Visited, which includes the case of
		// no groups at all, and green otherwise. The adapter is then rebuilt and the list scrolls
		// back to the last opened product.
		void UpdateUi ()
		{
			if (lines.All (x => x.Visited))
				sendButton.SetBackgroundResource (Resource.Drawable.custom_button_red);
			else
				sendButton.SetBackgroundResource (Resource.Drawable.custom_button_green);

			adapter = new ProdLineAdapter (this, Filter ());
			detailsLV.Adapter = adapter;

			SetViewToLine ();
		}

		// With no criterion this returns the groups from lines, sorted. PO-number and parameter
		// searches build new groups that keep only the matching Lines, while product search keeps
		// whole groups. Any new groups still share the same Line objects, so checkbox selections
		// persist across searches.
		List<ProductLine> Filter()
		{
			var result = lines;

			if (!string.IsNullOrEmpty (searchCriteria)) {
				if (searchBy == 0) {
					// PO Number
					result = new List<ProductLine> ();
					foreach (var line in lines) {
						// The criterion is lower-cased invariantly, while PO numbers and
						// parameters use the culture-sensitive ToLower.
						var rr = line.Lines.Where (x => x.PO.PoNumber.ToLower ().Contains (searchCriteria)).ToList ();
						if (rr.Count > 0)
							result.Add (new ProductLine () { Product = line.Product, UoM = line.UoM, Lines = rr });
					}
				} else if (searchBy == 1) {
					result = lines.Where (x => x.Product.Name.ToLowerInvariant ().Contains (searchCriteria)).ToList ();
				} else {
					// Inv Param
					result = new List<ProductLine> ();
					foreach (var line in lines) {
						var rr = line.Lines.Where (x => x.Detail.ParameterValueSt.ToLower().Contains (searchCriteria)).ToList ();
						if (rr.Count > 0)
							result.Add (new ProductLine () { Product = line.Product, UoM = line.UoM, Lines = rr });
					}
				}
			}

			// Sorting by product name applies in every mode and produces a new list.
			return result.OrderBy (x => x.Product.Name).ToList ();
		}

		// Option 0 prints labels and option 1 prints the item receipt. The preselected option is
		// labels.
		void PrintButton_Click (object sender, EventArgs e)
		{
			Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder (this);
			builder.SetTitle ("Print Options");
			var choices = new List<string> () { "Print Labels", "Print Item Receipt" };
			var idxOption = 0;

			builder.SetSingleChoiceItems (choices.ToArray (), 0, delegate(object s, Android.Content.DialogClickEventArgs args) {
				idxOption = args.Which;
			});
			builder.SetCancelable (false);
			builder.SetPositiveButton (GetString (Resource.String.ok), delegate(object s, Android.Content.DialogClickEventArgs args) {
				if (idxOption == 0) {
					PrintLabels ();
					return;
				}

				PrintItemReceipt ();
			});
			builder.SetNegativeButton (GetString (Resource.String.cancel), delegate(object s, Android.Content.DialogClickEventArgs args) {
			});

			var dlg = builder.Create ();
			dlg.Show ();
		}

		// Refreshes every detail of every receipt and gives a receipt number to those that lack
		// one. Only after that does it pass PrintItemReceipt1 to PrinterProvider, which supplies
		// the copy count.
		void PrintItemReceipt()
		{
			var dlg = ProgressDialog.Show (this, GetString (Resource.String.i_working), GetString (Resource.String.printing_msg), true);
			WarehouseException gex = null;

			ThreadPool.QueueUserWorkItem (state => {
				try {
					foreach (var item in itemReceipts) {
						foreach(var detail in item.Details)
							DataAccessEx.GetPODetails (item, detail);

						if (string.IsNullOrEmpty (item.ItemReceiptNumber))
							DataAccessEx.GenerateItemReceiptNumber (item);
					}
				} catch (WarehouseException wh) {
					gex = wh;
					Logger.CreateLog (gex);
				} finally {
					RunOnUiThread (() => {
						dlg.Dismiss ();

						if (gex != null) {
							this.DisplayDialog (GetString (Resource.String.error), gex.Message, GetString (Resource.String.ok), (sender, args) => {
								if (gex.Type == WarehouseExceptionType.TransactionStatus)
									GoBack ();
							});
							return;
						}

						PrinterProvider.PrintDocument (this, PrintItemReceipt1);
					});
				}
			});
		}


		// Set only by PrintItemReceipt1, after every copy of every receipt has printed.
		bool receiptPrinted = false;

		// Prints each receipt copies times before moving to the next receipt. It stops at the
		// first failure and returns the error text, so receipts already printed stay printed. An
		// empty string means success, and copies of zero prints nothing but still counts as
		// success.
		string PrintItemReceipt1(int copies)
		{
			var printer = PrinterProvider.CurrentPrinter ();

			foreach (var item in itemReceipts) {
				for (int i = copies; i > 0; i--) {
					if (!printer.PrintPOEx (item, "name"))
						return GetString (Resource.String.printer_error);
				}
			}

			receiptPrinted = true;

			return string.Empty;
		}

		// Uses the checked lines, or every line when none is checked. It refreshes their details
		// and then passes PrintLabel1 to PrinterProvider.
		void PrintLabels()
		{
			var dlg = ProgressDialog.Show (this, GetString (Resource.String.i_working), GetString (Resource.String.printing_msg), true);
			WarehouseException gex = null;

			ThreadPool.QueueUserWorkItem (state => {
				try {
					var lineList = new List<Line> ();

					foreach( var line in lines )
						lineList.AddRange ( line.Lines.Where( x => x.Selected ));

					if (lineList.Count == 0) {
						foreach (var line in lines)
							lineList.AddRange (line.Lines);
					}

					foreach (var line in lineList) {
						DataAccessEx.GetPODetails (line.PO, line.Detail);
					}
				} catch (WarehouseException wh) {
					gex = wh;
					Logger.CreateLog (gex);
				} finally {
					RunOnUiThread (() => {
						dlg.Dismiss ();

						if (gex != null) {
							this.DisplayDialog (GetString (Resource.String.error), gex.Message, GetString (Resource.String.ok), (sender, args) => {
								if (gex.Type == WarehouseExceptionType.TransactionStatus)
									GoBack ();
							});
							return;
						}

						PrinterProvider.PrintLabelDocument (this, PrintLabel1);
					});
				}
			});
		}

		// Makes the same selection again from lines at print time. Sub-details with nothing
		// received are skipped. Each remaining one gives copies labels, multiplied by the received
		// quantity cut to an int when PrintLabelPerReceivedQty is set; for example, 2 copies and 3
		// received give 6 labels.
		string PrintLabel1 (int copies)
		{
			var lineList = new List<Line> ();

			foreach( var line in lines )
				lineList.AddRange ( line.Lines.Where( x => x.Selected ));

			if (lineList.Count == 0) {
				foreach (var line in lines)
					lineList.AddRange (line.Lines);
			}

			var printer = PrinterProvider.CurrentPrinter ();

			var labelListList = new List<List<LabelEx>> ();
			var labelList = new List<LabelEx>();

			foreach (var line in lineList) {
				foreach (var detail in line.Detail.Details) {
					if (detail.Received == 0)
						continue;						

					var label = new LabelEx (line.PO, detail);						

					var qty = copies;
					if (Config.PrintLabelPerReceivedQty)
						qty *= (int)detail.Received;

					for (int i = 0; i < qty; i++) {
						// A batch is closed only once it already holds more than MaxLabelToPrint
						// labels, so each batch holds up to MaxLabelToPrint plus one; a maximum of
						// 10 gives batches of 11.
						if (labelList.Count > Config.MaxLabelToPrint) {
							labelListList.Add (labelList);
							labelList = new List<LabelEx> ();
						}

						labelList.Add (label);
					}
				}
			}

			// The last batch is always added, so with no labels at all a single empty batch is
			// sent to the printer.
			labelListList.Add (labelList);

			// Batches print in order, and the first failure returns the error before any label is
			// marked printed.
			foreach (var labels in labelListList) {
				if (!printer.PrintLabel (labels, ZebraLabelType.ItemReceipt, 1))
					return GetString (Resource.String.printer_error);
			}

			// After every batch succeeds, each sub-detail with a non-zero received quantity is
			// flagged as printed, and all of them are saved in one call.
			var listUpdated = new List<ItemReceiptDetailEx> ();

			foreach (var line in lineList) {
				foreach (var det in line.Detail.Details) {
					if (det.Received != 0) {
						det.LabelPrinted = true;
						listUpdated.Add (det);
					}
				}
			}

			DataAccessEx.SetReceivedLabelPrinted (listUpdated);

			return string.Empty;
		}

		// Asks for confirmation when any detail of any receipt still has unprinted labels. Yes
		// continues and No does nothing.
		void SendButton_Click (object sender, EventArgs e)
		{
			if (itemReceipts.Any (y => y.Details.Any (x => !x.AllLabelsPrinted))) {
				this.DisplayDialog (GetString (Resource.String.warning), "Are you sure you want to leave without printing the labels to be placed on the pallets?", false, GetString (Resource.String.yes), GetString (Resource.String.no), (object a, DialogClickEventArgs b) => {
					ContinueSendingButton_Click ();
				}, (object a, DialogClickEventArgs b) => {
					return;
				});
			} else
				ContinueSendingButton_Click ();
		}

		// If any line still has ordered minus received above zero, the reason screen opens with
		// the ids instead of sending.
		void ContinueSendingButton_Click ()
		{
			if (lines.Any (x => x.Lines.Any (y => y.Detail.TotalOrdered - y.Detail.TotalReceived > 0))) {
				var reasonIntent = new Intent (this, typeof(ItemReceiptMultReasonActivity));
				reasonIntent.PutExtra ("PoIdsIntent", poUniqueIds);

				StartActivity (reasonIntent);

				return;
			}

			// Set the trasnsaction to close
			foreach (var po in itemReceipts) {
				if (po.ClockOut == DateTime.MinValue)
					po.ClockOut = DateTime.Now;
			}

			SendPo ();
		}

		// Sends each receipt in order. Receipts with no details, or with nothing received on any
		// detail, are skipped, and the rest have their details refreshed before SendPO. An
		// exception stops the loop, so receipts already sent stay sent. On success the user
		// confirms and the screen goes back.
		void SendPo()
		{
			var dlg = ProgressDialog.Show (this, GetString (Resource.String.i_working), GetString (Resource.String.printing_msg), true);

			WarehouseException whEx = null;

			ThreadPool.QueueUserWorkItem (state => {
				try {
					foreach (var po in itemReceipts) {
						if (po.Details.Count == 0)
							continue;

						if (po.Details.All (x => x.TotalReceived == 0))
							continue;

						foreach (var det in po.Details) {
							DataAccessEx.GetPODetails (po, det);
						}

						DataAccessEx.SendPO (po);
					}
				} catch (WarehouseException wh) {
					whEx = wh;
					Logger.CreateLog (whEx);
				} finally {
					RunOnUiThread (() => {
						dlg.Dismiss ();

						if (whEx != null) {
							this.DisplayDialog (GetString (Resource.String.error), whEx.Message, GetString (Resource.String.ok), (sender, args) => {
								if (whEx.Type == WarehouseExceptionType.TransactionStatus)
									GoBack ();
							});
							return;
						}

						this.DisplayDialog (GetString (Resource.String.i_done), "Item Receipt sent successfully", GetString (Resource.String.ok), (sender, args) => {
							GoBack ();
						});
					});
				}
			});
		}

		// Filters again on every keystroke, using the new text lower-cased invariantly.
		void SearchBar_QueryTextChange (object sender, SearchView.QueryTextChangeEventArgs e)
		{
			searchCriteria = e.NewText.ToLowerInvariant ();

			adapter = new ProdLineAdapter (this, Filter ());
			detailsLV.Adapter = adapter;
		}

		// Returns true for every key, so Back goes through GoBack and no key reaches the base
		// handler.
		public override bool OnKeyDown ([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
				GoBack ();
			return true;
		}

		// Deletes the local receipts, trims the state stack back to NewPOHeaderActivity and
		// returns to that screen with ClearTop.
		void GoBack()
		{
			foreach (var item in itemReceipts)
				item.Delete ();

			var originalVisited = typeof (NewPOHeaderActivity);
			Intent intent = new Intent (this, originalVisited);
			ActivityState.RemoveStatesUntilGetType (originalVisited.FullName);

			intent.AddFlags (ActivityFlags.ClearTop);
			StartActivity (intent);
		}

		// One product and UoM combination together with its lines from all receipts. It derives
		// from Java.Lang.Object so that GetItem can return it. Visited is true when every line's
		// detail is visited, and also when it has no lines.
		private class ProductLine : Java.Lang.Object
		{
			public ProductEx Product { get; set; }

			public UnitOfMeasure UoM { get; set; }

			public List<Line> Lines { get; set; }

			public bool Visited { 
				get {
					return Lines.All (x => x.Detail.Visited);
				}
			}
		}

		// Pairs a receipt with one of its master details. Selected mirrors the row checkbox and is
		// read by label printing.
		private class Line : Java.Lang.Object
		{
			public ItemReceiptEx PO { get; set; }

			public ItemReceiptMasterDetailEx Detail { get; set; }

			public bool Selected { get; set; }
		}

		// Product id of the last opened line. SetViewToLine scrolls back to it after a refresh,
		// and it stays 0 until a line is opened.
		int lastProduct;

		// Releases the scanner before navigating. Lines with something received open
		// NewItemReceiptDetailsActivity; otherwise the receive-item activity type comes from
		// ElmetroActivityManager. The multiple-orders flag is always set, and the scanner flag
		// only when the call comes from a scan.
		private void GoToLineDetails(Line line, bool scanning = false)
		{
			ReleaseScanner();

			lastProduct = line.Detail.Product.Id;

			Intent intent = new Intent (this, typeof(NewItemReceiptDetailsActivity));
			if (line.Detail.TotalReceived == 0)
				intent = new Intent (this, ElmetroActivityManager.GetTypeForReceiveItemActivity ());
			intent.PutExtra ("PoIdIntent", line.PO.UniqueId);
			intent.PutExtra ("MasterDetId", line.Detail.UniqueId);
			if (scanning)
				intent.PutExtra ("FromScannerIntent", 1);
			intent.PutExtra ("FromMultOrders", 1);
			StartActivity (intent);
		}

		// FindIndex returns -1 when the product is filtered out or nothing has been opened yet,
		// and then no scrolling happens. Exceptions are logged, not raised.
		void SetViewToLine ()
		{
			try {
				var idx = adapter.FindIndex (lastProduct);
				if (idx != -1) {
					detailsLV.Adapter = adapter;
					detailsLV.SetSelection (idx);
					adapter.NotifyDataSetChanged ();
				}

			} catch (Exception ex) {
				Logger.CreateLog (ex);
			}
		}

		// sender carries the barcode string. The work runs on the UI thread, and ReleaseScanner
		// follows the try/catch, so the scanner is released even after a handled exception.
		public override void OnDecodeData (object sender, EventArgs e)
		{
			RunOnUiThread (() => {
				Logger.CreateLog ("NewItemReceiptActivity OnDecodeData");
				try {
					SetScannerWorking ();
					String barcode = (String)sender;
					var product = this.FindScannedProductEx (barcode);
					if (product != null)
						ScannerDoTheThing (product);
				} catch (Exception ex) {
					ActivityExtensionMethods.ManageException (ex);
				}

				ReleaseScanner ();
			});
		}

		// A product with several UoMs asks for one. A single UoM is used directly, and a product
		// with none gets a null UoM. The new detail is added to the chosen receipt and opened as a
		// scanned line.
		private void AddNewLine(ItemReceiptEx po, ProductEx product)
		{
			if (product.UoMFamily.Count > 1) {
				Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder (this);
				builder.SetTitle (GetString (Resource.String.choose_uom));
				builder.SetItems(product.UoMFamily.Select(x => x.Name).ToArray(), delegate(object s1, DialogClickEventArgs e1) {
					if (e1.Which != -1) {
						var added = new ItemReceiptMasterDetailEx (){ Product = product, UoM = product.UoMFamily[e1.Which] };
						DataAccessEx.AddPOMasterDetail (po, added);
						GoToLineDetails (new Line(){ PO = po, Detail = added }, true);
					}
				});
				builder.SetCancelable (false);
				var dlg = builder.Create ();
				dlg.Show ();
			} else {
				UnitOfMeasure uom = null;

				if (product.UoMFamily.Count == 1)
					uom = product.UoMFamily [0];

				var det = new ItemReceiptMasterDetailEx (){ Product = product, UoM = uom };
				DataAccessEx.AddPOMasterDetail (po, det);
				GoToLineDetails (new Line(){ PO = po, Detail = det}, true );
			}
		}

		// Looks through every group in lines, not the filtered view. With no match it either
		// warns, or, when ReceiveMoreThanOrdered is on, asks for a PO and adds a line. A single
		// group opens its only line or goes to SelectPO. Several groups mean the same product in
		// different UoMs, so SelectUoM asks first.
		private void ScannerDoTheThing (ProductEx product)
		{
			var lls = lines.Where (x => x.Product.Id == product.Id).ToList ();

			if (lls.Count == 0) {
				if (!Config.ReceiveMoreThanOrdered) {
					this.DisplayDialog (GetString (Resource.String.warning), "The scanned product is not in the PO");
					return;
				}

				Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder (this);
				builder.SetTitle ("Please select the PO");
				builder.SetItems (itemReceipts.Select (x => x.PoNumber).ToArray (), delegate(object s1, DialogClickEventArgs e1) {
					if (e1.Which != -1) {
						var po = itemReceipts [e1.Which];
						AddNewLine (po, product);
					}
				});
				builder.SetNegativeButton (GetString (Resource.String.cancel), delegate(object s1, DialogClickEventArgs e1) {
				});
				builder.SetCancelable (false);
				var dlg = builder.Create ();
				dlg.Show ();
				return;
			}

			if (lls.Count == 1) {
				var unique = lls [0];

				if (unique.Lines.Count == 1) {
					GoToLineDetails (unique.Lines [0], true);
					return;
				}

				SelectPO (unique, true);
				return;
			}

			if (lls.Count > 1) 
				SelectUoM (lls, true);
		}

		// Only lines with quantity still outstanding count. One such line opens directly, and
		// lines that all belong to one PO go to SelectSoli. Otherwise the user picks a PO; with no
		// outstanding lines both lists are empty and the dialog offers no choices.
		private void SelectPO(ProductLine line, bool fromScanning)
		{
			var lls = line.Lines.Where (x => x.Detail.TotalOrdered - x.Detail.TotalReceived > 0).ToList ();
			if (lls.Count == 1) {
				GoToLineDetails (lls [0], fromScanning);
				return;
			}

			var pos = lls.Select (x => x.PO).Distinct ().ToList ();
			if (pos.Count == 1) {
				SelectSoli (lls, fromScanning);
				return;
			}

			Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder (this);
			builder.SetTitle ("Select PO");
			builder.SetItems (pos.Select (x => x.PoNumber).ToArray (), delegate(object s1, DialogClickEventArgs e1) {
				if (e1.Which != -1) {
					var unique = lls.Where (x => x.PO.UniqueId == pos [e1.Which].UniqueId).ToList ();
					if (unique.Count == 1) {
						GoToLineDetails(unique[0], fromScanning);
						return;
					}

					SelectSoli (unique, fromScanning);
				}
			});
			builder.SetNegativeButton (GetString (Resource.String.cancel), delegate(object s1, DialogClickEventArgs e1) {
			});
			builder.SetCancelable (false);
			var dlg = builder.Create ();
			dlg.Show ();
		}

		// Each choice shows "Available" when the detail has no Soli, otherwise the receipt's sales
		// order number. The parameter hides the lines field.
		private void SelectSoli(List<Line> lines, bool fromScanning)
		{
			Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder (this);
			builder.SetTitle ("Select Line Allocation");
			builder.SetItems (lines.Select (x => x.Detail.Soli == 0 ? "Available" : x.PO.SalesOrderNumber).ToArray (), delegate(object s1, DialogClickEventArgs e1) {
				if (e1.Which != -1) {
					GoToLineDetails (lines [e1.Which], fromScanning);
				}
			});
			builder.SetNegativeButton (GetString (Resource.String.cancel), delegate(object s1, DialogClickEventArgs e1) {
			});
			builder.SetCancelable (false);
			var dlg = builder.Create ();
			dlg.Show ();
		}

		// Lists one choice per UoM group. A group with one line opens it, and any other group goes
		// on to SelectPO. Unlike the other pickers this dialog can be cancelled.
		private void SelectUoM(List<ProductLine> lines, bool fromScanning)
		{
			Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder (this);
			builder.SetTitle (GetString (Resource.String.choose_uom));
			builder.SetItems (lines.Select (x => x.UoM.Name).ToArray (), delegate(object s1, DialogClickEventArgs e1) {
				if (e1.Which != -1) {
					var unique = lines[e1.Which];
					if (unique.Lines.Count == 1) {
						GoToLineDetails(unique.Lines[0], fromScanning);
						return;
					}

					SelectPO (unique, fromScanning);
				}
			});
			builder.SetCancelable (true);
			var dlg = builder.Create ();
			dlg.Show ();
		}

		// The adapter currently bound to detailsLV. UpdateUi, search and SetViewToLine replace or
		// read it.
		ProdLineAdapter adapter;

		// Binds one row per group, each with a nested list of that group's lines.
		class ProdLineAdapter : BaseAdapter
		{
			NewMultItemReceiptsActivity activity;
			List<ProductLine> list;
			List<DetailsAdapter> adapters = new List<DetailsAdapter> ();

			public ProdLineAdapter (NewMultItemReceiptsActivity context, List<ProductLine> list)
			{
				activity = context;
				this.list = list;

				// Each inner adapter is built once, here, with outstanding lines first. OrderBy is
				// stable, so lines otherwise keep their order, and GetView attaches the adapter by
				// position.
				foreach (var item in list)
					adapters.Add (new DetailsAdapter (activity, item.Lines.OrderBy (x => (x.Detail.TotalOrdered - x.Detail.TotalReceived > 0) ? 0 : 1).ToList ()));
			}

			public override int Count {
				get {
					return list.Count;
				}
			}		

			public override Java.Lang.Object GetItem (int position)
			{
				return list[position];
			}

			public override long GetItemId (int position)
			{
				return position;
			}

			public override View GetView (int position, View convertView, ViewGroup parent)
			{
				bool firstTime = convertView == null;

				View view = convertView ?? activity.LayoutInflater.Inflate (Resource.Layout.newmultitemreceiptdetail_l1, parent, false);

				var product = list [position];

				var name = view.FindViewById<TextView> (Resource.Id.name);
				var detlistview = view.FindViewById<NonScrollListView> (Resource.Id.detlistview);

				name.Text = product.Product.Name;

				detlistview.Adapter = adapters [position];

				return view;
			}

			/// <summary>
			/// Index of the first group with that product id, or -1 when there is none.
			/// </summary>
			public int FindIndex(int lastProduct)
			{
				return list.FindIndex (x => x.Product.Id == lastProduct);
			}
		}

		// Binds one row per Line. Handlers are attached only when a row is inflated, and Tag is
		// reset on every bind so that recycled rows act on their current Line.
		class DetailsAdapter : BaseAdapter
		{
			NewMultItemReceiptsActivity activity;

			public List<Line> Source { get; set; }

			public DetailsAdapter (NewMultItemReceiptsActivity context, List<Line> source)
			{
				activity = context;
				Source = source;
			}

			public override int Count {
				get {
					return Source.Count;
				}
			}		

			public override Java.Lang.Object GetItem (int position)
			{
				return Source[position];
			}

			public override long GetItemId (int position)
			{
				return position;
			}

			public override View GetView (int position, View convertView, ViewGroup parent)
			{
				bool firstTime = convertView == null;

				var layout = Resource.Layout.newmultitemreceiptdetail;

				View view = convertView ?? activity.LayoutInflater.Inflate (layout, parent, false);

				var item = Source [position];

				var sendimage = view.FindViewById<CheckBox> (Resource.Id.sendimage);
				var po = view.FindViewById<TextView> (Resource.Id.po);
				var soidNumber = view.FindViewById<TextView> (Resource.Id.soidNumber);
				var orderedValue = view.FindViewById<TextView> (Resource.Id.orderedValue);
				var receivedValue = view.FindViewById<TextView> (Resource.Id.receivedValue);
				var damagedValue = view.FindViewById<TextView> (Resource.Id.damagedValue);
				var invPar = view.FindViewById<TextView> (Resource.Id.invParameterVale);

				// Received minus damaged. The received text is shown only when this is positive;
				// for example, 5 received and 5 damaged hides it.
				var remaining = item.Detail.TotalReceived - item.Detail.DamagedQty;

				sendimage.Checked = item.Selected;

				po.Text = "PO #: " + item.PO.PoNumber; 

				// Pipe-separated key=value pairs are shown one per line, so "a=1|b=2" becomes "a:
				// 1" and "b: 2".
				invPar.Text = ( item.Detail.ParameterValueSt.Replace('|', '\n').Replace("=", ": "));

				soidNumber.Text = "Order #: " + item.PO.SalesOrderNumber;

				orderedValue.Text = string.Format ("Ordered: {0} {1}", item.Detail.TotalOrdered.ToString (), item.Detail.UoMName);
				receivedValue.Text = string.Format ("Received: {0} {1}", item.Detail.TotalReceived.ToString (), item.Detail.UoMName);
				damagedValue.Text = string.Format ("Damaged: {0} {1}", item.Detail.DamagedQty.ToString (), item.Detail.UoMName);

				soidNumber.Visibility = (item.Detail.Soli == 0) ? ViewStates.Gone : ViewStates.Visible;
				invPar.Visibility = string.IsNullOrEmpty (item.Detail.ParameterValueSt) ? ViewStates.Gone : ViewStates.Visible;

				// The PO text uses the pending colour while received is below ordered. It is black
				// once received reaches ordered, and also when nothing has been received.
				if (item.Detail.TotalReceived > 0) {
					receivedValue.Visibility = remaining > 0 ? ViewStates.Visible : ViewStates.Invisible;
					if (item.Detail.TotalOrdered > item.Detail.TotalReceived)
						po.SetTextColor (activity.Resources.GetColor (Resource.Color.pending));
					else
						po.SetTextColor (activity.Resources.GetColor (Resource.Color.text_black)); 
				} else {
					receivedValue.Visibility = ViewStates.Invisible;
					po.SetTextColor (Android.Graphics.Color.Black);
				}

				damagedValue.Visibility = item.Detail.DamagedQty > 0 ? ViewStates.Visible : ViewStates.Invisible;

				view.Tag = item;
				sendimage.Tag = item;

				if (firstTime) {
					view.Click += ItemClick;
					view.LongClick += View_LongClick;

					sendimage.Click += CheckBox_Click;
				}

				return view;
			}

			/// <summary>
			/// Opens the product details for the row's product.
			/// </summary>
			void View_LongClick(object sender, View.LongClickEventArgs e)
			{
				var view = sender as View;
				var item = (Line)view.Tag;

				Intent intent = new Intent (activity, typeof(ProductDetailsActivity));
				intent.PutExtra ("ProdIdIntent", item.Detail.Product.Id);
				activity.StartActivity (intent);
			}

			/// <summary>
			/// Copies the checkbox state into the row's Line, which label printing reads later.
			/// </summary>
			void CheckBox_Click (object sender, EventArgs e)
			{
				var view = sender as CheckBox;
				var item = view.Tag;
				var det = item as Line;

				det.Selected = view.Checked;
			}

			/// <summary>
			/// Takes the activity's lockObject while opening the tapped line's detail screen.
			/// </summary>
			void ItemClick(object sender, EventArgs e)
			{
				lock (activity.lockObject) {
					var view = sender as View;
					var item = (Line)view.Tag;
					var det = item.Detail;

					activity.GoToLineDetails (item);
				}
			}
		}
	}
}
