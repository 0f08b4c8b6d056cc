/*
 * Shows one order being picked as a list of bins, each listing the order lines to pick there, and
 * drives picking from scans, taps and menu items. RefreshData rebuilds the bin-to-line model from
 * the order's details and inventories on a worker thread. RefreshUI then binds that model through
 * LinesAdapter and one nested MastersAdapter per bin. Scans and taps pick automatically through
 * ContinueAdding or ContinueScanningProductBin when a single source is clear, and otherwise open a
 * confirmation screen. Finishing the order sends it, places totes or shows the differences, and
 * then moves to another screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using DrameTia;
using Honeywell.AIDC.CrossPlatform;
using Android.Util;
using Java.Lang;
using System.IO;

using Exception = System.Exception;
using View = Android.Views.View;

namespace BelnoLix
{
	[Activity (Label = "Pick Order",Exported = true, MainLauncher = false, LaunchMode=Android.Content.PM.LaunchMode.SingleTop,ConfigurationChanges=Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden, ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait)]
	[IntentFilter(new[] { "elmetro.PickOrderConfirmation" }, Categories = new[] { "android.intent.category.DEFAULT" })]
	public class PickOrderConfirmationActivity : PickingActivity
	{
		Button refreshButton;
		Button sendButton;
		Button addProduct;
		// True until the first refresh completes. While it is true, RefreshData skips reloading
		// the full order, and Refresh's completion handler does its one-time warning or navigation
		// step.
		bool creating = true;
		ListView detailsLV;
		LinearLayout warningLayout;
		LinesAdapter adapter;
		// Model rebuilt by RefreshData on a worker thread: one Line per bin, each holding one L2
		// per order master. RefreshUI reads it on the UI thread after the rebuild.
		List<Line> lines = new List<Line> ();
		// Taken by the adapters' click and long-click handlers around their tote check and screen
		// launch.
		object uiLock = new object();

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			InitializeActivity ();

			// The order id comes from the launching intent. When the intent has none, the id that
			// OnResume saved in ActivityState for this activity type is used instead.
			orderId = Intent.GetStringExtra ("OrderIdIntent");
			if (string.IsNullOrEmpty (orderId)) {
				ActivityState state = ActivityState.GetState(GetType().FullName);
				if (state != null && state.State.ContainsKey ("OrderIdIntent"))
					orderId = Convert.ToString (state.State ["OrderIdIntent"]);
			}

			// Everything below dereferences order, so OrderEx.Find must resolve the id found
			// above.
			order = OrderEx.Find (orderId);

			FillPickingFields ();

			sendButton.Visibility = ViewStates.Visible;
			// When the customization flag in Config is set, transfer orders hide Add Product;
			// every other case shows it.
			addProduct.Visibility = Config.WestshoreCustomization && order.OrderType == OrderType.TransferOrder ? ViewStates.Gone : ViewStates.Visible;

			Intent.Dispose ();
		}

		protected override void InitializeActivity ()
		{
			SetContentView (Resource.Layout.PickOrderConfirmationView);
			RequestedOrientation = ScreenOrientation.Portrait;

			sendButton = FindViewById<Button> (Resource.Id.sendButton);
			refreshButton = FindViewById<Button> (Resource.Id.refreshButton);
			addProduct = FindViewById<Button> (Resource.Id.addProductButton);
			warningLayout = FindViewById<LinearLayout> (Resource.Id.warningLayout);
			detailsLV = FindViewById<ListView> (Resource.Id.detailsLV);

			// The four handlers are attached here, once per content view. Every one of them relies
			// on order having been loaded in OnCreate.
			sendButton.Click += new EventHandler (Finalize_Click);
			refreshButton.Click += new EventHandler (RefreshButton_Click);
			addProduct.Click += new EventHandler (AddProduct_Click);
			warningLayout.Click += new EventHandler (WarningLayout_Click);

			base.InitializeActivity ();
		}

		// Opens the fix screen for the lines RefreshData could not cover. Refresh also calls it
		// with null arguments on the first load when a warning exists. Request code 123 gets no
		// handling in OnActivityResult; the list is reloaded by the Refresh that OnResume starts.
		void WarningLayout_Click (object sender, EventArgs e)
		{
			Intent intent = new Intent (this, typeof(PickOrderFixActivity));
			intent.PutExtra ("OrderIdIntent", order.UniqueId);
			StartActivityForResult (intent, 123);
		}

		void AddProduct_Click (object sender, EventArgs e)
		{
			Intent i = new Intent (this, typeof(AddPickingProductActivity));
			i.PutExtra ("OrderIdIntent", order.UniqueId);
			StartActivityForResult (i, 123);
		}


		void RefreshButton_Click (object sender, EventArgs e)
		{
			// The order object is discarded before the reload so that LoadingForOrder starts from
			// the ids alone. Both ids are read from order after the Delete call.
			order.Delete ();

			Type t = typeof(LoadingForOrder);
			var intent = new Intent (this, t);
			// Saved states down to NewOrderHeaderActivity are dropped, and ClearTop finishes any
			// activities above an existing LoadingForOrder in the task.
			ActivityState.RemoveStatesUntilGetType (typeof(NewOrderHeaderActivity).FullName);
			intent.AddFlags (ActivityFlags.ClearTop);
			intent.PutExtra ("OrderIdIntent", order.UniqueId);
			intent.PutExtra ("SiteIdIntent", order.Site.Id);
			this.StartActivity (intent);
		}
			

		protected override void OnResume ()
		{
			base.OnResume ();

			// After logout, nothing is saved or refreshed.
			if (ElmetroActivityEx.loguedOut) {
				return;
			}

			try {
				// Saves the order and site ids once per activity type, so that OnCreate can
				// recover the order id when a later intent lacks it. An existing entry is left
				// unchanged.
				ActivityState state = ActivityState.GetState(GetType().FullName);
				if (state == null) {
					state = new ActivityState ();
					state.ActivityType = GetType ().FullName;
					state.State ["OrderIdIntent"] = order.UniqueId.ToString ();
					state.State ["SiteIdIntent"] = order.Site.Id.ToString ();
					ActivityState.AddState (state);
				}
			} catch (Exception ex) {
				Logger.CreateLog (ex);
			}

			Refresh ();
		}

		// Shared by Refresh and the three scan and tap pick methods. Each holds it only while
		// showing its progress dialog and queueing its work item, so the background work itself
		// runs outside the lock.
		readonly object lockObject = new object ();
		// Set by RefreshData when some remaining quantity cannot be covered by picking-enabled
		// inventory. RefreshUI shows the warning bar from it.
		bool showWarning = false;

		void Refresh ()
		{
			lock (lockObject) {
				var progress = ProgressDialog.Show (this, "", "Loading", true);

				// RefreshData runs off the UI thread. Everything touching views is posted back
				// with RunOnUiThread.
				ThreadPool.QueueUserWorkItem (o => {
					bool error = false;
					try {
						RefreshData ();
					} catch (Exception ex) {
						Logger.CreateLog (ex);
						error = true;
					} finally {
						// Posted from finally, so the progress dialog is dismissed whether or not
						// RefreshData threw.
						RunOnUiThread (() => {
							progress.Dismiss ();

							if (error) {
								this.DisplayDialog (GetString (Resource.String.Warning), "Error getting sites for picking");
							} else {
								RefreshUI ();

								// Only the first successful refresh gets here. It clears creating,
								// then either opens the fix screen when warnings exist, or calls
								// LoadNextActivity when this activity is not on top.
								if (creating) {
									creating = false;

									if (IsActivityOnTop ()) {
										if (showWarning) {
											WarningLayout_Click (null, null);
										}
										
									} else {
										LoadNextActivity ();
									}
								}
							}
						});
					}
				});
			}
		}

		void RefreshData()
		{
			// Reset first, because both passes below only ever set it to true.
			showWarning = false;

			// On the first load, the order was fetched in OnCreate just before. Only later
			// refreshes pull the full order again.
			if (!creating) {
				// We need to refresh the details with new full data
				DataAccessEx.UpdateFullOrder (order);
			}

			// Rebuilt from scratch on every call. Bins and masters are looked up by id, so each
			// bin gets one Line and each master gets at most one L2 per bin.
			lines = new List<Line> ();


			// The first pass groups the details already recorded for each master by their source
			// site.
			foreach (OrderDetailMasterEx master in order.Details) {

				var detEx = master.Details.ToList ();
				foreach (var item in detEx) {
					var line = lines.FirstOrDefault (x => x.Location.Id == item.SourceSite.Id);
					if (line == null) {
						line = new Line { Location = item.SourceSite, Details = new List<L2>() };
						lines.Add (line);
					}

					var detail = line.Details.FirstOrDefault (x => x.Master.UniqueId == master.UniqueId);
					if (detail == null) {
						detail = new L2 { Master = master };
						line.Details.Add (detail);
					}

					// Picked and Damaged details add their Qty, and every other detail type adds
					// its ExpectedQty to Short. Example: a Picked detail of 3 and a Damaged detail
					// of 1 from the same bin give QtyPicked 3 and Damaged 1.
					if ((int)item.Type == (int)OrderDetailType.Picked) {
						detail.QtyPicked += item.Qty;
					} else if (item.Type == OrderDetailType.Damaged) {
						detail.Damaged += item.Qty;
					} else {
						detail.Short += item.ExpectedQty;
					}
				}

				// The second pass spreads the quantity still missing over the master's
				// inventories, in their listed order, and records per bin how much is available.
				// Masters that are already fully picked skip this pass.
				double qtyToPick = master.OrderedQty - master.PickedQty;
				if (qtyToPick <= 0)
					continue;

				// The remaining quantity is scaled by the UoM conversion before it is compared
				// with inventory quantities. Example: 6 left with conversion 12 becomes 72.
				if (master.UoM != null)
					qtyToPick *= master.UoM.Conversion;

				var invs = master.Inventories;
				// Example: 72 needed and inventories of 50 then 40. The first bin gets Available
				// 50, leaving 22. The second gets 22, the count drops to -18, and the next check
				// ends the loop.
				foreach (var item in invs) {
					if (qtyToPick <= 0)
						break;

					// If the inventory site has not "UsedForPicking" activated, we show the warning and don't show them
					if (!item.Site.UsedForPicking) {
						// The break also skips every later inventory of this master, including
						// picking-enabled ones.
						showWarning = true;
						break;
					}

					var line = lines.FirstOrDefault (x => x.Location.Id == item.Siteid);
					if (line == null) {
						line = new Line { Location = item.Site, Details = new List<L2>() };
						lines.Add (line);
					}

					var detail = line.Details.FirstOrDefault (x => x.Master.UniqueId == master.UniqueId);
					if (detail == null) {
						detail = new L2 { Master = master };
						line.Details.Add (detail);
					}

					if (item.Qty > qtyToPick) {
						detail.Available += qtyToPick;
					} else {
						detail.Available += item.Qty;
					}

					qtyToPick -= item.Qty;
				}

				// Any quantity still uncovered after all inventories also raises the warning.
				if (qtyToPick > 0)
					showWarning = true;
			}
		}

		void RefreshUI ()
		{
			warningLayout.Visibility = showWarning ? ViewStates.Visible : ViewStates.Gone;

			// An order is complete when every master has PickedQty of at least OrderedQty. An
			// order with no details also counts as complete, because All is true on an empty
			// sequence.
			var complete = order.Details.All (x => x.OrderedQty <= x.PickedQty);
			if (complete) {
				sendButton.SetBackgroundResource(Resource.Drawable.button);
			} else {
				sendButton.SetBackgroundResource(Resource.Drawable.button_enabled);
			}

			// Bins are shown in ascending PickingOrder. The adapter and the index lookup below use
			// this sorted copy, which hides the field of the same name.
			List<Line> lines = this.lines.OrderBy (x => x.Location.PickingOrder).ToList ();

			adapter = new LinesAdapter (this, lines);
			detailsLV.Adapter = adapter;

			// lastBinSelected is set by scans, taps and the 727 result, and 0 means no bin. A bin
			// that is no longer in the list leaves the scroll position alone.
			if (lastBinSelected != 0) {
				int index = lines.FindIndex (x => x.Location.Id == lastBinSelected);
				if (index != -1) {
					detailsLV.SetSelection (index);
					adapter.NotifyDataSetChanged ();
				}
			}
		
		}

		public override bool OnKeyDown (Android.Views.Keycode keyCode, Android.Views.KeyEvent e)
		{
			// Back discards the order and returns to the header screen. Returning true for every
			// key marks each key event as handled.
			if (keyCode == Keycode.Back) {
				GoBack ();
			}

			return true;
		}

		void GoBack ()
		{
			// Leaves through NewOrderHeaderActivity, dropping the saved states down to it.
			// ClearTop removes the activities above it in the task.
			order.Delete ();

			Type t = typeof(NewOrderHeaderActivity);
			var intent = new Intent (this, t);
			ActivityState.RemoveStatesUntilGetType (t.FullName);
			intent.AddFlags (ActivityFlags.ClearTop);
			this.StartActivity (intent);
		}

		protected override void OnDestroy ()
		{
			// Disposes the view wrappers held by this activity and its base class, nulls each
			// field so it is not used again, then forces a garbage collection.
			base.OnDestroy ();

			if (refreshButton != null)
				refreshButton.Dispose ();
			refreshButton = null;

			if (sendButton != null)
				sendButton.Dispose ();
			sendButton = null;

			if (clientNameTV != null)
				clientNameTV.Dispose ();
			clientNameTV = null;



			if (collapseImage != null)
				collapseImage.Dispose ();
			collapseImage = null;

			if (orderNumberTV != null)
				orderNumberTV.Dispose ();
			orderNumberTV = null;

			if (shipviaTV != null)
				shipviaTV.Dispose ();
			shipviaTV = null;

			if (pickNumberTV != null)
				pickNumberTV.Dispose ();
			pickNumberTV = null;

			if (shipDateTV != null)
				shipDateTV.Dispose ();
			shipDateTV = null;

			if (commentTV != null)
				commentTV.Dispose ();
			commentTV = null;

			if (pickerCommentTV != null)
				pickerCommentTV.Dispose ();
			pickerCommentTV = null;

			if (clickeableLayout != null)
				clickeableLayout.Dispose ();
			clickeableLayout = null;

			if (collapseLayout != null)
				collapseLayout.Dispose ();
			collapseLayout = null;

			if (adapter != null)
				adapter.Dispose ();
			adapter = null;

			if (detailsLV != null)
				detailsLV.Dispose ();
			detailsLV = null;

			GC.Collect ();
		}

		void Finalize_Click (object sender, EventArgs e)
		{
			// A complete order is finished right away: an allocated order is sent, and an
			// unallocated one first has its totes placed.
			var complete = order.Details.All (x => x.OrderedQty <= x.PickedQty);
			if (complete) {
				if (order.Allocated)
					SendOrder ();
				else
					LocateTotes ();

				return;
			}

			// When short picks are not allowed, every unfinished master is checked for inventory
			// that has not been adjusted yet.
			if (!Config.PickLessThanOrdered) {
				var others = order.Details.Where (x => x.OrderedQty - x.PickedQty > 0).ToList ();
				foreach (OrderDetailMasterEx oo in others) {
					// Works on a copy so the removals do not change master.Inventories.
					List<SiteInventoryEx> invs = new List<SiteInventoryEx> (oo.Inventories);
					for (int i = 0; i < invs.Count; i++) {
	
						// An inventory is dropped when the master already has an Adjustment detail
						// from its site. Example: inventories at bins 1 and 2 with an adjustment
						// at bin 1 leave bin 2, which blocks finishing.
						OrderDetailEx det = oo.Details.FirstOrDefault (x => {
							return x.SourceSite.Id == invs [i].Siteid && x.Type == OrderDetailType.Adjustment;
						});
	
						if (det != null) {
							invs.RemoveAt (i);
							i--;
						}
					}
	
					if (invs.Count > 0) {
						this.DisplayDialog (GetString(Resource.String.warning), "You cannot pick less than the qty ordered.");
						return;
					}
				}
			}

			// Reached when the order is short and either short picks are allowed or every
			// remaining inventory bin has an adjustment.
			var intent = new Intent (this, typeof(PickingDifferencesSummaryActivity));
			intent.PutExtra ("OrderIdIntent", order.UniqueId);
			StartActivity (intent);
		}

		void LocateTotes ()
		{
			// Decides where totes go when the order is finished: either all to a single target
			// without asking, or through one of the tote placement screens.
			var targetSites = new List<SiteEx> ();

			// This is a substring check, so any workflow value containing "Pack" uses the packing
			// areas.
			if (Config.SystemWorkFlow.Contains ("Pack")) {
				foreach (Area a in Warehouse.MyWarehouse.PackingArea) {
					// An area with no bins adds its own site, otherwise it adds each of its bins.
					// Example: one area with three bins gives three targets.
					if (a.Bins.Count == 0)
						targetSites.Add (a.Site);
					else
						targetSites.AddRange (a.Bins);
				}
			} else {
				foreach (Area a in Warehouse.MyWarehouse.ShippingArea) {
					if (a.Bins.Count == 0)
						targetSites.Add (a.Site);
					else
						targetSites.AddRange (a.Bins);
				}
			}

			// With exactly one target, every tote can be placed without asking. This branch moves
			// them all there and sends the order in a single work item.
			if (targetSites.Count == 1) {

				var progress = ProgressDialog.Show (this, "", "Loading", true);

				ThreadPool.QueueUserWorkItem (o => {
					WarehouseException exception = null;
					// GetTempFileName creates the file up front, and it is deleted after the try
					// block.
					string pathFile = Path.GetTempFileName ();

					try {
						var totes = DataAccessEx.GetTotesInOrders(order.UniqueId);

						using (StreamWriter s = new StreamWriter (pathFile)) {
							foreach (var tote in totes) {
								// Each line holds the tote id, the character with code 20, then
								// the target location id. The tote objects are updated in memory
								// as well.
								tote.CurrentLocationId = targetSites[0].Id;
								s.WriteLine (string.Format ("{1}{0}{2}", (char)20, tote.Id, tote.CurrentLocationId));
							}
						}

						// Totes are allocated before the order is sent. A WarehouseException from
						// either call skips the calls after it.
						DataAccessEx.AllocateTotes (pathFile, order.UniqueId);

						DataAccessEx.SendOrder (order);
					} catch (WarehouseException ex) {
						Logger.CreateLog (ex);
						exception = ex;
					}

					if (File.Exists(pathFile)) {
						File.Delete (pathFile);
					}

					RunOnUiThread (() => {
						progress.Dismiss ();

						// Only a TransactionStatus error leads, after OK, to discarding the order
						// and returning to the header screen. Other errors leave the user on this
						// screen.
						if (exception != null) {
							this.DisplayDialog (GetString (Resource.String.Warning), exception.Message,
								GetString (Resource.String.ok), (a, b) => {
									if (exception.Type == WarehouseExceptionType.TransactionStatus) {
										order.Delete ();

										var activityType = typeof(NewOrderHeaderActivity);
										var intent = new Intent (this, activityType);
										ActivityState.RemoveStatesUntilGetType (activityType.FullName);
										intent.AddFlags (ActivityFlags.ClearTop);
										this.StartActivity (intent); 
									}
								});
						} else {
							// On success, a Pack workflow returns to the header screen. Otherwise
							// PickPackSummaryActivity opens, with the id passed under
							// "OrdersIdIntent" rather than the "OrderIdIntent" key used elsewhere
							// in this class.
							order.Delete ();

							if (Config.SystemWorkFlow.Contains ("Pack")) {
								Type t = typeof(NewOrderHeaderActivity);
								var intent = new Intent (this, t);
								ActivityState.RemoveStatesUntilGetType (t.FullName);
								intent.AddFlags (ActivityFlags.ClearTop);
								this.StartActivity (intent); 
							} else {
								var intent = new Intent (this, typeof(PickPackSummaryActivity));
								intent.PutExtra ("OrdersIdIntent", order.UniqueId);
								this.StartActivity (intent);
							}
						}
					});
				});
				return;
			}

			// With zero or several targets, the totes already in the order are read first to
			// decide how to continue.
			var progress2 = ProgressDialog.Show (this, "", "Loading", true);

			ThreadPool.QueueUserWorkItem (o => {
				WarehouseException exception = null;
				bool orderSent = false;
				List<Tote> totesInOrder = null;

				try {

					totesInOrder= DataAccessEx.GetTotesInOrders(order.UniqueId);
				
					// With no totes there is nothing to place, so the order is sent directly.
					if (totesInOrder.Count == 0) {
						DataAccessEx.SendOrder(order);
						orderSent = true;
					}

				} catch (WarehouseException ex) {
					Logger.CreateLog (ex);
					exception = ex;
				}

				RunOnUiThread (() => {
					progress2.Dismiss ();

					if (exception != null) {
						this.DisplayDialog (GetString (Resource.String.Warning), exception.Message,
							GetString (Resource.String.ok), (a, b) => {
								if (exception.Type == WarehouseExceptionType.TransactionStatus) {
									order.Delete ();
									var activityType = typeof(NewOrderHeaderActivity);
									var intent = new Intent (this, activityType);
									ActivityState.RemoveStatesUntilGetType (activityType.FullName);
									intent.AddFlags (ActivityFlags.ClearTop);
									this.StartActivity (intent); 
								}
							});
					} else if (orderSent) {
						order.Delete ();

						if (Config.SystemWorkFlow.Contains ("Pack")) {
							Type t = typeof(NewOrderHeaderActivity);
							var intent = new Intent (this, t);
							ActivityState.RemoveStatesUntilGetType (t.FullName);
							intent.AddFlags (ActivityFlags.ClearTop);
							this.StartActivity (intent); 
						} else {
							var intent = new Intent (this, typeof(PickPackSummaryActivity));
							intent.PutExtra ("OrdersIdIntent", order.UniqueId);
							this.StartActivity (intent);
						}
					} else {
						// Otherwise the user places the totes: one tote opens LocateToteActivity,
						// and more than one opens LocateTotesActivity.
						var intent = new Intent (this, typeof(LocateTotesActivity));
						if (totesInOrder.Count == 1)
							intent = new Intent (this, typeof(LocateToteActivity));
						intent.PutExtra ("OrdersIdIntent", order.UniqueId);
						this.StartActivity (intent);
					}
				});
			});
		}

		void SendOrder ()
		{
			// Reached when every line is picked and the order is already allocated. It sends the
			// order and follows the same error and navigation rules as LocateTotes.
			var progress = ProgressDialog.Show (this, "", "Loading", true);

			ThreadPool.QueueUserWorkItem (o => {
				WarehouseException exception = null;

				string pathFile = Path.GetTempFileName ();

				try {

					DataAccessEx.SendOrder(order);

				} catch (WarehouseException ex) {
					Logger.CreateLog (ex);
					exception = ex;
				}

				if (File.Exists(pathFile)) {
					File.Delete (pathFile);
				}

				RunOnUiThread (() => {
					progress.Dismiss ();

					if (exception != null) {
						this.DisplayDialog (GetString (Resource.String.Warning), exception.Message,
							GetString (Resource.String.ok), (a, b) => {
								if (exception.Type == WarehouseExceptionType.TransactionStatus) {
									order.Delete ();

									var activityType = typeof(NewOrderHeaderActivity);
									var intent = new Intent (this, activityType);
									ActivityState.RemoveStatesUntilGetType (activityType.FullName);
									intent.AddFlags (ActivityFlags.ClearTop);
									this.StartActivity (intent); 
								}
							});
					} else {
						order.Delete ();

						if (Config.SystemWorkFlow.Contains ("Pack")) {
							Type t = typeof(NewOrderHeaderActivity);
							var intent = new Intent (this, t);
							ActivityState.RemoveStatesUntilGetType (t.FullName);
							intent.AddFlags (ActivityFlags.ClearTop);
							this.StartActivity (intent); 
						} else {
							var intent = new Intent (this, typeof(PickPackSummaryActivity));
							intent.PutExtra ("OrdersIdIntent", order.UniqueId);
							this.StartActivity (intent);
						}
					}
				});
			});
		}

		public override bool OnCreateOptionsMenu (Android.Views.IMenu menu)
		{
			MenuInflater.Inflate (Resource.Menu.PickMenu, menu);
			// The cancel-allocation item is hidden when Tote.Totes holds exactly one tote.
			var cancelAllocMenu = menu.FindItem (Resource.Id.pick_menu_alloc_cancel);
			if (cancelAllocMenu != null) {
				if (Tote.Totes.Count == 1) {
					cancelAllocMenu.SetVisible (false);
				}
			}
			return true;
		}

		public override bool OnOptionsItemSelected (Android.Views.IMenuItem item)
		{
			if (item.ItemId == Resource.Id.pick_menu_comment) {
				AddComment ();

				return true;
			}
			if (item.ItemId == Resource.Id.pick_menu_print) {
				PrintButton_Click ();

				return true;
			} 
			if (item.ItemId == Resource.Id.pick_menu_delete_item) {
				// The undo screen returns under request code 123, which has no handling here. The
				// list reloads through OnResume.
				var intent = new Intent (this, typeof(PickingUndoActivity));
				intent.PutExtra ("OrderIdIntent", order.UniqueId);
				StartActivityForResult (intent, 123);

				return true;
			} 
			if (item.ItemId == Resource.Id.pick_menu_alloc_cancel) {
				Intent i = new Intent (this, typeof(PickToteListActivity));
				// 789 is the request code that OnActivityResult matches to take the chosen tote.
				StartActivityForResult (i, 789);

				return true;
			} 

			return base.OnOptionsItemSelected (item);
		}

		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
			// Android calls this before OnResume, so any change made here is seen by the Refresh
			// that OnResume starts.
			if (requestCode == 789) {
				if (resultCode == Result.Ok) {
					// A missing extra reads as 0. When SiteEx.Find returns null, the order's tote
					// stays unchanged.
					var change = data.GetIntExtra ("SiteIdIntent", 0);

					var site = SiteEx.Find (change);

					if (site == null)
						return;

					// Sets the tote on the in-memory order and records the choice through
					// DataAccessEx. Later bin scans and taps then pass their ToteSite check.
					order.Site = site;
					DataAccessEx.SelectToteForOrder (order.UniqueId, site.Id);

				}
			} else if (requestCode == 727) {
				// 0 means the confirmation screen returned no bin. Only a real id moves the scroll
				// target.
				int id = data.GetIntExtra ("SiteIdIntent", 0);

				if (id == 0) {
					return;
				}

				lastBinSelected = id;
			}
		}

		void PrintButton_Click ()
		{
			// PrintIt is handed to PrinterProvider as the callback that prints the chosen number
			// of copies.
			PrinterProvider.PrintDocument (this, PrintIt);
		}

		string PrintIt (int copies)
		{
			// Reloads every master's details, then prints the order once per copy. Example: copies
			// 2 calls PrintOrderEx twice, and copies 0 or less prints nothing. The first failed
			// print returns the print_error text; an empty string means success.
			IPrinter printer = PrinterProvider.CurrentPrinter ();

			foreach (var item in order.Details) {
				DataAccessEx.GetOrderDetails (order.UniqueId, item);
			}

			while (copies > 0) {
				if (!printer.PrintOrderEx (order, "name", Config.SalesmanId))
					return GetString (Resource.String.print_error);
				copies--;
			}

			return string.Empty;
		}

		void AddComment ()
		{
			// Builds a non-cancelable dialog with a text box prefilled with the current picker
			// comment.
			AlertDialog.Builder alert = new AlertDialog.Builder (this);
			LinearLayout layout = new LinearLayout (this);
			layout.Orientation = Orientation.Vertical;
			alert.SetMessage ("");
			alert.SetTitle (GetString (Resource.String.comment));
			EditText comment = new EditText (this);
			comment.Text = order.PickerComment;
			layout.AddView (comment);

			alert.SetView (layout);

			alert.SetCancelable (false);

			alert.SetPositiveButton (GetString (Resource.String.ok), (sender, e1) => {
				// Only the in-memory order and the header's comment view change here. An empty
				// comment hides the comment layout.
				order.PickerComment = comment.Text;
				LinearLayout layoutPickerComment = FindViewById<LinearLayout> (Resource.Id.pickerCommentLayout);
				layoutPickerComment.Visibility = string.IsNullOrEmpty (order.PickerComment) ? ViewStates.Gone : ViewStates.Visible;
				pickerCommentTV.Text = order.PickerComment;

			});

			alert.SetNegativeButton (GetString (Resource.String.cancel), (sender, e1) => {
			
			});

			AlertDialog dialog = alert.Create ();
			dialog.Show ();
			// Set after Show, so the keyboard opens together with the dialog.
			dialog.Window.SetSoftInputMode (SoftInput.StateAlwaysVisible);
		}

		public override void OnDecodeData (object sender, EventArgs e)
		{
			RunOnUiThread (() => {
				Logger.CreateLog ("NewItemReceiptActivity OnDecodeData");

				try {
					SetScannerWorking ();

					// For this handler, the sender carries the decoded barcode text.
					string barcode = (string)sender;

					ProductEx product = this.FindScannedProductEx (barcode);

					if (product == null) {
						this.DisplayDialog (GetString (Resource.String.warning), "Product not found");
						ReleaseScanner ();
						return;
					}

					var master = order.Details.Where (x => x.Product.Id == product.Id).ToList ();
					if (master.Count == 0) {
						this.DisplayDialog (GetString (Resource.String.warning), "The scanned product is not in the pick list. If you want to add it please go to Add Product");
						ReleaseScanner ();
						return;
					}

					// Several masters can share a product. The first one that still has quantity
					// left is the one picked.
					var mast = master.FirstOrDefault (x => x.OrderedQty - x.PickedQty > 0);

					if (mast == null) {
						// Nothing else to pick
						mast = master [0];

						var intent = new Intent (this, typeof(PickConfirmationProductActivity));
						intent.PutExtra ("OrderIdIntent", order.UniqueId);
						intent.PutExtra ("MasterDetId", mast.UniqueId);
						StartActivityForResult (intent, 727);
						ReleaseScanner ();
						return;
					}

					ContinueScanningProduct (mast);
				} catch (Exception ex) {
					ActivityExtensionMethods.ManageException (ex);
				}

				// Reached after normal completion or after a caught exception. The early returns
				// above release the scanner themselves.
				ReleaseScanner ();
			});
		}

		public override void OnDecodeDataQR (object sender, EventArgs e)
		{
			RunOnUiThread (() => {
				Logger.CreateLog ("NewItemReceiptActivity OnDecodeData");

				SetScannerWorking ();

				try {
					BarcodeDecoder decoder = sender as BarcodeDecoder;

					// IsValid is false when the scanned code is not in the expected format.
					if (!decoder.IsValid) {
						this.DisplayDialog (GetString (Resource.String.warning), "The scanned barcode is not in the correct format");
						ReleaseScanner ();
						return;
					}

					// A bin code leads to the bin flow and any other valid code to the product
					// flow, which mirrors OnDecodeData.
					if (decoder.IsBin) {
						SiteEx site = SiteEx.FindScannedSite (decoder);

						if (site == null) {
							this.DisplayDialog (GetString (Resource.String.warning), "Scanned site not found");
							ReleaseScanner ();
							return;
						}

						// Bin scans require that a tote has already been chosen as the order's
						// site through the menu's tote list.
						if (order.Site.SiteType != SiteType.ToteSite) {
							this.DisplayDialog (GetString (Resource.String.warning), "You must select a tote first. Please go to Menu -> View Totes.");
							ReleaseScanner ();
							return;
						}

						ContinueScanningBin (site);
					} else {
						ProductEx product = ProductEx.Find (decoder.ProductId);

						if (product == null) {
							this.DisplayDialog (GetString (Resource.String.warning), "Product not found");
							ReleaseScanner ();
							return;
						}

						var master = order.Details.Where (x => x.Product.Id == product.Id).ToList ();
						if (master.Count == 0) {
							this.DisplayDialog (GetString (Resource.String.warning), "The scanned product is not in the pick list. If you want to add it please go to Add Product");
							ReleaseScanner ();
							return;
						}

						var mast = master.FirstOrDefault (x => x.OrderedQty - x.PickedQty > 0);

						if (mast == null) {
							// Nothing else to pick
							mast = master [0];

							var intent = new Intent (this, typeof(PickConfirmationProductActivity));
							intent.PutExtra ("OrderIdIntent", order.UniqueId);
							intent.PutExtra ("MasterDetId", mast.UniqueId);
							StartActivityForResult (intent, 727);
							ReleaseScanner ();
							return;
						}

						ContinueScanningProduct (mast);

					}

				} catch (Exception ex) {
					ActivityExtensionMethods.ManageException (ex);
				}

				ReleaseScanner ();
			});
		}

		// Scroll target for RefreshUI, holding a bin's site id; 0 means none.
		int lastBinSelected = 0;

		// This function is used to scan a product, we need to infer which bin to use
		void ContinueScanningProduct (OrderDetailMasterEx master)
		{
			// Loads the master's details and its picking-enabled inventories, drops the unusable
			// ones, and picks automatically only when exactly one bin remains.
			lock (lockObject) {
				var progress = ProgressDialog.Show (this, "", "Please Wait", true);
				ThreadPool.QueueUserWorkItem (o => {
					try {
					DataAccessEx.GetOrderDetails (order.UniqueId, master);

					List<SiteInventoryEx> sites = DataAccessEx.GetInventoriesForOrderMaster (master).Where (x => x.Site.UsedForPicking).ToList ();

					var details = master.Details.ToList ().Where (x => x.Type == OrderDetailType.Adjustment).ToList ();

					// Remove inventories already used
					for (int i = 0; i < sites.Count; i++) {

						// An inventory is dropped when an Adjustment detail already exists for its
						// site, product and QR id. Each removal steps i back so the item shifted
						// into slot i is checked next.
						if (details.FirstOrDefault (x => x.SourceSite.Id == sites [i].Site.Id && x.Product.Id == sites [i].ProductId && x.QrUniqueId == sites [i].QRUniqueId) != null) {
							sites.RemoveAt (i);
							i--;
							continue;
						}

						// Inventory with a non-zero Soli must match the master's Soli. A Soli of 0
						// fits any master.
						if (sites [i].Soli != 0 && sites [i].Soli != master.Soli) {
							sites.RemoveAt (i);
							i--;
							continue;
						}

						// Every parameter on the master must appear on the inventory with an equal
						// value. Names are compared case-insensitively through ToLower, and values
						// exactly.
						foreach (var pair in master.ParameterValue) {
							ParameterValue appPar = sites [i].ParameterValues.FirstOrDefault (x => x.Parameter.Name.ToLower () == pair.Key.ToLower ());
							if (appPar == null || appPar.Value != pair.Value) {
								sites.RemoveAt (i);
								i--;
								break;
							}
						}
					}


						// Zero bins or more than one bin cannot be chosen automatically, so the
						// user picks in PickConfirmationProductActivity. Example: inventories at
						// bins 5, 5 and 8 give a count of 2.
						int count = sites.Select (x => x.Siteid).Distinct ().Count ();
						if (count != 1) {
							RunOnUiThread (() => {
								progress.Dismiss ();

								var intent = new Intent (this, typeof(PickConfirmationProductActivity));
								intent.PutExtra ("OrderIdIntent", order.UniqueId);
								intent.PutExtra ("MasterDetId", master.UniqueId);
								StartActivityForResult (intent, 727);
							});
							return;
						} 

						// With one bin, all of its inventories, possibly with several QR ids, go
						// to ContinueAdding. ContinueAdding then dismisses the progress dialog.
						var inv = sites [0];
						lastBinSelected = inv.Siteid;
						ContinueAdding (master, sites.Where (x => x.Siteid == inv.Siteid).ToList (), progress);
					} catch (Exception ex) {
						Logger.CreateLog (ex);
						RunOnUiThread (() => {
							progress.Dismiss ();
							this.DisplayDialog (GetString (Resource.String.Warning), "Error getting sites for picking");
						});
					}
				});
			}
		}

		// This function is used to scan a bin, we need to infer which product to use
		void ContinueScanningBin (SiteEx scannedSite)
		{
			lock (lockObject) {
				// The scanned bin becomes the scroll target before any check runs.
				lastBinSelected = scannedSite.Id;
				var progress = ProgressDialog.Show (this, "", "Please Wait", true);

				ThreadPool.QueueUserWorkItem (o => {

					// Inventory with a non-zero Soli sorts first, then by PickingOrder, so
					// ContinueAdding consumes that inventory first.
					List<SiteInventoryEx> sites = DataAccessEx.GetInventoryForSite (scannedSite.Id)
						.OrderBy (x => x.Soli != 0 ? 1 : 2)
						.ThenBy (x => x.Site.PickingOrder)
						.ToList ();

					// One group means the bin holds a single product with a single QR id. Any
					// other count, including an empty bin, opens PickConfirmationBinActivity.
					var groups = sites.GroupBy (x => new { x.Product.Id, x.QRUniqueId });

					// Only one product
					if (groups.Count () == 1) {
						int productId = sites [0].ProductId;

						// Do we have this product in the order?
						var master = order.Details.Where (x => x.Product.Id == productId).ToList ();
						if (master.Count == 0) {
							RunOnUiThread (() => {
								progress.Dismiss ();

								var intent = new Intent (this, typeof(PickConfirmationBinActivity));
								intent.PutExtra ("OrderIdIntent", order.UniqueId);
								intent.PutExtra ("SiteIdIntent", scannedSite.Id);
								StartActivityForResult (intent, 123);
							});
							return;
						}

						// The first master with quantity left is used. When the order has the
						// product but it is fully picked, the bin screen opens instead.
						var mast = master.FirstOrDefault (x => x.OrderedQty - x.PickedQty > 0);

						if (mast == null) {
							RunOnUiThread (() => {
								progress.Dismiss ();

								var intent = new Intent (this, typeof(PickConfirmationBinActivity));
								intent.PutExtra ("OrderIdIntent", order.UniqueId);
								intent.PutExtra ("SiteIdIntent", scannedSite.Id);
								StartActivityForResult (intent, 123);
							});
							return;
						}


						var details = mast.Details.ToList ().Where (x => x.Type == OrderDetailType.Adjustment).ToList ();

						// Remove inventories already used
						for (int i = 0; i < sites.Count; i++) {

							// Same filter as in ContinueScanningProduct, applied against the
							// chosen master.
							if (details.FirstOrDefault (x => x.SourceSite.Id == sites [i].Site.Id && x.Product.Id == sites [i].ProductId && x.QrUniqueId == sites [i].QRUniqueId) != null) {
								sites.RemoveAt (i);
								i--;
								continue;
							}

							if (sites [i].Soli != 0 && sites [i].Soli != mast.Soli) {
								sites.RemoveAt (i);
								i--;
								continue;
							}

							foreach (var pair in mast.ParameterValue) {
								ParameterValue appPar = sites [i].ParameterValues.FirstOrDefault (x => x.Parameter.Name.ToLower () == pair.Key.ToLower ());
								if (appPar == null || appPar.Value != pair.Value) {
									sites.RemoveAt (i);
									i--;
									break;
								}
							}
						}

						// Everything was filtered out, so nothing can be picked automatically.
						if (sites.Count == 0) {
							RunOnUiThread (() => {
								progress.Dismiss ();

								var intent = new Intent (this, typeof(PickConfirmationBinActivity));
								intent.PutExtra ("OrderIdIntent", order.UniqueId);
								intent.PutExtra ("SiteIdIntent", scannedSite.Id);
								StartActivityForResult (intent, 123);
							});
							return;
						}

						ContinueAdding (mast, sites, progress);
						return;
					}

					RunOnUiThread (() => {
						progress.Dismiss ();

						var intent = new Intent (this, typeof(PickConfirmationBinActivity));
						intent.PutExtra ("OrderIdIntent", order.UniqueId);
						intent.PutExtra ("SiteIdIntent", scannedSite.Id);
						StartActivityForResult (intent, 123);
					});
				});
			}
		}

		void ContinueScanningProductBin (OrderDetailMasterEx master, SiteEx location)
		{
			// Picks a master directly from one bin. It is called from a row tap, on the worker
			// thread behind the lock, and ends by refreshing the model and UI.
			lock (lockObject) {
				// Progress text example: a parameter string "Color=Red|Size=L" becomes the lines
				// "Color: Red" and "Size: L" under the product name, followed by the bin name.
				string name = master.Product.Name + "\n" + master.ParameterValueSt.Replace ('|', '\n').Replace ("=", ": ") + "\n" + location.Name;
				var progress = ProgressDialog.Show (this, "Picking", name, true);

				ThreadPool.QueueUserWorkItem (o => {

					WarehouseException exception = null;

					try {
						lastBinSelected = location.Id;
						DataAccessEx.GetOrderDetails (order.UniqueId, master);

						// Reads only this bin's inventory of the master's product, with non-zero
						// Soli entries first.
						List<SiteInventoryEx> sites = DataAccessEx.GetInventoryForSiteProduct (location.Id, master.Product.Id.ToString ())
							.OrderBy (x => x.Soli != 0 ? 1 : 2)
							.ToList ();

						var details = master.Details.ToList ().Where (x => x.Type == OrderDetailType.Adjustment).ToList ();

						// Remove inventories already used
						for (int i = 0; i < sites.Count; i++) {

							if (details.FirstOrDefault (x => x.SourceSite.Id == sites [i].Site.Id && x.Product.Id == sites [i].ProductId && x.QrUniqueId == sites [i].QRUniqueId) != null) {
								sites.RemoveAt (i);
								i--;
								continue;
							}

							if (sites [i].Soli != 0 && sites [i].Soli != master.Soli) {
								sites.RemoveAt (i);
								i--;
								continue;
							}

							foreach (var pair in master.ParameterValue) {
								ParameterValue appPar = sites [i].ParameterValues.FirstOrDefault (x => x.Parameter.Name.ToLower () == pair.Key.ToLower ());
								if (appPar == null || appPar.Value != pair.Value) {
									sites.RemoveAt (i);
									i--;
									break;
								}
							}
						}

						if (sites.Count == 0) {
							RunOnUiThread (() => {
								progress.Dismiss ();

								var intent = new Intent (this, typeof(PickConfirmationProductActivity));
								intent.PutExtra ("OrderIdIntent", order.UniqueId);
								intent.PutExtra ("MasterDetId", master.UniqueId);
								StartActivityForResult (intent, 727);
							});
							return;
						}

						// The remaining quantity is in the master's units, while each inventory
						// sum is divided by the conversion below. Example: 30 units with
						// conversion 12 give 2.5.
						double qty = master.OrderedQty - master.PickedQty;

						// One Picked detail is written per site and QR id group until the
						// remaining quantity is covered. The last detail is capped at what is
						// left.
						foreach (var group in sites.GroupBy (x => new { x.Site.Id, x.QRUniqueId })) {

							if (qty <= 0)
								break;

							double available = group.Sum (x => x.Qty);

							if (master.UoM != null) {
								available = available / master.UoM.Conversion;
							}

							if (available > qty)
								available = qty;

							OrderDetailEx detail = new OrderDetailEx {
								Product = master.Product,
								ExpectedQty = available,
								Qty = available,
								UoM = master.UoM,
								SourceSite = SiteEx.Find (group.Key.Id),
								TargetSite = order.Site,
								QrUniqueId = group.Key.QRUniqueId,
								Type = OrderDetailType.Picked
							};

							// A match on source, tote, type and QR id gives the new detail the old
							// detail's id.
							OrderDetailEx alreadyPicked = master.Details.FirstOrDefault (x => x.SourceSite.Id == detail.SourceSite.Id
								&& x.TargetSite.Id == detail.TargetSite.Id
								&& x.Type == detail.Type
								&& x.QrUniqueId == detail.QrUniqueId);

							if (alreadyPicked != null) {
								detail.UniqueId = alreadyPicked.UniqueId;
							}

							DataAccessEx.AddOrderDetail (order, detail, master.UniqueId);

							// Even if the method is called AddOrderDetail, because we add with the same uniqueId, it will replace the old one
							master.Details.Add (detail);

							qty -= available;
						}
					} catch (WarehouseException ex) {
						Logger.CreateLog (ex);
						exception = ex;
					}

					// In any scenario, refresh the data
					try {
						RefreshData ();
					} catch (Exception ex) {
						// A refresh failure is reported only when the picking itself succeeded, so
						// the first error wins.
						if (exception == null) {
							exception = new WarehouseException (WarehouseExceptionType.Error, ex.Message);
						}
					}

					RunOnUiThread (() => {

						progress.Dismiss ();

						// The scanner is released and the list rebuilt before any error dialog
						// appears, so the screen shows whatever was saved.
						ReleaseScanner ();
						RefreshUI ();
							
						if (exception != null) {
							this.DisplayDialog (GetString (Resource.String.Warning), exception.Message,
								GetString (Resource.String.ok), (a, b) => {
									if (exception.Type == WarehouseExceptionType.TransactionStatus) {
										order.Delete ();

										var activityType = typeof(NewOrderHeaderActivity);
										var intent = new Intent (this, activityType);
										ActivityState.RemoveStatesUntilGetType (activityType.FullName);
										intent.AddFlags (ActivityFlags.ClearTop);
										this.StartActivity (intent); 
									}
								});
						} 

					});
				});
			}
		}

		void ContinueAdding (OrderDetailMasterEx master, List<SiteInventoryEx> inventories, Android.App.ProgressDialog progress)
		{
			// Runs on the caller's worker thread and owns the progress dialog it is given,
			// dismissing it on the UI thread at the end. It uses the same pick loop as
			// ContinueScanningProductBin, but groups the given inventories by Siteid.
			WarehouseException exception = null;

			try {
				// Example: ordered 10 and picked 4 gives 6. Groups worth 2.5 and 5 after
				// conversion write 2.5, then a capped 3.5, and the loop stops at 0.
				double qty = master.OrderedQty - master.PickedQty;

				foreach (var group in inventories.GroupBy (x => new { x.Siteid, x.QRUniqueId })) {

					if (qty <= 0)
						break;

					double available = group.Sum (x => x.Qty);

					if (master.UoM != null) {
						available = available / master.UoM.Conversion;
					}

					if (available > qty)
						available = qty;

					OrderDetailEx detail = new OrderDetailEx {
						Product = master.Product,
						ExpectedQty = available,
						Qty = available,
						UoM = master.UoM,
						SourceSite = SiteEx.Find (group.Key.Siteid),
						TargetSite = order.Site,
						QrUniqueId = group.Key.QRUniqueId,
						Type = OrderDetailType.Picked
					};


					OrderDetailEx alreadyPicked = master.Details.FirstOrDefault (x => x.SourceSite.Id == detail.SourceSite.Id
                        && x.TargetSite.Id == detail.TargetSite.Id
                        && x.Type == detail.Type
                        && x.QrUniqueId == detail.QrUniqueId);

					if (alreadyPicked != null) {
						detail.UniqueId = alreadyPicked.UniqueId;
					}

					DataAccessEx.AddOrderDetail (order, detail, master.UniqueId);

					// Even if the method is called AddOrderDetail, because we add with the same uniqueId, it will replace the old one
					master.Details.Add (detail);

					qty -= available;
				}
			} catch (WarehouseException ex) {
				Logger.CreateLog (ex);
				exception = ex;
			}

			// In any scenario, refresh the data
			try {
				RefreshData ();
			} catch (Exception ex) {
				if (exception == null) {
					exception = new WarehouseException (WarehouseExceptionType.Error, ex.Message);
				}
			}

			RunOnUiThread (() => {

				progress.Dismiss ();

				ReleaseScanner ();
				RefreshUI ();

				if (exception != null) {
					this.DisplayDialog (GetString (Resource.String.Warning), exception.Message,
						GetString (Resource.String.ok), (a, b) => {
							if (exception.Type == WarehouseExceptionType.TransactionStatus) {
								order.Delete ();

								var activityType = typeof(NewOrderHeaderActivity);
								var intent = new Intent (this, activityType);
								ActivityState.RemoveStatesUntilGetType (activityType.FullName);
								intent.AddFlags (ActivityFlags.ClearTop);
								this.StartActivity (intent); 
							}
						});
				} 
			});

		}

		#region Classes

		// One bin row: its site, and one L2 for each master that has recorded details or available
		// stock there.
		class Line : Java.Lang.Object
		{
			public SiteEx Location { get; set; }

			public List<L2> Details { get; set; }

			public bool Done { 
				get {
					// Example: QtyToPick 5 against QtyPicked 3, Damaged 1 and Short 1 counts as
					// done. A Line with no L2 entries also counts as done.
					return Details.All (x => x.QtyToPick <= x.QtyPicked + x.Damaged + x.Short);
				}
			}
		}

		class L2 : Java.Lang.Object
		{
			public OrderDetailMasterEx Master { get; set; }

			public double Available { get; set; } // This value is a warning in case the user cannot pick all items

			/// <summary>
			/// With no available stock, the target is whatever has been recorded, or QtyPicked
			/// alone when it equals the ordered quantity. With available stock, the target is
			/// QtyPicked plus Available.
			/// </summary>
			public double QtyToPick { 
				get {
					// Example: Available 0, picked 3, damaged 1 and short 1 gives 5. Available 2
					// and picked 3 also gives 5.
					if (Available == 0) {
						if (Master.OrderedQty == QtyPicked)
							return QtyPicked;
						return QtyPicked + Damaged + Short;
					} else {
						return QtyPicked + Available;
					}
				}
			}

			public double QtyPicked { get; set; }

			public double Damaged { get; set; }

			public double Short { get; set; }

			public bool Visited { 
				get {
					// True once any quantity has been recorded for this master in this bin.
					// MastersAdapter uses it to move such rows below untouched ones.
					return QtyPicked > 0 || Damaged > 0 || Short > 0;
				}
			}
		}

		class LinesAdapter : BaseAdapter
		{
			PickOrderConfirmationActivity activity;
			List<Line> list;
		
			List<MastersAdapter> adapters = new List<MastersAdapter> ();

			public LinesAdapter (PickOrderConfirmationActivity context, List<Line> list)
			{
				activity = context;
				this.list = list;

				// One MastersAdapter is built up front for each line, so its index matches the
				// list position used in GetView.
				adapters = new List<MastersAdapter> ();
				foreach (var line in list)
					adapters.Add (new MastersAdapter (activity, line));
			}

			public override int Count {
				get {
					return list.Count;
				}
			}

			public override Java.Lang.Object GetItem (int position)
			{
				return list [position];
			}

			public override long GetItemId (int position)
			{
				return position;
			}

			public override View GetView (int position, View convertView, ViewGroup parent)
			{
				// Only freshly inflated rows get the click handler, because recycled rows already
				// have one. Tag is reset on every call, so the handler reads the current line.
				var individualPick = convertView == null;

				View view = convertView ?? activity.LayoutInflater.Inflate (Resource.Layout.pick_order_master, parent, false);

				var item = list [position];
				var locationTV = view.FindViewById<TextView> (Resource.Id.nameTV);
				var check = view.FindViewById<ImageView> (Resource.Id.checkImage);
				var layout = view.FindViewById<LinearLayout> (Resource.Id.linearLayout);
				var detailLV = view.FindViewById<NonScrollListView> (Resource.Id.detailListView);

				if (!string.IsNullOrEmpty (item.Location.Color)) {
					// Location.Color holds a decimal ARGB integer. Example: "-16777216" gives
					// opaque black.
					locationTV.SetTextColor (new Android.Graphics.Color (System.Convert.ToInt32 (item.Location.Color)));
				} else {
					locationTV.SetTextColor (Android.Graphics.Color.Black);
				}


				locationTV.Text = item.Location.Name;

				detailLV.Visibility = ViewStates.Visible;

				check.Visibility = item.Done ? ViewStates.Visible : ViewStates.Invisible;
				
				detailLV.Adapter = adapters [position];

				layout.Tag = item;

				if (individualPick) {
					layout.Click += View_Click;
				}

				return view;
			}

			void View_Click (object sender, EventArgs e)
			{
				// Tapping a bin requires a tote as the order's site. The bin becomes the scroll
				// target and opens the bin confirmation screen.
				lock (activity.uiLock) {
					var line = (sender as View).Tag as Line;

					if (activity.order.Site.SiteType != SiteType.ToteSite) {
						activity.DisplayDialog (activity.GetString (Resource.String.warning), "You must select a tote first. Please go to Menu -> View Totes.");
						return;
					}

					activity.lastBinSelected = line.Location.Id;

					var intent = new Intent (activity, typeof(PickConfirmationBinActivity));
					intent.PutExtra ("OrderIdIntent", activity.order.UniqueId);
					intent.PutExtra ("SiteIdIntent", line.Location.Id);
					activity.StartActivityForResult (intent, 123);
					return;
				}
			}
		}

		class MastersAdapter : BaseAdapter
		{
			PickOrderConfirmationActivity activity;
			Line line;
			List<L2> list = new List<L2> ();

			public MastersAdapter (PickOrderConfirmationActivity context, Line line)
			{
				this.activity = context;
				this.line = line;

				// Rows with nothing picked, damaged or short come first. OrderBy keeps the
				// original order within each group.
				this.list = line.Details.OrderBy (x => x.Visited ? 1 : 0).ToList ();
			}

			public override int Count {
				get {
					return list.Count;
				}
			}

			public override Java.Lang.Object GetItem (int position)
			{
				return list [position];
			}

			public override long GetItemId (int position)
			{
				return position;
			}

			public override View GetView (int position, View convertView, ViewGroup parent)
			{
				var individualPick = convertView == null;

				View view = convertView ?? activity.LayoutInflater.Inflate (Resource.Layout.picking_master, parent, false);

				var item = list [position];
				var name = view.FindViewById<TextView> (Resource.Id.nameTV);
				var parameters = view.FindViewById<TextView> (Resource.Id.parametersTV);
				var pickedQty = view.FindViewById<TextView> (Resource.Id.orderedQtyTV);
				var receiptQty = view.FindViewById<TextView> (Resource.Id.receiptQuantityTV);
				var qty = view.FindViewById<TextView> (Resource.Id.qty);
				var damaged = view.FindViewById<TextView> (Resource.Id.damagedQty);
				var swaped = view.FindViewById<TextView> (Resource.Id.swapedFor);


				name.Text = item.Master.Product.Name;
				parameters.Text = item.Master.ParameterValueSt.Replace ('|', '\n').Replace ("=", ": ");
				receiptQty.Text = "Qty To Pick: " + item.QtyToPick;
				pickedQty.Text = "Picked: " + item.QtyPicked;
				qty.Text = "Damaged: " + item.Damaged;
				// The damagedQty view shows the fixed word Short and is visible only when Short is
				// positive.
				damaged.Text = "Short";

				pickedQty.Visibility = item.QtyPicked > 0 ? ViewStates.Visible : ViewStates.Gone;
				qty.Visibility = item.Damaged > 0 ? ViewStates.Visible : ViewStates.Gone;
				damaged.Visibility = item.Short > 0 ? ViewStates.Visible : ViewStates.Gone;

				if (item.Master.SwapFrom != null) {
					swaped.Visibility = ViewStates.Visible;
					swaped.Text = "Swapped For: " + item.Master.SwapFrom.Name;
				} else {
					swaped.Visibility = ViewStates.Gone;
				}

				// Checked in order: QtyToPick equal to QtyPicked gives dark green, even when both
				// are 0. Otherwise nothing picked gives black, and anything in between gives
				// purple.
				if (item.QtyToPick == item.QtyPicked)
					name.SetTextColor (activity.Resources.GetColor (Resource.Color.darkgreen)); 
				else if (item.QtyPicked == 0)
					name.SetTextColor (activity.Resources.GetColor (Resource.Color.black)); 
				else
					name.SetTextColor (activity.Resources.GetColor (Resource.Color.purple)); 


				view.Tag = item;

				if (individualPick) {
					view.Click += View_Click;
					view.LongClick += View_LongClick;
				}

				return view;
			}



			void View_LongClick (object sender, View.LongClickEventArgs e)
			{
				// A long press always opens the product confirmation screen for the row's master,
				// with request code 727, once a tote is chosen.
				lock (activity.uiLock) {

					var l2 = (sender as View).Tag as L2;

					if (activity.order.Site.SiteType != SiteType.ToteSite) {
						activity.DisplayDialog (activity.GetString (Resource.String.warning), "You must select a tote first. Please go to Menu -> View Totes.");
						return;
					}

					var intent = new Intent (activity, typeof(PickConfirmationProductActivity));
					intent.PutExtra ("OrderIdIntent", activity.order.UniqueId);
					intent.PutExtra ("MasterDetId", l2.Master.UniqueId);
					activity.StartActivityForResult (intent, 727);
					return;
				}
			}

			void View_Click (object sender, EventArgs e)
			{
				// A plain tap needs a tote chosen. Without the customization flag in Config, it
				// always opens the product confirmation screen.
				lock (activity.uiLock) {

					var l2 = (sender as View).Tag as L2;

					if (activity.order.Site.SiteType != SiteType.ToteSite) {
						activity.DisplayDialog (activity.GetString (Resource.String.warning), "You must select a tote first. Please go to Menu -> View Totes.");
						return;
					}

					if (!Config.WestshoreCustomization) {
						var intent = new Intent (activity, typeof(PickConfirmationProductActivity));
						intent.PutExtra ("OrderIdIntent", activity.order.UniqueId);
						intent.PutExtra ("MasterDetId", l2.Master.UniqueId);
						activity.StartActivityForResult (intent, 727);
					} else {
						// With the customization flag, an untouched row is picked straight from
						// this row's bin through ContinueScanningProductBin. A row with any
						// recorded quantity opens the confirmation screen instead.
						if (l2.QtyPicked == 0 && l2.Damaged == 0 && l2.Short == 0) {
							activity.ContinueScanningProductBin (l2.Master, line.Location);
						} else {
							var intent = new Intent (activity, typeof(PickConfirmationProductActivity));
							intent.PutExtra ("OrderIdIntent", activity.order.UniqueId);
							intent.PutExtra ("MasterDetId", l2.Master.UniqueId);
							activity.StartActivityForResult (intent, 727);
						}
					}
					return;
				}
			}
		}

		#endregion
	}
}
