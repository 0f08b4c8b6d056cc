/*
 * Lists cycle count tasks that need no site counting and have details only at warehouse sites, and
 * lets the user record a zero count for them. Data is downloaded on a worker thread into lines.
 * Typing in the search box only filters that cached list in memory by task number, product name or
 * parameters, with no new download. Each row offers either a zero count or a site picker, or an
 * undo of the recorded count once it is ready to finalize. The Add button zeroes every task in one
 * server call. Every change reloads the data and re-renders the list. Done returns Ok to the
 * caller; Back returns Canceled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using DrameTia;
using BelnoLix.Adapters;
using BelnoLix.Utils;

namespace BelnoLix
{
	[Activity(Label = "Cycle Count", MainLauncher = false, Exported = true, ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = Android.Content.PM.LaunchMode.SingleTop, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.ScreenSize | global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.Locale)]
	[IntentFilter(new[] { "elmetro.CycleCountOutOfStock" }, Categories = new[] { "android.intent.category.DEFAULT" })]
	public class CycleCountOutOfStockActivity : ElmetroScanActivityEx
	{
		Button refreshButton;
		Button doneButton;
		Button addButton;
		ListView listView;
		// Starts empty so RefreshUI can bind an empty list before the first download finishes.
		List<CycleCountTask> lines = new List<CycleCountTask>();

		SearchView searchView;
		Button searchByBtn;
		int searchBy;
		List<string> searchByOptions = new List<string>() { "Task Number", "Product", "Inventory Parameter" };
		// Always stored lowercased, so the filters can compare with Contains against lowercased
		// fields.
		string searchCriteria = "";

		// Zero means no row has been acted on yet, so no scroll position is restored.
		int selectedTaskId;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			InitializeActivity();
			// Data is downloaded once here and then only on Refresh or after an action; resuming
			// the screen does not reload it.
			Refresh();
		}

		private void InitializeActivity()
		{
			SetContentView(Resource.Layout.cycle_count_out_of_stock_activity);
			RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
			refreshButton = FindViewById<Button>(Resource.Id.refreshButton);
			doneButton = FindViewById<Button>(Resource.Id.doneButton);
			listView = FindViewById<ListView>(Resource.Id.listView1);
			addButton = FindViewById<Button>(Resource.Id.addBtn);
			addButton.Click += AddButton_Click;
			searchView = FindViewById<SearchView>(Resource.Id.searchView);
			// The hint shows the active search mode, starting at index 0, and is updated when the
			// mode changes.
			searchView.SetQueryHint("Task Number");
			searchView.SetIconifiedByDefault(true);
			searchView.QueryTextChange += SearchBar_QueryTextChange;
			searchByBtn = FindViewById<Button>(Resource.Id.searchByBtn);
			searchByBtn.Click += SearchByBtn_Click;
			refreshButton.Click += RefreshButton_Click;
			doneButton.Click += DoneButton_Click;
		}

		void SearchByBtn_Click(object sender, EventArgs e)
		{
			AlertDialog.Builder builder = new AlertDialog.Builder(this);
			builder.SetTitle("Search By");

			int selected = searchBy;

			builder.SetSingleChoiceItems(searchByOptions.ToArray(), selected, (a, b) =>
			{
				selected = b.Which;
			});

			builder.SetCancelable(false);

			// The mode is committed only on OK. The list is re-filtered only when text exists,
			// because an empty search shows every line in any mode.
			builder.SetPositiveButton(GetString(Resource.String.ok), (s, b) =>
			{
				searchBy = selected;
				searchView.SetQueryHint(searchByOptions[searchBy]);
				if (!string.IsNullOrEmpty(searchCriteria))
				{
					RefreshUI();
				}
			});

			builder.SetNegativeButton(GetString(Resource.String.cancel), (s, b) =>
			{
				return;
			});

			AlertDialog alertDialog = builder.Create();
			alertDialog.Show();
		}

		void SearchBar_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
		{
			// Each keystroke re-filters the cached lines; clearing the text brings back the full
			// list.
			searchCriteria = e.NewText.ToLowerInvariant();
			RefreshUI();
		}

		void AddButton_Click(object sender, EventArgs e)
		{
			// The parameterless overload zeroes all lines in one server call, unlike the per-row
			// overload used from the row menu.
			SetToZero();
		}

		void DoneButton_Click(object sender, EventArgs e)
		{
			Intent returnIntent = new Intent();
			SetResult(Result.Ok, returnIntent);
			Finish();
		}

		public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
			{
				Intent returnIntent = new Intent();
				SetResult(Result.Canceled, returnIntent);
				Finish();
			}

			// Returning true consumes every key; only Back finishes, with a Canceled result.
			return true;
		}

		void RefreshButton_Click(object sender, EventArgs e)
		{
			Refresh();
		}

		void Refresh()
		{
			var progressDialog = ProgressDialog.Show(this, "", "Loading", true);
			ThreadPool.QueueUserWorkItem(o =>
			{
				WarehouseException exception = null;
				try
				{
					RefreshData();
				}
				catch (WarehouseException ex)
				{
					Logger.CreateLog(ex);

					exception = ex;
				}
				finally
				{
					RunOnUiThread(() =>
					{
						progressDialog.Dismiss();

						if (exception != null)
						{
							this.DisplayDialog(ApplicationContext.GetString(Resource.String.scanned_promt_title), exception.Message, GetString(Resource.String.ok), (a, b) =>
							{
								RefreshUI();
							});
							return;
						}

						RefreshUI();
					});
				}
			});
		}

		private void RefreshData()
		{
			// The download fills CycleCountTask.List, and lines is rebuilt from it.
			DataAccessEx.GetCycleCountTasksNewForOutOfStocks();

			// A task is kept when it has no sites to count and no detail at a non-warehouse site.
			// A task with no details passes, because Any is false on an empty list; one detail at
			// any other site type drops the whole task.
			lines = CycleCountTask.List.Where(x => x.SitesToCount.Count == 0 && !x.Details.Any(y=>y.Site.SiteType != SiteType.Warehouse)).ToList();
		}

		public void RefreshUI()
		{
			// Filtering always starts from the full downloaded list, so each new search text
			// replaces the last filter rather than narrowing it.
			var current = lines;

			if(!string.IsNullOrEmpty(searchCriteria))
			{
				if (searchBy == 0)
				{
					current = current.Where(x => x.RefNumber.ToLower().Contains(searchCriteria)).ToList();
				}
				else if (searchBy == 1)
				{
					current = current.Where(x => x.Product.Name.ToLower().Contains(searchCriteria)).ToList();
				}
				else
				{
					// Any mode other than 0 or 1 searches the parameter string.
					current = current.Where(x => x.ParametersSt.ToLower().Contains(searchCriteria)).ToList();
				}
			}

			listView.Adapter = new LinesAdapter(this, current);

			SetViewToLastSelected();
		}

		private void SetViewToLastSelected()
		{
			if (selectedTaskId != 0)
			{
				// The index is looked up in the full lines list, not the filtered list bound to
				// the adapter.
				var index = lines.FindIndex(x => x.TaskDetailId == selectedTaskId);
				if (index != -1)
				{
					listView.SetSelection(index);
					(listView.Adapter as LinesAdapter).NotifyDataSetChanged();
				}
			}
		}

		private void SetToZero()
		{
            var progressDialog = ProgressDialog.Show(this, "", "Loading", true);
            ThreadPool.QueueUserWorkItem(o =>
            {
                bool error = false;
                try
                {
                    // The server call runs first and the reload follows, so the re-rendered list
                    // shows the zeroed state. Any failure skips both and shows a generic error.
                    DataAccessEx.SetToZeroCycleCounts();
                    RefreshData();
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
                            this.DisplayDialog(ApplicationContext.GetString(Resource.String.error), "Error adding the zero counted lines");
                            return;
                        }

                        RefreshUI();
                    });
                }
            });
        }

		// Records a zero count for one task without a site, then reloads so the row reflects the
		// server's state.
		private void SetToZero(CycleCountTask item)
		{
            var progressDialog = ProgressDialog.Show(this, "", "Loading", true);
            ThreadPool.QueueUserWorkItem(o =>
            {
				WarehouseException exception = null;
                try
                {
					// Create a new CountedLine and add it
					CountedLine countedLine = new CountedLine
					{
						Product = item.Product,
						Site = null,
						UoM = item.Product.UoMFamily.FirstOrDefault(x=>x.IsBase),
						CountedQty = 0,
						CountedDate = DateTime.Now
					};

					// The line is attached to the task before sending, so Count receives the task
					// together with its new detail.
					item.Details.Add(countedLine);

					DataAccessEx.Count(item, countedLine);

					// Reloading replaces lines, so the locally modified task object is discarded
					// after the call.
					RefreshData();
                }
                catch (WarehouseException ex)
                {
                    Logger.CreateLog(ex);

					exception = ex;
                }
                finally
                {
                    RunOnUiThread(() =>
                    {
                        progressDialog.Dismiss();

						if(exception != null)
						{
							this.DisplayDialog(ApplicationContext.GetString(Resource.String.scanned_promt_title), exception.Message, ApplicationContext.GetString(Resource.String.ok), (a,b)=>
							{
                                RefreshUI();
                            });
							return;
                        }

                        RefreshUI();
                    });
                }
            });
        }

        private void UndoCount(CycleCountTask line)
        {
            var progressDialog = ProgressDialog.Show(this, "", "Loading", true);
            ThreadPool.QueueUserWorkItem(o =>
            {
                bool error = false;
                try
                {
                    // Deletes the first detail, which expects the task to hold at least one; this
                    // is the case when the row offered Undo.
                    DataAccessEx.DeleteCountedDetail(line.Details[0]);

                    RefreshData();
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
                            this.DisplayDialog(ApplicationContext.GetString(Resource.String.error), "Error counting item");
                            return;
                        }

                        RefreshUI();
                    });
                }
            });
        }

        class LinesAdapter : BaseAdapter
		{
			CycleCountOutOfStockActivity activity;
			List<CycleCountTask> list;

			public LinesAdapter(CycleCountOutOfStockActivity context, List<CycleCountTask> list)
			{
				this.activity = context;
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

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				var newView = convertView == null;

				View view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.cycle_count_out_of_stock_row, parent, false);

				var line = list[position];

				TextView productTextView = view.FindViewById<TextView>(Resource.Id.productNameTextView);
				TextView parametersTextView = view.FindViewById<TextView>(Resource.Id.descrTextView);
				TextView refTextView = view.FindViewById<TextView>(Resource.Id.clientTextView);
				TextView lockedTextView = view.FindViewById<TextView>(Resource.Id.lockedTextView);
				Button addBtn = view.FindViewById<Button>(Resource.Id.addBtn);
				NonScrollListView historyListView = view.FindViewById<NonScrollListView>(Resource.Id.historyListView);

				productTextView.Text = line.Product.Name;
				// Colons become "= " and pipes become line breaks; for example "Lot:A1|Color:Red"
				// shows as "Lot= A1" and "Color= Red" on two lines.
				parametersTextView.Text = line.ParametersSt.Replace('|', '\n').Replace(":", "= ");
				refTextView.Text = "Task: " + line.RefNumber;
				historyListView.Visibility = ViewStates.Gone;

				// The button's Tag is reset on every call, so a recycled row's button always
				// refers to the task it currently shows.
				addBtn.Tag = line;

				// A task ready to finalize shows the locked label and a "0" button with the plain
				// style. Otherwise the button reads "Actions" with the green style.
				if (line.ReadyToFinalize)
				{
					lockedTextView.Visibility = ViewStates.Visible;
					addBtn.Text = "0";
					addBtn.SetBackgroundResource(Resource.Drawable.rounded_btn);
				}
				else
                {
					lockedTextView.Visibility = ViewStates.Gone;
					addBtn.Text = "Actions";
					addBtn.SetBackgroundResource(Resource.Drawable.roundedgreen_btn);
				}

				// Invisible, not Gone, keeps the row layout the same for allocated products, which
				// get no action button.
				addBtn.Visibility = line.Product.ItemType == ProductType.Allocated ? ViewStates.Invisible : ViewStates.Visible;

				if (newView)
				{
					// The handler is attached only on first inflation; attaching it on reuse would
					// open several dialogs per tap.
					addBtn.Click += AddButton_Click;
				}

				return view;
			}
			
			void AddButton_Click(object sender, EventArgs e)
			{
				var button = sender as Button;

				var line = button.Tag as CycleCountTask;

				// Stored before the dialog opens, so the list rendered after the chosen action can
				// try to scroll back to this task.
				activity.selectedTaskId = line.TaskId;

                List<string> options = new List<string>() { "Set To 0", "Select Location" };

                if (line.ReadyToFinalize)
                {
                    // A ready task offers only Undo, so index 0 means "Set To 0" or "Undo"
                    // depending on ReadyToFinalize.
                    options = new List<string>() { "Undo" };
                }

                AlertDialog.Builder builder = new AlertDialog.Builder(activity);
                builder.SetTitle("Actions");

                builder.SetItems(options.ToArray(), (s1, e1) =>
                {
                    // -1 is not a row index, so it is ignored rather than treated as a menu
                    // choice.
                    if (e1.Which == -1)
                    {
                        return;
                    }

                    if (e1.Which == 0)
                    {
                        if (line.ReadyToFinalize)
                        {
                            activity.UndoCount(line);
                            return;
                        }

                        activity.SetToZero(line);
                        return;
                    }

					// Any remaining choice is "Select Location", which opens the site list for
					// this task detail and finishes this screen without setting a result.
					Intent newIntent = new Intent(activity, typeof(CycleCountSitesListActivity));
					newIntent.PutExtra("MasterDetId", line.TaskDetailId);
					activity.StartActivity(newIntent);
					activity.Finish();
				});

				builder.SetNegativeButton(activity.GetString(Resource.String.cancel), (s, b) =>
				{
					return;
				});

				builder.SetCancelable(false);

				AlertDialog alertDialog = builder.Create();
				alertDialog.Show();
			}
		}
	}
}
