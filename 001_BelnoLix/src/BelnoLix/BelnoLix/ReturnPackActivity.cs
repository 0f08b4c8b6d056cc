/*
 * Shows one shipped pack's order lines grouped by sales order and customer, lets the user record
 * returned and damaged quantities per line, and then completes or cancels the return. OnCreate
 * resolves the pack id from the intent or from the saved ActivityState, finds the ShipOrder, and
 * replays quantities kept in a local text file before building the grouped list. Each accepted
 * edit writes the whole order back to that file, so progress survives leaving and reopening the
 * screen for the same pack, while GoBack deletes it. Complete and Return All run their data calls
 * on a pool thread and return to PacksReturnActivity on success. A nested AddProductsActivity
 * pages the product catalog and adds a chosen product and unit to a pack.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using BelnoLix.Activities;
using DrameTia;
using System.IO;
using System.Threading;

namespace BelnoLix
{
	/// <summary>
	/// Exported with an intent filter on the elmetro.ReturnPack action, so it can be started by
	/// that action as well as explicitly; SingleTop reuses an instance already at the top of the
	/// stack.
	/// </summary>
	[Activity (Label = "Package Details", 
		MainLauncher = false,
		LaunchMode = LaunchMode.SingleTop, 
		ConfigurationChanges = ConfigChanges.Locale | ConfigChanges.Orientation | ConfigChanges.ScreenSize,
		ScreenOrientation = ScreenOrientation.Portrait, Exported = true)]
	[IntentFilter (new[] { "elmetro.ReturnPack" }, Categories = new[] { Intent.CategoryDefault })]               
	public class ReturnPackActivity : ElmetroActivityEx
	{
		private Button cancelButton;
		private Button complete;
		private Button addProductButton;
		private TextView packNumber, shipment, shipvia, shipDate;
		private ListView detailsLV;
		private LinesAdapter adapter;
		private ShipOrder order;
		// Zero means no id came with the intent; OnCreate then falls back to the value stored in
		// ActivityState.
		private int packId;

		// Scratch file holding the edits for one pack: the first line is the pack id, then one
		// line per detail. A header with a different pack id makes LoadFile ignore the content,
		// and the next SaveFile overwrites it.
		private string file = Path.Combine(DrameTia.Config.DataPath, "currentRouteReturnByOrder.txt");

		List<T> lines = new List<T>();

		// One list row: a sales order and customer pair with the details that share it. It derives
		// from Java.Lang.Object so the adapter's GetItem can return it.
		class T : Java.Lang.Object
		{
			public string SalesOrder { get; set; }
			public string Customer { get; set; }
			public List<ShipOrderDetail> Details { get; set; }
		}

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			InitializeActivity();

			// GetIntExtra returns 0 when the extra is absent, which triggers the fallback to the
			// state that OnResume stores.
			packId = Intent.GetIntExtra("PackId", 0);
			if (packId == 0)
			{
				ActivityState state = ActivityState.GetState(this.GetType().FullName);
				if (state != null && state.State.ContainsKey("PackId"))
				{
					packId = Convert.ToInt32(state.State["PackId"]);
				}
			}

			// The order is looked up in the in-memory ShipOrder.List by pack id and is
			// dereferenced directly below, so a matching pack must already be loaded.
			order = ShipOrder.List.FirstOrDefault(x=>x.PackId == packId);

			// Runs after order is set and before the rows are built, so restored quantities appear
			// in the list.
			LoadFile();

			packNumber.Text = "Pack #: " + order.RefNumber;
			shipvia.Text = "Ship Via: " + order.ShipVia.Name;
			shipDate.Text = "Shipped Date: " + order.ShippedDate.ToShortDateString();
			shipment.Text = "Shipment #: " + order.ShipmentNumber;
			// With BrarenoCustomization the same ShipmentNumber is labelled as a job number
			// instead.
			if (DrameTia.Config.BrarenoCustomization)
			{
				shipment.Text = "Job #: " + order.ShipmentNumber;
			}

			lines = new List<T>();

			// Groups details by the SalesOrder and ClientName pair; e.g. details for (SO1, A),
			// (SO1, A), (SO2, B) become two rows, the first holding two details, in order of first
			// appearance.
			foreach (var header in order.Details.GroupBy(x=>new { x.SalesOrder, x.ClientName }))
			{
				var t = new T
				{
					SalesOrder = header.Key.SalesOrder,
					Customer = header.Key.ClientName,
					Details = new List<ShipOrderDetail>(),
				};

				lines.Add(t);
				foreach (var line in header)
				{
					t.Details.Add(line);
				}
			}

			// The adapter builds one child adapter per group when constructed, so lines must be
			// complete before this call.
			adapter = new LinesAdapter(this, lines);
			detailsLV.Adapter = adapter;
		}

		void InitializeActivity()
		{
			SetContentView (Resource.Layout.ReturnPackScreen);
			RequestedOrientation = ScreenOrientation.Portrait;

			cancelButton = FindViewById<Button> (Resource.Id.cancelBtn);
			complete = FindViewById<Button> (Resource.Id.completeBtn);
			addProductButton = FindViewById<Button> (Resource.Id.addProductBtn);
			// The add-product button is hidden and gets no click handler on this screen.
			addProductButton.Visibility = ViewStates.Gone;
			packNumber = FindViewById<TextView> (Resource.Id.PackNumber);
			shipment = FindViewById<TextView> (Resource.Id.shipment);
			shipvia = FindViewById<TextView> (Resource.Id.shipvia);
			shipDate = FindViewById<TextView> (Resource.Id.shipDate);

			detailsLV = FindViewById<ListView>(Resource.Id.detailsLV);

			cancelButton.Click += Cancel_Click;
			complete.Click += Complete_Click;

			// The cancel button is relabelled because its handler returns every line to one chosen
			// return site.
			cancelButton.Text = "Return All";
		}

		protected override void OnResume ()
		{
			base.OnResume ();
			// Skips state handling and navigation once the session has logged out.
			if (ElmetroActivityEx.loguedOut)
				return;

			try
			{
				ActivityState state = ActivityState.GetState(this.GetType().FullName);
				// The pack id is stored only when no state exists yet for this activity type, so a
				// later OnCreate without the PackId extra can recover it.
				if (state == null)
				{
					state = new ActivityState();
					state.ActivityType = this.GetType().FullName;
					state.State["PackId"] = packId.ToString();
					ActivityState.AddState(state);
				}
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
			}

			LoadNextActivity ();
		}

		// Rewrites the whole file from order on every call instead of appending, so it mirrors the
		// current in-memory quantities. Each detail line holds DetailId, ReturnedQty, return site
		// id, DumpQty and damaged site id joined by the separator character, with 0 for a missing
		// site; e.g. detail 17 with 2 returned to site 5 and nothing damaged gives 17, 2, 5, 0, 0.
		void SaveFile()
		{
			if (File.Exists(file))
				File.Delete (file);

			using (var stream = new StreamWriter(file))
			{
				stream.WriteLine(order.PackId);

				foreach (var line in order.Details)
					stream.WriteLine(string.Format("{1}{0}{2}{0}{3}{0}{4}{0}{5}", '\x0014', line.DetailId, line.ReturnedQty, line.ReturnSite != null ? line.ReturnSite.Id : 0, line.DumpQty, line.DamagedSite != null ? line.DamagedSite.Id : 0));
			}
		}

		// Applies saved quantities to order.Details only when the first line equals the current
		// pack id; otherwise nothing is applied and the file is left as it is.
		void LoadFile ()
		{
			if (!File.Exists(file))
				return;

			using (var stream = new StreamReader(file))
			{
				string line = stream.ReadLine();
				if (line == null || line.Trim() != order.PackId.ToString())
					return;
				while ((line = stream.ReadLine()) != null)
				{
					if (!string.IsNullOrEmpty(line))
					{
						var parts = line.Split('\x0014');

						// Fields are read by position in SaveFile's order; the damaged site id is
						// optional, so a four-field line leaves it at 0.
						var orderDetailId = Convert.ToInt32(parts[0]);
						var returnQty = Convert.ToDouble(parts[1]);
						int siteId = Convert.ToInt32(parts[2]);
						var dumpQty = Convert.ToDouble(parts[3]);
						int damagedSiteId = 0;
						if (parts.Length > 4)
						{
							damagedSiteId = Convert.ToInt32(parts[4]);
						}

						// Lines are matched by DetailId, and site ids go to SiteEx.Find as read, 0
						// included.
						var detail = order.Details.FirstOrDefault(x => x.DetailId == orderDetailId);
						detail.ReturnedQty = returnQty;
						detail.ReturnSite = SiteEx.Find(siteId);
						detail.DumpQty = dumpQty;
						detail.DamagedSite = SiteEx.Find(damagedSiteId);
					}
				}
			}
		}

		// When every line is fully returned, the order goes through the Return All path instead of
		// completion.
		void Complete_Click (object sender, EventArgs e)
		{
			if (order.Details.All(x => x.ReturnedQty == x.Qty))
			{
				Cancel_Click(sender, e);
				return;
			}

			// Shown before the work is queued and dismissed inside finally on the UI thread, so it
			// closes on both success and error.
			var progressDialog = ProgressDialog.Show(this, "", "Loading", true);

			ThreadPool.QueueUserWorkItem(state=> {

				bool error = false;

				try
				{
					// The file is saved first because the completion command receives the file
					// path, not the order object.
					SaveFile();
					DataAccessEx.CompleteOrderInReturnCommand(file);
				}
				catch (Exception ex)
				{
					Logger.CreateLog(ex);
					error = true;
				}
				finally
				{
					// UI calls are marshalled back to the main thread from the pool thread.
					RunOnUiThread (() => {
						progressDialog.Dismiss ();
						if (error)
						{
							this.DisplayDialog(GetString(Resource.String.error), "Error completing this Order");
						}
						else
						{
							GoBack();
						}
					});
				}
			});
		}

		// Builds the return targets: an area with no bins contributes its own site, otherwise each
		// of its bins; e.g. area A without bins and area B with bins B1 and B2 give A, B1, B2.
		// With exactly one target it cancels at once without asking.
		void Cancel_Click (object sender, EventArgs e)
		{
			var targetSites = new List<SiteEx>();

			foreach (var item in Warehouse.MyWarehouse.ReturnAreas)
			{
				if (item.Bins.Count == 0)
				{
					targetSites.Add(item.Site);
				}
				else
				{
					targetSites.AddRange(item.Bins);
				}
			}

			if (targetSites.Count == 1)
			{
				this.ContinueCancellingOrders(targetSites[0].Id);
				return;
			}

			var builder = new Android.App.AlertDialog.Builder (this);
			builder.SetTitle ("Select Return Location");

			// Holds the checked index and stays -1 until the user taps a choice, since the list
			// starts with nothing checked.
			int which = -1;

			builder.SetSingleChoiceItems (targetSites.Select(x=>x.Name).ToArray(), -1, delegate(object a, DialogClickEventArgs l) {
				which = l.Which;
			});

			// Not cancelable, so only OK or Cancel closes the dialog.
			builder.SetCancelable (false);

			builder.SetPositiveButton (GetString (Resource.String.ok), delegate(object o, DialogClickEventArgs s) {
				
				// OK with nothing chosen shows a message and cancels nothing.
				if (which > -1)
				{
					var targetSiteId = targetSites[which].Id;
					this.ContinueCancellingOrders(targetSiteId);
				}
				else
				{
					this.DisplayDialog (GetString (Resource.String.information), "You must select a site to canceling the selected orders");
				}
			});

			builder.SetNegativeButton (GetString (Resource.String.cancel), delegate(object t, DialogClickEventArgs u) {
			});


			var dialog = builder.Create ();
			dialog.Show ();
		}

		// Sends the pack id as a string, together with the chosen site, to the cancel command on a
		// pool thread; on success GoBack also deletes the scratch file.
		void ContinueCancellingOrders(int targetSiteId)
		{
			var progressDialog = ProgressDialog.Show(this, "", "Loading", true);

			ThreadPool.QueueUserWorkItem(state=> {

				bool error = false;

				try
				{
					DataAccessEx.CancelOrdersInReturnCommand (order.PackId.ToString(), targetSiteId);
				}
				catch (Exception ex)
				{
					Logger.CreateLog(ex);
					error = true;
				}
				finally
				{
					RunOnUiThread (() => {
						progressDialog.Dismiss();
						if (error)
						{
							this.DisplayDialog(GetString(Resource.String.error), "Error canceling this Order");
						}
						else
						{
							GoBack();
						}
					});
				}
			});
		}

		// Back with any returned or damaged quantity asks for confirmation first, since GoBack
		// deletes the saved edits. Every key event is reported handled, so none reaches the base
		// handler.
		public override bool OnKeyDown ([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
			{
				if (order.Details.Any(x => x.ReturnedQty > 0 || x.DumpQty > 0))
				{
					this.DisplayDialog (
						GetString (Resource.String.sure_title), 
						"You have some changes that will be lost if you leave this screen. Are you sure you want to continue?", 
						false, GetString (Resource.String.yes), GetString (Resource.String.no), 
						delegate {
							GoBack ();
						}, 
						delegate {
						});

					return true;
				}
				else
				{
					GoBack ();
				}
			}

			return true;
		}

		// Deletes the scratch file, clears saved states above PacksReturnActivity, and starts that
		// activity with ClearTop, which finishes the activities above it if it is already in the
		// task.
		void GoBack()
		{
			if (File.Exists(file))
				File.Delete(file);

			var type = typeof(PacksReturnActivity);
			var intent = new Intent (this, type);
			ActivityState.RemoveStatesUntilGetType (type.FullName);
			intent.AddFlags (ActivityFlags.ClearTop);
			this.StartActivity (intent);
		}

		// Opens the quantity dialog for one detail. isDamaged hides the returned section and
		// focuses the damaged field; otherwise the damaged description is hidden and the returned
		// field gets focus. Both fields are prefilled and read on OK.
		void EnterValuesInLine(ShipOrderDetail line, bool isDamaged)
		{
			var targetSites = new List<SiteEx>();

			foreach (var item in Warehouse.MyWarehouse.ReturnAreas)
			{
				if (item.Bins.Count == 0)
				{
					targetSites.Add(item.Site);
				}
				else
				{
					targetSites.AddRange(item.Bins);
				}
			}

			var builder = new Android.App.AlertDialog.Builder(this);
			builder.SetTitle(line.Product.Name);

			var inflater = LayoutInflater.From(this);
			var view = inflater.Inflate(Resource.Layout.ReceiveReturnQtys, null);

			var returnedQty = view.FindViewById<EditText>(Resource.Id.returnedQty);
			// Zero shows as an empty field, and empty text is read back as 0.
			returnedQty.Text = line.ReturnedQty > 0 ? line.ReturnedQty.ToString() : "";
			returnedQty.SetSelectAllOnFocus(true);
			var returnSiteButton = view.FindViewById <Button>(Resource.Id.returnSiteButton);
			returnSiteButton.Click += ReturnSiteButton_Click;

			// With a single target the site is fixed in the button's Tag and the picker is
			// disabled.
			if (targetSites.Count == 1)
			{
				returnSiteButton.Enabled = false;
				returnSiteButton.Tag = targetSites[0];
				returnSiteButton.Text = targetSites[0].Name;
			}

			var damagedQty = view.FindViewById<EditText>(Resource.Id.damagedQty);
			damagedQty.Text = line.DumpQty > 0 ? line.DumpQty.ToString() : "";
			damagedQty.SetSelectAllOnFocus(true);

			if (isDamaged)
			{
				var retTitle = view.FindViewById<LinearLayout>(Resource.Id.retTitleLayout);
				var retView = view.FindViewById<LinearLayout>(Resource.Id.retLayout);
				retTitle.Visibility = retView.Visibility = ViewStates.Gone;
				damagedQty.RequestFocus();

			}
			else
			{
				returnedQty.RequestFocus();

				var damDesc = view.FindViewById<LinearLayout>(Resource.Id.damDesc);
				damDesc.Visibility = ViewStates.Gone;
			}

			builder.SetView (view);

			builder.SetPositiveButton(GetString(Resource.String.ok), delegate(object sender1, DialogClickEventArgs e1) 
				{
					try
					{
						var rQty = string.IsNullOrEmpty(returnedQty.Text) ? 0 : Convert.ToDouble(returnedQty.Text);
						var dQty = string.IsNullOrEmpty(damagedQty.Text) ? 0 : Convert.ToDouble(damagedQty.Text);
						// Tag holds the site picked in this dialog; without one the line keeps its
						// existing return site.
						var rSite = returnSiteButton.Tag as SiteEx ?? line.ReturnSite;
						// Damaged quantities always go to the site of the warehouse's damaged
						// area.
						var dSite = Warehouse.MyWarehouse.DamagedArea.Site;

						// Combined quantities cannot exceed the shipped quantity; e.g. Qty 5 with
						// 3 returned and 3 damaged is rejected, while 3 and 2 is accepted.
						if (rQty + dQty > line.Qty)
						{
							this.DisplayDialog(GetString(Resource.String.information), "You cannot return more than the qty in the line");

						}
						else if (rQty > 0 && rSite == null)
						{
							this.DisplayDialog(GetString(Resource.String.information), "You must select a return site");
						}
						else
						{
							line.ReturnedQty = rQty;
							line.DumpQty = dQty;
							// A site is cleared when its quantity is zero, so SaveFile writes 0
							// for it.
							line.ReturnSite = rQty > 0 ? rSite : null;
							line.DamagedSite = dQty > 0 ? dSite : null;
							// Each accepted edit is saved at once and then the list is redrawn.
							SaveFile();
							adapter.NotifyDataSetChanged();
						}
					}
					catch (Exception ex)
					{
						Logger.CreateLog(ex);
					}
				});

			builder.SetNegativeButton(GetString(Resource.String.cancel), delegate(object sender1, DialogClickEventArgs e1) 
				{
					// Nothing else to do
				});

			builder.SetCancelable(false);

			var dialog = builder.Create();

			dialog.Show();

			// Keeps the soft keyboard shown while the quantity dialog is open.
			dialog.Window.SetSoftInputMode (SoftInput.StateAlwaysVisible);
		}

		// Picks a return site for the open quantity dialog. The chosen SiteEx goes into the sender
		// button's Tag, which the dialog's OK handler reads.
		void ReturnSiteButton_Click(object sender, EventArgs e)
		{
			var targetSites = new List<SiteEx>();

			foreach (var item in Warehouse.MyWarehouse.ReturnAreas)
			{
				if (item.Bins.Count == 0)
				{
					targetSites.Add(item.Site);
				}
				else
				{
					targetSites.AddRange(item.Bins);
				}
			}

			var builder = new Android.App.AlertDialog.Builder (this);
			builder.SetTitle (GetString (Resource.String.select_option));

			builder.SetItems(targetSites.Select(x => x.Name).ToArray(), delegate(object s1, DialogClickEventArgs e1) 
			{
				// sender is the button that opened this picker, captured from the outer handler.
				var button = sender as Button;

				if (e1.Which != -1) 
				{
					button.Tag = targetSites[e1.Which];
					button.Text = targetSites[e1.Which].Name;
				}
			});

			builder.SetCancelable (false);

			var dialog = builder.Create ();

			dialog.Show ();
		}

		// One row per sales order group, each row hosting a nested list whose adapter is created
		// once per group and reused across GetView calls.
		class LinesAdapter : BaseAdapter
		{
			ReturnPackActivity activity;
			List<T> list;
			/// <summary>
			/// Indexed in parallel with list, so the child adapter at position N belongs to group
			/// N.
			/// </summary>
			private List<MastersAdapter> adapters = new List<MastersAdapter>();

			public LinesAdapter (ReturnPackActivity context, List<T> list)
			{
				this.activity = context;
				this.list = list;
				this.adapters = new List<MastersAdapter>();

				foreach (var item in list)
				{
					adapters.Add(new MastersAdapter(activity, item));
				}
			}


			public override int Count 
			{
				get
				{
					return list.Count;
				}
			}

			public override Java.Lang.Object GetItem (int position)
			{
				return list[position];
			}

			public override long GetItemId (int position)
			{
				return (long)position;
			}

			public override Android.Views.View GetView (int position, Android.Views.View convertView, ViewGroup parent)
			{
				// Reuses a recycled row when given one; the nested list's adapter is reassigned on
				// every call, so a recycled row shows the right group.
				Android.Views.View view = convertView ?? activity.LayoutInflater.Inflate (
					Resource.Layout.ReturnPack, parent, false);

				var item = list[position];

				var orderNumber = view.FindViewById<TextView> (Resource.Id.orderNumber);
				var customerName = view.FindViewById<TextView> (Resource.Id.customerName);
				var qtyLV = view.FindViewById<NonScrollListView> (Resource.Id.linesLV);

				orderNumber.Text = "Order #: " + item.SalesOrder;
				customerName.Text = "Customer: " + item.Customer;

				qtyLV.Adapter = adapters[position];

				return view;
			}
		}

		// Lists the details of one group with shipped, returned and damaged quantities, and opens
		// the quantity dialog from each row's two buttons.
		class MastersAdapter : BaseAdapter
		{
			ReturnPackActivity activity;

			T line;

			public MastersAdapter (ReturnPackActivity context, T line)
			{
				this.activity = context;
				this.line = line;
			}


			public override int Count 
			{
				get
				{
					return line.Details.Count;
				}
			}

			public override Java.Lang.Object GetItem (int position)
			{
				return line.Details[position];
			}

			public override long GetItemId (int position)
			{
				return (long)position;
			}

			public override Android.Views.View GetView (int position, Android.Views.View convertView, ViewGroup parent)
			{
				// Handlers are attached only when a row is first inflated, so recycled rows get no
				// duplicates. The detail travels through the buttons' Tag, which is refreshed on
				// every call.
				bool add = convertView == null;

				Android.Views.View view = convertView ?? activity.LayoutInflater.Inflate (
					Resource.Layout.ReturnPackItem, parent, false);

				var item = line.Details[position];

				var product = view.FindViewById<TextView> (Resource.Id.product);
				var qty = view.FindViewById<TextView> (Resource.Id.qty);
				var upc = view.FindViewById<TextView> (Resource.Id.upc);
				var returnedQty = view.FindViewById<TextView> (Resource.Id.returnQty);
				var returnedLoc = view.FindViewById<TextView> (Resource.Id.location);
				var damagedQty = view.FindViewById<TextView>(Resource.Id.damagedQty);
				var returnedBtn = view.FindViewById<Button>(Resource.Id.returnBtn);
				var damagedBtn = view.FindViewById<Button>(Resource.Id.damageBtn);

				// With BrarenoCustomization the damaged button is invisible but still takes its
				// space.
				if (DrameTia.Config.BrarenoCustomization)
				{
					damagedBtn.Visibility = ViewStates.Invisible;
				}

				var layoutResult = view.FindViewById<LinearLayout>(Resource.Id.layoutResult);
				var layoutResult2 = view.FindViewById<LinearLayout>(Resource.Id.layoutResult2);

				product.Text = item.Product.Name;
				qty.Text = "Qty Shipped: " + item.Qty.ToString();
				if (item.UoM != null)
				{
					qty.Text += " " + item.UoM.Name;
				}
				upc.Text = item.ParameterValuesToString();

				// Result sections appear only for positive quantities; the location comes from
				// ReturnSite, which the OK handler requires whenever the returned quantity is
				// positive.
				if (item.ReturnedQty > 0)
				{
					layoutResult.Visibility = ViewStates.Visible;
					returnedQty.Text = "Returned Qty: " + item.ReturnedQty.ToString();
					returnedLoc.Text = "Returned Loc: " + item.ReturnSite.Name;
				}
				else
				{
					layoutResult.Visibility = ViewStates.Gone;
				}

				if (item.DumpQty > 0)
				{
					layoutResult2.Visibility = ViewStates.Visible;
					damagedQty.Text = "Damaged Qty: " + item.DumpQty.ToString();
				}
				else
				{
					layoutResult2.Visibility = ViewStates.Gone;
				}

				returnedBtn.Tag = item;
				damagedBtn.Tag = item;

				if (add)
				{
					returnedBtn.Click += ReturnBtn_Click;
					damagedBtn.Click += DamagedBtn_Click;
				}

				return view;
			}

			void DamagedBtn_Click(object sender, EventArgs e)
			{
				// Tag holds the detail set by the latest GetView, so the handler stays correct
				// after recycling.
				var line = (sender as Android.Views.View).Tag as ShipOrderDetail;
				activity.EnterValuesInLine(line, true);
			}

			void ReturnBtn_Click (object sender, EventArgs e)
			{
				var line = (sender as Android.Views.View).Tag as ShipOrderDetail;
				activity.EnterValuesInLine(line, false);
			}
		}

		// Paged product catalog: tapping or scanning a product adds it, with a chosen unit, to the
		// pack given by the PackId extra, and the activity then finishes with Result.Ok.
		[Activity(Label = "Products", MainLauncher = false,
		          LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.Locale | ConfigChanges.Orientation | ConfigChanges.ScreenSize,
		          ScreenOrientation = ScreenOrientation.Portrait, Exported = true)]			          
		public class AddProductsActivity : BelnoLix.Activities.PagingActivity
		{
			List<ProductEx> products;
			protected int packId;

			protected override void OnCreate(Bundle savedInstanceState)
			{
				base.OnCreate(savedInstanceState);
				SetContentView (Resource.Layout.CatalogScreen);
				RequestedOrientation = ScreenOrientation.Portrait;
				this.InitializeActivity();
				this.searchByButton.Visibility = ViewStates.Invisible;
				packId = Intent.GetIntExtra("PackId", 0);
				RefreshButton(null);
			}

			/// <summary>
			/// Fetches one page of 20 products starting at index with the current search criteria;
			/// count is taken with an empty criteria string, and the list is then rebound.
			/// </summary>
			protected override void RefreshButton(Action action = null)
			{
				products = DatabaseEx.GetProducts(index, 20, searchCriteria);
				count = DatabaseEx.GetProductCount("");
				this.Refresh();
			}

			protected override void Refresh()
			{
				// A new adapter is built on every refresh instead of updating the old one.
				this.listView.Adapter = new ListAdapter(this, products);
				base.Refresh();
			}

			class ListAdapter : BaseAdapter
			{
				private AddProductsActivity activity;
				List<ProductEx> products;

				public ListAdapter(AddProductsActivity context, List<ProductEx> products)
				{
					this.activity = context;
					this.products = products;
				}


				public override int Count 
				{
					get
					{
						return products.Count;
					}
				}

				public override Java.Lang.Object GetItem (int position)
				{
					return products[position];
				}

				public override long GetItemId (int position)
				{
					// The item id is the product id, not the position.
					return products[position].Id;
				}

				public override Android.Views.View GetView (int position, Android.Views.View convertView, ViewGroup parent)
				{
					bool add = convertView == null;

					Android.Views.View view = convertView ?? activity.LayoutInflater.Inflate (
						Resource.Layout.ReturnPackAddProduct, parent, false);

					var item = products[position];

					var name = view.FindViewById<TextView> (Resource.Id.productName);

					name.Text = item.Name;
					// The product id goes into the view's Tag and is cast back in View_Click; the
					// Tag is refreshed on every call, while the click handler is attached only
					// once.
					view.Tag = item.Id;

					if (add)
					{
						view.Click += View_Click;
					}

					return view;
				}

				void View_Click (object sender, EventArgs e)
				{
					var productId = (int)(sender as Android.Views.View).Tag;

					var product = ProductEx.Find(productId);

					activity.SelectProduct(product);
				}
			}

			/// <summary>
			/// Back reports Canceled to the caller and finishes; every key event is reported
			/// handled.
			/// </summary>
			public override bool OnKeyDown ([GeneratedEnum] Keycode keyCode, KeyEvent e)
			{
				if (keyCode == Keycode.Back)
				{
					var res = new Intent();
					this.SetResult(Result.Canceled, res);
					this.Finish();
				}

				return true;
			}

			protected override void OnDestroy ()
			{
				base.OnDestroy ();
				System.GC.Collect();
			}

			/// <summary>
			/// Handles a scan whose code arrives as sender, on the UI thread. A found product goes
			/// to SelectProduct, and the scanner is released once the add finishes; otherwise it is
			/// released here.
			/// </summary>
			public override void OnDecodeData (object sender, EventArgs e)
			{
				RunOnUiThread (() => 
				{
					Logger.CreateLog("NewItemReceiptActivity OnDecodeData");
					try
					{
						SetScannerWorking();

						var ean = (string)sender;
						var prod = this.FindScannedProductEx(ean);
						if (prod != null)
						{
							SelectProduct(prod);
							return;
						}
					}
					catch (Exception ex)
					{
						ActivityExtensionMethods.ManageException(ex);
					}

					ReleaseScanner();
				});
			}

			/// <summary>
			/// With more than one unit the user picks one, with exactly one it is used directly,
			/// and with none unit id 0 is sent.
			/// </summary>
			void SelectProduct(ProductEx product)
			{
				if (product.UoMFamily.Count > 1)
				{
					Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
					builder.SetTitle(GetString(Resource.String.select_option));

					builder.SetItems(product.UoMFamily.Select(x => x.Name).ToArray(), delegate(object s1, DialogClickEventArgs e1) 
						{
							if (e1.Which != -1)
							{
								ContinueGoToProduct(product, product.UoMFamily[e1.Which]);
							}
						});

					builder.SetCancelable(false);

					var dialog = builder.Create();

					dialog.Show();
				}
				else
				{
					UnitOfMeasure uom = null;
					if (product.UoMFamily.Count == 1)
						uom = product.UoMFamily[0];

					ContinueGoToProduct(product, uom);
				}
			}

			/// <summary>
			/// Runs the add on a pool thread. Success returns Result.Ok to the caller, while
			/// failure keeps the screen open and shows an error.
			/// </summary>
			void ContinueGoToProduct(ProductEx product, UnitOfMeasure uom)
			{
				var progressDialog = ProgressDialog.Show(this, "", "Loading", true);

				ThreadPool.QueueUserWorkItem(state=> 
					{
						bool error = false;

						try
						{
							DataAccessEx.AddProductToPackReturn(packId, product.Id, uom != null ? uom.Id : 0);
						}
						catch (Exception ex)
						{
							Logger.CreateLog(ex);
							error = true;
						}
						finally
						{
							RunOnUiThread(() => {
								progressDialog.Dismiss ();
								ReleaseScanner();
								if (error)
								{
									this.DisplayDialog(GetString(Resource.String.error), "Error Adding product");
								}
								else
								{
									var res = new Intent();
									this.SetResult(Result.Ok, res);
									Finish();
								}
							});

						}
					});
			}
		}
	}
}
