/*
 * Lists the packs of one order; each row can be ticked for printing and expanded to show its
 * detail lines. The order id comes from the launching intent or, failing that, from saved
 * ActivityState, and OnResume stores it there so a recreated activity can recover it. Refresh
 * loads the packs on a thread-pool thread and then, on the UI thread, builds a PackAdapter that
 * keeps open flags and nested detail adapters alongside the pack list. Printing walks the ticked
 * packs, while Done and Back return to NewOrderHeaderActivity with ClearTop.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

using Java.Lang;

using DrameTia;

namespace BelnoLix
{
	[Activity(Label = "Pack Summary", MainLauncher = false, LaunchMode = LaunchMode.SingleInstance, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait, Exported = true)]
	[IntentFilter(new[] { "elmetro.PickPackSummary" }, Categories = new[] { "android.intent.category.DEFAULT" })]
	public class PickPackSummaryActivity : ElmetroActivityEx
	{
		Button printButton;
		Button doneButton;
		ListView listview;
		// The adapter holds this same list instance, so checkbox toggles in the adapter change the
		// Selected flags that PrintIt reads here. Refresh replaces the whole list from a
		// background thread.
		List<T> list = new List<T>();

		string ordersId;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			InitializeActivity();

			ordersId = Intent.GetStringExtra("OrdersIdIntent");
			// The intent carries no id when the activity is started without the extra, so the id
			// saved by OnResume under the same key is used instead.
			if (string.IsNullOrEmpty(ordersId))
			{
				ActivityState as1 = ActivityState.GetState(this.GetType().FullName);
				if (as1 != null && as1.State.ContainsKey("OrdersIdIntent"))
				{
					ordersId = Convert.ToString(as1.State["OrdersIdIntent"]);
				}
			}

			Refresh();
		}

		void InitializeActivity()
		{
			SetContentView(Resource.Layout.PickPackSummaryView);

			RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

			printButton = FindViewById<Button>(Resource.Id.printButton);
			doneButton = FindViewById<Button>(Resource.Id.doneButton);
			listview = FindViewById<ListView>(Resource.Id.listView);

			doneButton.Click += DoneButton_Click;
			printButton.Click += PrintButton_Click;
		}

		protected override void OnResume()
		{
			base.OnResume();

			// When the base class flag is set, no state is saved and no reload is started.
			if (loguedOut)
			{
				return;
			}

			try
			{
				ActivityState as1 = ActivityState.GetState(this.GetType().FullName);
				// State is added only when none exists for this type, so an existing entry keeps
				// the order id it was first saved with.
				if (as1 == null)
				{
					as1 = new ActivityState();
					as1.ActivityType = this.GetType().FullName;
					as1.State["OrdersIdIntent"] = ordersId;
					ActivityState.AddState(as1);
				}
			}
			catch (System.Exception err)
			{
				Logger.CreateLog(err);
			}

			Refresh();
		}

		void DoneButton_Click(object sender, EventArgs e)
		{
			var type = typeof(NewOrderHeaderActivity);
			Intent i = new Intent(this, type);
			// Saved states are dropped back to the header screen before navigating, which keeps
			// them in step with the activity stack that ClearTop trims.
			ActivityState.RemoveStatesUntilGetType(type.FullName);
			i.AddFlags(ActivityFlags.ClearTop);
			StartActivity(i);
		}

		public void Refresh()
		{
			var progressDialog = ProgressDialog.Show(this, "", "Loading", true);
			// Start lengthy operation in a background thread
			System.Threading.ThreadPool.QueueUserWorkItem(state =>
			{
				bool error = false;

				try
				{
					// Each pack is wrapped with Selected false, and the adapter built afterwards
					// starts with every row closed. Every reload therefore clears both ticks and
					// expanded rows.
					list = DataAccessEx.GetPacksForOrder(ordersId).Select(x => new T { Order = x }).ToList();
				}
				catch (System.Exception ex)
				{
					Logger.CreateLog(ex);
					error = true;
				}
				finally
				{
					// The finally block runs on success and on failure, so the progress dialog is
					// always dismissed. View changes have to be marshalled to the UI thread.
					RunOnUiThread(() =>
					{
						progressDialog.Dismiss();

						if (error)
						{
							this.DisplayDialog(GetString(Resource.String.error), "Error getting packs for order");
							return;
						}

						listview.Adapter = new PackAdapter(this, list);
					});
				}
			});
		}

		public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
			{
				DoneButton_Click(null, null);
			}

			// Returning true for every key consumes all key presses. Back therefore routes through
			// the Done navigation instead of simply finishing the activity.
			return true;
		}

		void PrintButton_Click(object sender, EventArgs e)
		{
			PrinterProvider.PrintDocument(this, PrintIt);
		}

		// Returns an empty string on success, or an error message at the first failed print, which
		// stops all further printing. For example, with packs A and B ticked and copies 2, the
		// order is A, A, B, B. If copies is 0 or nothing is ticked, nothing prints and the result
		// is empty.
		string PrintIt(int copies)
		{
			var printer = PrinterProvider.CurrentPrinter();

			foreach (var item in list.Where(x => x.Selected))
			{
				var count = copies;
				while (count > 0)
				{
					if (!printer.PrintPackingSlip(item.Order))
					{
						return GetString(Resource.String.invoice_print_error);
					}

					count--;
				}
			}

			return string.Empty;
		}

		class T : Java.Lang.Object
		{
			public ShipOrder Order { get; set; }
			public bool Selected { get; set; }
		}

		class PackAdapter : BaseAdapter
		{
			PickPackSummaryActivity activity;
			List<T> list;
			/// <summary>
			/// The adapters and open lists are filled once in the constructor, one entry per pack,
			/// so both are indexed by the same position as list.
			/// </summary>
			List<PackDetailsAdapter> adapters = new List<PackDetailsAdapter>();
			List<bool> open = new List<bool>();

			public PackAdapter(PickPackSummaryActivity context, List<T> list)
			{
				activity = context;
				this.list = list;

				foreach (var item in list)
				{
					adapters.Add(new PackDetailsAdapter(context, item.Order.Details));
					open.Add(false);
				}
			}

			public override int Count
			{
				get { return list.Count; }
			}

			public override Java.Lang.Object GetItem(int position)
			{
				return list[position];
			}

			public override long GetItemId(int position)
			{
				return position;
			}

			public override Android.Views.View GetView(int position, Android.Views.View convertView, ViewGroup parent)
			{
				var noConvert = convertView == null;
				// A recycled row view is reused as is, so every field below has to be reassigned
				// on each call to clear out the previous row's values.
				var view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.PickPackSummaryRowView, parent, false);

				var item = list[position];
				var selectedCheckBox = view.FindViewById<CheckBox>(Resource.Id.selectedCheckBox);
				var packNumberTextView = view.FindViewById<TextView>(Resource.Id.packNumberTextView);
				var ordersLabel = view.FindViewById<TextView>(Resource.Id.ordersLabel);
				var shipmentTextView = view.FindViewById<TextView>(Resource.Id.shipmentTextView);
				var locationTextView = view.FindViewById<TextView>(Resource.Id.locationTextView);
				var shipViaTextView = view.FindViewById<TextView>(Resource.Id.shipViaTextView);
				var shipDateTextView = view.FindViewById<TextView>(Resource.Id.shipDateTextView);

				var details = view.FindViewById<LinearLayout>(Resource.Id.details);
				var showDetailsTextView = view.FindViewById<TextView>(Resource.Id.showDetailsTextView);

				var listview = view.FindViewById<NonScrollListView>(Resource.Id.listView);

				selectedCheckBox.Checked = item.Selected;
				packNumberTextView.Text = "Pack #: " + item.Order.RefNumber;
				ordersLabel.Text = "Orders #: " + item.Order.SalesOrders;
				shipmentTextView.Text = "Shipment #: " + item.Order.ShipmentNumber;
				if (Config.BrarenoCustomization)
					shipmentTextView.Text = "Job #: " + item.Order.ShipmentNumber;
				locationTextView.Text = "Location: " + item.Order.Location.Name;
				shipViaTextView.Text = item.Order.ShipVia != null ? "Ship Via: " + item.Order.ShipVia.Name : "";
				// DateTime.MinValue is treated as having no ship date, so the label is left blank.
				shipDateTextView.Text = item.Order.ShipDate != DateTime.MinValue ? "Ship Date: " + item.Order.ShipDate.ToShortDateString() : "";

				listview.Adapter = adapters[position];

				if (!open[position])
				{
					showDetailsTextView.Text = "Show Details";
					listview.Visibility = ViewStates.Gone;
				}
				else
				{
					showDetailsTextView.Text = "Hide Details";
					listview.Visibility = ViewStates.Visible;
				}

				// Positions are stored in the tags because a recycled view can show a different
				// row later. The click handlers read the tag rather than capturing the position.
				details.Tag = position;
				selectedCheckBox.Tag = position;

				// Handlers are attached only when a view is first inflated, so reused views do not
				// collect duplicate subscriptions. The tag set above keeps them pointed at the
				// current row.
				if (noConvert)
				{
					details.Click += ClickeableLayout_Click;
					selectedCheckBox.Click += CheckBox_Click;
				}

				return view;
			}

			void CheckBox_Click(object sender, EventArgs e)
			{
				int position = (int)((sender as CheckBox).Tag);
				list[position].Selected = !list[position].Selected;

				// Redrawing the list makes the checkbox match the new flag, since GetView sets
				// Checked from item.Selected.
				NotifyDataSetChanged();
			}

			void ClickeableLayout_Click(object sender, EventArgs e)
			{
				int position = (int)((sender as LinearLayout).Tag);
				// Toggling the flag and redrawing makes GetView switch the row between Show and
				// Hide Details and change the nested list's visibility.
				open[position] = !open[position];

				NotifyDataSetChanged();
			}

			class PackDetailsAdapter : BaseAdapter
			{
				List<ShipOrderDetail> list;
				PickPackSummaryActivity context;

				public PackDetailsAdapter(PickPackSummaryActivity context, List<ShipOrderDetail> list)
				{
					this.context = context;
					this.list = list;
				}

				public override int Count
				{
					get { return list.Count; }
				}

				public override Java.Lang.Object GetItem(int position)
				{
					return list[position];
				}

				public override long GetItemId(int position)
				{
					return position;
				}

				/// <summary>
				/// Detail rows are static text, so no handlers or tags are needed, unlike the pack
				/// rows.
				/// </summary>
				public override Android.Views.View GetView(int position, Android.Views.View convertView, ViewGroup parent)
				{
					var noConvert = convertView == null;
					var view = convertView ?? context.LayoutInflater.Inflate(Resource.Layout.PickPackSummaryRowDetailView, parent, false);

					var item = list[position];
					var clientTextView = view.FindViewById<TextView>(Resource.Id.clientTextView);
					clientTextView.Text = item.ClientName;
					var orderNumberTextView = view.FindViewById<TextView>(Resource.Id.orderNumberTextView);
					orderNumberTextView.Text = "Order #: " + item.SalesOrder;
					var productTextView = view.FindViewById<TextView>(Resource.Id.productTextView);
					productTextView.Text = item.Product.Name;
					var qtyTextView = view.FindViewById<TextView>(Resource.Id.qtyTextView);
					qtyTextView.Text = "Qty: " + item.Qty.ToString();
					var uomTextView = view.FindViewById<TextView>(Resource.Id.uomTextView);
					uomTextView.Text = item.UoM != null ? "UoM: " + item.UoM.Name : "";
					var batchLotView = view.FindViewById<TextView>(Resource.Id.batchLotView);
					batchLotView.Text = item.ParameterValuesToString();

					return view;
				}
			}
		}
	}
}
