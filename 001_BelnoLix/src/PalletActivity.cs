/*
 * Shows one pallet of an item receipt and lists only the receipt lines that have something
 * received onto that pallet. The receipt id, pallet id and reference number come from the intent,
 * or else from a saved ActivityState. On every resume, LoadPallet fetches the pallet header and
 * Refresh reloads the receipt's master lines. Refresh then chains to RefreshAdapter, which filters
 * those lines by pallet and rebuilds the list. Tapping a row or scanning a product opens the
 * receive screen for an unreceived line, or the details screen otherwise. Back returns to
 * NewItemReceiptActivity and deletes the pallet first if its loaded line list came out empty.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Runtime;
using Android.Widget;
using Android.Views;
using DrameTia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace BelnoLix
{
	/// <summary>
	/// The activity handles keyboard, orientation and screen-size changes itself, so rotation does
	/// not recreate it. The action in the intent filter below lets other code start it by name.
	/// </summary>
	[Activity (Label = "@string/palletActivity", MainLauncher = false, LaunchMode = LaunchMode.SingleTask, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.KeyboardHidden | global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait, Exported = true)]
	[IntentFilter(new[] { "elmetro.palletActivity" }, Categories = new[] { Intent.CategoryDefault })]
	public class PalletActivity : ElmetroScanActivityEx
	{
		LinearLayout clickeableLayout;
		LinearLayout collapseLayout;
		ImageView collapseImage;
		TextView vendorNameTV;
		TextView poNumberTV;
		TextView palletRefNumberTV;
		TextView itemreceiptTV;
		TextView orderNumberTV;
		TextView shipmentNumberTV;
		TextView dateCreatedTV;
		TextView dueDateTV;
		TextView commentTV;

		Button btnProducts;
		Button btnSave;
		ListView detailsLV;

		ItemReceiptEx _po;
		string _poUniqueId;
		string _palletRefNumber;
		int _palletId;
		// Filled by RefreshAdapter and null until its first run completes. GoBack relies on null
		// to tell "never loaded" apart from "loaded but empty".
		List<ItemReceiptMasterDetailEx> _palletLinesSelect;

		// Request codes passed to StartActivityForResult by GoToLineDetails: one for the receive
		// screen and one for the details screen.
		const int receiveItem = 123;
		const int itemDetails = 456;
		DetailsAdapter adapter;
		InventoryPallet pallet;

		// UniqueId of the last line opened by GoToLineDetails. GetView draws that row with the
		// border drawable, so the user sees which line they just worked on.
		string lastMasterSelected = "";
		// The lock in Refresh covers only showing the progress dialog and queuing the work item;
		// the queued work runs after the lock is released.
		object lockObject = new object();
		
		// Pairs a receipt line with its checkbox state. It derives from Java.Lang.Object so it can
		// be stored in View.Tag and returned from GetItem.
		class Line : Java.Lang.Object
		{
			public ItemReceiptMasterDetailEx Detail { get; set; }
			public bool Checked { get; set; }
		}

		class DetailsAdapter : BaseAdapter
		{
			PalletActivity activity;
			public List<Line> Source { get; set; }

			public DetailsAdapter(PalletActivity context, List<Line> source)
			{
				activity = context;
				Source = source;
			}

			public override Java.Lang.Object GetItem(int position)
			{
				return Source[position];
			}

			public override long GetItemId(int position)
			{
				return position;
			}

			/// <summary>
			/// Row views are recycled. Every field and the Tag are reset on each call, so handlers
			/// always read the row currently shown, not the one the view was first inflated for.
			/// </summary>
			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				var newView = (convertView == null);
				var view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.ruteoProductsLayoutMovil, parent, false);
				var item = Source[position];
				var checkBox = view.FindViewById<CheckBox>(Resource.Id.checkbox);
				var productNameTV = view.FindViewById <TextView>(Resource.Id.productNameTV);
				var orderedByUOMTV = view.FindViewById<TextView>(Resource.Id.orderedByUOMTV);
				var receivedTV = view.FindViewById<TextView>(Resource.Id.receivedTV);
				var damagedTV = view.FindViewById<TextView>(Resource.Id.damagedTV);
				var parameterTV = view.FindViewById<TextView>(Resource.Id.parametersTV);

				// Damaged units count as received but are shown apart: TotalReceived 10 with
				// DamagedQty 2 displays "Received: 8" and "Damaged: 2".
				var realReceived = item.Detail.TotalReceived - item.Detail.DamagedQty;
				checkBox.Checked = item.Checked; 
				productNameTV.Text = item.Detail.Product.Name;
				// Turns the packed parameter string into one line per parameter, e.g.
				// "Color=Red|Size=M" becomes "Color: Red" and "Size: M" on two lines.
				parameterTV.Text = item.Detail.ParameterValueSt.Replace("=", ": ").Replace('|', '\n');
				orderedByUOMTV.Text = string.Format("Ordered: {0} {1}", item.Detail.TotalOrdered.ToString(), item.Detail.UoMName);

				receivedTV.Text = string.Format("Received: {0} {1}", realReceived.ToString(), item.Detail.UoMName);
				damagedTV.Text = string.Format("Damaged: {0} {1}", item.Detail.DamagedQty.ToString(), item.Detail.UoMName);

				// Invisible rather than Gone, so in blind receiving the ordered quantity is hidden
				// but the row layout keeps its space.
				orderedByUOMTV.Visibility = Config.BlindReceiving ? ViewStates.Invisible : ViewStates.Visible;
				parameterTV.Visibility = !string.IsNullOrEmpty(item.Detail.ParameterValueSt) ? ViewStates.Visible : ViewStates.Gone;

				if (item.Detail.Product.ItemType == ProductType.Non_Inventory && !string.IsNullOrEmpty(item.Detail.ItemDescription))
				{
					productNameTV.Text = item.Detail.ItemDescription;
				}

				// The colour compares raw TotalReceived, damage included, against TotalOrdered.
				// Ordered 10 and received 6 gives red; received 10 or more gives green; nothing
				// received gives black.
				if (item.Detail.TotalReceived > 0)
				{
					// The received label hides when everything received was damaged, e.g. received
					// 3 with damaged 3 gives realReceived 0.
					receivedTV.Visibility = (realReceived > 0) ? ViewStates.Visible : ViewStates.Invisible;

					if (item.Detail.TotalOrdered > item.Detail.TotalReceived)
					{
						productNameTV.SetTextColor(activity.Resources.GetColor(Resource.Color.redColorText));
					}
					else
					{
						productNameTV.SetTextColor(activity.Resources.GetColor(Resource.Color.greenColorText));
					}
				}
				else
				{
					receivedTV.Visibility = ViewStates.Invisible;
					productNameTV.SetTextColor(Color.Black);
				}

				damagedTV.Visibility = item.Detail.DamagedQty > 0 ? ViewStates.Visible : ViewStates.Invisible;

				view.Tag = item;
				checkBox.Tag = item;

				if (item.Detail.UniqueId == activity.lastMasterSelected)
					view.SetBackgroundResource(Resource.Drawable.border);
				else
					view.SetBackgroundResource(Resource.Drawable.border_white);

				// Handlers are attached only to freshly inflated views, because a recycled view
				// already carries them and adding them again would fire them twice.
				if (newView)
				{
					view.Click += ItemClick;
					checkBox.Click += CheckBox_Click;
				}

				return view;
			}

			public override int Count
			{
				get
				{
					return Source.Count;
				}
			}

			/// <summary>
			/// Stores the state on the Line so it survives view recycling; GetView restores it from
			/// there.
			/// </summary>
			void CheckBox_Click(object sender, EventArgs e)
			{
				var checkBox = sender as CheckBox;
				var item = checkBox.Tag as Line;
				item.Checked = checkBox.Checked;
			}

			void ItemClick(object sender, EventArgs e)
			{
				var view = sender as View;
				var detail = (view.Tag as Line).Detail;

				activity.GoToLineDetails(detail, false);
			}
		}

		// InitializeActivity must run first, since it sets the layout and binds the views that
		// later methods write to.
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			InitializeActivity();
			_poUniqueId = Intent.GetStringExtra("PoIdIntent");
			_palletRefNumber = Intent.GetStringExtra("RefNumber");
			_palletId = Intent.GetIntExtra("PalletId", 0);

			// Without intent extras (e.g. when the system recreates the activity), the ids are
			// restored from the state saved in OnResume. PalletId and RefNumber are read only when
			// PoIdIntent is present.
			if (string.IsNullOrEmpty(_poUniqueId))
			{
				var activityState = DrameTia.ActivityState.GetState(GetType().FullName);
				if (activityState != null)
				{
					if (activityState.State.ContainsKey("PoIdIntent"))
					{
						_poUniqueId = Convert.ToString(activityState.State["PoIdIntent"]);
						_palletId = Convert.ToInt32(activityState.State["PalletId"]);
						_palletRefNumber = Convert.ToString(activityState.State["RefNumber"]);
					}
				}
			}

			_po = ItemReceiptEx.Find(_poUniqueId);


			Intent.Dispose();
		}

		// Does nothing more once the user has logged out. State is saved only when none exists yet
		// for this activity type, so the first resume records the ids OnCreate may later need.
		protected override void OnResume()
		{
			base.OnResume();

			if (ElmetroActivityEx.loguedOut)
				return;

			try
			{
				ActivityState activityState = ActivityState.GetState(this.GetType().FullName);
				if (activityState == null)
				{
					activityState = new ActivityState();
					activityState.ActivityType = GetType().FullName;
					activityState.State["PoIdIntent"] = _poUniqueId;
					activityState.State["PalletId"] = _palletId.ToString();
					activityState.State["RefNumber"] = _palletRefNumber.ToString();
					ActivityState.AddState(activityState);
				}
			}
			catch (Exception ex)
			{
				DrameTia.Logger.CreateLog(ex);
			}

			// LoadPallet and Refresh each queue their own background work and show their own
			// progress dialog.
			LoadPallet();
			Refresh();
		}

		// The collapsible header section starts hidden with the up arrow; CollapseClick toggles
		// both together.
		void InitializeActivity()
		{
			SetContentView(Resource.Layout.poReceive);

			RequestedOrientation = ScreenOrientation.Portrait;

			vendorNameTV = FindViewById<TextView>(Resource.Id.vendorNameTV);
			poNumberTV = FindViewById<TextView>(Resource.Id.poNumberTV);
			palletRefNumberTV = FindViewById<TextView>(Resource.Id.palletRefNumberTV);
			collapseImage = FindViewById<ImageView>(Resource.Id.collapseImage);
			clickeableLayout = FindViewById<LinearLayout>(Resource.Id.clickeable);
			collapseLayout = FindViewById<LinearLayout>(Resource.Id.collapseLayout);
			detailsLV = FindViewById<ListView>(Resource.Id.shipmentDetailsLV);
			btnProducts = FindViewById<Button>(Resource.Id.productsBtn);
			btnSave = FindViewById<Button>(Resource.Id.btnSave);
			itemreceiptTV = FindViewById<TextView>(Resource.Id.itemreceiptTV);
			orderNumberTV = FindViewById<TextView>(Resource.Id.ordernumberTV);
			shipmentNumberTV = FindViewById<TextView>(Resource.Id.shipmentNumberTV);
			dateCreatedTV = FindViewById<TextView>(Resource.Id.dateCreatedTV);
			dueDateTV = FindViewById<TextView>(Resource.Id.dueDateTV);
			commentTV = FindViewById<TextView>(Resource.Id.commentPoTV);

			clickeableLayout.Click += CollapseClick;
			collapseLayout.Visibility = ViewStates.Gone;
			collapseImage.SetImageResource(Resource.Drawable.up_arrow);

			btnProducts.Click += GoToProducts;
			btnSave.Click += Save_Click;
		}

		// Reads pallet, so it is called only after LoadPallet has fetched it successfully.
		private void UpdateUI()
		{
			vendorNameTV.Text = _po.Vendor.Name;
			poNumberTV.Text = "PO #: " + _po.PoNumber;
			palletRefNumberTV.Text = "Pallet #: " + _palletRefNumber;

			itemreceiptTV.Text = "Item Receipt #: " + _po.ItemReceiptNumber;
			orderNumberTV.Text = "Order #: " + _po.SalesOrderNumber;
			shipmentNumberTV.Text = "Shipment #: " + _po.ShipmentNumber;

			// Under this customization the same shipment number is labelled as a job number.
			if (Config.BrarenoCustomization)
			{
				shipmentNumberTV.Text = "Job #: " + _po.ShipmentNumber;
			}

			dateCreatedTV.Text = "Date Created: " + pallet.CreatedOn.ToShortDateString();
			dueDateTV.Text = "Due Date: " + _po.DueDate.ToShortDateString();
			commentTV.Text = "Comment: " + pallet.Comment;
			// Save starts disabled here; RefreshAdapter sets it from the number of lines on the
			// pallet.
			btnSave.Enabled = false;
		}

		// The fetch runs on the thread pool. UI work is posted back in finally, so the dialog is
		// dismissed whether or not the fetch failed. Only WarehouseException is caught; for a
		// TransactionStatus error, pressing OK leaves through GoBack.
		void LoadPallet()
		{
			ProgressDialog progressDialog = ProgressDialog.Show(this, "", GetString(Resource.String.loading), true);
			WarehouseException exception = null;

			System.Threading.ThreadPool.QueueUserWorkItem((o) =>
			{
				try
				{
					pallet = DataAccessEx.GetPallet(_palletId);
				}

				catch (WarehouseException ex)
				{
					exception = ex;
					Logger.CreateLog(exception);
				}
				finally
				{
					RunOnUiThread(() =>
					{
						progressDialog.Dismiss();

						if (exception != null)
						{
							this.DisplayDialog(GetString(Resource.String.warehouseScanner), exception.Message, GetString(Resource.String.ok),
							(a, b) =>
							{
								if (exception.Type == WarehouseExceptionType.TransactionStatus)
								{
									GoBack();
								}
							});
						}
						else
						{
							UpdateUI();
						}
					});
				}
			});
		}

		// First loads the receipt details of every master line. It then keeps a line only if one
		// of its details has PalletId equal to _palletId, sorted by product name. For example,
		// with line A on pallets 5 and 7 and line B on pallet 7, pallet 5 shows only A.
		void RefreshAdapter()
		{
			var progressDialog = ProgressDialog.Show(this, "", GetString(Resource.String.loading), true);

			WarehouseException exception = null;
			System.Threading.ThreadPool.QueueUserWorkItem((o) =>
			{
				try
				{
					_po.Details.ForEach(item =>
					{
						DataAccessEx.GetPODetails(_po, item);
					});

					_palletLinesSelect = _po.Details.Where(item =>
					{
						DrameTia.DataAccessEx.GetPODetails(_po, item);
						return item.Details.Where(x => x.PalletId == _palletId).ToList<DrameTia.ItemReceiptDetailEx>().Count > 0;
					}).OrderBy(item => item.Product.Name).ToList();
				}

				catch (WarehouseException ex)
				{
					exception = ex;
					Logger.CreateLog(exception);
				}
				finally
				{
					RunOnUiThread(() =>
					{
						progressDialog.Dismiss();

						if (exception != null)
						{
							this.DisplayDialog(GetString(Resource.String.warehouseScanner), exception.Message, GetString(Resource.String.ok),
							(a, b) =>
							{
								if (exception.Type == WarehouseExceptionType.TransactionStatus)
								{
									GoBack();
								}
							});
						}
						else
						{
							// A new adapter is built on every refresh, so all checkboxes start
							// unchecked.
							btnSave.Enabled = _palletLinesSelect.Count > 0;
							adapter = new DetailsAdapter(this, _palletLinesSelect.Select(x => new Line() { Detail = x }).ToList());
							detailsLV.Adapter = adapter;
							adapter.NotifyDataSetChanged();
						}
					});
				}
			});
		}

		// Master lines must be reloaded before RefreshAdapter runs, because RefreshAdapter walks
		// _po.Details, so it is started only from this call's success branch.
		void Refresh()
		{
			lock (lockObject)
			{
				var progressDialog = ProgressDialog.Show(this, "", GetString(Resource.String.loading), true);

				WarehouseException exception = null;
				System.Threading.ThreadPool.QueueUserWorkItem((o) =>
				{
					try
					{
						DataAccessEx.GetPOMasterDetails(_po);
					}

					catch (WarehouseException ex)
					{
						exception = ex;
						Logger.CreateLog(exception);
					}
					finally
					{
						RunOnUiThread(() =>
						{
							progressDialog.Dismiss();

							if (exception != null)
							{
								this.DisplayDialog(GetString(Resource.String.warehouseScanner), exception.Message, GetString(Resource.String.ok),
								(a, b) =>
								{
									if (exception.Type == WarehouseExceptionType.TransactionStatus)
									{
										GoBack();
									}
								});
							}
							else
							{
								RefreshAdapter();
							}
						});
					}
				});
			}
		}

		// Deletes the pallet only when its lines were loaded and none belong to it. It then drops
		// saved activity states back to NewItemReceiptActivity and brings that screen to the top
		// with ClearTop.
		void GoBack()
		{
			if (_palletLinesSelect != null && _palletLinesSelect.Count == 0)
			{
				DrameTia.DataAccessEx.DeletePallet(_palletId);
			}

			var type = typeof(NewItemReceiptActivity);
			var intent = new Intent(this, type);
			DrameTia.ActivityState.RemoveStatesUntilGetType(type.FullName);
			intent.AddFlags(ActivityFlags.ClearTop);
			StartActivity(intent);
		}

		// Hands the pallet id and receipt id to PalletLocationActivity.
		void Save_Click(object sender, EventArgs e)
		{
			Intent intent = new Intent(this, typeof(PalletLocationActivity));
			intent.PutExtra("PalletId", _palletId);
			intent.PutExtra("PoIdIntent", _po.UniqueId);
			StartActivity(intent);
		}

		// Disposes the Java-backed view wrappers and the adapter, then nulls the fields so no
		// managed references remain, and forces a collection.
		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (clickeableLayout != null)
				clickeableLayout.Dispose();
			clickeableLayout = null;

			if (collapseLayout != null)
				collapseLayout.Dispose();
			collapseLayout = null;

			if (collapseImage != null)
				collapseImage.Dispose();
			collapseImage = null;

			if (vendorNameTV != null)
				vendorNameTV.Dispose();
			vendorNameTV = null;

			if (poNumberTV != null)
				poNumberTV.Dispose();
			poNumberTV = null;

			if (palletRefNumberTV != null)
				palletRefNumberTV.Dispose();
			palletRefNumberTV = null;

			if (adapter != null)
				adapter.Dispose();
			adapter = null;

			if (detailsLV != null)
				detailsLV.Dispose();
			detailsLV = null;

			if (itemreceiptTV != null)
				itemreceiptTV.Dispose();
			itemreceiptTV = null;

			if (orderNumberTV != null)
				orderNumberTV.Dispose();
			orderNumberTV = null;

			if (shipmentNumberTV != null)
				shipmentNumberTV.Dispose();
			shipmentNumberTV = null;

			if (dateCreatedTV != null)
				dateCreatedTV.Dispose();
			dateCreatedTV = null;

			if (dueDateTV != null)
				dueDateTV.Dispose();
			dueDateTV = null;

			if (commentTV != null)
				commentTV.Dispose();
			commentTV = null;

			GC.Collect();
		}

		// Returns true for every key, so no key reaches the base handling; Back goes through
		// GoBack instead of simply finishing.
		public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
			{
				GoBack();
			}

			return true;
		}

		void CollapseClick(object sender, EventArgs e)
		{
			if (collapseLayout.Visibility == ViewStates.Gone)
			{
				collapseLayout.Visibility = ViewStates.Visible;
				collapseImage.SetImageResource(Resource.Drawable.down_arrow);
			}
			else
			{
				collapseLayout.Visibility = ViewStates.Gone;
				collapseImage.SetImageResource(Resource.Drawable.up_arrow);
			}
		}

		void GoToProducts(object sender, EventArgs e)
		{
			Intent intent = new Intent(this, typeof(PalletProductsActivity));
			intent.PutExtra("PoIdIntent", _po.UniqueId);
			intent.PutExtra("PalletId", _palletId);
			StartActivity(intent);
		}

		// Records the selection before leaving, so the row is highlighted on return. A line with
		// nothing received opens the receive screen chosen by ElmetroActivityManager; otherwise
		// the details screen opens. The scanner flag is set to 1 only when the line came from a
		// scan.
		void GoToLineDetails(ItemReceiptMasterDetailEx detail, bool fromScan)
		{
			lastMasterSelected = detail.UniqueId;
			if (detail.TotalReceived == 0)
			{
				Intent intent = new Intent(this, ElmetroActivityManager.GetTypeForReceiveItemActivity());
				intent.PutExtra("PoIdIntent", _po.UniqueId);
				intent.PutExtra("MasterDetId", detail.UniqueId);
				intent.PutExtra("PalletId", _palletId);

				if (fromScan)
					intent.PutExtra("FromScannerIntent", 1);

				StartActivityForResult(intent, receiveItem);
			}
			else
			{
				Intent intent = new Intent(this, typeof(NewItemReceiptDetailsActivity));
				intent.PutExtra("PoIdIntent", _po.UniqueId);
				intent.PutExtra("MasterDetId", detail.UniqueId);
				intent.PutExtra("PalletId", _palletId);

				if (fromScan)
					intent.PutExtra("FromScannerIntent", 1);

				StartActivityForResult(intent, itemDetails);
			}
		}

		// The scanned text arrives as sender. ReleaseScanner sits outside the try, and the catch
		// handles every Exception, so the scanner is released even when the lookup or line
		// handling throws. An unknown product does nothing.
		public override void OnDecodeData(object sender, EventArgs e)
		{
			RunOnUiThread(() =>
			{
				Logger.CreateLog("PalletActivity OnDecodeData");

				try
				{
					SetScannerWorking();
					string text = (string)sender;
					ProductEx p = this.FindScannedProductEx(text);

					if (p != null)
						ScannerDoTheThing(p);
				}
				catch (Exception ex)
				{
					ActivityExtensionMethods.ManageException(ex);
				}

				ReleaseScanner();
			});
		}

		// With several units of measure the user must pick one from a list that cannot be
		// dismissed; a Which of -1 is ignored. With exactly one unit that unit is used, and with
		// none the UoM is left null. The new line is added to _po and then opened as a scanned
		// line.
		void AddNewLine(ProductEx product)
		{
			if (product.UoMFamily.Count > 1)
			{
				AlertDialog.Builder one = new AlertDialog.Builder(this);
				one.SetTitle(GetString(Resource.String.youHaveMoreThanUnitMeasure));
				one.SetItems(product.UoMFamily.Select(x => x.Name).ToArray(), (s1, e1) =>
				{
					if (e1.Which != -1)
					{
						ItemReceiptMasterDetailEx detailEx = new ItemReceiptMasterDetailEx()
						{
							Product = product,
							UoM = product.UoMFamily[e1.Which]
						};

						DrameTia.DataAccessEx.AddPOMasterDetail(_po, detailEx);

						GoToLineDetails(detailEx, true);
					}
				});

				one.SetCancelable(false);
				AlertDialog b = one.Create();
				b.Show();
			}
			else
			{
				UnitOfMeasure u = null;

				if (product.UoMFamily.Count == 1)
					u = product.UoMFamily[0];

				ItemReceiptMasterDetailEx detailEx = new ItemReceiptMasterDetailEx()
				{
					Product = product,
					UoM = u
				};

				DrameTia.DataAccessEx.AddPOMasterDetail(_po, detailEx);

				GoToLineDetails(detailEx, true);
			}
		}

		// Matches existing lines by product id. With no match, the product can be added only when
		// the document is an item receipt or over-receiving is allowed, and then only after the
		// user confirms. One match opens directly. Several matches are the same product under
		// different units, so the user picks by unit name.
		void ScannerDoTheThing(ProductEx product)
		{
			var lines = (from x in _po.Details
						 where x.Product.Id == product.Id
						 select x).ToList();

			if (lines.Count == 0)
			{
				if (_po.Type != EntityTypeEx.ItemReceipt && !Config.ReceiveMoreThanOrdered)
				{
					this.DisplayDialog(GetString(Resource.String.info), "The scanned product is not in the PO.");
					return;
				}

				this.DisplayDialog(GetString(Resource.String.info), "The scanned product is not in the PO. Are you sure you want to continue receiving it?", false,
					GetString(Resource.String.yes), GetString(Resource.String.no),
					(a,b) =>
					{
						AddNewLine(product);

					},
					(a, b) =>
					{

					});

				return;
			}

			if (lines.Count == 1)
			{
				GoToLineDetails(lines[0], true);
				return;
			}

			AlertDialog.Builder one = new AlertDialog.Builder(this);
			one.SetTitle(GetString(Resource.String.youHaveMoreThanUnitMeasure));
			one.SetItems(lines.Select(x => x.UoM.Name).ToArray(), (s1, e1) =>
			{
				if (e1.Which != -1)
					GoToLineDetails(lines[e1.Which], true);
			});

			one.SetCancelable(false);
			AlertDialog b = one.Create();
			b.Show();
		}
	}
}
