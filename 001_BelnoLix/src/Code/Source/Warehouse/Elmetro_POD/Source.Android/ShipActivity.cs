/*
 * Lists the packages of one shipment, lets the user select them by checkbox, by select-all or by
 * scanning a pack QR, and then ships them or cancels them into a chosen return site. Refresh works
 * on a thread-pool thread. It loads the ship order headers for shipmentId, wraps each one in a T
 * with a Selected flag, and fetches pending pick and pack transactions through a network command.
 * It then rebuilds both list adapters on the UI thread. Ship and cancel also run in the background
 * and call Refresh(true) on success, which returns to the shipment list once no packages remain.
 */
using System;
using Android.App;
using Android.OS;
using Android.Widget;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DrameTia;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;

namespace BelnoLix
{
	/// <summary>
	/// Orientation, screen size and locale changes do not recreate the activity, so the loaded list
	/// and the selections survive rotation.
	/// </summary>
	[Activity(
		Label = "Ship Packages", MainLauncher = false, LaunchMode = LaunchMode.SingleTop,
		ConfigurationChanges = ((global::Android.Content.PM.ConfigChanges)(((global::Android.Content.PM.ConfigChanges.Orientation 
		| global::Android.Content.PM.ConfigChanges.ScreenSize) 
        | global::Android.Content.PM.ConfigChanges.Locale))), 
		ScreenOrientation = ScreenOrientation.Portrait,
		Exported = true)]

	[IntentFilter (new String[]{"elmetro.ShipActivity"}, Categories = new String[]{"android.intent.category.DEFAULT"})]
	public class ShipActivity : ElmetroScanActivityEx
	{
		Button refreshButton;
		Button shipButton;
		SearchView searchView;
		Button printButton;
		Button cancelButton;
		NonScrollListView listview;
		NonScrollListView shipmentStatusList;
		LinearLayout shipmentStatusLayout;

		CheckBox selectCB;

		// Stays 0 when neither the intent nor the saved state supplies a value; it is sent both to
		// GetShipOrderHedares and to the status command.
		int shipmentId;

		// Pairs a ShipOrderHeader with a selection flag; it derives from Java.Lang.Object so that
		// PackAdapter.GetItem can return it.
		class T : Java.Lang.Object
		{
			public ShipOrderHeader Order { get; set; }
			public bool Selected { get; set; }
		}

		// Each successful Refresh replaces this list, so earlier selections are dropped; the
		// filtered list built by CreateAdapter holds the same T instances, so a change to Selected
		// here shows after NotifyDataSetChanged.
		List<T> list = new List<T>();

		// Holds the lowercased search text; the empty string is contained in every RefNumber, so
		// it shows all packages.
		string searchCriteria = "";

		// One pending pick or pack transaction from the shipment status reply, shown in
		// shipmentStatusList.
		class TT : Java.Lang.Object
		{
			public TransType Type { get; set; }
			public string Number { get; set; }
			public TransStatus Status { get; set; }
			public string SalesOrder { get; set; }
		}

		List<TT> shipmentStatus = new List<TT>();

		// Parsed from the first field of each status line; any value that is not pick is displayed
		// as a pack.
		enum TransType
		{
			pick = 1, pack = 2,
		}
		// Values start at 0 and are parsed from the third field; a value outside the three names
		// leaves the row's status text unchanged.
		enum TransStatus
		{
			readyToBePicked, picking, awaitingConfirmation
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			InitializeActivity();
			// A saved ActivityState entry for this activity takes precedence over the intent
			// extra.
			shipmentId = Intent.GetIntExtra("ShipmentId", 0);

			var state = ActivityState.GetState(GetType().FullName);
			if (state != null)
			{
				if (state.State.ContainsKey("ShipmentId"))
				{
					shipmentId = Convert.ToInt32(state.State["ShipmentId"]);
				}
			}
		}

		void InitializeActivity()
		{
			SetContentView(Resource.Layout.ShipPackActivity);

			RequestedOrientation = ScreenOrientation.Portrait;
			refreshButton = FindViewById<Button>(Resource.Id.refreshButton);
			shipButton = FindViewById<Button>(Resource.Id.shipButton);
			searchView = FindViewById<SearchView>(Resource.Id.searchView);
			printButton = FindViewById<Button>(Resource.Id.printButton);
			var newOrderButton = FindViewById<Button>(Resource.Id.newOrderButton);
			// The shared layout's new-order button is hidden because this screen does not create
			// orders.
			newOrderButton.Visibility = ViewStates.Gone;
			cancelButton = FindViewById<Button>(Resource.Id.cancelButton);
			listview = FindViewById<NonScrollListView>(Resource.Id.listview);

			refreshButton.Click += RefreshButton_Click;
			shipButton.Click += ShipButton_Click;
			searchView.SetIconifiedByDefault(true);
			searchView.QueryTextChange += SearchBar_QueryTextChange;
			// The cancel button unpacks the selected packages; its label is set to "Cancel" at the
			// end of this method.
			cancelButton.Click += UnpackButton_Click;

			printButton.Visibility = ViewStates.Gone;

			shipmentStatusList = FindViewById<NonScrollListView>(Resource.Id.shipmentStatusList);
			shipmentStatusLayout = FindViewById<LinearLayout>(Resource.Id.shipmentStatusLayout);

			selectCB = FindViewById<CheckBox>(Resource.Id.checkBox1);
			selectCB.Click += SelectCB_Click;

			cancelButton.Text = "Cancel";
		}

		// Applies to every loaded package, including those the search filter hides, and then
		// redraws the visible rows.
		void SelectCB_Click(object sender, EventArgs e)
		{
			if (selectCB.Checked)
			{
				foreach (var item in list)
				{
					item.Selected = true;
				}

				selectCB.Text = "Select None";
			}
			else
			{
				foreach (var item in list)
				{
					item.Selected = false;
				}

				selectCB.Text = "Select All";
			}

			(listview.Adapter as PackAdapter).NotifyDataSetChanged();
		}

		// Collects the selected orders and warns if there are none; otherwise it goes on to choose
		// a return site, with reason 0 and an empty comment.
		void UnpackButton_Click(object sender, EventArgs e)
		{
			var list = new List<ShipOrderHeader>();
			foreach (var item in this.list.Where(x => x.Selected))
			{
				list.Add(item.Order);
			}

			if (list.Count == 0)
			{
				this.DisplayDialog(GetString(Resource.String.warning), "You must select at least one package to be unpacked");
				return;
			}

			ContinueCanceling(0, "", list);
		}

		// Each return area contributes its bins when it has any and its own site otherwise. With
		// zero candidates the user is warned, one candidate is used without asking, and two or
		// more open a choice dialog.
		void ContinueCanceling(int reasonId, string comment, List<ShipOrderHeader> packages)
		{
			// Site
			var sites = new List<SiteEx>();
			foreach (var area in Warehouse.MyWarehouse.ReturnAreas)
			{
				if (area.Bins.Count > 0)
					sites.AddRange(area.Bins);
				else
					sites.Add(area.Site);
			}
			if (sites.Count == 0)
			{
				this.DisplayDialog(GetString(Resource.String.warning), "There is no site available to transfer the canceled packages.");
				return;
			}
			if (sites.Count == 1)
			{
				ContinueCanceling(reasonId, comment, sites[0], packages);
				return;
			}

			AlertDialog.Builder alert = new AlertDialog.Builder(this);

			alert.SetTitle("Select Return Location");

			// Stays -1 until the user taps an item, so pressing OK without a choice only shows a
			// warning and cancels nothing.
			int which = -1;
			alert.SetSingleChoiceItems(sites.Select(x => x.Name).ToArray(), -1, (object sender, DialogClickEventArgs e) =>
			{
				which = e.Which;
			});

			alert.SetCancelable(false);
			alert.SetPositiveButton(GetString(Resource.String.ok), delegate
			{
				if (which > -1)
				{
					ContinueCanceling(reasonId, comment, sites[which], packages);
					return;
				}

				this.DisplayDialog(GetString(Resource.String.warning), "You must select a site to transfer the canceled items.");
			});
			alert.SetNegativeButton(GetString(Resource.String.cancel), delegate { return; });
			var dialog = alert.Create();
			dialog.Show();
		}

		// Unpacks in the background and refreshes with exist set, so the screen closes when
		// nothing is left.
		void ContinueCanceling(int reasonId, string comment, SiteEx site, List<ShipOrderHeader> packages)
		{
			var progressDialog = ProgressDialog.Show(this, "", "Loading", true);
			ThreadPool.QueueUserWorkItem(new WaitCallback((state) =>
			{
				bool error = false;
				try
				{
					// Create the id list
					var ids = "";
					// The selected order ids are joined with '|'; for example, ids 5 and 9 give
					// "5|9". The selection is read from the activity's list when the work runs.
					foreach (var item in this.list.Where(x => x.Selected))
					{
						if (!string.IsNullOrEmpty(ids))
							ids += "|";
						ids += item.Order.Id;
					}
					DataAccessEx.Unpack(ids, site.Id, reasonId, comment);
				}
				catch (Exception ex)
				{
					Logger.CreateLog(ex);
					error = true;
				}
				finally
				{
					// This runs in finally, so the progress dialog is dismissed on success and on
					// failure alike.
					RunOnUiThread(() =>
					{
						progressDialog.Dismiss();
						if (error)
						{
							this.DisplayDialog(GetString(Resource.String.error), "Error canceling items");
						}
						else
						{
							Refresh(true);
						}
					});
				}
			}));
		}

		void SearchBar_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
		{
			// Lowercasing matches CreateAdapter's lowercased RefNumber, which makes the filter
			// case-insensitive; every change in the text rebuilds the adapter.
			searchCriteria = e.NewText.ToLower();
			CreateAdapter();
		}

		// Checks the selected packages in order; the first one without a ship via or not
		// ReadyToBeShipped stops the whole action with a warning that names its RefNumber.
		void ShipButton_Click(object sender, EventArgs e)
		{
			var packages = new List<ShipOrderHeader>();
			foreach (var item in list.Where(x => x.Selected))
			{
				// check if the order has ship via, if not display error message
				if (item.Order.ShipVia == null)
				{
					this.DisplayDialog(GetString(Resource.String.warning), "The package " + item.Order.RefNumber + " needs a ship via before shipping it.");
					return;
				}

				// check if the pack is ready to be shipped
				if (item.Order.PackStatus != PackStatus.ReadyToBeShipped)
				{
					this.DisplayDialog(GetString(Resource.String.warning), "The package " + item.Order.RefNumber + " is not ready to be shipped.");
					return;
				}

				// A missing ship date is set to today on the order object itself, before later
				// packages have been checked.
				if (item.Order.ShipDate == DateTime.MinValue)
					item.Order.ShipDate = DateTime.Today;

				packages.Add(item.Order);
			}

			if (packages.Count == 0)
			{
				this.DisplayDialog(GetString(Resource.String.warning), "You must select at least one package to be shipped");
				return;
			}

			// The same background pattern as canceling is used: errors are logged and reported,
			// and success triggers Refresh(true).
			var progressDialog = ProgressDialog.Show(this, "", "Loading", true);
			ThreadPool.QueueUserWorkItem(new WaitCallback((state) =>
			{
				bool error = false;
				try
				{
					DataAccessEx.ShipOrders(packages);
				}
				catch (Exception ex)
				{
					Logger.CreateLog(ex);
					error = true;
				}
				finally
				{
					RunOnUiThread(() =>
					{
						progressDialog.Dismiss();
						if (error)
						{
							this.DisplayDialog(GetString(Resource.String.error), "Error getting shipping packages. Please try again");
						}
						else
						{
							Refresh(true);
						}
					});
				}
			}));
		}

		// Skipped after logout. The shipment id is saved only when no state exists yet, and a
		// failure while saving is just logged so that the refresh still runs.
		protected override void OnResume()
		{
			base.OnResume();

			if (ElmetroActivityEx.loguedOut)
			{
				return;
			}

			try
			{
				var state = ActivityState.GetState(GetType().FullName);
				if (state == null)
				{
					state = new ActivityState();
					state.ActivityType = GetType().FullName;
					state.State["ShipmentId"] = this.shipmentId.ToString();
					ActivityState.AddState(state);
				}
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
			}

			Refresh();
		}

		// Back goes to the shipment list; the method returns true for every key, so the default
		// back handling never runs.
		public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
			{
				GoBack();
			}

			return true;
		}

		// Removes the saved activity states above ShipmentListActivity, and ClearTop brings the
		// existing list activity to the front.
		private void GoBack()
		{
			var activityName = typeof(ShipmentListActivity);
			var intent = new Intent(this, activityName);
			ActivityState.RemoveStatesUntilGetType(activityName.FullName);
			intent.AddFlags(ActivityFlags.ClearTop);
			this.StartActivity(intent);
		}

		void RefreshButton_Click(object sender, EventArgs e)
		{
			Refresh();
		}

		// exist is passed as true after shipping or canceling, so an empty reload sends the user
		// back; a manual refresh stays on this screen.
		public void Refresh(bool exist = false)
		{
			var progressDialog = ProgressDialog.Show(this, "", "Loading", true);
			ThreadPool.QueueUserWorkItem(new WaitCallback((state) =>
			{
				bool error = false;
				try
				{
					DataAccessEx.GetShipOrderHedares(shipmentId);
					// Reads the static ShipOrderHeader.List right after the load call and wraps
					// every order as unselected.
					list = ShipOrderHeader.List.Select(x => new T { Order = x }).ToList();
					shipmentStatus = new List<TT>();
					// recover pick/pack waiting to be sent


					try
					{
						// The command sequence is HELO, the auth string, the command name, and
						// then salesman and shipment joined by '|', such as "7|42". The reply is
						// then received into a temporary file.
						using (NetAccess ws = new NetAccess())
						{
							ws.OpenConnection();
							ws.WriteStringToNetwork("HELO");
							ws.WriteStringToNetwork(Config.GetAuthString());
							ws.WriteStringToNetwork("GetShipmentStatusCommand");
							ws.WriteStringToNetwork(Config.SalesmanId + "|" + shipmentId.ToString());

							var fileName = System.IO.Path.GetTempFileName();
							ws.ReceiveFile(fileName, null);
							ws.CloseConnection();

							using (var sr = new System.IO.StreamReader(fileName))
							{
								string line;
								while ((line = sr.ReadLine()) != null)
								{
									// Each line must have at least four fields (type, number,
									// status, sales order); a shorter line throws and fails the
									// whole refresh.
									var dataArray = line.Split(new char[] { '\x14' });
									shipmentStatus.Add(new TT
									{
										Type = (TransType)Convert.ToInt32(dataArray[0]),
										Number = dataArray[1],
										Status = (TransStatus)Convert.ToInt32(dataArray[2]),
										SalesOrder = dataArray[3],
									});
								}
							}
						}
					}
					catch (Exception ex)
					{
						Logger.CreateLog(ex);
						// Rethrowing lets the outer catch set the error flag, so a status failure
						// counts as a failed refresh even though the orders loaded.
						throw;
					}
				}
				catch (Exception ex)
				{
					Logger.CreateLog(ex);
					error = true;
				}
				finally
				{
					RunOnUiThread(() =>
					{
						progressDialog.Dismiss();
						if (error)
						{
							this.DisplayDialog(GetString(Resource.String.error), "Error getting orders to be shipped");
						}
						else
						{
							// The status section is hidden when no transactions are pending.
							shipmentStatusList.Adapter = new ShipmentStatusAdapter(this, shipmentStatus);
							shipmentStatusLayout.Visibility = shipmentStatus.Count == 0 ? ViewStates.Gone : ViewStates.Visible;

							CreateAdapter();

							// check if we belong to another screen flow
							LoadNextActivity();

							if (exist && list.Count == 0)
							{
								GoBack();
							}
						}
					});
				}
			}));
		}

		// Keeps the packages whose lowercased RefNumber contains the search text; the new list
		// shares its T objects with the activity's list.
		void CreateAdapter()
		{
			listview.Adapter = new PackAdapter(this, list.Where(x => x.Order.RefNumber.ToLower().Contains(searchCriteria)).ToList());
		}

		// A valid scan can only select a pack, never deselect it, and it leaves the select-all
		// checkbox as it is. The scanner is marked busy first and released on every path,
		// including exceptions.
		public override void OnDecodeDataQR(object sender, EventArgs e)
		{
			RunOnUiThread(() =>
			{
				Logger.CreateLog("NewOrderActivity OnDecodeDataQR");
				try
				{
					SetScannerWorking();
					var qr = sender as BarcodeDecoder;
					if (!qr.IsValid)
					{
						this.DisplayDialog(GetString(Resource.String.warning), "The scanned barcode is not in the correct format");
						ReleaseScanner();
						return;
					}

					if (qr.PackId != 0)
					{
						var item = list.FirstOrDefault(x => x.Order.Id == qr.PackId);
						if (item == null)
						{
							this.DisplayDialog(GetString(Resource.String.warning), "Pack not found for id " + qr.PackId);
							ReleaseScanner();
							return;
						}
						item.Selected = true;
						(listview.Adapter as PackAdapter).NotifyDataSetChanged();
					}
					else
					{
						this.DisplayDialog(GetString(Resource.String.warning), "Please scan a valid QR for packed order");
						ReleaseScanner();
						return;
					}

					ReleaseScanner();
				}
				catch (Exception ex)
				{
					ReleaseScanner();
					ActivityExtensionMethods.ManageException(ex);
				}
			});
		}

		// Toggles one package; the select-all checkbox then shows checked whenever at least one
		// package is selected, offering "Select None".
		private void Select(int id)
		{
			var item = list.FirstOrDefault(x => x.Order.Id == id);
			if (item != null)
			{
				item.Selected = !item.Selected;
			}

			selectCB.Checked = list.Any(x => x.Selected);
			if (selectCB.Checked)
			{
				selectCB.Text = "Select None";
			}
			else
			{
				selectCB.Text = "Select All";
			}

			(listview.Adapter as PackAdapter).NotifyDataSetChanged();
		}

		// Binds the filtered packages to rows with a checkbox, pack details and a colored status.
		class PackAdapter : BaseAdapter
		{
			ShipActivity activity;
			List<T> list;

			public PackAdapter(ShipActivity context, List<T> list)
			{
				this.activity = context;
				this.list = list;
			}

			public override int Count => list.Count;

			public override Java.Lang.Object GetItem(int position)
			{
				return list[position];
			}

			public override long GetItemId(int position)
			{
				return position;
			}

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				// Handlers are attached only to newly inflated rows, so recycled rows do not gain
				// duplicate handlers. The Tag values are rewritten on each bind, so the handlers
				// act on the row's current package.
				var newView = convertView == null;
				var view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.ShipPackCellRow, parent, false);

				var li = list[position];

				var checkBox = view.FindViewById<CheckBox>(Resource.Id.myCheckbox);
				var packTv = view.FindViewById<TextView>(Resource.Id.packTv);
				var stateTv = view.FindViewById<TextView>(Resource.Id.stateTv);
				var soTv = view.FindViewById<TextView>(Resource.Id.soTv);
				var shipmentTv = view.FindViewById<TextView>(Resource.Id.shipmentTv);
				var locationTv = view.FindViewById<TextView>(Resource.Id.locationTv);
				var shipViaTv = view.FindViewById<TextView>(Resource.Id.shipViaTv);
				var shipDateTv = view.FindViewById<TextView>(Resource.Id.shipDateTv);

				checkBox.Checked = li.Selected;
				packTv.Text = "Pack #: " + li.Order.RefNumber;
				soTv.Text = "Orders #: " + li.Order.SalesOrders;
				shipmentTv.Text = "Shipment #: " + li.Order.ShipmentNumber;
				// With the customization flag set, the same number is labeled as a job.
				if (Config.BrarenoCustomization)
					shipmentTv.Text = "Job #: " + li.Order.ShipmentNumber;
				locationTv.Text = "Location: " + li.Order.Location.Name;
				shipViaTv.Text = li.Order.ShipVia != null ? "Ship Via: " + li.Order.ShipVia.Name : "";
				shipDateTv.Text = li.Order.ShipDate != DateTime.MinValue ? "Ship Date: " + li.Order.ShipDate.ToShortDateString() : "";

				var detailLayout = view.FindViewById<LinearLayout>(Resource.Id.detailLayout);
				// Any status other than ReadyToBeShipped is shown as awaiting confirmation.
				if (li.Order.PackStatus == PackStatus.ReadyToBeShipped)
				{
					stateTv.SetTextColor(activity.Resources.GetColor(Resource.Color.active));
					stateTv.Text = "Ready To Ship";
				}
				else
				{
					stateTv.SetTextColor(activity.Resources.GetColor(Resource.Color.current));
					stateTv.Text = "Awaiting Confirmation";
				}

				checkBox.Tag = position;
				detailLayout.Tag = li.Order;

				if (newView)
				{
					checkBox.Click += CheckBox_Click;
					detailLayout.Click += PackDescription_Click;
				}

				return view;
			}

			void PackDescription_Click(object sender, EventArgs e)
			{
				var linearLayout = sender as View;
				var order = linearLayout.Tag as ShipOrderHeader;
				var intent = new Intent(activity, typeof(ShipOrderActivity));
				intent.PutExtra("PackId", order.Id);
				// Opens the pack detail with its id under request code 123.
				activity.StartActivityForResult(intent, 123);
			}

			void CheckBox_Click(object sender, EventArgs e)
			{
				var chb = sender as CheckBox;
				// The position indexes this adapter's filtered list; Select then finds the package
				// in the activity's list by its order id.
				var position = (int)chb.Tag;
				activity.Select(list[position].Order.Id);
			}
		}

		// Shows the pending pick and pack transactions as read-only rows.
		class ShipmentStatusAdapter : BaseAdapter
		{
			ShipActivity activity;
			List<TT> list;

			public ShipmentStatusAdapter(ShipActivity context, List<TT> list)
			{
				this.activity = context;
				this.list = list;
			}

			public override int Count => list.Count;

			public override Java.Lang.Object GetItem(int position)
			{
				return list[position];
			}

			public override long GetItemId(int position)
			{
				return position;
			}

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				var newView = convertView == null;
				var view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.ShipmentStatusCellRow, parent, false);

				var li = list[position];

				var packTv = view.FindViewById<TextView>(Resource.Id.packTv);
				var stateTv = view.FindViewById<TextView>(Resource.Id.statusTv);
				var soTv = view.FindViewById<TextView>(Resource.Id.soTv);

				soTv.Text = "Order #: " + li.SalesOrder;

				if (li.Type == TransType.pick)
				{
					packTv.Text = "Pick Order #: " + li.Number;
				}
				else
				{
					packTv.Text = "Pack #: " + li.Number;
				}

				// A status value outside these cases keeps whatever text the row already had.
				switch (li.Status)
				{
					case TransStatus.readyToBePicked:
						stateTv.Text = "Awaiting To Pick";
						break;
					case TransStatus.picking:
						stateTv.Text = "In Picking";
						break;
					case TransStatus.awaitingConfirmation:
						stateTv.Text = "Awaiting Confirmation";
						break;
				}

				return view;
			}
		}
	}
}
