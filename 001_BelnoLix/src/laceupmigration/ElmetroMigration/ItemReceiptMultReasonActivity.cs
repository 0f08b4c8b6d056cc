/*
 * Shows the outstanding detail lines of several item receipts and lets the user give each one a
 * not-received reason or comment, then sends the receipts. OnCreate takes a comma-separated id
 * string from the intent, or from saved ActivityState when that holds one, and loads each receipt.
 * It groups details that still have quantity left by product and unit of measure into ProductLine
 * rows. ProdLineAdapter shows one row per group with a nested DetailsAdapter, where checkboxes
 * mark lines and a per-line button edits one detail, while the Select Reason button applies one
 * choice to every marked line. Sending runs on the thread pool and reports back on the UI thread
 * before returning to NewPOHeaderActivity.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DrameTia;
using System.Collections.Generic;
using System.Threading;
using System.Linq;

namespace BelnoLix
{
	[Activity(Label = "Receiving Group Reasons", MainLauncher = false, Exported = true,
	ConfigurationChanges = Android.Content.PM.ConfigChanges.Locale | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize,
	ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = Android.Content.PM.LaunchMode.SingleTop)]
	[IntentFilter(new[] { ("elmetro.MultItemReceiptReason") }, Categories = new[] { Intent.CategoryDefault })]
	public class ItemReceiptMultReasonActivity : DrameTia.ElmetroActivityEx
	{
		Button sendButton;
		ListView detailsLV;
		Button selectReason;
		// Comma-separated receipt ids used to look up the ItemReceiptEx entries in itemReceipts.
		string poUniqueIds = String.Empty;
		ProdLineAdapter adapter;
		List<ItemReceiptEx> itemReceipts = new List<ItemReceiptEx>();
		// Product groups shared by the list adapter and SelectReason_Click, which walks them to
		// collect checked lines.
		List<ProductLine> lines = new List<ProductLine>();

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// Create your application here
			InitializeActivity();

			poUniqueIds = Intent.GetStringExtra("PoIdsIntent");

			ActivityState state = ActivityState.GetState(GetType().FullName);

			// A saved state entry under the same key replaces the intent value when present.
			if (state != null && state.State.ContainsKey("PoIdsIntent"))
			{
				poUniqueIds = Convert.ToString(state.State["PoIdsIntent"]);
			}

			// Each id is looked up separately, and ids for which Find returns null are skipped, so
			// itemReceipts can hold fewer entries than there are ids.
			var pos = poUniqueIds.Split(',');
			foreach (var p in pos)
			{
				ItemReceiptEx po = ItemReceiptEx.Find(p);
				if (po != null)
					itemReceipts.Add(po);
			}

			lines = new List<ProductLine>();
			foreach (var po in itemReceipts)
			{
				// Only details with quantity still outstanding are listed; ordered 10 and received
				// 7 gives 3 and is included, ordered 5 and received 5 gives 0 and is skipped.
				foreach (var det in po.Details.Where(x=>x.TotalOrdered - x.TotalReceived>0))
				{
					var line = new Line { PO =  po, Detail = det};
					// The grouping key is product id plus unit-of-measure id, with a null unit
					// counted as 0, so the same product and unit on two receipts lands in one
					// group with two Lines.
					var last = lines.FirstOrDefault(x => x.Product.Id == det.Product.Id && (x.UoM != null ? x.UoM.Id : 0) == (det.UoM != null ? det.UoM.Id : 0));
					if (last == null)
					{
						last = new ProductLine { Product = det.Product, UoM = det.UoM, Lines = new List<Line>() };
						lines.Add(last);
					}
					last.Lines.Add(line);
				}
			}

			// The adapter is built only after grouping finishes, because ProdLineAdapter creates
			// one DetailsAdapter per group in its constructor and groups added later would have
			// none.
			adapter = new ProdLineAdapter(this, lines);
			detailsLV.Adapter = adapter;

			Intent.Dispose();
		}

		private void InitializeActivity()
		{
			SetContentView(Resource.Layout.poreceipsreason);

			RequestedOrientation = ScreenOrientation.Portrait;

			sendButton = FindViewById<Button>(Resource.Id.sendButton);
			detailsLV = FindViewById<ListView>(Resource.Id.detailsLV);
			selectReason = FindViewById<Button>(Resource.Id.selectReason);

			sendButton.Click += SendButton_Click;
			selectReason.Click += SelectReason_Click;

		}

		void SelectReason_Click(object sender, EventArgs e)
		{
			// Collects checked lines across every product group, whatever receipt they belong to.
			List<Line> selected = new List<Line>();
			foreach (var product in lines)
			{
				foreach (var line in product.Lines)
				{
					if (line.Selected)
						selected.Add(line);
				}
			}

			if (selected.Count == 0)
			{
				this.DisplayDialog(GetString(Resource.String.warning), "Please select one or more lines.");
				return;
			}

			// Passes only the details to the list overload, so one reason or comment is written to
			// all of them.
			EnterReason(selected.Select(x => x.Detail).ToList());

		}

		void SendButton_Click(object sender, EventArgs e)
		{
			// The progress dialog stays up until the finally block dismisses it on the UI thread.
			ProgressDialog progress = ProgressDialog.Show(this, GetString (Resource.String.saving), GetString (Resource.String.pleasewaitsaving), true);

			DrameTia.WarehouseException exc = null;

			// Network work runs on a pool thread, and exc carries any WarehouseException back to
			// the UI callback.
			ThreadPool.QueueUserWorkItem(new WaitCallback(delegate (object state)
			{
			try
			{
				foreach (var p in itemReceipts)
				{
					// ClockOut is stamped with the current time only if it has not been set yet.
					if (p.ClockOut == DateTime.MinValue) p.ClockOut = DateTime.Now;

					foreach (var det in p.Details)
					{
						// GetPODetails is called for every detail of a receipt, including ones not
						// listed on screen, before that receipt is passed to SendPO.
						DrameTia.DataAccessEx.GetPODetails(p, det);
					}
					DataAccessEx.SendPO(p);
				}
			}
			catch (DrameTia.WarehouseException ex)
			{
				// Only WarehouseException is caught and logged here, and sending stops at the
				// first failing receipt.
				DrameTia.Logger.CreateLog(ex);
				exc = ex;
			}
			finally
			{
				// Dialogs and navigation must run on the UI thread, so the result is handled
				// inside RunOnUiThread.
				RunOnUiThread(() =>
					{
						progress.Dismiss();

						if (exc != null)
						{
							this.DisplayDialog(GetString(Resource.String.error), exc.Message, GetString(Resource.String.ok), (a, b) =>
								{
								   
								// A TransactionStatus error is handled like a success, with Delete
								// called on each receipt and navigation back, while any other
								// error just closes the dialog and keeps the screen.
								if (exc.Type == WarehouseExceptionType.TransactionStatus)
								    {
								        foreach (var p in itemReceipts)
								        {
								            p.Delete();
								        }
								        
								        Type nextActivity = typeof (NewPOHeaderActivity);
								        var i = new Intent(this, nextActivity);
								        // ClearTop plus removing saved states up to
								        // NewPOHeaderActivity returns to that screen instead of
								        // stacking a new one; the vendor comes from the first
								        // receipt, so at least one must exist.
								        ActivityState.RemoveStatesUntilGetType(nextActivity.FullName);
								        i.AddFlags(ActivityFlags.ClearTop);
								        i.PutExtra("VendorId", itemReceipts[0].VendorId);
								        StartActivity(i);
								    }
								});

							return;
						}

						// Everything was ok
					this.DisplayDialog(GetString (Resource.String.congrats), "Item Receipt sent successfully", GetString (Resource.String.ok), (a, b) =>
						{

							foreach (var p in itemReceipts)
							{
								p.Delete();
							}

							Type nextActivity = typeof (NewPOHeaderActivity);

							var i = new Intent(this, nextActivity);
							ActivityState.RemoveStatesUntilGetType(nextActivity.FullName);
							i.AddFlags(ActivityFlags.ClearTop);
							i.PutExtra("VendorId", itemReceipts[0].VendorId);
							StartActivity (i);
						});
					});
			}
		}));
		}

		// Used by a row's reason button for a single detail, and shows the reason list when
		// reasons exist, otherwise a free-text comment.
		void EnterReason(ItemReceiptMasterDetailEx masterDet)
		{
			List<ReasonEx> reasons = ReasonEx.GetReasons (ReasonType.No_Received);
			if (reasons.Count > 0)
			{
				SelectNotReceivedReason (masterDet, reasons);
			}
			else
			{
				EnterNotReceivedComment (masterDet);
			}
		}

		void EnterNotReceivedComment(ItemReceiptMasterDetailEx masterDet)
		{
			var alert = new Android.App.AlertDialog.Builder(this);
			var lin = new LinearLayout(this);
			lin.Orientation = Orientation.Vertical;

			alert.SetMessage("");
			alert.SetTitle(Resource.String.comment);
			var comment = new EditText(this);
			lin.AddView(comment);
			alert.SetView(lin);
			alert.SetCancelable(false);

			// The dialog starts with the detail's current comment so it can be edited.
			comment.Text = masterDet.NotReceivedComment;

			alert.SetPositiveButton(Resource.String.ok, (sender, e1) =>
			{
				// Line breaks become spaces so the comment stays on one line, for example
				// "no\nstock" becomes "no stock".
				masterDet.NotReceivedComment = (comment.Text ?? string.Empty).Replace('\n', ' ').Replace('\r', ' ');
				adapter.NotifyDataSetChanged();
			});

			alert.SetNegativeButton(Resource.String.cancel, (sender, e1) =>
			{
			});

			Dialog dialog = alert.Create();
			dialog.Show();
			dialog.Window.SetSoftInputMode(SoftInput.StateVisible);
		}

		void SelectNotReceivedReason(ItemReceiptMasterDetailEx masterDet, List<ReasonEx> reasons)
		{
			Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
			builder.SetTitle("Select Reason");

			// which holds the last tapped index, and if OK is pressed with nothing tapped it stays
			// -1 and nothing changes.
			int which = -1;
			// A "None" choice with Id 0 is put at index 0, and choosing it sets the reason id to 0
			// and clears the comment.
			reasons.Insert(0, new ReasonEx { Id = 0, Description = "None" });
			builder.SetSingleChoiceItems(reasons.Select(x => x.Description).ToArray(), -1,
		      (s1, e1) =>
		      {
		          which = e1.Which;
		      }
			);
			builder.SetCancelable(false);
			builder.SetPositiveButton(Resource.String.ok, (s2, e2) =>
			      {
			          if (which > -1)
			          {
			              masterDet.NotReceivedReasonId = reasons[which].Id;
		                  // The comment takes the reason's description, and the row's button shows
		                  // it after the refresh.
		                  masterDet.NotReceivedComment = which == 0 ? "" : reasons[which].Description;

			              adapter.NotifyDataSetChanged();
			          }
			      });

			builder.SetNegativeButton(Resource.String.cancel, (s3, e3) =>
			      {
			      });

			Dialog dialog = builder.Create();
			dialog.Show();
		}

		// Group overload, used for the checked lines from SelectReason_Click.
		void EnterReason(List<ItemReceiptMasterDetailEx> masterDet)
		{
			List<ReasonEx> reasons = ReasonEx.GetReasons(ReasonType.No_Received);
			if (reasons.Count > 0)
			{
				SelectNotReceivedReason(masterDet, reasons);
			}
			else
			{
				EnterNotReceivedComment(masterDet);
			}
		}

		void EnterNotReceivedComment(List<ItemReceiptMasterDetailEx> masterDets)
		{
			var alert = new Android.App.AlertDialog.Builder(this);
			var lin = new LinearLayout(this);
			lin.Orientation = Orientation.Vertical;

			alert.SetMessage("");
			alert.SetTitle(Resource.String.comment);
			var comment = new EditText(this);
			lin.AddView(comment);
			alert.SetView(lin);
			alert.SetCancelable(false);

			// The text starts empty because the selected details may have different comments.
			comment.Text = "";

			alert.SetPositiveButton(Resource.String.ok, (sender, e1) =>
			{
				foreach (var masterDet in masterDets)
				{
					masterDet.NotReceivedComment = (comment.Text ?? string.Empty).Replace('\n', ' ').Replace('\r', ' ');
				}

				adapter.NotifyDataSetChanged();
			});

			alert.SetNegativeButton(Resource.String.cancel, (sender, e1) =>
			{
			});

			Dialog dialog = alert.Create();
			dialog.Show();
			dialog.Window.SetSoftInputMode(SoftInput.StateVisible);
		}

		void SelectNotReceivedReason(List<ItemReceiptMasterDetailEx> masterDets, List<ReasonEx> reasons)
		{
			Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
			builder.SetTitle("Select Reason");

			int which = -1;
			reasons.Insert(0, new ReasonEx { Id = 0, Description = "None" });
			builder.SetSingleChoiceItems(reasons.Select(x => x.Description).ToArray(), -1,
			  (s1, e1) =>
			  {
				  which = e1.Which;
			  }
			);
			builder.SetCancelable(false);
			builder.SetPositiveButton(Resource.String.ok, (s2, e2) =>
				  {
					  if (which > -1)
					  {
						  foreach (ItemReceiptMasterDetailEx masterDet in masterDets)
						  {
							  masterDet.NotReceivedReasonId = reasons[which].Id;
							  // Every selected detail gets the same reason id and comment, with
							  // "None" clearing them all.
							  masterDet.NotReceivedComment = which == 0 ? "" : reasons[which].Description;
						  }
						  adapter.NotifyDataSetChanged();
					  }
				  });

			builder.SetNegativeButton(Resource.String.cancel, (s3, e3) =>
				  {
				  });

			Dialog dialog = builder.Create();
			dialog.Show();
		}

		// Returns true for every key, so keys other than Back are consumed without effect.
		public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
			{
				GoBack();
			}

			return true;
		}

		void GoBack()
		{
			OnBackPressed();
		}


		// One screen row: a product and unit of measure plus the receipt lines that share them.
		private class ProductLine : Java.Lang.Object
		{
			public ProductEx Product { get; set; }
			public UnitOfMeasure UoM { get; set; }
			public List<Line> Lines { get; set; }
			
			public bool Visited
			{
				get
				{
					// All returns true for an empty list, so a group with no lines counts as
					// visited.
					return Lines.All(x => x.Detail.Visited);
				}
			}
		}

		// One outstanding detail of one receipt, with the checkbox state kept here so it survives
		// view recycling.
		private class Line : Java.Lang.Object
		{
			public ItemReceiptEx PO { get; set; }
			public ItemReceiptMasterDetailEx Detail { get; set; }
			public bool Selected { get; set; }
		}


		// Keeps one DetailsAdapter per group, indexed by the same position as list, so a recycled
		// row gets the right nested adapter and the two lists must stay in the same order.
		private class ProdLineAdapter : BaseAdapter
		{
			ItemReceiptMultReasonActivity activity;
			List<ProductLine> list;
			List<DetailsAdapter> adapters = new List<DetailsAdapter>();

			public ProdLineAdapter(ItemReceiptMultReasonActivity context, List<ProductLine> list)
			{
				activity = context;
				this.list = list;

				foreach (var item in list)
				{
					adapters.Add(new DetailsAdapter(activity, item.Lines));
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

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				// A recycled row view is reused when offered, and only the name and nested adapter
				// are rebound.
				var itemView = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.prodlin, parent, false);

				var prodLine = list[position];

				TextView prodName = itemView.FindViewById<TextView>(Resource.Id.textViewProdName);
                
				NonScrollListView detailLV = itemView.FindViewById<NonScrollListView>(Resource.Id.detailLV);

				prodName.Text = prodLine.Product.Name;

				detailLV.Adapter = adapters[position];

				return itemView;
			}

			public int FindIndex(int lastProduct)
			{
				// Matches on product id only, so for a product in several units it returns the
				// first group, and it returns -1 when there is no match.
				return list.FindIndex(x => x.Product.Id == lastProduct);
			}
		}

		// Lists the receipt lines of one group with their quantities, checkbox and reason button.
		private class DetailsAdapter : BaseAdapter
		{
			ItemReceiptMultReasonActivity activity;
			List<Line> lines;

			public DetailsAdapter(ItemReceiptMultReasonActivity context, List<Line> lines)
			{
				activity = context;
				this.lines = lines;
			}

			public override int Count
			{
				get { return lines.Count; }
			}

			public override Java.Lang.Object GetItem(int position)
			{
				return lines[position];
			}

			public override long GetItemId(int position)
			{
				return position;
			}

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				// Click handlers are attached only to newly inflated views so that recycled views
				// do not pile up duplicate subscriptions.
				var addItem = convertView == null;

				var itemView = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.prodlinpo, parent, false);
				var line = lines[position];
				var detail = line.Detail;

				TextView poNumText = itemView.FindViewById<TextView>(Resource.Id.poNumText);
				TextView txtOrdered = itemView.FindViewById<TextView>(Resource.Id.txtOrdered);
				TextView txtReceived = itemView.FindViewById<TextView>(Resource.Id.txtReceived);
				Button reasonText = itemView.FindViewById<Button>(Resource.Id.notReceivedReasonText);
				CheckBox checkbox = itemView.FindViewById<CheckBox>(Resource.Id.checkbox);

				poNumText.Text = "PO #: " + line.PO.PoNumber;
				// The job number is appended only when the customization flag is on and the
				// receipt has a shipment number.
				if (Config.BrarenoCustomization && !string.IsNullOrEmpty(line.PO.ShipmentNumber))
				{
					poNumText.Text = poNumText.Text + "   Job #: " + line.PO.ShipmentNumber;
				}
				txtOrdered.Text = "Ordered: " + detail.TotalOrdered.ToString();
				txtReceived.Text = "Received: " + detail.TotalReceived.ToString();

				poNumText.SetTextColor(activity.Resources.GetColor(Resource.Color.orange));

				checkbox.Checked = line.Selected;
				// The button shows the current comment, or "Reason" when there is none.
				reasonText.Text = !string.IsNullOrEmpty(detail.NotReceivedComment) ? detail.NotReceivedComment : "Reason";

				// Tags are reset on every bind so the shared handlers act on the line now shown,
				// not the one the view was first made for.
				reasonText.Tag = detail;
				checkbox.Tag = line;

				if (addItem)
				{
					reasonText.Click += View_Click;
					checkbox.Click += Checkbox_Click;
				}

				return itemView;
			}

			private void Checkbox_Click(object sender, EventArgs e)
			{
				var line = (sender as View).Tag as Line;
				
				// Copies the checkbox state into the Line, where SelectReason_Click reads it.
				line.Selected = (sender as CheckBox).Checked;
			}



			void View_Click(object sender, System.EventArgs e)
			{
				ItemReceiptMasterDetailEx masterDet = (sender as View).Tag as ItemReceiptMasterDetailEx;
				// Sends the single detail to the activity's one-detail reason flow.
				activity.EnterReason(masterDet);
			}
		}


	}
}
