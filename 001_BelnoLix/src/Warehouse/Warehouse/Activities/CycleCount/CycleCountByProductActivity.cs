/*
 * Shows one product's cycle count task as a list of locations, each holding its counted lines, and
 * sends the user to count a site. OnCreate reads the task detail id and product id from the
 * intent. RefreshButton then fetches the product's tasks on a thread-pool thread, looks the master
 * task up again, and has RefreshData group the inventory and details into lines. The UI thread
 * then fills the labels and binds LinesAdapter, which nests one DetailsAdapter per location. A
 * Count tap or a scanned bin opens CycleCountAddActivity for that site and finishes this activity.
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
using BelnoLix.Activities;
using Java.Interop;
using DrameTia;

namespace BelnoLix
{
	/// <summary>
	/// Reachable explicitly or through the custom action in the intent filter; orientation and
	/// keyboard changes are declared as handled, so they do not recreate the activity.
	/// </summary>
	[Activity(Label = "Cycle Count Product", ScreenOrientation = Android.Content.PM.ScreenOrientation.Landscape,
		  MainLauncher = false, Exported = true, LaunchMode = Android.Content.PM.LaunchMode.SingleTop, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden)]
	[IntentFilter(new[] { "elmetro.CycleCountProduct" }, Categories = new[] { Intent.CategoryDefault })]
	public class CycleCountByProductActivity : PagingActivity
	{
		Button refreshButton, doneButton, addButton;
		TextView locationTV, parametersTV, taskTV;
		CycleCountTask master;
		int masterId;
		int productId;
		List<Line> lines = new List<Line>();
		// Site id of the location whose Count was last tapped; 0 means none, and
		// SetViewToLastSelected then does nothing.
		int lastSelectedLocation;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			InitializeActivity();

			// Falls back to 0 when the extra is absent; master may be null here and is looked up
			// again after each fetch.
			masterId = Intent.GetIntExtra("MasterDetId", 0);
			master = CycleCountTask.List.FirstOrDefault(x => x.TaskDetailId == masterId);
			
			productId = Intent.GetIntExtra("ProdIdIntent", 0);

			RefreshButton();
		}

		protected override void InitializeActivity()
		{
			SetContentView(Resource.Layout.CycleCountByProductActivity);

			RequestedOrientation = Android.Content.PM.ScreenOrientation.Landscape;

			// Runs after SetContentView so the layout is inflated before the base setup and the
			// FindViewById calls below.
			base.InitializeActivity();

			refreshButton = FindViewById<Button>(Resource.Id.refreshButton);
			doneButton = FindViewById<Button>(Resource.Id.doneButton);
			locationTV = FindViewById<TextView>(Resource.Id.locationTV);
			parametersTV = FindViewById<TextView>(Resource.Id.parametersTV);
			taskTV = FindViewById<TextView>(Resource.Id.taskTV);
			addButton = FindViewById<Button>(Resource.Id.addButton);

			addButton.Click += AddButton_Click;

			refreshButton.Click += RefreshButton_Click;
			doneButton.Click += DoneButton_Click;
		}

		// Opens the sites list for the same task with the returnToProduct flag and closes this
		// screen.
		void AddButton_Click(object sender, EventArgs e)
		{
			Intent intent = new Intent(this, typeof(CycleCountSitesListActivity));
			intent.PutExtra("MasterDetId", masterId);
			intent.PutExtra("returnToProduct", 1);
			StartActivity(intent);
			Finish();
		}

		private void DoneButton_Click(object sender, EventArgs e)
		{
			var intent = new Intent();
			SetResult(Result.Ok, intent);

			Finish();
		}

		// Back closes with a Canceled result, while Done returns Ok; returning true for every key
		// consumes all keys, including ones other than Back.
		public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
			{
				var intent = new Intent();
				SetResult(Result.Canceled, intent);

				Finish();
			}

			return true;
		}

		private void RefreshButton_Click(object sender, EventArgs e)
		{
			RefreshButton();
		}

		// Everything up to the catch runs off the UI thread, so only data is touched there; views
		// change only inside RunOnUiThread.
		protected override void RefreshButton(Action action = null)
		{
			pagesLayout.Visibility = ViewStates.Invisible;
			ProgressDialog progress = ProgressDialog.Show(this, "", "Loading", true);

			ThreadPool.QueueUserWorkItem(o =>
			{
				bool error = false;

				try
				{
					// Uses the paging fields qtyToShow, index and searchCriteria with "Location"
					// ordering; the next line reads CycleCountTask.List again to pick up the
					// fetched task.
					DataAccessEx.GetCycleCountTasksNewForProduct(productId, qtyToShow, index, searchCriteria, "Location");
					
					master = CycleCountTask.List.FirstOrDefault(x => x.TaskDetailId == masterId);

					// check result
					if (master != null)
					{
						// Lines are rebuilt only when the task was found; otherwise the UI step
						// reports the failure.
						RefreshData();
					}
				}
				catch (Exception err)
				{
					// Exceptions are logged and flagged, and finally still marshals to the UI
					// thread, so the progress dialog is dismissed on every path.
					Logger.CreateLog(err);
					error = true;
				}
				finally
				{
					RunOnUiThread(
						() =>
						{
							progress.Dismiss();

							if (error)
							{
								this.DisplayDialog(GetString(Resource.String.alert), "Error updating data");
								return;
							}

							// With no task for this detail id, the dialog's OK closes the screen
							// with a Canceled result.
							if (master == null)
							{
								this.DisplayDialog(GetString(Resource.String.alert), "Error downloading Cycle Count for item", GetString(Resource.String.ok), (a, b) =>
								{
									var intent = new Intent();
									SetResult(Result.Canceled, intent);
									Finish();
								});

								return;
							}


							locationTV.Text = master.Product.Name;
							// Turns "Color=Red|Size=L" into "Color: Red" and "Size: L" on two
							// lines.
							parametersTV.Text = master.ParametersSt.Replace('|', '\n').Replace("=", ": ");
							taskTV.Text = "Task: " + master.RefNumber;
							RefreshUI();
						});
				}
			});
		}

		// Builds one Line per site from the product's inventory plus the task's existing details,
		// then sorts them.
		void RefreshData()
		{
			//create lines grouped by location
			lines = new List<Line>();

			//get the locations we need to go over and start populating lines
			var inventory = DataAccessEx.GetInventoryForProduct(master.Product.Id);
			var list = inventory.Where(x => x.ProductId == master.Product.Id).ToList();
			// Removing a non-matching row and stepping i back keeps the next row, which shifts
			// into slot i, from being skipped; sites not used for cycle count are skipped without
			// removal.
			for (int i = 0; i < list.Count; i++)
			{
				var inv = list[i];
				if (!inv.Site.UsedForCycleCount)
					continue;
				//check if there are parameter values for the inventory we are checking
				bool match = true;
				// Every task parameter must exist on the row, matched case-insensitively by name,
				// with an exactly equal value; a task with no parameters matches every row.
				foreach (var pp in master.Parameters)
				{
					var value = inv.ParameterValues.FirstOrDefault(x => x.Parameter.Name.ToLower() == pp.Key.ToLower());
					if (value == null || value.Value != pp.Value)
					{
						list.RemoveAt(i);
						i--;
						match = false;
						break;
					}
				}

				if (match)
				{
					//look for the location in the lines
					var line = lines.FirstOrDefault(x => x.Location.Id == inv.Site.Id);
					// ToList makes a separate list per line, so a detail added later must go into
					// both master.Details and line.Details.
					if (line == null)
					{
						//create a new line
						line = new Line()
						{
							Location = inv.Site,
							Details = master.Details.Where(x => x.Site.Id == inv.Siteid).ToList()
						};

						lines.Add(line);
					}

					// Allocated products need one detail per site, QR id and Soli; a missing one
					// is created with the inventory qty as expected, 0 counted, the base UoM and a
					// fresh GUID.
					if(master.Product.ItemType == ProductType.Allocated)
					{
						var actualDetail = master.Details.FirstOrDefault(x=>x.Site.Id == inv.Siteid && x.QrUniqueId == inv.QRUniqueId && x.Soli == inv.Soli);
						if(actualDetail == null)
						{
							actualDetail = new CountedLine()
							{
								UniqueId = Guid.NewGuid().ToString(),
								Product = master.Product,
								Site = inv.Site,
								UoM = master.Product.UoMFamily.FirstOrDefault(x=>x.IsBase), 
								QrUniqueId = inv.QRUniqueId,
								Parameters = inv.ParameterValues,
								ExpectedQty = inv.Qty,
								CountedQty = 0,
								Extrafields = "",
								Soli = inv.Soli,
								SalesOrder = inv.SalesOrder
							};
							master.Details.Add(actualDetail);
							line.Details.Add(actualDetail);
						}
					}
				}
			}

			//add any counted lines that are not in any location
			foreach (var item in master.Details)
			{
				//look for the location in the lines
				var line = lines.FirstOrDefault(x => x.Location.Id == item.Site.Id);
				// Details at sites that produced no line (no matching inventory or skipped) still
				// get a line of their own, so no counted entry is hidden.
				if (line == null)
				{
					//create a new line
					line = new Line()
					{
						Location = item.Site,
						Details = master.Details.Where(x => x.Site.Id == item.Site.Id).ToList()
					};

					lines.Add(line);
				}
			}

			// Fewest details first, then picking order; a site with 0 details lists before one
			// with 2.
			lines = lines.OrderBy(x => x.Details.Count).ThenBy(y => y.Location.PickingOrder).ToList();
		}

		public void RefreshUI()
		{
			locationTV.Text = master.Product.Name;
			parametersTV.Text = master.ParametersSt.Replace('|', '\n').Replace("=", ": ");

			// A new adapter is made on each refresh, since LinesAdapter builds its detail adapters
			// once in its constructor.
			var adapter = new LinesAdapter(this, lines);
			listView.Adapter = adapter;

			SetViewToLastSelected();
		}

		void SetViewToLastSelected()
		{
			// If the remembered location is no longer in the list, FindIndex gives -1 and nothing
			// scrolls.
			if (lastSelectedLocation != 0)
			{
				int index = lines.FindIndex(x => x.Location.Id == lastSelectedLocation);
				if (index != -1)
				{
					listView.SetSelection(index);
					(listView.Adapter as LinesAdapter).NotifyDataSetChanged();
				}
			}
		}

		// The scanner is marked working first and released on every exit path, the exception path
		// included; only a bin barcode for an existing, countable site proceeds.
		public override void OnDecodeDataQR(object sender, EventArgs e)
		{
			RunOnUiThread(() =>
			{
				Logger.CreateLog("NewItemReceiptActivity OnDecodeData");
				SetScannerWorking();

				try
				{
					var decoder = sender as BarcodeDecoder;

					if (!decoder.IsValid)
					{
						this.DisplayDialog(GetString(Resource.String.error), "The scanned barcode is not in the correct format");
						ReleaseScanner();
						return;
					}

					if (decoder.IsBin)
					{
						var site = SiteEx.FindScannedSite(decoder);
						if (site == null)
						{
							this.DisplayDialog(GetString(Resource.String.error), "Scanned site not found");
							ReleaseScanner();
							return;
						}

						if (!site.UsedForCycleCount)
						{
							this.DisplayDialog(GetString(Resource.String.error), "Scanned site is not able to be counted");
							ReleaseScanner();
							return;
						}

						// Unlike the row buttons, this intent carries no returnToProduct extra.
						Intent intent = new Intent(this, typeof(CycleCountAddActivity));
						intent.PutExtra("SiteIdIntent", site.Id);
						intent.PutExtra("MasterDetId", master.TaskDetailId);
						StartActivity(intent);
						ReleaseScanner();
						Finish();
						return;
					}

					this.DisplayDialog(GetString(Resource.String.error), "Please scan the location barcode");
					ReleaseScanner();
				}
				catch (Exception ex)
				{
					ex.ManageException();
					ReleaseScanner();
				}
			});
		}

		// Derives from Java.Lang.Object so it can be returned by GetItem and stored in a view's
		// Tag.
		class Line : Java.Lang.Object
		{
			public SiteEx Location { get; set; }
			public List<CountedLine> Details { get; set; } = new List<CountedLine>();
		}

		class LinesAdapter : BaseAdapter
		{
			CycleCountByProductActivity activity;
			List<Line> list;
			/// <summary>
			/// Index-aligned with list: adapters[i] shows list[i].Details.
			/// </summary>
			List<DetailsAdapter> adapters = new List<DetailsAdapter>();

			public LinesAdapter(CycleCountByProductActivity context, List<Line> list)
			{
				activity = context;
				this.list = list;
				adapters = new List<DetailsAdapter>();

				foreach (var item in list)
				{
					adapters.Add(new DetailsAdapter(activity, item.Details));
				}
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
				// The click handler is attached only to newly inflated views; recycled views keep
				// it, and the Tag is reset on each bind so the handler sees the current line.
				bool isNew = convertView == null;

				var view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.CycleCountByProductLine, parent, false);

				var line = list[position];

				var nameTV = view.FindViewById<TextView>(Resource.Id.nameTV);
				var paramsTV = view.FindViewById<TextView>(Resource.Id.parametersTV);
				var taskTV = view.FindViewById<TextView>(Resource.Id.taskTV);
				var addButton = view.FindViewById<Button>(Resource.Id.addButton);
				var listView = view.FindViewById<NonScrollListView>(Resource.Id.listView);

				nameTV.Text = line.Location.Name;
				paramsTV.Text = "";
				taskTV.Visibility = ViewStates.Gone;

				listView.Adapter = adapters[position];

				addButton.Tag = line;
				addButton.Text = "Count";
				addButton.Visibility = ViewStates.Visible;

				if (!string.IsNullOrEmpty(line.Location.Color))
				{
					// Color holds a signed ARGB integer as decimal text; "-16776961" is
					// 0xFF0000FF, opaque blue, and non-numeric text makes Convert throw.
					nameTV.SetTextColor(new Android.Graphics.Color(Convert.ToInt32(line.Location.Color)));
				}
				else
				{
					nameTV.SetTextColor(Android.Graphics.Color.Black);
				}

				if(isNew)
					addButton.Click += AddButton_Click;

				return view;

			}

			/// <summary>
			/// Remembers the location and opens the add screen for the whole site, without a detail
			/// id.
			/// </summary>
			void AddButton_Click(object sender, EventArgs e)
			{
				var line = (sender as Button).Tag as Line;

				activity.lastSelectedLocation = line.Location.Id;

				Intent intent = new Intent(activity, typeof(CycleCountAddActivity));
				intent.PutExtra("SiteIdIntent", line.Location.Id);
				intent.PutExtra("MasterDetId", activity.master.TaskDetailId);
				intent.PutExtra("returnToProduct", 1);
				activity.StartActivity(intent);
				activity.Finish();
			}
		}

		class DetailsAdapter : BaseAdapter
		{
			CycleCountByProductActivity activity;
			List<CountedLine> details;

			/// <summary>
			/// Sorts into a new list: counted but not finalized first (1), uncounted next (2),
			/// finalized last (3); OrderBy keeps the original order within each group.
			/// </summary>
			public DetailsAdapter(CycleCountByProductActivity context, List<CountedLine> details)
			{
				activity = context;
				//sort details to match the order on the ui
				this.details = details.OrderBy(x => x.Finalized ? 3 : (x.CountedDate != DateTime.MinValue ? 1 : 2)).ToList();
			}

			public override int Count => details.Count;

			public override Java.Lang.Object GetItem(int position)
			{
				return details[position];
			}

			public override long GetItemId(int position)
			{
				return position;
			}

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				bool isNew = convertView == null;

				var view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.CycleCountByProductLogLine, parent, false);

				var detail = details[position];

				TextView reservedTV = view.FindViewById<TextView>(Resource.Id.reservedTV);
				TextView parametersTV = view.FindViewById<TextView>(Resource.Id.parametersTV);
				Button countedButton = view.FindViewById<Button>(Resource.Id.countedButton);
				TextView recountedTV = view.FindViewById<TextView>(Resource.Id.recountedTV);
				TextView recountedTV2 = view.FindViewById<TextView>(Resource.Id.textView3);

				// A positive Soli marks the detail as tied to a sales order line, which is shown
				// as reserved.
				reservedTV.Visibility = detail.Soli > 0 ? ViewStates.Visible : ViewStates.Gone;
				reservedTV.Text = "Reserved";
				parametersTV.Text = detail.ParameterValueToString();

				// DateTime.MinValue marks a detail not yet counted: the button invites a count and
				// the status labels are hidden.
				if (detail.CountedDate == DateTime.MinValue)
				{
					recountedTV2.Visibility = ViewStates.Gone;
					recountedTV.Visibility = ViewStates.Invisible;

					countedButton.Text = "Count"; 
					countedButton.SetBackgroundResource(Resource.Drawable.orange_btn_selector);
				}
				else
				{
					recountedTV2.Visibility = ViewStates.Visible;
					recountedTV.Visibility = ViewStates.Visible;

					countedButton.Text = detail.CountedQty.ToString();
					countedButton.SetBackgroundResource(Resource.Drawable.yellow_btn_selector);
				}

				// The status text applies only when visible, that is, after a count; finalized
				// details read COUNTED, others RECOUNT.
				if (!detail.Finalized)
				{
					recountedTV2.Text = "RECOUNT";
					
					recountedTV2.SetTextColor(activity.Resources.GetColor(Resource.Color.blue));
				}
				else
				{
					recountedTV2.Text = "COUNTED";
					recountedTV2.SetTextColor(activity.Resources.GetColor(Resource.Color.green));
				}

				countedButton.Tag = detail;

				if(isNew)
					countedButton.Click += CountButton_Click;

				return view;
			}

			/// <summary>
			/// Unlike the location button, this passes the detail's UniqueId so the add screen
			/// opens that specific counted line.
			/// </summary>
			void CountButton_Click(object sender, EventArgs e)
			{
				var detail = (sender as Button).Tag as CountedLine;

				activity.lastSelectedLocation = detail.Site.Id;

				Intent intent = new Intent(activity, typeof(CycleCountAddActivity));
				intent.PutExtra("SiteIdIntent", detail.Site.Id);
				intent.PutExtra("MasterDetId", activity.master.TaskDetailId);
				intent.PutExtra("DetailId", detail.UniqueId);
				intent.PutExtra("returnToProduct", 1);
				activity.StartActivity(intent);
				activity.Finish();
			}
		}
	}

}
