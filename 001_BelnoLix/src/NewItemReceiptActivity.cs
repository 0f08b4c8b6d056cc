using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using System.Linq;
using DrameTia;
using System.Threading;
using BelnoLix.Activities;
#if XAMARIN
using Console = System.Console;
#endif

namespace BelnoLix
{
	[Activity (Label = "@string/itemReceipt", MainLauncher = false, LaunchMode = Android.Content.PM.LaunchMode.SingleTop, ConfigurationChanges = Android.Content.PM.ConfigChanges.Locale | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Exported=true)]
	[IntentFilter(new [] { "elmetro.NewItemReceipt" }, Categories = new [] { Intent.CategoryDefault })]
	public class NewItemReceiptActivity : ElmetroScanActivityEx
	{
		Button productsButton, sendButton, printButton, refreshButton;
		TextView vendorNameTV, poNumberTV, itemreceiptTV, orderNumberTV, shipmentNumberTV, dateCreatedTV, dueDateTV, commentTV;
		ImageView collapseImage;
		LinearLayout clickeableLayout, collapseLayout;
		ListView detailsLV;
		List<string> sortCriterias = new List<string>();
		string sortCriteria;
		string lastMasterSelected = "";
		ItemReceiptEx po;
		string poUniqueId;

		DetailsAdapter adapter;
		object lockedObject = new Object();
		bool isRunning;

		const int receiveItem = 123;
		const int itemDetails = 456;
		const int undoAll = 789;

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			InitializeActivity ();

			poUniqueId = Intent.GetStringExtra ("PoIdIntent");

			if (string.IsNullOrEmpty (poUniqueId)){
				var state = ActivityState.GetState (GetType ().FullName);
				if (state != null && state.State.ContainsKey ("PoIdIntent"))
					poUniqueId = Convert.ToString (state.State ["PoIdIntent"]);
			}

			po = ItemReceiptEx.Find (poUniqueId);

			vendorNameTV.Text = po.Vendor.Name;
			poNumberTV.Text = "PO #: " + po.PoNumber;
			poNumberTV.Visibility = po.Type == EntityTypeEx.ItemReceipt ? ViewStates.Gone : ViewStates.Visible;
			itemreceiptTV.Text = "Item Receipt #: " + po.ItemReceiptNumber;
			orderNumberTV.Text = "Order #: " + po.SalesOrderNumber;
			shipmentNumberTV.Text = "Shipment #: " + po.ShipmentNumber;

			if (Config.BrarenoCustomization)
				shipmentNumberTV.Text = "Job #: " + po.ShipmentNumber;

			dateCreatedTV.Text = "Date Created: " + po.DateCreated.ToShortDateString ();
			dueDateTV.Text = "Due Date: " + po.DueDate.ToShortDateString ();
			commentTV.Text = "Comment: " + po.Comment;
			dueDateTV.Visibility = po.Type == EntityTypeEx.ItemReceipt || po.DueDate == DateTime.MaxValue ? ViewStates.Gone : ViewStates.Visible;

			sortCriteria = po.Sorting;

			orderNumberTV.Visibility = String.IsNullOrEmpty (po.SalesOrderNumber) ? ViewStates.Gone : ViewStates.Visible;
			shipmentNumberTV.Visibility = String.IsNullOrEmpty (po.ShipmentNumber) ? ViewStates.Gone : ViewStates.Visible;

			Intent.Dispose ();
		}

		protected override void OnResume ()
		{
			base.OnResume ();

			if (ElmetroActivityEx.loguedOut)
				return;

			try {
				ActivityState state = ActivityState.GetState (GetType ().FullName);
				if (state == null) {
					state = new ActivityState ();

					state.ActivityType = GetType ().FullName;
					state.State ["PoIdIntent"] = poUniqueId;
					state.State ["ReceivingType"] = ((int)po.Type).ToString ();
					state.State ["VendorId"] = po.Vendor.Id.ToString ();

					ActivityState.AddState (state);
				}
			} catch (Exception ex) {
				Logger.CreateLog (ex);
			}

			Refresh ();
		}

		void InitializeActivity ()
		{
			SetContentView (Resource.Layout.NewItemReceiptMasterDetail);

			RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

			sortCriterias.Add (GetString (Resource.String.itempod));
			sortCriterias.Add (GetString (Resource.String.itemname));
			productsButton = FindViewById<Button> (Resource.Id.productsButton);
			sendButton = FindViewById<Button> (Resource.Id.sendButton);
			printButton = FindViewById<Button> (Resource.Id.printButton);
			vendorNameTV = FindViewById<TextView> (Resource.Id.vendorNameTextView);
			collapseImage = FindViewById<ImageView> (Resource.Id.collapseImage);
			poNumberTV = FindViewById<TextView> (Resource.Id.poNumber);
			itemreceiptTV = FindViewById<TextView> (Resource.Id.itemreceiptTV);
			orderNumberTV = FindViewById<TextView> (Resource.Id.orderNumber);
			shipmentNumberTV = FindViewById<TextView> (Resource.Id.shipmentNumber);
			dateCreatedTV = FindViewById<TextView> (Resource.Id.dateCreated);
			dueDateTV = FindViewById<TextView> (Resource.Id.dueDate);
			commentTV = FindViewById<TextView> (Resource.Id.comment);
			clickeableLayout = FindViewById<LinearLayout> (Resource.Id.clickeableLayout);
			collapseLayout = FindViewById<LinearLayout> (Resource.Id.detailsLayout);
			detailsLV = FindViewById<ListView> (Resource.Id.detailsListView);

			clickeableLayout.Click += CollapseClick;
			productsButton.Click += ProductsButton_Click;
			sendButton.Click += SendButton_Click;
			printButton.Click += PrintButton_Click;

			collapseLayout.Visibility = ViewStates.Gone;
			collapseImage.SetImageResource (Resource.Drawable.arrowdown);

			refreshButton = FindViewById<Button>(Resource.Id.refreshButton);
			refreshButton.Click += RefreshButton_Click;
		}

		void RefreshButton_Click(object sender, EventArgs e)
		{
			po.Delete();

			Type type = typeof (NewPOHeaderActivity);

			if (po.Type == EntityTypeEx.ItemReceipt)
				type = typeof(ItemReceiptHeaderActivity);

			var intent = new Intent (this, typeof (LoadingForItemReceipt));

			ActivityState.RemoveStatesUntilGetType (type.FullName);

			intent.AddFlags (ActivityFlags.ClearTop);
			intent.PutExtra ("PoIdIntent", poUniqueId);
			intent.PutExtra ("ReceivingType", (int)po.Type);
			intent.PutExtra("VendorId", po.VendorId);

			StartActivity (intent);
		}

		object lockObject = new object ();
		void Refresh ()
		{
			lock (lockObject) {
				var progress = ProgressDialog.Show (this, "", GetString(Resource.String.pleasewait), true);
				WarehouseException localEx = null;
				System.Threading.ThreadPool.QueueUserWorkItem (o => {
					try {
						DataAccessEx.GetPOMasterDetails (po);
					} catch (WarehouseException ex) {
						localEx = ex;
						Logger.CreateLog (localEx);
					} finally {
						RunOnUiThread (() => {
							progress.Dismiss ();

							if (localEx != null) {
								this.DisplayDialog (GetString (Resource.String.errormessage), localEx.Message, GetString (Resource.String.ok), (a, b) => {
									if (localEx.Type == WarehouseExceptionType.TransactionStatus)
										GoBack ();
								});
							} else
								UpdateUi ();
						});
					}
				});
			}
		}

		void UpdateUi ()
		{
			var list = po.Details.OrderBy(x => x.Product.Name).ToList();

			adapter = new DetailsAdapter (this, list.Select (x => new Line () { Detail = x }).ToList());
			detailsLV.Adapter = adapter;

			if (!String.IsNullOrEmpty (lastMasterSelected)) {
				var idx = list.FindIndex (x => x.UniqueId == lastMasterSelected);
				if (idx != -1) {
					detailsLV.SetSelection (idx);
					adapter.NotifyDataSetChanged ();
				}
			}

			if (po.Details.All (x => x.Visited))
				sendButton.SetBackgroundResource (Resource.Drawable.xmlbuttonred);
			else
				sendButton.SetBackgroundResource (Resource.Drawable.xmlbuttongreen);

		}

		void CollapseClick (object sender, EventArgs e)
		{
			if (collapseLayout.Visibility == ViewStates.Gone) {
				collapseLayout.Visibility = ViewStates.Visible;
				collapseImage.SetImageResource (Resource.Drawable.arrowup);
			} else {
				collapseLayout.Visibility = ViewStates.Gone;
				collapseImage.SetImageResource (Resource.Drawable.arrowdown);
			}
		}

		public override bool OnKeyDown (Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back) 
				GoBack ();

			return true;
		}

		void GoBack ()
		{
			po.Delete ();

			Type type = typeof (NewPOHeaderActivity);

			if (po.Type == EntityTypeEx.ItemReceipt)
				type = typeof(ItemReceiptHeaderActivity);

			var intent = new Intent (this, type);

			ActivityState.RemoveStatesUntilGetType (type.FullName);

			intent.AddFlags (ActivityFlags.ClearTop);
			StartActivity (intent);
		}

		void GoToLineDetails (ItemReceiptMasterDetailEx detail, bool fromScan)
		{
			lastMasterSelected = detail.UniqueId;

			if (detail.TotalReceived == 0) {
		        var intent = new Intent (this, ElmetroActivityManager.GetTypeForReceiveItemActivity());
				intent.PutExtra ("PoIdIntent", po.UniqueId);
				intent.PutExtra ("MasterDetId", detail.UniqueId);

				if (fromScan)
					intent.PutExtra ("FromScannerIntent", 1);

				StartActivityForResult (intent, receiveItem);
			} else {
				var intent = new Intent (this, typeof (NewItemReceiptDetailsActivity));
				intent.PutExtra ("PoIdIntent", po.UniqueId);
				intent.PutExtra ("MasterDetId", detail.UniqueId);
				if (fromScan)
					intent.PutExtra ("FromScannerIntent", 1);
				StartActivityForResult (intent, itemDetails);
			}
		}

		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
		}

		void ProductsButton_Click (object sender, EventArgs e)
		{
			var intent = new Intent (this, typeof (NewItemReceiptProductsActivity));
			intent.PutExtra ("PoIdIntent", po.UniqueId);
			StartActivity (intent);
		}

		void SendButton_Click (object sender, EventArgs e)
		{
			if (po.Details.Count == 0 || po.Details.All(x => x.TotalReceived == 0)) {
				this.DisplayDialog (GetString (Resource.String.infomessage), "You cannot send an empty Item Receipt");
				return;
			}

			var labelAlert = po.Details.Any (x => !x.AllLabelsPrinted);

			if (labelAlert) {
				this.DisplayDialog (GetString (Resource.String.warning), "You have some item without labels. Do you want to continue without printing them?", false, GetString (Resource.String.yes), GetString (Resource.String.no), (a, b) => ContinueSendingButton_Click (), (a, b) => {});

			} else {
				ContinueSendingButton_Click ();
			}
		}

		private void ContinueSendingButton_Click ()
		{
			if (po.Details.Any(x => x.TotalOrdered > x.TotalReceived)) {
				var intent = new Intent (this, typeof(ItemReceiptReasonsActivity));
				intent.PutExtra ("PoIdIntent", po.UniqueId);
				StartActivity (intent);
			} else {
				if (po.ClockOut == DateTime.MinValue)
					po.ClockOut = DateTime.Now;

				SendPo ();
			}
		}

		void SendPo ()
		{
			var progress = ProgressDialog.Show (this, GetString (Resource.String.pleasewait), GetString(Resource.String.sending), true);

			WarehouseException localEx = null;

			System.Threading.ThreadPool.QueueUserWorkItem(o =>
				{
					try {
						foreach (var det in po.Details)
							DataAccessEx.GetPODetails (po, det);

						DataAccessEx.SendPO (po);
					} catch (WarehouseException ex) {
						localEx = ex;
						Logger.CreateLog (ex);
					} finally {
						RunOnUiThread (() => {
							progress.Dismiss ();

							if (localEx != null) {
								this.DisplayDialog (GetString (Resource.String.errormessage), localEx.Message, GetString (Resource.String.ok), (sender, e) => {
									if (localEx.Type == WarehouseExceptionType.TransactionStatus)
										GoBack ();
								});
							} else
								this.DisplayDialog (GetString (Resource.String.infomessage), "Item Receipt sent successfully", GetString (Resource.String.ok), (sender, e) => GoBack ());
						});
					}

				});
		}

		void PrintButton_Click (object sender, EventArgs e)
		{
			lock (lockedObject) {
				if (isRunning)
					return;

				isRunning = true;

				var builder = new AlertDialog.Builder (this);
				builder.SetTitle ("Print Options");
				List<string> options = new List<string> (new [] {"Print Labels", "Print Item Receipt"});
				int which = 0;

				builder.SetSingleChoiceItems (options.ToArray (), 0, (s1, e1) => {
					which = e1.Which;
				});

				builder.SetCancelable (false);

				builder.SetPositiveButton (GetString (Resource.String.ok), (s2, e2) => {
					if (which == 0)
						PrintLabels ();
					else
						PrintItemReceipt ();
				});

				builder.SetNegativeButton (GetString (Resource.String.cancel), (s3, e3) => {});
				var alert = builder.Create ();
				alert.Show ();
			}
			isRunning = false;
		}

		void PrintItemReceipt ()
		{
			if (String.IsNullOrEmpty (po.ItemReceiptNumber)) {
				var progress = ProgressDialog.Show (this, GetString (Resource.String.pleasewait), GetString (Resource.String.sending), true);

				WarehouseException localEx = null;

				System.Threading.ThreadPool.QueueUserWorkItem (o => {
					try {
						foreach (var det in po.Details)
							DataAccessEx.GetPODetails (po, det);

						DataAccessEx.GenerateItemReceiptNumber (po);

					} catch (WarehouseException ex) {
						localEx = ex;
						Logger.CreateLog (ex);
					} finally {
						RunOnUiThread (() => {
							progress.Dismiss ();

							if (localEx != null) {
								this.DisplayDialog (GetString (Resource.String.errormessage), localEx.Message, GetString (Resource.String.ok), (sender, e) => {
									if (localEx.Type == WarehouseExceptionType.TransactionStatus)
										GoBack ();
								});
							} else {
								itemreceiptTV.Text = po.ItemReceiptNumber;

								PrinterProvider.PrintDocument (this, PrintItemReceipt1);
							}
						});
					}

				});
			} 
			else 
				PrinterProvider.PrintDocument (this, PrintItemReceipt1);
		}

		string PrintItemReceipt1 (int copies) 
		{
			var printer = PrinterProvider.CurrentPrinter ();

			for (; copies > 0; copies--)
				if (!printer.PrintPOEx (po, sortCriteria))
					return GetString (Resource.String.errorprinting);

			return String.Empty;
		}

		void PrintLabels ()
		{
			var progress = ProgressDialog.Show (this, GetString (Resource.String.pleasewait), GetString (Resource.String.sending), true);

			WarehouseException localEx = null;
			System.Threading.ThreadPool.QueueUserWorkItem (o => {
				try {
					foreach (var det in po.Details)
						DataAccessEx.GetPODetails (po, det);
				} catch (WarehouseException ex) {
					localEx = ex;
					Logger.CreateLog (ex);
				} finally {
					RunOnUiThread (() => {
						progress.Dismiss ();

						if (localEx != null) {
							this.DisplayDialog (GetString (Resource.String.errormessage), localEx.Message, GetString (Resource.String.ok), (sender, e) => {
								if (localEx.Type == WarehouseExceptionType.TransactionStatus)
									GoBack ();
							});
						} else {
							PrinterProvider.PrintLabelDocument (this, PrintLabel1);
						}
					});
				}
			});
		}

		string PrintLabel1 (int copies) 
		{
			List<Line> lines = (detailsLV.Adapter as DetailsAdapter).GetSelectedLines ();

			if (lines.Count == 0) {
				lines = po.Details.Where (x => x.TotalReceived > 0).Select (x => new Line () { Detail = x }).ToList ();
			}

			var printer = PrinterProvider.CurrentPrinter ();

			var detailList = new List<ItemReceiptDetailEx>();

			foreach (var item in lines.Select(x => x.Detail))
			{
				if (Config.BrarenoCustomization && item.Product.ItemType == ProductType.Non_Inventory)
					continue;

				foreach (var detail in item.Details)
				{
					detailList.Add(detail);
				}
			}

			var returnedList = new List<List<LabelEx>>();
			var itemList = new List<LabelEx>();
			foreach (var detail in detailList)
			{
				if (detail.Received == 0)
					continue;

				LabelEx ex = new LabelEx(po, detail);

				int amount = copies;

				if (Config.PrintLabelPerReceivedQty)
					amount *= (int)detail.Received;

				for (int i = 0; i < amount; i++)
				{
					if (itemList.Count > Config.MaxLabelToPrint)
					{
						returnedList.Add(itemList);
						itemList = new List<LabelEx>();
					}

					itemList.Add(ex);
				}
			}

			returnedList.Add (itemList);

			foreach (var partialList in returnedList) 
			{
				if (!printer.PrintLabel (partialList, ZebraLabelType.ItemReceipt, 1))
					return this.GetString (Resource.String.errorprinting);
			}

			foreach (var item in detailList)
			{
				if (item.Received == 0)
					continue;

				item.LabelPrinted = true;
			}

			DataAccessEx.SetReceivedLabelPrinted(detailList);

			return String.Empty;
		}

		protected override void OnDestroy ()
		{
			base.OnDestroy ();

			if (orderNumberTV != null) {
				orderNumberTV.Dispose ();
			}
			orderNumberTV = null;

			if (productsButton != null) {
				productsButton.Dispose ();
			}
			productsButton = null;

			if (sendButton != null) {
				sendButton.Dispose ();
			}
			sendButton = null;

			if (printButton != null) {
				printButton.Dispose ();
			}
			printButton = null;

			if (vendorNameTV != null) {
				vendorNameTV.Dispose ();
			}
			vendorNameTV = null;

			if (collapseImage != null) {
				collapseImage.Dispose ();
			}
			collapseImage = null;

			if (poNumberTV != null) {
				poNumberTV.Dispose ();
			}
			poNumberTV = null;

			if (dateCreatedTV != null) {
				dateCreatedTV.Dispose ();
			}
			dateCreatedTV = null;

			if (dueDateTV != null) {
				dueDateTV.Dispose ();
			}
			dueDateTV = null;

			if (commentTV != null) {
				commentTV.Dispose ();
			}
			commentTV = null;

			if (clickeableLayout != null) {
				clickeableLayout.Dispose ();
			}
			clickeableLayout = null;

			if (collapseLayout != null) {
				collapseLayout.Dispose ();
			}
			collapseImage = null;

			if (adapter != null) {
				adapter.Dispose ();
			}
			adapter = null;

			if (detailsLV != null) {
				detailsLV.Dispose ();
			}
			detailsLV = null;

			GC.Collect ();
		}

		public override bool OnCreateOptionsMenu (IMenu menu)
		{
			if (Config.Palletize)
				MenuInflater.Inflate (Resource.Menu.NewItemReceiptPalletMenu, menu);
			else
				MenuInflater.Inflate (Resource.Menu.NewItemReceiptMenu, menu);

			return true;
		}

		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			if (item.ItemId == Resource.Id.addComment) {
				AddComment ();
				return true;
			}

			if (item.ItemId == Resource.Id.createPallet) {
				CreatePallet ();
				return true;
			}

			if (item.ItemId == Resource.Id.modifyPallet) {
				ModifierPallet ();
				return true;
			}

			if (item.ItemId == Resource.Id.undoAll) {
				UndoAll ();
				return true;
			}

			return base.OnOptionsItemSelected (item);
		}

		void UndoAll ()
		{
			var intent = new Intent (this, typeof (ReceivingUndoActivity));
			intent.PutExtra ("PoIdIntent", po.UniqueId);
			StartActivityForResult (intent, undoAll);
		}

		void AddComment ()
		{
			var builder = new AlertDialog.Builder (this);
			var layout = new LinearLayout (this);
			layout.Orientation = Orientation.Vertical;

			builder.SetMessage ("");
			builder.SetTitle (GetString (Resource.String.addcomment));

			var comment = new EditText (this);
			comment.Text = po.Comment;
			layout.AddView (comment);

			builder.SetView (layout);
			builder.SetCancelable (false);

			builder.SetPositiveButton (GetString (Resource.String.ok), (sender, e1) => {
				po.Comment = comment.Text;
			});

			builder.SetNegativeButton (GetString (Resource.String.cancel), (sender, e1) => {});

			var alert = builder.Create ();
			alert.Show ();
			alert.Window.SetSoftInputMode (SoftInput.StateAlwaysVisible);
		}

		void CreatePallet ()
		{
			var progress = ProgressDialog.Show (this, "", GetString (Resource.String.pleasewait), true);
			WarehouseException localEx = null;
			InventoryPallet pallet = null;

			System.Threading.ThreadPool.QueueUserWorkItem (o => {
				try {
					pallet = DataAccessEx.PalletizeCreate ();
				} catch (WarehouseException ex) {
					localEx = ex;
					Logger.CreateLog (localEx);
				} finally {
					RunOnUiThread (() => {
						progress.Dismiss ();

						if (localEx != null || pallet == null) {
							this.DisplayDialog (GetString (Resource.String.errormessage), localEx != null ? localEx.Message : "Pallet could not be created", GetString (Resource.String.ok), (a, b) => {});
						} else
							StartPalletActivity (pallet.Id, pallet.RefNumber);
					});
				}
			});
		}

		void StartPalletActivity (int palletId, string refNumber)
		{
			var intent = new Intent (this, typeof (PalletActivity));
			intent.PutExtra ("PoIdIntent", po.UniqueId);
			intent.PutExtra ("PalletId", palletId);
			intent.PutExtra ("RefNumber", refNumber);
			StartActivity (intent);
		}

		void ModifierPallet ()
		{
			var pallets = DataAccessEx.GetPallets (po.UniqueId);

			if (pallets.Count > 0)
				PalletsDialogShow (pallets);
			else
				this.DisplayDialog (GetString (Resource.String.infomessage), "This PO does not have Pallet to show", GetString (Resource.String.ok), (a, b) => {});
		}

		void PalletsDialogShow (List<InventoryPallet> pallets)
		{
			var builder = new AlertDialog.Builder (this);
			builder.SetTitle ("Pallets");
			builder.SetItems (pallets.Select (x => x.RefNumber).ToArray (), (s1, e1) => {
				if (e1.Which != -1) {
					var pallet = pallets [e1.Which];
					StartPalletActivity (pallet.Id, pallet.RefNumber);
				}
			});

			builder.SetCancelable (false);
			builder.SetNegativeButton (GetString (Resource.String.cancel), (sender, e1) => {});

			var alert = builder.Create ();
			alert.Show ();
		}

		public override void OnDecodeData (object sender, EventArgs e)
		{
			RunOnUiThread(() =>
				{
				Logger.CreateLog ("NewItemReceiptActivity OnDecodeData");
				try {
					SetScannerWorking();

					string receivedData = (string)sender;

					ProductEx product = this.FindScannedProductEx(receivedData);
					if (product != null)
						ScannerDoTheThing (product);
				} catch (Exception ex) {
					ActivityExtensionMethods.ManageException(ex);
				}
				ReleaseScanner();
				});
		}

		void AddNewLine (ProductEx product)
		{
			if (product.UoMFamily.Count > 1) {
				AlertDialog.Builder builder = new AlertDialog.Builder (this);
				builder.SetTitle (GetString (Resource.String.selectuom));
				builder.SetItems (product.UoMFamily.Select (x => x.Name).ToArray (), (s1, e1) => {
					if (e1.Which != -1) {
						var masterDet = new ItemReceiptMasterDetailEx () {
							Product = product,
							UoM = product.UoMFamily [e1.Which]
						};

						DataAccessEx.AddPOMasterDetail (po, masterDet);
						GoToLineDetails (masterDet, true);
					}
				});

				builder.SetCancelable (false);
				var alert = builder.Create ();
				alert.Show ();
			} 
			else {
				UnitOfMeasure uom = null;

				if (product.UoMFamily.Count == 1)
					uom = product.UoMFamily [0];

				var masterDet = new ItemReceiptMasterDetailEx () {
					Product = product,
					UoM = uom
				};

				DataAccessEx.AddPOMasterDetail (po, masterDet);
				GoToLineDetails (masterDet, true);
			}
		}

		void ScannerDoTheThing (ProductEx product)
		{
			var lines = po.Details.Where (x => x.Product.Id == product.Id).ToList ();

			if (lines.Count == 0) {
				if (po.Type != EntityTypeEx.ItemReceipt && !Config.ReceiveMoreThanOrdered) {
					this.DisplayDialog (GetString (Resource.String.infomessage), "The scanned product is not in the PO.");
					return;
				}

				this.DisplayDialog (GetString (Resource.String.infomessage), "The scanned product is not in the PO. Are you sure you want to continue receiving it?", false, GetString (Resource.String.yes), GetString (Resource.String.no), (a, b) => AddNewLine (product), (a, b) => {});
				return;
			}

			if (lines.Count == 1) {
				GoToLineDetails (lines [0], true);
				return;
			}

			var builder = new AlertDialog.Builder (this);
			builder.SetTitle (GetString (Resource.String.selectuom));
			builder.SetItems (lines.Select (x => x.UoM.Name).ToArray (), (s1, e1) => {
				if (e1.Which != -1)
					GoToLineDetails (lines [e1.Which], true);
			});

			builder.SetCancelable (false);
			var alert = builder.Create ();
			alert.Show ();
		}

		private class Line : Java.Lang.Object
		{
			public ItemReceiptMasterDetailEx Detail { get; set; }
			public bool Checked { get; set; }
		}

		private class DetailsAdapter : BaseAdapter
		{
			NewItemReceiptActivity activity;
			public List<Line> Source { get; set; }

			public DetailsAdapter (NewItemReceiptActivity context, List<Line> source)
			{
				this.activity = context;
				Source = source;
			}

			public override int Count
			{
				get { return Source.Count; }
			}

			public override Java.Lang.Object GetItem(int position)
			{
				return Source[position];
			}

			public override long GetItemId(int position)
			{
				return position;
			}

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				var doCreate = convertView == null;

				var layout = Resource.Layout.NewItemReceiptMasterDetailItem;
				var view = convertView ?? activity.LayoutInflater.Inflate(layout, parent, false);
				var masterDetail = Source[position];

				var checkbox = view.FindViewById<CheckBox>(Resource.Id.checkBox);
				var productTV = view.FindViewById<TextView>(Resource.Id.productNameTV);
				var orderedTV = view.FindViewById<TextView>(Resource.Id.orderedTV);
				var receivedTV = view.FindViewById<TextView>(Resource.Id.receivedTV);
				var damagedTV = view.FindViewById<TextView>(Resource.Id.damagedTV);
				var paramTV = view.FindViewById<TextView>(Resource.Id.paramTV);

				double received = masterDetail.Detail.TotalReceived - masterDetail.Detail.DamagedQty;

				checkbox.Checked = masterDetail.Checked;
				productTV.Text = masterDetail.Detail.Product.Name;
				paramTV.Text = masterDetail.Detail.ParameterValueSt.Replace ("=", ": ").Replace ('|', '\n');
				orderedTV.Text = string.Format ("Ordered: {0} {1}", masterDetail.Detail.TotalOrdered, masterDetail.Detail.UoMName);
				receivedTV.Text = string.Format ("Received: {0} {1}", received, masterDetail.Detail.UoMName);
				damagedTV.Text = string.Format ("Damaged: {0} {1}", masterDetail.Detail.DamagedQty, masterDetail.Detail.UoMName);

				orderedTV.Visibility = Config.BlindReceiving ? ViewStates.Invisible : ViewStates.Visible;
				paramTV.Visibility = !String.IsNullOrEmpty (masterDetail.Detail.ParameterValueSt) ? ViewStates.Visible : ViewStates.Gone;

				if (masterDetail.Detail.Product.ItemType == ProductType.Non_Inventory && !String.IsNullOrEmpty(masterDetail.Detail.ItemDescription))
					productTV.Text = masterDetail.Detail.ItemDescription;

				if (masterDetail.Detail.TotalReceived > 0) {
					receivedTV.Visibility = received > 0 ? ViewStates.Visible : ViewStates.Invisible;

					if (masterDetail.Detail.TotalOrdered > masterDetail.Detail.TotalReceived)
						productTV.SetTextColor (activity.Resources.GetColor (Resource.Color.orange));
					else
						productTV.SetTextColor (activity.Resources.GetColor (Resource.Color.dark_blue));
				} else {
					receivedTV.Visibility = ViewStates.Invisible;
					productTV.SetTextColor (Android.Graphics.Color.Black);
				}

				damagedTV.Visibility = masterDetail.Detail.DamagedQty > 0 ? ViewStates.Visible : ViewStates.Invisible;

				view.Tag = masterDetail;
				checkbox.Tag = masterDetail;

				if (masterDetail.Detail.UniqueId == activity.lastMasterSelected)
					view.SetBackgroundResource(Resource.Drawable.customlistview_on);
				else
					view.SetBackgroundResource(Resource.Drawable.customlistview_off);

				if (doCreate) {
					view.Click += ItemClick;
					checkbox.Click += CheckBox_Click;
				}

				return view;
			}

			void CheckBox_Click (object sender, EventArgs e)
			{
				var checkbox = sender as CheckBox;
				var line = checkbox.Tag as Line;
				line.Checked = checkbox.Checked;
			}

			void ItemClick (object sender, EventArgs e)
			{
				var view = sender as View;
				var line = view.Tag as Line;

				var detail = line.Detail;

				activity.GoToLineDetails (detail, false);
			}

			public List<Line> GetSelectedLines ()
			{
				return Source.Where (x => x.Checked).ToList ();
			}
		}

		[Activity (Label = "Products", MainLauncher = false, LaunchMode = Android.Content.PM.LaunchMode.SingleTop, ConfigurationChanges = Android.Content.PM.ConfigChanges.Locale | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Exported=true)]
		public class NewItemReceiptProductsActivity : PagingActivity
		{
			List<ProductEx> products;

			protected string poId; 

			protected override void OnCreate (Bundle savedInstanceState)
			{
				base.OnCreate (savedInstanceState);

				SetContentView (Resource.Layout.ProductListPaging);

				RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
				base.InitializeActivity ();

				searchByButton.Visibility = ViewStates.Invisible;
				poId = Intent.GetStringExtra ("PoIdIntent");
				RefreshButton(null);
			}

			protected override void RefreshButton(Action action = null)
			{
				products = DatabaseEx.GetProducts (index, 20, searchCriteria);
				count = DatabaseEx.GetProductCount ("");
				Refresh ();
			}

			protected override void Refresh()
			{
				listView.Adapter = new ListAdapter (this, products);
				base.Refresh ();
			}

			public override bool OnKeyDown (Keycode keyCode, Android.Views.KeyEvent e)
			{
				if (keyCode == Keycode.Back) {
					var type = typeof(NewItemReceiptActivity);

					var intent = new Intent (this, type);
					intent.AddFlags (ActivityFlags.ClearTop);
					StartActivity (intent);
				}

				return true;
			}

			protected override void OnDestroy ()
			{
				base.OnDestroy ();
				GC.Collect ();
			}

			private class ListAdapter : BaseAdapter
			{
				NewItemReceiptProductsActivity activity;
				List<ProductEx> products;

				public ListAdapter (NewItemReceiptProductsActivity context, List<ProductEx> products)
				{
					activity = context;
					this.products = products;
				}

				public override int Count
				{
					get { return products.Count; }
				}

				public override Java.Lang.Object GetItem(int position)
				{
					return products [position];
				}

				public override long GetItemId(int position)
				{
					return products [position].Id;
				}

				public override View GetView(int position, View convertView, ViewGroup parent)
				{
					var doCreate = convertView == null;

					var layout = Resource.Layout.ProductListItem;
					var view = convertView ?? activity.LayoutInflater.Inflate(layout, parent, false);

					var product = products [position];

					var name = view.FindViewById<TextView>(Resource.Id.nameTextView);

					name.Text = product.Name;

					view.Tag = product.Id;

					if (doCreate) {
						view.Click += View_Click;
					}

					return view;
				}

				void View_Click(object sender, EventArgs e)
				{
					var id = (int)(sender as View).Tag;
					var product = ProductEx.Find (id);
					activity.GoToProduct (product, false);
				}

			}

			public override void OnDecodeData (object sender, EventArgs e)
			{
				RunOnUiThread(() =>
					{
					Logger.CreateLog ("NewItemReceiptActivity OnDecodeData");
					try {
						SetScannerWorking();

						string receivedData = (string)sender;

						// find
						ProductEx product = this.FindScannedProductEx(receivedData);
						if (product != null) {
							GoToProduct (product, true);
							return;
						}
					} catch (Exception ex) {
						ActivityExtensionMethods.ManageException(ex);
					}
					ReleaseScanner();
					});
			}

			void GoToProduct (ProductEx product, bool fromScan)
			{
				if (product.UoMFamily.Count > 1) {	
					AlertDialog.Builder builder = new AlertDialog.Builder (this);
					builder.SetTitle (GetString (Resource.String.selectuom));
					builder.SetItems (product.UoMFamily.Select (x => x.Name).ToArray (), (s1, e1) => {
						if (e1.Which != -1)
							ContinueGoToProduct (product, product.UoMFamily [e1.Which], fromScan);
					});

					builder.SetCancelable (false);
					var alert = builder.Create ();
					alert.Show ();
				} 
				else {
					UnitOfMeasure uom = null;

					if (product.UoMFamily.Count == 1)
						uom = product.UoMFamily [0];

					ContinueGoToProduct (product, uom, fromScan);
				}
			}

			void ContinueGoToProduct (ProductEx product, UnitOfMeasure uom, bool fromScan)
			{
				var po = ItemReceiptEx.Find(poId);

				var progress = ProgressDialog.Show (this, "", "Loading", true);

				System.Threading.ThreadPool.QueueUserWorkItem (state => {
				var error = false;
					var masterDet = po.Details.FirstOrDefault (x => x.Product.Id == product.Id && ((x.UoM != null ? x.UoM.Id : 0) == (uom != null ? uom.Id : 0)));

					try {

						if (masterDet == null) {
							masterDet = new ItemReceiptMasterDetailEx () {
								Product = product,
								UoM = uom
							};

							DataAccessEx.AddPOMasterDetail (po, masterDet);
						}
					} catch (Exception ex) {
						Logger.CreateLog (ex);

						error = true;
					} finally {
						RunOnUiThread (() =>
							{
								progress.Dismiss ();

								ReleaseScanner ();

								if (error)
									this.DisplayDialog (GetString (Resource.String.errormessage), "Error Updating Inventory");
								else
								{
									var type = typeof(NewItemReceiptActivity);

									var intent = new Intent (this, type);
									intent.AddFlags (ActivityFlags.ClearTop);

									var intent2 = new Intent (this, typeof (NewItemReceiptDetailsActivity));

									if (masterDet.TotalReceived == 0) {
										intent2 = new Intent (this, ElmetroActivityManager.GetTypeForReceiveItemActivity());
									}

									intent2.PutExtra ("PoIdIntent", po.UniqueId);
									intent2.PutExtra ("MasterDetId", masterDet.UniqueId);

									if (fromScan)
										intent2.PutExtra ("FromScannerIntent", 1);

									StartActivity (intent2);
									Finish ();
								}
							});
					}
				});
			}
		}
	}
}
