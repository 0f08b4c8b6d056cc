/*
 * Shows one received purchase order or item receipt and lets the user undo either single received
 * lines or the whole receipt. OnCreate finds the receipt id, loads the object into `po` and fills
 * the header labels. OnResume and the refresh button both run Refresh, which loads master and
 * detail lines on a pool thread and then rebinds the nested list on the UI thread. Each row's Undo
 * button goes through the nested adapters to DeleteLine, which deletes the line, reloads that
 * master and then runs Refresh again. The whole-receipt undo deletes `po` and hands the id, type
 * and vendor on to LoadingForUnreceive.
 */
using System;
using System.Threading;
using System.Linq;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;

using DrameTia;


namespace BelnoLix
{
	[Activity(Label = "Undo Item Receipt", MainLauncher = false, LaunchMode = Android.Content.PM.LaunchMode.SingleInstance, ConfigurationChanges = Android.Content.PM.ConfigChanges.Keyboard | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.ScreenSize, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Exported = true)]
	[IntentFilter(new[] { "elmetro.UndoItemReceipt" }, Categories = new[] { Intent.CategoryDefault })]
	public class ReceivingUndoActivity : ElmetroActivityEx
	{
		Button refreshButton;
		Button undoutton;
		Button doneButton;
		TextView vendorNameTV;
		ImageView collapseImage;
		TextView poNumberTV;
		TextView itemreceiptTV;
		TextView orderNumberTV;
		TextView shipmentNumberTV;
		TextView dateCreatedTV;
		TextView dueDateTV;
		TextView commentTV;
		LinearLayout clickeableLayout;
		LinearLayout collapseLayout;
		ListView detailsLV;

		// Receipt shown on this screen. Refresh and DeleteLine fill its Details in place on worker
		// threads, and UpdateUi and the adapters read those Details on the UI thread.
		private ItemReceiptEx po;

		// Receipt id, taken from the PoIdIntent extra or from saved ActivityState. It is passed on
		// unchanged when the whole receipt is undone.
		private string poUniqueId;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// Views must be bound before the header labels below are set.
			InitializeActivity();

			poUniqueId = Intent.GetStringExtra("PoIdIntent");

			// If the intent carries no id, fall back to the value saved for this activity type
			// under the same PoIdIntent key.
			if (string.IsNullOrEmpty(poUniqueId))
			{
				ActivityState st = ActivityState.GetState(this.GetType().FullName);
				if (st != null && st.State.ContainsKey("PoIdIntent"))
				{
					 poUniqueId = Convert.ToString(st.State["PoIdIntent"]);
				}
			}

			po = ItemReceiptEx.Find(poUniqueId);
			vendorNameTV.Text = po.Vendor.Name;

			poNumberTV.Text = "PO #: " + po.PoNumber;
			// The PO number line is hidden for the item-receipt type and shown for every other
			// type.
			poNumberTV.Visibility = po.Type == EntityTypeEx.ItemReceipt ? ViewStates.Gone : ViewStates.Visible;

			itemreceiptTV.Text = "Item Receipt #: " + po.ItemReceiptNumber;

			orderNumberTV.Text = "Order #: " + po.SalesOrderNumber;

			shipmentNumberTV.Text = "Shipment #: " + po.ShipmentNumber;

			// When this config flag is set, the same ShipmentNumber value is labelled as a job
			// number instead.
			if (Config.BrarenoCustomization)
			{
				shipmentNumberTV.Text = "Job #: " + po.ShipmentNumber;
			}

			dateCreatedTV.Text = "Date Created: " + po.DateCreated.ToShortDateString();

			dueDateTV.Text = "Due Date: " + po.DueDate.ToShortDateString();

			commentTV.Text = "Comment: " + po.Comment;

			// The due date is hidden for item receipts and also when DueDate equals
			// DateTime.MaxValue.
			dueDateTV.Visibility = (po.Type == EntityTypeEx.ItemReceipt) || (po.DueDate == DateTime.MaxValue) ? ViewStates.Gone : ViewStates.Visible;
			orderNumberTV.Visibility = string.IsNullOrEmpty(po.SalesOrderNumber) ? ViewStates.Gone : ViewStates.Visible;
			shipmentNumberTV.Visibility = string.IsNullOrEmpty(po.ShipmentNumber) ? ViewStates.Gone : ViewStates.Visible;

			// The id is already copied into poUniqueId, so no later code reads the intent again.
			Intent.Dispose();
		}


		// Binds the views and wires the click handlers. The details section starts collapsed with
		// the down arrow, and CollapseClick toggles it.
		void InitializeActivity()
		{
			SetContentView(Resource.Layout.ReceivingUndo);
			RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

			undoutton = FindViewById<Button>(Resource.Id.undoButton);

			doneButton = FindViewById<Button>(Resource.Id.doneButtonBtn);
			vendorNameTV = FindViewById<TextView>(Resource.Id.vendorNameTV);

			collapseImage = FindViewById<ImageView>(Resource.Id.collapseImage);
			poNumberTV = FindViewById<TextView>(Resource.Id.receivingDateTextView);
			itemreceiptTV = FindViewById<TextView>(Resource.Id.itemreceiptTV);
			orderNumberTV = FindViewById<TextView>(Resource.Id.orderNumberTV);
			shipmentNumberTV = FindViewById<TextView>(Resource.Id.shipmentNumberTV);
			dateCreatedTV = FindViewById<TextView>(Resource.Id.dateCreatedTV);
			dueDateTV = FindViewById<TextView>(Resource.Id.dueDateTV);
			commentTV = FindViewById<TextView>(Resource.Id.commentTV);

			clickeableLayout = FindViewById<LinearLayout>(Resource.Id.clickeableLayout);
			collapseLayout = FindViewById<LinearLayout>(Resource.Id.collapseLayout);

			detailsLV = FindViewById<ListView>(Resource.Id.detailslist);
			clickeableLayout.Click += CollapseClick;

			collapseLayout.Visibility = ViewStates.Gone;
			collapseImage.SetImageResource(Resource.Drawable.down_arrow);

			refreshButton = FindViewById<Button>(Resource.Id.refreshBtn);
			refreshButton.Click += RefreshButton_Click;

			doneButton.Click += DoneButton_Click;
			undoutton.Click += Undoutton_Click;
		}

		// OnResume runs on first start, right after OnCreate, and again each time the screen
		// returns to the foreground, so the lines are always reloaded.
		protected override void OnResume()
		{
			base.OnResume();

			Refresh();
		}


		// Asks for confirmation first. Only the Yes callback continues to ContinueUndoing, and No
		// does nothing.
		private void Undoutton_Click(object sender, EventArgs e)
		{
			this.DisplayDialog(GetString(Resource.String.warning), 
						"Are you sure you want to undo the entire PO?", 
						false, 
						GetString(Resource.String.yes), 
						GetString(Resource.String.no), 
					(a,b)=> 
					{
						ContinueUndoing();
					}, 
						(a,b)=> {});
		}

		
		// Deletes the whole receipt and then picks a header screen by receipt type:
		// ItemReceiptHeaderActivity for item receipts, NewPOHeaderActivity otherwise. Saved states
		// are cleared back to that screen's type, and LoadingForUnreceive is started with ClearTop
		// plus the id, the type as an int and the vendor id. `po` is still read after Delete for
		// these extras.
		void ContinueUndoing()
		{
			po.Delete();

			Type cls = typeof(NewPOHeaderActivity);
			if (po.Type == EntityTypeEx.ItemReceipt)
				cls = typeof(ItemReceiptHeaderActivity);

			Intent newActivity = new Intent(this, typeof(LoadingForUnreceive));
			ActivityState.RemoveStatesUntilGetType(cls.FullName);
			newActivity.AddFlags(ActivityFlags.ClearTop);
			newActivity.PutExtra("PoIdIntent", poUniqueId);
			newActivity.PutExtra("ReceivingType", (int)po.Type);
			newActivity.PutExtra("VendorId", po.VendorId);
			StartActivity(newActivity);
		}

		// Returns Result.Ok to the caller. The back key returns Canceled instead.
		void DoneButton_Click(object sender, EventArgs e)
		{
			Intent returnIntent = new Intent();
			SetResult(Result.Ok, returnIntent);

			Finish();
		}

		void CollapseClick(object sender, EventArgs e)
		{
			if (collapseLayout.Visibility == ViewStates.Gone)
			{
				collapseLayout.Visibility = ViewStates.Visible;
				collapseImage.SetImageResource(Resource.Drawable.up_arrow);
			}
			else
			{
				collapseLayout.Visibility = ViewStates.Gone;
				collapseImage.SetImageResource(Resource.Drawable.down_arrow);
			}
		}


		void RefreshButton_Click(object sender, EventArgs e)
		{
			Refresh();
		}

		// Shows a progress dialog, then on a pool thread loads the master lines and then the
		// details for each master. Only WarehouseException is caught and logged. The finally block
		// always posts back to the UI thread, so the dialog is dismissed on success and on a
		// caught error alike.
		void Refresh()
		{
			var progress = ProgressDialog.Show(this, "", GetString(Resource.String.updating_data), true);

			// Written on the worker thread and read inside the RunOnUiThread callback.
			WarehouseException exception = null;
			ThreadPool.QueueUserWorkItem(state =>
			{
				try
				{
					DataAccessEx.GetPOMasterDetails(po);
					foreach (var m in po.Details)
					{
						DataAccessEx.GetPODetails(po, m);
					}
				}
				catch (WarehouseException ex)
				{
					exception = ex;
					Logger.CreateLog(exception);
				}
				finally
				{
					RunOnUiThread(() =>
					{
						progress.Dismiss();

						if (exception != null)
						{
							this.DisplayDialog(GetString(Resource.String.error), exception.Message, GetString(Resource.String.ok), (sender, args) =>
							{
								// A TransactionStatus error returns the user, once they press OK,
								// to the matching header screen with ClearTop. Any other error
								// just leaves the dialog's message on screen.
								if (exception.Type == WarehouseExceptionType.TransactionStatus)
								{
									Type cls = typeof(NewPOHeaderActivity);
									if (po.Type == EntityTypeEx.ItemReceipt)
										cls = typeof(ItemReceiptHeaderActivity);

									Intent newActivity = new Intent(this, cls);
									ActivityState.RemoveStatesUntilGetType(cls.FullName);
									newActivity.AddFlags(ActivityFlags.ClearTop);
									StartActivity(newActivity);
								}
							});

							// On error the list keeps its previous contents and UpdateUi is
							// skipped.
							return;
						}

						UpdateUi();
					});
				}
			});
		}

		void UpdateUi()
		{
			// Only masters with at least one detail line are listed, sorted by product name. For
			// masters A (0 lines), C (2) and B (1), the list is B, C.
			var list = po.Details.Where (x => x.Details.Count > 0).OrderBy (x => x.Product.Name).ToList();
			// A new adapter is built on every refresh, so the per-master inner adapters are
			// rebuilt from the current data.
			detailsLV.Adapter = new OrderMastersAdapter(this, list);
		}

		// Back returns Result.Canceled and finishes. The method returns true for every key, so no
		// key reaches the base handling.
		public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
			{
				Intent returnIntent = new Intent();
				SetResult(Result.Canceled, returnIntent);
				Finish();
			}

			return true;
		}

		// Called from an inner row's Undo button. It deletes one detail under its master's
		// UniqueId and reloads that master's details, all on a pool thread. On success it calls
		// Refresh, which reloads every master. Errors are shown the same way as in Refresh,
		// including the TransactionStatus redirect.
		void DeleteLine(ItemReceiptMasterDetailEx master, ItemReceiptDetailEx detail)
		{
			var progress = ProgressDialog.Show(this, "", "Loading", true);
			ThreadPool.QueueUserWorkItem((object state) =>
			{
				WarehouseException exception = null;
				try
				{
					DataAccessEx.DeletePODetail(po, detail, master.UniqueId);
					DataAccessEx.GetPODetails(po, master);
				}
				catch (WarehouseException e)
				{
					exception = e;
				}

				RunOnUiThread(() =>
				{
					progress.Dismiss();

					if (exception != null)
					{
						this.DisplayDialog(GetString(Resource.String.error), exception.Message, GetString(Resource.String.ok), (sender, args) =>
						{
							if (exception.Type == WarehouseExceptionType.TransactionStatus)
							{
								Type cls = typeof(NewPOHeaderActivity);
								if (po.Type == EntityTypeEx.ItemReceipt)
									cls = typeof(ItemReceiptHeaderActivity);

								Intent newActivity = new Intent(this, cls);
								ActivityState.RemoveStatesUntilGetType(cls.FullName);
								newActivity.AddFlags(ActivityFlags.ClearTop);
								StartActivity(newActivity);
							}
						});

						return;
					}

					Refresh();
				});
			});
		}


		// Outer list: one row per master line showing the product name, with an inner
		// non-scrolling list of that master's received details.
		class OrderMastersAdapter : BaseAdapter
		{
			ReceivingUndoActivity activity;
			List<ItemReceiptMasterDetailEx> list;
			List<OrderDetailsAdapter> adapters;

			public OrderMastersAdapter(ReceivingUndoActivity context, List<ItemReceiptMasterDetailEx> list)
			{
				activity = context;
				this.list = list;

				// One inner adapter is built per master up front, in list order, so adapters[i]
				// belongs to list[i] in GetView.
				adapters = new List<OrderDetailsAdapter>();
				foreach (var master in list)
					adapters.Add(new OrderDetailsAdapter(activity, master));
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
				// Recycled rows are reused, and only the text and the inner adapter are replaced.
				var view = convertView;
				if (view == null)
					view = activity.LayoutInflater.Inflate(Resource.Layout.OrderReceiptItemsView, parent, false);

				var master = list[position];

				var productTV = view.FindViewById<TextView>(Resource.Id.productTV);
				var lvInner = view.FindViewById<NonScrollListView>(Resource.Id.innerListView);

				productTV.Text = master.Product.Name;
				
				lvInner.Adapter = adapters[position];

				return view;
			}
		}

		// Inner list: one row per received detail of a single master, each with an Undo button
		// that routes back to the activity's DeleteLine.
		class OrderDetailsAdapter : BaseAdapter
		{
			ReceivingUndoActivity activity;
			ItemReceiptMasterDetailEx line;

			public OrderDetailsAdapter(ReceivingUndoActivity context, ItemReceiptMasterDetailEx line)
			{
				activity = context;
				this.line = line;
			}

			public override int Count
			{
				get { return line.Details.Count; }
			}

			public override Java.Lang.Object GetItem(int position)
			{
				return line.Details[position];
			}

			public override long GetItemId(int position)
			{
				return position;
			}

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				var view = convertView;
				if (view == null)
					view = activity.LayoutInflater.Inflate(Resource.Layout.DetailsRowUndoReceive, parent, false);

				var detail = line.Details[position];

				var fromTV = view.FindViewById<TextView>(Resource.Id.fromTV);
				var lotTV = view.FindViewById<TextView>(Resource.Id.lotTV);
				var qtyTV = view.FindViewById<TextView>(Resource.Id.qtyTV);
				var deleteBtn = view.FindViewById<Button>(Resource.Id.deleteBtn);

				fromTV.Text = detail.Site.Name;

				deleteBtn.Text = "Undo";

				lotTV.Text = detail.ParameterValuesToString();

				qtyTV.Text = detail.Received.ToString() + " " + (detail.UoM != null ? detail.UoM.Name : "");

				// The tag is reset on every bind, so a recycled row's button acts on the detail
				// currently shown and not on the one it was first created for.
				deleteBtn.Tag = detail;

				// The click handler is attached only when the row is first inflated. Recycled rows
				// already have it, so a tap never fires twice, and the tag above supplies the
				// current detail.
				if (convertView == null)
				{
					deleteBtn.Click += QtyButton_Click;
				}

				// The site colour string is parsed as an integer and used as a packed ARGB colour.
				// An empty or null string falls back to black.
				if (!string.IsNullOrEmpty(detail.Site.Color))
				{
					fromTV.SetTextColor(new Color(Convert.ToInt32(detail.Site.Color)));
				} 
				else
				{
					fromTV.SetTextColor(Color.Black);
				}

				return view;
			}

			/// <summary>
			/// Reads the detail from the button's tag and pairs it with this adapter's master line.
			/// </summary>
			void QtyButton_Click(object sender, EventArgs e)
			{
				var detail = (sender as View).Tag as ItemReceiptDetailEx;

				activity.DeleteLine(line, detail);
			}
		}
	}
}
