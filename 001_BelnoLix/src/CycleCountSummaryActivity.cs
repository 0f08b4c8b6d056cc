/*
 * Lists the cycle-count tasks that are ready to finalize, each with its per-location counted
 * quantities and a COUNTED or RECOUNT state. Finalize sends the ids of every task that needs no
 * recount. Data loads and the finalize call both run on a thread-pool thread behind a progress
 * dialog, and the results are applied on the UI thread. Both a successful finalize and Back clear
 * the saved activity states down to CycleCountActivity and return to it with ClearTop. Each row
 * holds a nested list fed by its own DetailsAdapter. Tapping a location in that nested list opens
 * the by-product count for the row's task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using DrameTia;

namespace BelnoLix
{
	[Activity(Label= "Cycle Count Summary",  MainLauncher= false, LaunchMode= Android.Content.PM.LaunchMode.SingleTop, ConfigurationChanges= Android.Content.PM.ConfigChanges.ScreenSize|Android.Content.PM.ConfigChanges.Orientation|Android.Content.PM.ConfigChanges.Locale,  ScreenOrientation= Android.Content.PM.ScreenOrientation.Portrait, Exported= true)]
	[IntentFilter(new[] { "elmetro.CycleCountSummary" },Categories=new[] { "android.intent.category.DEFAULT"})]
	public class CycleCountSummaryActivity  : ElmetroScanActivityEx 
	{
		Button refreshButton;
		Button finalizeButton;
		ListView listView;
		// Replaced by each successful load. After a failed load it keeps the previous result,
		// which Finalize then still acts on.
		List<CycleCountToFinalize> lines = new List<CycleCountToFinalize>();

		protected override void OnCreate (Android.OS.Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			InitializeActivity();
			Intent.Dispose();
		}

		void InitializeActivity()
		{
			SetContentView(Resource.Layout.cycleCountSummaryActivity);
			RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

			refreshButton = FindViewById<Button>(Resource.Id.refreshButton);
			finalizeButton = FindViewById<Button>(Resource.Id.finalizeButton);
			listView = FindViewById<ListView>(Resource.Id.listView);

			refreshButton.Click += RefreshButton_Click;
			finalizeButton.Click += FinalizeButton_Click;
		}


		protected override void OnResume()
		{
			base.OnResume();

			// After logout the screen neither records its state nor loads data.
			if (loguedOut)
				return;

			try
			{
				// Records this activity type in the saved activity states once, so GoBack can
				// later clear states down to CycleCountActivity. A failure here is only logged and
				// the data still loads.
				var activityState = ActivityState.GetState(GetType().FullName);

				if (activityState == null)
				{
					activityState = new ActivityState();
					activityState.ActivityType = GetType().FullName;
					ActivityState.AddState(activityState);
				}
			}
			catch (Exception exc)
			{
				Logger.CreateLog(exc);
			}

			Refresh();
		}

		void RefreshButton_Click(object sender, EventArgs e)
		{
			Refresh();
		}

		#region Data

		void Refresh()
		{
			// Cancelable progress dialog; it is dismissed on the UI thread once the background
			// load finishes, whether it succeeded or not.
			ProgressDialog progress = ProgressDialog.Show(this, "", "Loading", true);

			ThreadPool.QueueUserWorkItem(state =>
			{
				var error = false;

				try
				{
					// Runs off the UI thread; the list is rebuilt only inside the RunOnUiThread
					// callback below.
					lines = DataAccessEx.GetCycleCountTasksReadyToFinalize();
				}
				catch (Exception exc)
				{
					Logger.CreateLog(exc);
					error = true;
				}
				finally
				{
					RunOnUiThread(() =>
					{
						progress.Dismiss();

						if (error)
							this.DisplayDialog(GetString(Resource.String.alert), "Error updating data");
						else
						{
							RefreshUI();
						}
					});
				}
			});
		}

		void RefreshUI()
		{
			// Rows are shown ordered by RefNumber, while `lines` keeps the order the load
			// returned.
			listView.Adapter = new LinesAdapter(this, lines.OrderBy(x => x.RefNumber).ToList());
		}

		void FinalizeButton_Click(object sender, EventArgs e)
		{
			var toFinalize = new List<CycleCountToFinalize>();

			foreach (var task in lines)
			{
				// A task is finalized only if none of its lines is marked Recount, so with three
				// tasks where one needs a recount, the other two are sent.
				if (!task.Lines.Any(x => x.Recount))
					toFinalize.Add(task);
			}

			// The message appears only when every task needs a recount. Otherwise the tasks
			// needing a recount are skipped without notice.
			if (toFinalize.Count == 0)
			{
				this.DisplayDialog(GetString(Resource.String.emptydatatitle), "You have some locations that need to be recounted. Please recount them before finalize.");
				return;
			}

			ContinueToFinalize(toFinalize);

		}

		void ContinueToFinalize(List<CycleCountToFinalize> toFinalize)
		{
			ProgressDialog progress = ProgressDialog.Show(this, "", "Loading", true);

			ThreadPool.QueueUserWorkItem(state =>
			{
				WarehouseException error = null;

				try
				{
					// Task DetailIds 4 and 9 are sent as "4,9".
					var idList = string.Join(',', toFinalize.Select(x => x.DetailId));
					DataAccessEx.FinalizeCycleCounts(idList);
					
				}
				catch(WarehouseException exc)
				{
					Logger.CreateLog(exc);
					error = exc;
				}
				finally
				{
					RunOnUiThread(() =>
					{
						progress.Dismiss();

						if(error != null)
						{
							this.DisplayDialog(GetString(Resource.String.error), error.Message, GetString(Resource.String.ok), (senderAlert, args) =>
							{
								Refresh();
							});
						}
						else
						{
							var activityType = typeof(CycleCountActivity);

							// On success the saved states above CycleCountActivity are removed
							// before returning to it, as GoBack does.
							ActivityState.RemoveStatesUntilGetType(typeof(CycleCountActivity).FullName);

							var intent = new Android.Content.Intent(this, activityType);
							intent.AddFlags(ActivityFlags.ClearTop);
							this.StartActivity(intent);

						}
					});
				}
			});
		}

		#endregion

		// Back goes to CycleCountActivity instead of the previous screen; every key is reported as
		// handled.
		public override bool OnKeyDown (Android.Views.Keycode keyCode, Android.Views.KeyEvent e)
		{
			if (keyCode == Keycode.Back)
			{
				GoBack();
			}
			return true;
		}

		void GoBack()
		{
			var activityType = typeof(CycleCountActivity);

			ActivityState.RemoveStatesUntilGetType(activityType.FullName);

			var intent = new Android.Content.Intent(this, activityType);
			intent.AddFlags(ActivityFlags.ClearTop);
			this.StartActivity(intent);
		}

		class LinesAdapter : BaseAdapter
		{
			CycleCountSummaryActivity activity;
			List<CycleCountToFinalize> list;
			/// <summary>
			/// One DetailsAdapter per task is built up front and matched by position, so a recycled
			/// row gets the nested adapter of the task it now shows.
			/// </summary>
			List<DetailsAdapter> adapters = new List<DetailsAdapter>();

			public LinesAdapter(CycleCountSummaryActivity context, List<CycleCountToFinalize> list)
			{
				this.activity = context;
				this.list = list;
				this.adapters = new List<DetailsAdapter>();
				foreach (var key in list)
					adapters.Add(new DetailsAdapter(activity, key));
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
				var create = convertView == null;
				var view = convertView != null ? convertView : activity.LayoutInflater.Inflate(Resource.Layout.cyclecountsummary_listitem, parent, false);

				var item = list[position];

				TextView itemName = view.FindViewById<TextView>(Resource.Id.textViewName);
				TextView parameter = view.FindViewById<TextView>(Resource.Id.textViewSubName);
				TextView refNumber = view.FindViewById<TextView>(Resource.Id.textViewRefNumber);
				TextView totalCountedTextView = view.FindViewById<TextView>(Resource.Id.totalCountedTextView);
				NonScrollListView detailsListView = view.FindViewById<NonScrollListView>(Resource.Id.detailsListView);

				itemName.Text = item.Product.Name;
				// ParametersSt uses '|' between pairs and '=' inside a pair; "Size=L|Color=Red"
				// shows as two lines, "Size: L" and "Color: Red".
				parameter.Text = item.ParametersSt.Replace('|', '\n').Replace("=", ": ");
				refNumber.Text = item.RefNumber;
				// The total is the sum of Counted across every location line of the task.
				totalCountedTextView.Text = "Total Counted: " + item.Lines.Sum(x => x.Counted).ToString();

				detailsListView.Adapter = adapters[position];

				return view;
			}
		}

		class DetailsAdapter : BaseAdapter
		{
			CycleCountSummaryActivity activity;
			CycleCountToFinalize master;
			List<CycleCountToFinalizeLine> details;

			public DetailsAdapter(CycleCountSummaryActivity context, CycleCountToFinalize master)
			{
				this.activity = context;
				this.master = master;
				this.details = master.Lines;
			}

			public override int Count
			{
				get { return details.Count; }
			}

			public override Java.Lang.Object GetItem(int position)
			{
				return this.details[position];
			}

			public override long GetItemId(int position)
			{
				return position;
			}

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				var create = convertView == null;
				var view = convertView != null ? convertView : activity.LayoutInflater.Inflate(Resource.Layout.cyclecountsummarydetail_listitem, parent, false);

				CycleCountToFinalizeLine line = details[position];

				TextView siteNameTextView = view.FindViewById<TextView>(Resource.Id.siteNameTextView);

				TextView countedTextView = view.FindViewById<TextView>(Resource.Id.countedTextView);
				TextView recountTextView = view.FindViewById<TextView>(Resource.Id.recountTextView);
				// A line whose location is a Warehouse-type site is shown as "Out Of Stock"
				// instead of the site name.
				siteNameTextView.Text = line.Location.SiteType == SiteType.Warehouse ? "Out Of Stock" : line.Location.Name;
				countedTextView.Text = "Counted Qty: " + line.Counted.ToString();
				if (!line.Recount)
				{
					recountTextView.Text = "COUNTED";
					recountTextView.SetTextColor(activity.Resources.GetColor(Resource.Color.greencolor));
				}
				else
				{
					recountTextView.Text = "RECOUNT";
					recountTextView.SetTextColor(activity.Resources.GetColor(Resource.Color.redcolor));
				}

				if (!string.IsNullOrEmpty(line.Location.Color))
				{
					// The stored color is a decimal string parsed into a packed ARGB integer.
					siteNameTextView.SetTextColor(new Color(Convert.ToInt32(line.Location.Color)));
				}
				else
				{
					siteNameTextView.SetTextColor(Color.Black);
				}

				view.Tag = line;

				// The handler is attached only on inflate. It opens the task and product held by
				// this adapter, not the tapped line, so every row in a nested list leads to the
				// same screen.
				if (create)
					view.Click += View_Click;


				return view;
			}

			void View_Click(object sender, EventArgs e)
			{
				var intent = new Android.Content.Intent(activity, typeof(CycleCountByProductActivity));
				intent.PutExtra("MasterDetId", master.DetailId);
				intent.PutExtra("ProdIdIntent", master.Product.Id);

				activity.StartActivity(intent);
			}
		}
	}
}
