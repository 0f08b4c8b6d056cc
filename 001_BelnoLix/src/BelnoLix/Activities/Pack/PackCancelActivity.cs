/*
 * Shows the picked order lines passed in through the static details list and lets the user lower
 * the quantity to cancel on each line. The user then picks a reason, or types a comment when no
 * reasons exist, and picks a return site. A background thread writes the lines to a temporary file
 * and passes it to DataAccessEx.CancelPickedItems. On success the activity returns Result.Ok and
 * closes. Callers must fill details before starting the activity, because OnDestroy clears it.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DrameTia;
using System.IO;

namespace BelnoLix
{
	[Activity(Label = "Cancel Picked Items", MainLauncher = false, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Locale,
			LaunchMode = LaunchMode.SingleTop, ScreenOrientation = ScreenOrientation.Portrait, Exported = true)]
	[IntentFilter(new[] { "elmetro.PackCancel" }, Categories = new[] { Intent.CategoryDefault })]
	public class PackCancelActivity : ElmetroActivityEx
	{
		// Shared input list, read once in OnCreate to build items and cleared in OnDestroy, so
		// each launch needs it filled again.
		public static List<PickedOrderDetail> details = new List<PickedOrderDetail>();
		Button continueButton;
		ListView listView;
		// Working copy that the adapter reads through its activity reference, so quantity edits
		// show up in the list.
		List<CancelItem> items = new List<CancelItem>();

		// Pairs a detail with its editable cancel quantity. It derives from Java.Lang.Object so it
		// can be stored in a view Tag and returned from GetItem.
		class CancelItem : Java.Lang.Object
		{
			public PickedOrderDetail Detail { get; set; }
			public double QtyToCancel { get; set; }
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.packCancelLayout);

			RequestedOrientation = ScreenOrientation.Portrait;
			continueButton = FindViewById<Button>(Resource.Id.continueButton);
			listView = FindViewById<ListView>(Resource.Id.listView);

			// Each line starts with its full picked quantity to cancel, so a line with Qty 5 shows
			// 5 until the user edits it.
			items = details.Select(x => new CancelItem { Detail = x, QtyToCancel = x.Qty }).ToList();
			listView.Adapter = new PickOrderDetailsAdapter(this);

			continueButton.Click += ContinueButton_Click;
		}

		void ContinueButton_Click(object sender, EventArgs e)
		{
			// With configured reasons the user must choose one. Otherwise a free-text comment is
			// asked for and sent with reason id 0.
			var reasons = ReasonEx.GetReasons(ReasonType.No_Packed);
			if (reasons.Count > 0)
				SelectNotPackedReason(reasons);
			else
				EnterNotPackedComment();
		}

		void EnterNotPackedComment()
		{
			var builder = new AlertDialog.Builder(this);

			var ll = new LinearLayout(this);
			ll.Orientation = Orientation.Vertical;

			builder.SetMessage("");
			builder.SetTitle(GetString(Resource.String.enterComment));

			var comment = new EditText(this);
			ll.AddView(comment);
			builder.SetView(ll);

			builder.SetCancelable(false);
			builder.SetPositiveButton(GetString(Resource.String.Ok), delegate
			{
				// Reason id 0 marks a comment-only cancel, and an empty comment is accepted.
				ContinueCanceling(0, comment.Text);
				return;
			});

			builder.SetNegativeButton(GetString(Resource.String.cancel), delegate
			{
				return;
			});

			var dialog = builder.Create();
			dialog.Show();
			dialog.Window.SetSoftInputMode(Android.Views.SoftInput.StateAlwaysVisible);
		}

		void SelectNotPackedReason(List<ReasonEx> reasons)
		{
			var builder = new AlertDialog.Builder(this);
			builder.SetTitle("Select Reason");
			// Captured local set by the choice callback. If it stays -1, OK closes the dialog and
			// nothing further happens.
			int which = -1;
			builder.SetSingleChoiceItems(reasons.Select(x => x.Description).ToArray(), -1, delegate (object s1, DialogClickEventArgs e1)
			{
				which = e1.Which;
			});

			builder.SetCancelable(false);
			builder.SetPositiveButton(GetString(Resource.String.Ok), delegate (object s2, DialogClickEventArgs e2)
			{
				if (which > -1)
					ContinueCanceling(reasons[which].Id, reasons[which].Description);
			});

			builder.SetNegativeButton(GetString(Resource.String.cancel), delegate (object s3, DialogClickEventArgs e3)
			{
				return;
			});

			var dialog = builder.Create();
			dialog.Show();
		}

		void ContinueCanceling(int reasonId, string comment)
		{
			// Each return area adds its bins, or its own site when it has no bins. The damaged
			// area site is then always appended.
			var sites = new List<SiteEx>();
			foreach (var area in Warehouse.MyWarehouse.ReturnAreas)
			{
				if (area.Bins.Count > 0)
					sites.AddRange(area.Bins);
				else
					sites.Add(area.Site);
			}

			sites.Add(Warehouse.MyWarehouse.DamagedArea.Site);

			// With a single site the choice dialog is skipped. With several sites the user must
			// pick one before cancelling continues.
			if (sites.Count == 0)
			{
				this.DisplayDialog(GetString(Resource.String.warning), "There is no site available to transfer the canceled items.");
			}
			else if (sites.Count == 1)
			{
				ContinueCanceling(reasonId, comment, sites[0]);
			}
			else
			{
				var builder = new AlertDialog.Builder(this);
				builder.SetTitle("Select Return Location");
				int which = -1;
				builder.SetSingleChoiceItems(sites.Select(x => x.Name).ToArray(), -1, delegate (object sender, DialogClickEventArgs e)
				{
					which = e.Which;
				});

				builder.SetCancelable(false);
				builder.SetPositiveButton(GetString(Resource.String.Ok), delegate (object sender, DialogClickEventArgs e)
				{
					if (which > -1)
						ContinueCanceling(reasonId, comment, sites[which]);
					else
						this.DisplayDialog(GetString(Resource.String.warning), "You must select a site to transfer the canceled items.");
				});

				builder.SetNegativeButton(GetString(Resource.String.cancel), delegate (object sender, DialogClickEventArgs e)
				{
					return;
				});

				var dialog = builder.Create();
				dialog.Show();
			}
		}

		void ContinueCanceling(int reasonId, string comment, SiteEx site)
		{
			var progressDialog = ProgressDialog.Show(this, "", "Loading", true);
			ThreadPool.QueueUserWorkItem(state =>
			{
				var error = false;
				// Each line holds the detail id, the cancel quantity, the reason id, the comment
				// and the site id, joined by char 20. For example, detail 7 with 2 cancelled,
				// reason 3 and site 12 gives 7, 2, 3, the comment and 12 in that order.
				var file = Path.GetTempFileName();
				try
				{
					using (var sw = new StreamWriter(file))
					{
						// Lines with a cancel quantity of zero or less are left out. If every line
						// is left out, an empty file is still sent.
						foreach (var item in items.Where(x => x.QtyToCancel > 0))
						{
							sw.WriteLine(string.Format("{1}{0}{2}{0}{3}{0}{4}{0}{5}",
						(char)20, item.Detail.DetailId, item.QtyToCancel, reasonId, comment, site.Id));
						}
					}

					// This runs after the using block has closed the writer, so the file is fully
					// flushed before it is read.
					DataAccessEx.CancelPickedItems(file);
				}
				catch (Exception err)
				{
					Logger.CreateLog(err);
					error = true;
				}
				finally
				{
					// UI work must run on the UI thread. Because it sits in finally, the progress
					// dialog is dismissed on failure as well.
					RunOnUiThread(() =>
					{
						progressDialog.Dismiss();
						if (error)
						{
							this.DisplayDialog(GetString(Resource.String.error), "Error canceling items");
							// On error the activity stays open, so the user can try again with the
							// same entries.
							return;
						}

						var res = new Intent();
						SetResult(Result.Ok, res);
						Finish();
					});
				}
			});
		}

		// Back is routed to OnBackPressed. Every key returns true, so no key event is passed on to
		// the base handler.
		public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
			{
				OnBackPressed();
			}

			return true;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (listView != null)
				listView.Dispose();
			listView = null;

			if (continueButton != null)
				continueButton.Dispose();
			continueButton = null;

			// Clears the shared static list so the next launch does not show stale lines.
			details.Clear();
			GC.Collect();
		}

		#region Adapters

		// Reads activity.items directly, so the adapter holds no copy of its own.
		class PickOrderDetailsAdapter : BaseAdapter
		{
			protected PackCancelActivity activity;

			public PickOrderDetailsAdapter(PackCancelActivity activity)
			{
				this.activity = activity;
			}

			public override int Count
			{
				get { return activity.items.Count; }
			}

			public override Java.Lang.Object GetItem(int position)
			{
				return activity.items[position];
			}

			public override long GetItemId(int position)
			{
				return position;
			}

			/// <summary>
			/// Opens a quantity editor for the row whose button Tag holds the CancelItem set in
			/// GetView.
			/// </summary>
			void QtytoCancel_Click(object sender, EventArgs e)
			{
				var cb = ((Button)sender);
				var detail = cb.Tag as CancelItem;


				var builder = new AlertDialog.Builder(activity);
				builder.SetTitle(detail.Detail.Product.Name);

				LayoutInflater inflater = LayoutInflater.From(activity);
				View qtyView = inflater.Inflate(Resource.Layout.alertdialoglayout, null);
				TextView qtyTV = qtyView.FindViewById<TextView>(Resource.Id.titleDialog);
				qtyTV.Text = "Qty To Cancel: ";
				EditText qtyET = qtyView.FindViewById<EditText>(Resource.Id.editText1);
				qtyET.Text = detail.QtyToCancel.ToString();

				builder.SetView(qtyView);
				builder.SetPositiveButton(activity.GetString(Resource.String.Ok), delegate (object sender1, DialogClickEventArgs e1)
				{
					try
					{
						// Empty or non-numeric text throws and is reported with error010 by the
						// catch. A value above the picked quantity is refused, so with Qty 5,
						// entering 6 warns "up to 5". Zero or negative values are stored, and
						// those lines are then skipped when the file is written.
						var newValue = Convert.ToInt32(qtyET.Text);
						if (newValue > detail.Detail.Qty)
						{
							activity.DisplayDialog(activity.GetString(Resource.String.warning), "You can cancel up to " + detail.Detail.Qty.ToString());
						}
						else
						{
							detail.QtyToCancel = newValue;
							// The button text is set here because the list is not redrawn after
							// the edit.
							cb.Text = newValue.ToString();
						}
					}
					catch
					{
						activity.DisplayDialog(activity.GetString(Resource.String.error), activity.GetString(Resource.String.error010));
					}

				});

				builder.SetNegativeButton(activity.GetString(Resource.String.cancel), delegate (object sender1, DialogClickEventArgs e1)
				{
					return;
				});

				builder.SetCancelable(false);

				var dialog = builder.Create();
				dialog.Show();
				dialog.Window.SetSoftInputMode(Android.Views.SoftInput.StateAlwaysVisible);
			}

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				// This is true only when no recycled view is passed in. The click handler is
				// attached just then, so recycled rows do not gain extra handlers, while Tag is
				// reset on every call to point at the current item.
				var useConvert = convertView == null;

				var view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.packCancelItem, parent, false);

				var item = activity.items[position];
				var detail = item.Detail;

				var textName = view.FindViewById<TextView>(Resource.Id.name);
				var qty = view.FindViewById<TextView>(Resource.Id.qty);
				var qtytocancel = view.FindViewById<Button>(Resource.Id.qtytocancel);
				var paramTv = view.FindViewById<TextView>(Resource.Id.parameters);
				var locationTv = view.FindViewById<TextView>(Resource.Id.locationTextview);

				textName.Text = detail.Product.Name;
				qty.Text = "Qty: " + detail.Qty.ToString();
				paramTv.Text = detail.ParameterValuesToString();
				locationTv.Text = "Location: " + detail.Location.Name;

				paramTv.Visibility = detail.ParameterValues.Count == 0 ? ViewStates.Gone : ViewStates.Visible;
				qtytocancel.Text = item.QtyToCancel.ToString();
				qtytocancel.Tag = item;

				if (useConvert)
					qtytocancel.Click += QtytoCancel_Click;

				return view;
			}
		}

		#endregion
	}
}
