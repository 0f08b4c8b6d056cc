/*
 * Shows one shipped pack's detail lines so the user can record returned and damaged quantities per
 * line, then either completes the return or cancels it to a chosen return location. The pack id
 * comes from the intent or, when that gives 0, from the saved ActivityState, and the matching
 * ShipOrder feeds both the header texts and DetailsAdapter. Each edit made in EnterValuesInLine
 * updates the ShipOrderDetail in memory and rewrites a draft file, which LoadFile reads back on
 * the next OnCreate so unfinished entries are restored; GoBack deletes that file. Complete and
 * cancel run their DataAccessEx call on a thread-pool worker and return to
 * StartRouteReturnByOrderActivity on success.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;
using DrameTia;
using System.Linq;
using System.IO;
using System.Threading;

namespace BelnoLix
{
	[Activity (Label = "Package Details", LaunchMode=Android.Content.PM.LaunchMode.SingleTop, ConfigurationChanges=Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Locale, ScreenOrientation=ScreenOrientation.Portrait , MainLauncher = false, Exported = true)]			
	[IntentFilter(new[]{"elmetro.ShipOrder"}, Categories=new[]{"android.intent.category.DEFAULT"})]
	public class RouteReturnByOrderDetailActivity : ElmetroActivityEx
	{
		Button cancel;
		Button complete;
		TextView orderNumber;
		TextView shipment;
		TextView shipvia;
		TextView shipDate;
		NonScrollListView detailsLV;
		DetailsAdapter adapter;
		ShipOrder order;
		string file = System.IO.Path.Combine(Config.DataPath, "currentRouteReturnByOrder.txt");
		int orderId;

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			InitializeActivity ();

			// 0 is the default when the extra is missing; the id stored in ActivityState by
			// OnResume is then used instead.
			orderId = Intent.GetIntExtra ("OrderIdIntent", 0);

			if (orderId == 0)
			{
				ActivityState state = ActivityState.GetState (GetType().FullName);
				if (state != null && state.State.ContainsKey("OrderIdIntent")) {
					orderId = Convert.ToInt32 (state.State ["OrderIdIntent"]);
				}
			}

			// The order must be found before LoadFile and the header texts, since both read it.
			order = ShipOrder.List.FirstOrDefault (x => x.PackId == orderId);

			// Restores draft quantities into the order's details before the adapter is created, so
			// the list shows them on its first draw.
			LoadFile ();

			orderNumber.Text = "Pack #: " + order.RefNumber;
			shipvia.Text = "Ship Via: " + order.ShipVia.Name;
			shipDate.Text = "Shipped Date: " + order.ShippedDate.ToShortDateString ();
			shipment.Text = "Shipment #: " + order.ShipmentNumber;

			// With this customization the same ShipmentNumber is labeled as a job number.
			if (Config.BrarenoCustomization)
				shipment.Text = "Job #: " + order.ShipmentNumber;

			adapter = new DetailsAdapter (this);
			detailsLV.Adapter = adapter;
		}

		private void InitializeActivity ()
		{
			SetContentView (Resource.Layout.RouteReturnByOrderDetail);

			RequestedOrientation = ScreenOrientation.Portrait;

			cancel = FindViewById<Button> (Resource.Id.button3);
			complete = FindViewById<Button> (Resource.Id.completeButton);

			orderNumber = FindViewById<TextView> (Resource.Id.packIdText);
			shipvia = FindViewById<TextView> (Resource.Id.shipaddress);
			shipDate = FindViewById<TextView> (Resource.Id.shipdate);
			detailsLV = FindViewById<NonScrollListView> (Resource.Id.detailsLV);
			shipment = FindViewById<TextView> (Resource.Id.Shipment);

			cancel.Click += Cancel_Click;
			complete.Click += Complete_Click;
		}

		protected override void OnResume ()
		{
			base.OnResume ();

			// After logout the state bookkeeping and LoadNextActivity are skipped.
			if (ElmetroActivityEx.loguedOut)
				return;

			try
			{
				// The pack id is stored only when no state exists yet for this activity type, so
				// OnCreate can recover it when the intent carries none; an existing state is left
				// unchanged.
				ActivityState state = ActivityState.GetState (GetType().FullName);
				if (state == null) {
					state = new ActivityState ();
					state.ActivityType = GetType().FullName;
					state.State ["OrderIdIntent"] = orderId.ToString ();
					ActivityState.AddState (state);
				}
			}
			catch (System.Exception exc) {
				Logger.CreateLog (exc);
			}

			LoadNextActivity ();
		}

		// Rewrites the whole draft: the pack id, then per detail its DetailId, ReturnedQty, return
		// site id, DumpQty and damaged site id, with 0 for a missing site. E.g. detail 7 with 3
		// returned to site 12 and nothing damaged gives the fields 7, 3, 12, 0, 0.
		void SaveFile()
		{
			if (File.Exists(file))
			{
				File.Delete(file);
			}

			using(StreamWriter sw = new StreamWriter(file))
			{
				sw.WriteLine (order.PackId);
				foreach (var item in order.Details)
				{
					// Argument 0 is the separator, so {1} to {5} are the five fields in the order
					// LoadFile parses them.
					sw.WriteLine(string.Format("{1}{0}{2}{0}{3}{0}{4}{0}{5}" , '\u0014', item.DetailId, item.ReturnedQty, item.ReturnSite != null ? item.ReturnSite.Id : 0, item.DumpQty, item.DamagedSite != null ? item.DamagedSite.Id : 0));
				}
			}
		}

		// The draft is applied only if its first line equals the current pack id, so a file left
		// from another pack is ignored here and replaced by the next SaveFile.
		void LoadFile()
		{
			if (!File.Exists(file))
			{
				return;
			}

			using (StreamReader sr = new StreamReader(file))
			{
				string line = sr.ReadLine();
				if (line != order.PackId.ToString())
					return;
				// Blank lines are skipped; each other line is matched back to its detail by
				// DetailId.
				while ((line = sr.ReadLine()) != null)
				{
					if (!string.IsNullOrEmpty(line))
					{
						var list = line.Split(new char[] {'\u0014'});
						
						int orderDetailId = Convert.ToInt32(list[0]);
						double qty = Convert.ToDouble(list[1]);
						int siteId = Convert.ToInt32(list[2]);

						double damagedQty = Convert.ToDouble(list[3]);
						int damagesiteid = 0;

						// The fifth field is optional; without it the damaged site id stays 0.
						if (list.Length > 4)
							damagesiteid = Convert.ToInt32(list[4]);

						ShipOrderDetail detail = order.Details.FirstOrDefault(x => x.DetailId == orderDetailId);
						detail.ReturnedQty = qty;
						// Site ids go through SiteEx.Find; 0 is what SaveFile writes when a detail
						// has no site.
						detail.ReturnSite = SiteEx.Find(siteId);
						detail.DumpQty = damagedQty;
						detail.DamagedSite = SiteEx.Find(damagesiteid);
					}
				}
			}
		}

		// Saves the draft first so the file passed to CompleteOrderInReturnCommand holds the
		// current in-memory quantities, then does the work off the UI thread behind a progress
		// dialog.
		void Complete_Click (object sender, EventArgs e)
		{
			ProgressDialog progressDialog = ProgressDialog.Show(this, "", "Loading", true);
			ThreadPool.QueueUserWorkItem (state => 
				{
					bool error = false;

					try 
					{
						SaveFile();

						DataAccessEx.CompleteOrderInReturnCommand(file);
					} catch (System.Exception exc) {
						Logger.CreateLog(exc);
						error = true;
					} finally {
						// Runs in finally so the dialog is dismissed whether or not the call
						// threw; the error flag then picks between an error message and GoBack.
						RunOnUiThread (() => 
							{
								progressDialog.Dismiss();

								if (error) {
									this.DisplayDialog (GetString (Resource.String.error), "Error completing this Order");
								} else {
									GoBack ();
								}
							});
					}
				});
		}


		// Builds the candidate return locations: a return area adds its own site when it has no
		// bins, otherwise all of its bins. With exactly one candidate the cancel goes ahead
		// without asking.
		void Cancel_Click (object sender, EventArgs e)
		{
			List<SiteEx> targetSites = new List<SiteEx>();
			foreach (var item in Warehouse.MyWarehouse.ReturnAreas)
			{
				if (item.Bins.Count == 0)
				{
					targetSites.Add(item.Site);
				} else {
					targetSites.AddRange(item.Bins);
				}
			}

			if (targetSites.Count == 1)
			{
				ContinueCancellingOrders (targetSites [0].Id);
				return;
			}

			AlertDialog.Builder builder = new AlertDialog.Builder(this);
			builder.SetTitle("Select Return Location");
			// Stays -1 until an item is tapped; pressing OK with no choice shows a message instead
			// of cancelling.
			int which = -1;
			builder.SetSingleChoiceItems(targetSites.Select(x => x.Name).ToArray(), -1, (a, l) => 
				{
					which = l.Which;
				});
			builder.SetCancelable(false);
			builder.SetPositiveButton(GetString(Resource.String.ok), (o, s) =>
				{
					if (which > -1) {
						int targetSiteId = targetSites[which].Id;

						ContinueCancellingOrders(targetSiteId);

					} else {
						this.DisplayDialog (GetString(Resource.String.empty), "You must select a site to canceling the selected orders");
					}
				});

			builder.SetNegativeButton(GetString(Resource.String.Cancel), (t, u) => 
				{
				});
			AlertDialog alert = builder.Create();
			alert.Show();
		}

		// Sends the pack id as a string plus the chosen site id to CancelOrdersInReturnCommand on
		// a worker thread; the UI follow-up matches Complete_Click.
		void ContinueCancellingOrders(int targetSiteId)
		{
			ProgressDialog progressDialog = ProgressDialog.Show(this, "", "Loading", true);
			ThreadPool.QueueUserWorkItem (state => 
				{
					bool error = false;

					try 
					{
						DataAccessEx.CancelOrdersInReturnCommand(order.PackId.ToString(), targetSiteId);

					} catch (System.Exception e) {
						Logger.CreateLog(e);
						error = true;
					} finally {
						RunOnUiThread (() => 
							{
								progressDialog.Dismiss();

								if (error) {
									this.DisplayDialog (GetString (Resource.String.error), "Error canceling this Order");
								} else {
									GoBack ();
								}
							});
					}
				});
		}

		// Back runs GoBack at once unless some detail has a returned or damaged quantity, in which
		// case it runs only after the user confirms. The method returns true for every key,
		// marking it handled.
		public override bool OnKeyDown ([Android.Runtime.GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			// if returned or damaged quantities were entered, ask confirmation
			if (keyCode == Keycode.Back) {
				if (order.Details.Any (x => x.ReturnedQty > 0 || x.DumpQty > 0)) {
					this.DisplayDialog (GetString(Resource.String.confirmation), "You have some changes that will be lost if you leave this screen. Are you sure you want to continue?", false, GetString (Resource.String.yes), GetString (Resource.String.no), (a, b) => 
					{
						GoBack ();
					}, (a, b) => 
					{
						// keep cool and do nothing
					});

					return true;
				} else {
					GoBack ();
				}
			}

			return true;
		}

		// Discards the draft, drops saved ActivityState entries back to
		// StartRouteReturnByOrderActivity and starts that activity with ClearTop, so if it is
		// already in the task the activities above it are closed.
		void GoBack ()
		{
			if (File.Exists(file))
			{
				File.Delete(file);
			}

			Type type = typeof (StartRouteReturnByOrderActivity);
			var intent = new Intent(this, type);
			ActivityState.RemoveStatesUntilGetType(type.FullName);
			intent.AddFlags(ActivityFlags.ClearTop);

			StartActivity (intent);
		}

		// Opens an edit dialog for one detail, prefilled with its returned and damaged quantities
		// (blank when 0). On OK the input is checked, written to the detail, saved to the draft
		// and the list refreshed; when a check fails only a message is shown.
		void EnterValuesInLine(DrameTia.ShipOrderDetail line)
		{
			List<SiteEx> targetSites = new List<SiteEx>();
			foreach (var item in Warehouse.MyWarehouse.ReturnAreas)
			{
				if (item.Bins.Count == 0)
				{
					targetSites.Add(item.Site);
				} else {
					targetSites.AddRange(item.Bins);
				}
			}

			AlertDialog.Builder builder = new AlertDialog.Builder (this);
			builder.SetTitle (line.Product.Name);
			LayoutInflater inflater = LayoutInflater.From (this);
			View view = inflater.Inflate (Resource.Layout.AddPallet, null, false);

			EditText returnedQty = view.FindViewById<EditText> (Resource.Id.addPallet_Quantity);		
			returnedQty.Text = line.ReturnedQty > 0 ? line.ReturnedQty.ToString() : "";
			returnedQty.SetSelectAllOnFocus (true);
			var returnSiteButton = view.FindViewById<Button> (Resource.Id.addPallet_ReturnLocation);		
			returnSiteButton.Click += ReturnSiteButton_Click;

			// With a single candidate the location is fixed: the button is disabled and its Tag
			// already holds the site, so OK uses it without a picker.
			if (targetSites.Count == 1)
			{
				returnSiteButton.Enabled = false;
				returnSiteButton.Tag = targetSites [0];
				returnSiteButton.Text = targetSites [0].Name;
			}

			EditText damagedQty = view.FindViewById<EditText> (Resource.Id.addPallet_Damaged);		
			damagedQty.Text = line.DumpQty > 0 ? line.DumpQty.ToString() : "";
			damagedQty.SetSelectAllOnFocus (true);

			returnedQty.RequestFocus ();

			builder.SetView (view);
			builder.SetPositiveButton (GetString (Resource.String.ok), (sender1, e1) => 
				{
					try
					{
						double rQty = string.IsNullOrEmpty(returnedQty.Text) ? 0 : Convert.ToDouble(returnedQty.Text);

						double dQty = string.IsNullOrEmpty(damagedQty.Text) ? 0 : Convert.ToDouble(damagedQty.Text);

						// Tag holds a site picked in this dialog; without one, the detail's
						// current return site is kept.
						SiteEx returnSite = returnSiteButton.Tag as SiteEx ?? line.ReturnSite;
						// Damaged quantities always go to the warehouse's damaged area site.
						SiteEx damagedSite = Warehouse.MyWarehouse.DamagedArea.Site;

						// Both quantities together may not exceed the line quantity; e.g. with Qty
						// 10, 6 returned plus 5 damaged is rejected, 6 plus 4 is accepted.
						if ((rQty + dQty) > line.Qty)
						{
							this.DisplayDialog (GetString (Resource.String.empty), "You cannot return more than the qty in the line");
							return;
						}

						// A return location is required only when something is returned.
						if (rQty > 0 && returnSite == null)
						{
							this.DisplayDialog (GetString (Resource.String.empty), "You must select a return location");
							return;
						}

						line.ReturnedQty = rQty;
						line.DumpQty = dQty;
						// A site is cleared when its quantity is 0, which SaveFile then writes as
						// site id 0.
						line.ReturnSite = rQty > 0 ? returnSite : null;
						line.DamagedSite = dQty > 0 ? damagedSite : null;

						SaveFile();

						adapter.NotifyDataSetChanged();
					}
					catch (System.Exception exc) {
						Logger.CreateLog (exc);
					}
				});

			builder.SetNegativeButton (GetString (Resource.String.Cancel), (sender1, e1) => 
				{
				});

			builder.SetCancelable (false);
			AlertDialog alertDiag = builder.Create ();
			alertDiag.Show ();

			// Keeps the soft keyboard up so the focused returned-quantity field can be typed into
			// at once.
			alertDiag.Window.SetSoftInputMode (SoftInput.StateAlwaysVisible);
		}

		// Lists the same candidate locations as plain items; tapping one stores the site in the
		// clicked button's Tag and shows its name, which the edit dialog's OK handler then reads.
		void ReturnSiteButton_Click (object sender, EventArgs e)
		{
			List<SiteEx> targetSites = new List<SiteEx>();
			foreach (var item in Warehouse.MyWarehouse.ReturnAreas)
			{
				if (item.Bins.Count == 0)
				{
					targetSites.Add(item.Site);
				} else {
					targetSites.AddRange(item.Bins);
				}
			}

			// ask for the destination bin
			AlertDialog.Builder builder = new AlertDialog.Builder(this);
			builder.SetTitle(GetString(Resource.String.bin));
			builder.SetItems(targetSites.Select(x => x.Name).ToArray(), (s1, e1) => 
				{
					var button = sender as Button;
					if (e1.Which != -1)
					{
						button.Tag = targetSites [e1.Which];
						button.Text = targetSites [e1.Which].Name;
					}
				});
			
			builder.SetCancelable(false);

			AlertDialog alert = builder.Create();
			alert.Show();
		}

		// Reads straight from the activity's order.Details, so NotifyDataSetChanged after an edit
		// is enough to redraw; positions double as item ids.
		class DetailsAdapter : BaseAdapter
		{
			RouteReturnByOrderDetailActivity activity;

			public DetailsAdapter (RouteReturnByOrderDetailActivity context) : base()
			{
				activity = context;
			}

			public override int Count
			{
				get
				{
					return activity.order.Details.Count;
				}
			}

			public override Java.Lang.Object GetItem (int position)
			{
				return activity.order.Details [position];
			}

			public override long GetItemId (int position)
			{
				return position;
			}

			public override View GetView (int position, View convertView, ViewGroup parent)
			{
				// Only freshly inflated rows get the click handler; recycled rows already have it,
				// and the clicked detail is found through view.Tag, which is set again on every
				// bind.
				bool needsDelegate = convertView == null;
				View view = convertView ?? activity.LayoutInflater.Inflate (Resource.Layout.RouteReturnByOrderDetailItem, parent, false);

				ShipOrderDetail line = activity.order.Details [position];

				TextView productName = view.FindViewById<TextView> (Resource.Id.orderDetail_ProductName);
				TextView qty = view.FindViewById<TextView> (Resource.Id.orderDetail_Qty);

				TextView pallet = view.FindViewById<TextView> (Resource.Id.pallet);
				TextView upc = view.FindViewById<TextView> (Resource.Id.upc);

				var returnedQty = view.FindViewById<TextView> (Resource.Id.returnedqty);
				var returnedLoc = view.FindViewById<TextView> (Resource.Id.returnedloc);

				var dumpQty = view.FindViewById<TextView> (Resource.Id.damagedqty);

				var linearReturn = view.FindViewById<LinearLayout> (Resource.Id.returnLinear);
				var linearDamaged = view.FindViewById<LinearLayout> (Resource.Id.damagedLinear);

				var orderNumber = view.FindViewById<TextView> (Resource.Id.orderdata);

				productName.Text = line.Product.Name;
				qty.Text = "Qty: " + line.Qty.ToString ();

				pallet.Text = line.UoM != null ? "UoM: " + line.UoM.Name : "";
				upc.Text = line.ParameterValuesToString();

				orderNumber.Text = "Order #: " + line.SalesOrder;

				// Each section is hidden when its quantity is 0, so a recycled row does not keep
				// the previous detail's values.
				if (line.ReturnedQty > 0)
				{
					linearReturn.Visibility = ViewStates.Visible;
					returnedQty.Text = "Returned Qty: " + line.ReturnedQty.ToString();
					returnedLoc.Text = "Returned Loc: " + line.ReturnSite.Name;
				} else
					linearReturn.Visibility = ViewStates.Gone;

				if (line.DumpQty > 0)
				{
					linearDamaged.Visibility = ViewStates.Visible;
					dumpQty.Text = "Damaged Qty: " + line.DumpQty.ToString();
				} else
					linearDamaged.Visibility = ViewStates.Gone;

				view.Tag = line;

				if (needsDelegate)
				{
					view.Click += View_Click;
				}

				return view;
			}

			void View_Click (object sender, EventArgs e)
			{
				ShipOrderDetail line = (sender as View).Tag as ShipOrderDetail;
				activity.EnterValuesInLine (line);
			}
		}
	}
}
