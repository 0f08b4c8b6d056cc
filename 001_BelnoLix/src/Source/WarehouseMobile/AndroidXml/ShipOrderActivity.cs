/*
 * Shows one pack's shipping details and lets the user ship it, cancel it back to a return site,
 * split it, edit it, or change its ship via, ship date, weight, dimensions and tracking number.
 * The pack id comes from the launching intent, or else from an ActivityState entry that OnResume
 * saves under this activity's type name. Every resume reloads the pack on a thread-pool worker and
 * applies the results on the UI thread, and each handler then works on the shared order field.
 * Edited ship date and ship via are kept apart from order until shipping or saving on Back. A
 * nested activity picks the ship via and returns its id through OnActivityResult.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DrameTia;

namespace BelnoLix
{
	/// <summary>
	/// SingleTask means a second launch reaches the running instance through OnNewIntent instead of
	/// creating a new one. The intent filter lets the activity be started by its action string.
	/// </summary>
	[Activity(Label = "Package Details", MainLauncher = false,
	LaunchMode = LaunchMode.SingleTask,
	ConfigurationChanges = Android.Content.PM.ConfigChanges.Keyboard | Android.Content.PM.ConfigChanges.KeyboardHidden,
	Exported = true, ScreenOrientation = ScreenOrientation.Portrait)]
	[IntentFilter(new string[] { "elmetro.ShipOrder" }, Categories = new string[] { "android.intent.category.DEFAULT" } )]
	public class ShipOrderActivity : ElmetroActivityEx
	{
		// Request codes passed to StartActivityForResult and matched again in OnActivityResult to
		// tell the two kinds of results apart.
		const int shipViaSelector = 124;
		const int cancelShipCode = 125;
		Button printLabelButton;
		Button shipButton;
		Button editButton;
		TextView customerTV;
		TextView packNumberTV;
		TextView locationTV;
		Button shipViaButton;
		Button shipDateButton;
		EditText trackingNumber;
		EditText height;
		EditText length;
		EditText width;
		EditText packageWeightET;
		NonScrollListView listview;
		Button cancelButton;
		Button splitButton;
		LinearLayout clickeableLayout;
		TextView collapseText;

		// Id of the pack on screen. A value of 0 means no id was supplied.
		int packId;
		// Null until the first successful Refresh. Most click handlers and GoBack read it without
		// a null check.
		ShipOrder order;
		// Ship via chosen on this screen. It is kept apart from order.ShipVia until shipping or
		// saving, so the Back key can detect an unsaved change.
		ShipVia shipVia;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			// Create your application here
			InitializeActivity ();

			// A missing extra gives 0, which triggers the fallback below to the id that OnResume
			// last stored for this activity type.
			packId = Intent.GetIntExtra ("PackId", 0);

			if (packId == 0)
			{
				// Saved state is keyed by the activity's full type name, so only one pack id is
				// remembered per activity type.
				var state = ActivityState.GetState (this.GetType ().FullName);
				if (state != null && state.State.ContainsKey ("PackId"))
					packId = Convert.ToInt32 (state.State ["PackId"]);

			}

		}

		public void Refresh()
		{
			// The fetch runs off the UI thread. Every view change happens inside RunOnUiThread.
			var bar = ProgressDialog.Show(this, "", "Loading", true);
			ThreadPool.QueueUserWorkItem (o => {
				bool error = false;
				try
				{
					// GetPack is expected to fill ShipOrder.List. An empty list makes the index
					// throw, and the catch turns that into the error dialog.
					DataAccessEx.GetPack(packId);
					order = ShipOrder.List[0];
				}
				catch(Exception ex)
				{
					Logger.CreateLog(ex);
                    error = true;
                }
                finally
                {
					// This sits in finally, so the progress dialog is dismissed on both success
					// and failure.
					RunOnUiThread (() => {
						bar.Dismiss();
						if (error)
						{
							this.DisplayDialog(GetString(Resource.String.error), "Error getting orders to be shipped");
						}
						else
						{
							CreateActivity ();
							LoadNextActivity ();
						}
					});
				}
			});
		}

		// MinValue stands for "no date chosen", and the date button then shows empty text.
		DateTime shipDate = DateTime.MinValue;

		void CreateActivity()
		{
			// Looks the pack up by id rather than by position, so it also works when OnNewIntent
			// or OnActivityResult call it against a list that was already loaded.
			order = ShipOrder.List.FirstOrDefault (x => x.PackId == packId);

			shipDate = order.ShipDate;
			shipVia = order.ShipVia;

			customerTV.Text = "Shipment: " + order.ShipmentNumber;
			// When this configuration flag is set, the label text above is replaced with a job
			// label.
			if (Config.BrarenoCustomization)
			{
				customerTV.Text = "Job: " + order.ShipmentNumber;
			}
			packNumberTV.Text = "Pack #: " + order.RefNumber;
			locationTV.Text = "Location: " + order.Location.Name;
			// A weight of 0 or less shows as an empty field instead of "0".
			packageWeightET.Text = order.Weight > 0 ? order.Weight.ToString () : "";
			shipDateButton.Text = shipDate != DateTime.MinValue ? shipDate.ToShortDateString () : "";
			shipViaButton.Text =  shipVia != null ? shipVia.Name : "";

			listview.Adapter = new DetailsAdapter (this, order.Details);
			// Shipping is allowed only when the pack's status is ReadyToBeShipped.
			shipButton.Enabled = order.Status == PackStatus.ReadyToBeShipped;

			// This runs after InitializeActivity, so for every loaded pack it replaces the
			// workflow-based edit-button visibility set there.
			editButton.Visibility = order.IsTransfer ? ViewStates.Gone : ViewStates.Visible;
		}

		// Binds the views and wires the handlers. OnCreate calls it before any pack data exists,
		// which is why this method sets no text from order.
		public void InitializeActivity()
		{
			SetContentView (Resource.Layout.shiporder);
			RequestedOrientation = ScreenOrientation.Portrait;

			printLabelButton = FindViewById<Button> (Resource.Id.printlabel_button);
			shipButton = FindViewById<Button> (Resource.Id.ship_button);
			editButton = FindViewById<Button>(Resource.Id.edit_button);
			customerTV = FindViewById<TextView> (Resource.Id.customerTV);
			packNumberTV = FindViewById<TextView> (Resource.Id.packnumberTV);
			locationTV = FindViewById<TextView> (Resource.Id.locationTV);
			packageWeightET = FindViewById<EditText> (Resource.Id.packageweightET);
			shipViaButton = FindViewById<Button> (Resource.Id.shipvia_button);
			shipDateButton = FindViewById<Button> (Resource.Id.shipdate_button);
			listview = FindViewById<NonScrollListView> (Resource.Id.listview);
			cancelButton = FindViewById<Button> (Resource.Id.cancel_button);
			splitButton = FindViewById<Button> (Resource.Id.splitbutton);
			trackingNumber = FindViewById<EditText> (Resource.Id.trackingEdit);
			height = FindViewById<EditText> (Resource.Id.heightEdit);
			length = FindViewById<EditText> (Resource.Id.lengthEdit);
			width = FindViewById<EditText> (Resource.Id.widthEdit);
			clickeableLayout = FindViewById<LinearLayout>(Resource.Id.clickableLayout);
			collapseText = FindViewById<TextView>(Resource.Id.collapseTv);

			printLabelButton.Click += PrintLabelButton_Click;
			shipButton.Click += ShipButton_Click;
			shipViaButton.Click += ShipViaButton_Click;
			shipDateButton.Click += ShipDateButton_Click;
			cancelButton.Click += Unpack_Click;
			splitButton.Click += SplitButton_Click;

			// The details list starts collapsed. ClickeableLayout_Click toggles it and updates the
			// label.
			printLabelButton.Visibility = ViewStates.Gone;
			clickeableLayout.Click += ClickeableLayout_Click;
			listview.Visibility = ViewStates.Gone;
			// A workflow string containing "Pack" shows Split and hides Edit; any other workflow
			// does the reverse.
			editButton.Visibility = Config.SystemWorkFlow.Contains("Pack") ? ViewStates.Gone : ViewStates.Visible;
			splitButton.Visibility = Config.SystemWorkFlow.Contains("Pack") ? ViewStates.Visible : ViewStates.Gone;
			editButton.Click += EditButton_Click;
			cancelButton.Text = "Cancel";
		}

		void EditButton_Click (object sender, EventArgs e)
		{
			var intent = new Intent (this, typeof (PackModificationActivity));
			intent.PutExtra ("PackId", packId);
			StartActivity (intent);
		}

		void ClickeableLayout_Click (object sender, EventArgs e)
		{
            if (listview.Visibility == ViewStates.Gone)
            {
                listview.Visibility = ViewStates.Visible;
                collapseText.Text = "Hide Details";
            }
            else
            {
                listview.Visibility = ViewStates.Gone;
                collapseText.Text = "Show Details";
            }

        }

		void SplitButton_Click (object sender, EventArgs e)
		{
			// All() is also true for an empty Details list, so a pack with no rows is blocked the
			// same way as one whose quantities are all 0.
			if (order.Details.All (x => x.Qty == 0))
			{
				this.DisplayDialog (GetString (Resource.String.error), "The package doesn't contain any item. Please cancel the pack or modify it.");
				return;
			}
			var intent = new Intent(this, typeof(ShipSplitActivity));
			intent.PutExtra("PackId", order.PackId);
			StartActivity(intent);
		}

		// Asks for confirmation. Yes goes on to choose a return site, and No leaves the pack as it
		// is.
		void Unpack_Click (object sender, EventArgs e)
		{
			this.DisplayDialog (GetString (Resource.String.warning), "Are you sure you want to cancel this pack?", 
				false, GetString (Resource.String.yes), GetString (Resource.String.no),
				(a,b) => {
					SelectReturnArea ();
				},
				(a,b) => {
					
				});
		}

		// Builds the candidate sites. A return area with bins adds each of its bins, and an area
		// without bins adds its own site. For example, one area with 3 bins plus one area with
		// none gives 4 choices.
		void SelectReturnArea ()
		{
			List<SiteEx> sites = new List<SiteEx> ();

			// get every valid site
			foreach (var area in Warehouse.MyWarehouse.ReturnAreas) {
				if (area.Bins.Count > 0)
					sites.AddRange (area.Bins);
				else
					sites.Add (area.Site);
			}

			if (sites.Count == 0)
			{
				this.DisplayDialog(GetString (Resource.String.error), "There is no site available to transfer the canceled items.");
				return;
			}

			// With exactly one candidate, no choice dialog is shown.
			if (sites.Count == 1)
			{
				ContinueUnpacking(sites[0]);
				return;
			}

			AlertDialog.Builder builder = new AlertDialog.Builder(this);
			builder.SetTitle("Select Return Location");

			// Captured by the row and button closures. It stays -1 until a row is tapped, and the
			// positive button checks that before indexing sites.
			int which = -1;
			builder.SetSingleChoiceItems(sites.Select(x => x.Name).ToArray(), -1,
					(sender, e) =>
					{
						which = e.Which;
					});
			// Not cancelable, so the dialog can only close through one of its two buttons.
			builder.SetCancelable (false);
			builder.SetPositiveButton(GetString (Resource.String.yes),
				(sender, e) =>
				{
					if (which > -1)
					{
						ContinueUnpacking(sites[which]);
					}
					else
					{
						this.DisplayDialog(GetString (Resource.String.error), "You must select a site to transfer the canceled items.");
					}
				});

			builder.SetNegativeButton(GetString (Resource.String.cancel),
				(sender, e) =>
				{
					//do nothing
				});

			AlertDialog alertDialog = builder.Create();
			alertDialog.Show();
		}

		// Sends the unpack request for this pack to the chosen site in the background. On success
		// it leaves the screen through GoBack.
		void ContinueUnpacking (SiteEx site)
		{
			var bar = ProgressDialog.Show (this, "", "Loading", true);
			ThreadPool.QueueUserWorkItem (o => {
				string tempFile = System.IO.Path.GetTempFileName ();
				bool error = false;
				try
				{
					DataAccessEx.Unpack(order.PackId.ToString(), site.Id, 0, "");
				}
				catch(Exception ex)
				{
					Logger.CreateLog(ex);
					error = true;
				}
				finally
				{
					RunOnUiThread (() => {
						bar.Dismiss();
						if (error)
						{
							this.DisplayDialog(GetString(Resource.String.error), "Error canceling items");
						}
						else
						{
							GoBack ();
						}
					});
				}
			});
		}

		// Checks run in this order: the pack has items, a ship via is set, the weight text is not
		// exactly "0", and all sizes parse. The first failure shows its message and stops.
		void ShipButton_Click (object sender, EventArgs e)
		{
			if (order.Details.All (x => x.Qty == 0))
			{
				this.DisplayDialog (GetString (Resource.String.error), "The package doesn't contain any item. Please cancel the pack or modify it.");
				return;
			}

			if (shipVia == null)
			{
				this.DisplayDialog (GetString (Resource.String.error), "You must select a ship via before shipping this package");
				return;
			}

			// Only the literal trimmed text "0" is caught here. An empty field passes this check
			// and TryReadSizes then reads it as 0.
			if (packageWeightET.Text.Trim () == "0")
			{
				this.DisplayDialog (GetString (Resource.String.error), "The package weight cannot be 0");
				return;
			}

			double weightValue, heightValue, lengthValue, widthValue;
			if (!TryReadSizes (out weightValue, out heightValue, out lengthValue, out widthValue))
				return;

			// The values are written into order before the background call, so order keeps them
			// even when shipping fails.
			order.ShipDate = shipDate;
			order.ShipVia = shipVia;
			order.TranckingNumber = trackingNumber.Text;
			order.Weight = weightValue;
			order.Height = heightValue;
			order.Length = lengthValue;
			order.Width = widthValue;

			var bar = ProgressDialog.Show(this, "", "Loading", true);
			ThreadPool.QueueUserWorkItem (o => {
				bool error = false;
				try
				{
					// The pack is sent as a one-element batch of ShipOrderHeader built from order.
					DataAccessEx.ShipOrders(new List<ShipOrderHeader>() { new ShipOrderHeader(order) });
				}
				catch(Exception ex)
				{
					Logger.CreateLog(ex);
					error = true;
				}
				finally
				{
					RunOnUiThread (() => {
						bar.Dismiss();
						if (error)
						{
							this.DisplayDialog(GetString(Resource.String.error), "Error shipping this package. Please try again");
						}
						else
						{
							GoBack ();
						}
					});
				}
			});
		}

		// Empty or null text counts as a valid 0. For example, "" gives true and 0, "12.5" gives
		// true and 12.5, and "abc" gives false. double.TryParse uses the current culture.
		static bool TryParseDouble (string text, out double value)
		{
			value = 0;
			return string.IsNullOrEmpty (text) || double.TryParse (text, out value);
		}

		// All four fields must parse, or one error dialog is shown and false is returned. The &&
		// stops at the first failure, so the later out values are preset to 0 here to keep them
		// assigned on every path.
		bool TryReadSizes (out double weightValue, out double heightValue, out double lengthValue, out double widthValue)
		{
			heightValue = lengthValue = widthValue = 0;
			if (TryParseDouble (packageWeightET.Text, out weightValue) && TryParseDouble (height.Text, out heightValue) &&
				TryParseDouble (length.Text, out lengthValue) && TryParseDouble (width.Text, out widthValue))
				return true;

			this.DisplayDialog (GetString (Resource.String.error), "Please enter valid numeric values");
			return false;
		}

		void PrintLabelButton_Click (object sender, EventArgs e)
		{
			
		}

		void ShipDateButton_Click (object sender, EventArgs e)
		{
			// The picker starts at the current shipDate. Its DateSet event passes the chosen
			// DateTime as the sender.
			DatePickerDialogFragmentEX pdialog = new DatePickerDialogFragmentEX (this, this.shipDate, DateTime.Today);
			pdialog.DateSet += ((sender1, e1) => {
				DateTime date = (DateTime)sender1;
				shipDate = date;
				shipDateButton.Text = date.ToShortDateString ();
			});
			pdialog.Show (FragmentManager, null);
		}

		void ShipViaButton_Click (object sender, EventArgs e)
		{
			// Opens the nested picker with the shipViaSelector code. Its result arrives in
			// OnActivityResult.
			Intent intent = new Intent(this, typeof(ShipViaListActivity));
			StartActivityForResult(intent, shipViaSelector);
		}

		protected override void OnActivityResult (int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			if (requestCode == shipViaSelector)
			{
				if (resultCode == Result.Ok)
				{
					// The id comes from the picker's "ShipViaId" extra and defaults to 0 when the
					// extra is absent.
					shipVia = ShipVia.Find(data.GetIntExtra("ShipViaId", 0));
					shipViaButton.Text = shipVia.Name;
				}
			}
			else if (requestCode == cancelShipCode)
			{
				if (resultCode == Result.Ok)
				{
					// Reloads this pack from ShipOrder.List. If it has no detail rows left, the
					// screen leaves through GoBack and finishes instead of showing an empty list.
					order = ShipOrder.List.FirstOrDefault (x => x.PackId == packId);

					if (order.Details.Count == 0)
					{
						this.GoBack ();
						this.Finish ();
						return;
					}

					listview.Adapter = new DetailsAdapter (this, order.Details);
				}
			}
		}

		// Returns early after logout. Otherwise it stores packId so OnCreate can restore it, then
		// reloads the pack, so changes made on other screens show up each time this screen
		// returns.
		protected override void OnResume ()
		{
			base.OnResume ();

			if (ElmetroActivityEx.loguedOut)
				return;

			try
			{
				var state = ActivityState.GetState (this.GetType ().FullName);
				if (state == null)
				{
					state = new ActivityState ();
					state.ActivityType = this.GetType ().FullName;
					state.State ["PackId"] = packId.ToString ();
					ActivityState.AddState (state);
				}
				else
				{
					state.State ["PackId"] = packId.ToString ();
					ActivityState.Save ();
				}
			}
			catch(Exception ex)
			{
				Logger.CreateLog(ex);
			}

			Refresh ();
		}

		// Back never closes the screen directly. It either finishes when no pack is loaded, stays
		// put on invalid numbers, asks to save edits, or navigates through GoBack.
		public override bool OnKeyDown ([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
			{
				// GoBack reads order.ShipmentId, so when nothing was loaded this path removes the
				// saved states above and finishes instead.
				if (order == null)
				{
					ActivityState.RemoveStatesOnTop ();
					Finish ();
					return true;
				}

				string tracking = trackingNumber.Text;
				double weight, heightValue, lengthValue, widthValue;
				if (!TryReadSizes (out weight, out heightValue, out lengthValue, out widthValue))
					return true;

				// Any difference between the edited values and order triggers the save prompt.
				// ShipVia is compared by reference.
				if (order.ShipDate != shipDate || order.ShipVia != shipVia || order.Weight != weight || order.Height != heightValue ||
					order.Length != lengthValue || order.Width != widthValue || order.TranckingNumber != tracking)
				{
					this.DisplayDialog (GetString (Resource.String.warning), "Do you want to save the changes?",
						false, GetString (Resource.String.yes), GetString (Resource.String.no),
						(a,b) => {
							order.ShipDate = shipDate;
							order.ShipVia = shipVia;
							order.TranckingNumber = trackingNumber.Text;
							// These parses run only after TryReadSizes has accepted the same text
							// a moment earlier.
							order.Weight = string.IsNullOrEmpty (packageWeightET.Text) ? 0 : double.Parse (packageWeightET.Text);
							order.Height = string.IsNullOrEmpty (height.Text) ? 0 : double.Parse (height.Text);
							order.Length = string.IsNullOrEmpty (length.Text) ? 0 : double.Parse (length.Text);
							order.Width = string.IsNullOrEmpty (width.Text) ? 0 : double.Parse (width.Text);
							DataAccessEx.UpdateShipOrder (order);
							GoBack ();
						},
						(a,b) => {
							GoBack ();
						});
					return true;
				}

				GoBack ();
			}

			return true;
		}

		// A pack with ShipmentId 0 returns to the shipment list, and any other pack returns to
		// ShipActivity. Saved states above the target are dropped, and ClearTop closes the
		// activities stacked above an existing target instance.
		void GoBack ()
		{
			Type activityType = typeof (ShipActivity);
			if (order.ShipmentId == 0)
				activityType = typeof (ShipmentListActivity);

			Intent intent = new Intent (this, activityType);
			ActivityState.RemoveStatesUntilGetType (activityType.FullName);
			intent.AddFlags (ActivityFlags.ClearTop);
			StartActivity (intent);
		}

		// Only the id and views are rebuilt here, from the data already in ShipOrder.List.
		// OnResume, which Android calls afterwards, stores the new id and refreshes.
		protected override void OnNewIntent (Intent intent)
		{
			base.OnNewIntent (intent);
			packId = intent.GetIntExtra ("PackId", 0);
			CreateActivity ();
		}

		// Read-only adapter over the pack's detail rows. It keeps a reference to the list it was
		// given.
		class DetailsAdapter : BaseAdapter
		{
			ShipOrderActivity activity;

			public List<ShipOrderDetail> details;
			public DetailsAdapter (ShipOrderActivity context, List<ShipOrderDetail> details)
			{
				this.activity = context;
				this.details = details;
			}

			public override int Count
			{
				get
				{
					return this.details.Count;
				}
			}

			public override Java.Lang.Object GetItem(int position)
			{
				return this.details [position];
			}

			public override long GetItemId(int position)
			{
				// The row position serves as the item id.
				return position;
			}

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				bool view = (convertView == null);
				// Recycled rows are reused, and a new row is inflated only when the list supplies
				// none.
				View currentRow = convertView ?? this.activity.LayoutInflater.Inflate(Resource.Layout.ship_order_detail_row_layout, parent, false);

				var item = details[position];

				// Client name goes into the row layout's collapseTv view.
				TextView clientNameText = currentRow.FindViewById<TextView>(Resource.Id.collapseTv) as TextView;
				clientNameText.Text = item.ClientName;

				TextView orderNumberText = currentRow.FindViewById<TextView>(Resource.Id.orderNumberTv) as TextView;
				orderNumberText.Text = "Order #: " + item.SalesOrder;

				TextView description = currentRow.FindViewById<TextView>(Resource.Id.description) as TextView;
				description.Text = item.Product.Name;

				TextView qty = currentRow.FindViewById<TextView>(Resource.Id.qty) as TextView;
				qty.Text = "Qty: " + item.Qty.ToString();

				TextView uom = currentRow.FindViewById<TextView>(Resource.Id.uomTv) as TextView;
				// UoM is optional; without one the label is blank.
				uom.Text = item.UoM != null ? "UoM: " + item.UoM.Name : "";

				TextView paramValues = currentRow.FindViewById<TextView>(Resource.Id.paramValues) as TextView;
				paramValues.Text = item.ParameterValuesToString();

				return currentRow;
            }
        }

		// Nested picker that lists every ShipVia with radio rows and a search filter. Done returns
		// the selected id in "ShipViaId" with Result.Ok, and Back returns Result.Canceled.
		[Activity(Label = "Select Ship Via", MainLauncher = false,
		LaunchMode = LaunchMode.SingleTask,
		ConfigurationChanges = Android.Content.PM.ConfigChanges.Keyboard | Android.Content.PM.ConfigChanges.KeyboardHidden,
		Exported = true, ScreenOrientation = ScreenOrientation.Portrait)]
		[IntentFilter(new string[] { "elmetro.ShipViaList" }, Categories = new string[] { "android.intent.category.DEFAULT" } )]
		protected class ShipViaListActivity : ElmetroActivityEx
		{
			// Wraps a ShipVia with a selection flag. It derives from Java.Lang.Object so it can be
			// returned from GetItem and stored in a view's Tag.
			protected class T : Java.Lang.Object
			{
				public ShipVia ShipVia { get; set; }
				public bool Selected { get; set; }
			}

			Button doneButton;
			ListView listview;
			SearchView searchView;
			// Full, unfiltered list. The adapter may hold a filtered list of the same wrapper
			// objects, so selection flags are shared between the two lists.
			List<T> list;

			ListAdapter adapter;
			// Remembered so that selecting a new row clears the previous flag, which keeps at most
			// one row selected.
			private T lastSelected;
			protected override void OnCreate(Bundle savedInstanceState)
			{
				base.OnCreate(savedInstanceState);

				// Create your application here
				SetContentView(Resource.Layout.shiplist);
				RequestedOrientation = ScreenOrientation.Portrait;

				list = new List<T> ();
				// One wrapper per ShipVia, all starting unselected.
				list.AddRange (ShipVia.List.Select (x => new T () { ShipVia = x} ));

				doneButton = FindViewById<Button>(Resource.Id.doneButton);
				doneButton.Click += DoneButton_Click;

				listview = FindViewById<ListView>(Resource.Id.listview);
				adapter = new ListAdapter(this, list);
				listview.Adapter = adapter;

				searchView = FindViewById<SearchView>(Resource.Id.searchView);

				searchView.SetQueryHint("Search Ship Via");
				searchView.SetIconifiedByDefault(true);
				searchView.QueryTextChange += SearchBar_QueryTextChange;
			}

			void DoneButton_Click(object sender, EventArgs e)
			{
				// Searches the full list, so a selection made while a filter was active is still
				// found.
				T lastSelectedTemp = list.FirstOrDefault (x => x.Selected);

				if (lastSelectedTemp == null)
				{
					this.DisplayDialog(GetString(Resource.String.error), "Please select a ship via before continue");
					return;
				}

				Intent intent = new Intent();
				intent.PutExtra("ShipViaId", lastSelectedTemp.ShipVia.Id);

				SetResult(Result.Ok, intent);
				Finish();
			}

			private void SearchBar_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
			{
				// Case-insensitive substring match on the name, rebuilt from the full list each
				// time. For example, "ups" keeps "UPS Ground", and an empty query shows every row.
				adapter.sites = list.Where(x => x.ShipVia.Name.ToLowerInvariant().Contains(e.NewText.ToLowerInvariant())).ToList();
				listview.Adapter = adapter;
				adapter.NotifyDataSetChanged();
			}

			public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
			{
				if (keyCode == Keycode.Back)
				{
					Intent intent = new Intent();
					// The caller acts only on Result.Ok, so cancelling leaves its ship via
					// unchanged.
					SetResult(Result.Canceled, intent);
					Finish();
				}

				return true;
			}

			// Moves the single selection to t and resets the adapter to the full list, which
			// clears any active filter from view.
			protected void Select(T t)
			{
				if (this.lastSelected != null)
				{
					this.lastSelected.Selected = false;
				}
				t.Selected = true;
				this.lastSelected = t;
				this.adapter.sites = this.list;
				this.adapter.NotifyDataSetChanged();
			}


			protected override void OnDestroy()
			{
				base.OnDestroy();

				if (list != null)
				{
					this.listview.Dispose();
				}

				this.listview = null;

				if (this.searchView != null)
				{
					this.searchView.Dispose();
				}

				this.searchView = null;
				GC.Collect();
			}

			class ListAdapter : BaseAdapter
			{
				ShipViaListActivity activity;

				public List<T> sites;
				public ListAdapter(ShipViaListActivity context, List<T> sites)
				{
					this.activity = context;
					this.sites = sites;
				}

				public override int Count
				{
					get
					{
						return this.sites.Count;
					}
				}

				public override Java.Lang.Object GetItem(int position)
				{
					return this.sites[position];
				}

				public override long GetItemId(int position)
				{
					// Rows use the ShipVia id as their item id.
					return this.sites[position].ShipVia.Id;
				}

				public override View GetView(int position, View convertView, ViewGroup parent)
				{
					bool view = (convertView == null);
					View currentRow = convertView ?? this.activity.LayoutInflater.Inflate(Resource.Layout.radiobtn_layout_item, parent, false);

					var item = sites[position];

					RadioButton radio = currentRow.FindViewById<RadioButton>(Resource.Id.radioCtn_TextView) as RadioButton;
					radio.Text = item.ShipVia.Name;
					radio.Checked = item.Selected;
					radio.Tag = item;
					
					// The click handler is attached only when a row is first inflated. Reused rows
					// keep that handler but get a new Tag, so each click resolves to the row's
					// current item.
					if (view)
						radio.Click += View_Click;

					return currentRow;
				}

				private void View_Click(object sender, EventArgs e)
				{
					// The Tag set in GetView gives the wrapper for the clicked row.
					RadioButton radio = sender as RadioButton;
					activity.Select(radio.Tag as T);
				}
			}
		}
	}
}
