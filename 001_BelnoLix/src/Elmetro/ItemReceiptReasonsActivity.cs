/*
 * Shows an item receipt and lists only its detail lines that were received short, so the user can
 * record why each was not fully received. The receipt id comes from the intent, or else from the
 * saved ActivityState. Lines are ticked through their checkboxes and given a reason together, or
 * one at a time through each row's note button. Either way, the user picks from the not-received
 * reasons when any exist and otherwise types a comment; the result is saved through DataAccessEx
 * and the list is refreshed. Continue stamps a clock-out time if none is set and uploads on a
 * worker thread. On success or a transaction-status error it then deletes the receipt locally and
 * returns to the header screen for its type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Android.Animation;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using System.Threading;
using Plugin.Media;
using Plugin.Media.Abstractions;
using DrameTia;

namespace BelnoLix
{
	[Activity (Label = "Item Receipt", LaunchMode = Android.Content.PM.LaunchMode.SingleTop, MainLauncher = false, ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Locale | Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation, Exported = true)]
	[IntentFilter (new[]{ "elmetro.ItemReceiptReason" }, Categories = new[]{ Intent.CategoryDefault })]
	public class ItemReceiptReasonsActivity : ElmetroActivityEx
	{
		// Pairs a detail with its checkbox state; deriving from Java.Lang.Object lets the adapter
		// return it from GetItem and store it as a view's Tag.
		class Line : Java.Lang.Object
		{
			public ItemReceiptMasterDetailEx Detail { get; set; }

			public bool Selected { get; set; }
		}

		Button continueButton;

		TextView vendorNameTV;
		ImageView collapseImage;
		TextView poNumberTV;
		TextView itemreceiptTV;
		TextView dateCreatedTV;
		TextView dueDateTV;

		TextView commentTV;
		LinearLayout clickeableLayout, collapseLayout;

		ListView detailsLV;

		Button selectReason;

		string poUniqueId = null;
		DetailsAdapter adapter;
		ItemReceiptEx po;
		// Built once in OnCreate; the adapter reads this list directly, so its count and order are
		// the rows shown.
		List<Line> lines;

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			InitializeActivity ();

			ActivityState state = ActivityState.GetState (GetType ().FullName);

			poUniqueId = Intent.GetStringExtra ("PoIdIntent");

			// The intent extra wins; the saved activity state is only consulted when the extra is
			// null or empty.
			if (String.IsNullOrEmpty (poUniqueId)) {
				if (state != null) {
					if (state.State.ContainsKey ("PoIdIntent")) {
						poUniqueId = Convert.ToString (state.State ["PoIdIntent"]);    
					}
				}
			}

			po = ItemReceiptEx.Find (poUniqueId);

			vendorNameTV.Text = po.Vendor.Name;
			poNumberTV.Text = "PO: " + po.PoNumber;
			// The PO number row is removed (Gone) for the item-receipt type and shown for every
			// other type.
			poNumberTV.Visibility = po.Type == EntityTypeEx.ItemReceipt ? ViewStates.Gone : ViewStates.Visible;
			itemreceiptTV.Text = po.ItemReceiptNumber;
			dateCreatedTV.Text = po.DateCreated.ToShortDateString ();
			dueDateTV.Text = po.DueDate.ToShortDateString ();
			commentTV.Text = po.Comment;


			//Details
			lines = po.Details.Where (x => x.TotalOrdered > x.TotalReceived).Select (x => new Line { Detail = x }).ToList ();

			// For the item-receipt type the due date is made Invisible, which hides it but still
			// keeps its space in the layout.
			dueDateTV.Visibility = po.Type == EntityTypeEx.ItemReceipt ? ViewStates.Invisible : ViewStates.Visible;

			// Rows were filtered above to details with TotalOrdered greater than TotalReceived,
			// e.g. ordered 10 and received 7 is listed, ordered 10 and received 10 is left out;
			// every row starts unselected.
			adapter = new DetailsAdapter (this);

			detailsLV.Adapter = adapter;
		}

		// Must run before OnCreate fills in the header, since it sets the layout and looks up
		// every view field used there; it also wires the click handlers.
		private void InitializeActivity ()
		{				
			SetContentView (Resource.Layout.poHeaderDetailList);

			RequestedOrientation = ScreenOrientation.Portrait;

			continueButton = FindViewById<Button> (Resource.Id.continueButton);
			vendorNameTV = FindViewById<TextView> (Resource.Id.vendorNameTV);
			collapseImage = FindViewById<ImageView> (Resource.Id.collapseLayoutImage);
			poNumberTV = FindViewById<TextView> (Resource.Id.poNumberTV);
			itemreceiptTV = FindViewById<TextView> (Resource.Id.itemReceiptNumberTV);
			dateCreatedTV = FindViewById<TextView> (Resource.Id.dateCreatedTV);
			dueDateTV = FindViewById<TextView> (Resource.Id.dueDateTV);
			commentTV = FindViewById<TextView> (Resource.Id.commentTV);
			clickeableLayout = FindViewById<LinearLayout> (Resource.Id.collapseLayout);
			collapseLayout = FindViewById<LinearLayout> (Resource.Id.collapsableLayout);
			detailsLV = FindViewById<ListView> (Resource.Id.detailsLV);
			selectReason = FindViewById<Button> (Resource.Id.selectReason);

			clickeableLayout.Click += CollapseClick;
			// Header details start collapsed with the down arrow; CollapseClick toggles both
			// together.
			collapseLayout.Visibility = ViewStates.Gone;
			collapseImage.SetImageResource (Resource.Drawable.arrowdown);
			continueButton.Click += Finalize_Click;
			selectReason.Click += SelectReason_Click;
		}

		// Bulk path: gathers the ticked rows and stops with an alert when none are ticked.
		void SelectReason_Click (object sender, EventArgs e)
		{
			var selected = lines.Where (x => x.Selected).ToList ();
			if (selected.Count == 0) {
				this.DisplayDialog (GetString (Resource.String.alert), "Please select one or more lines.");
				return;
			}

			EnterReason (selected.Select (x => x.Detail).ToList ());
		}

		// Uses the reason picker when any not-received reasons exist, otherwise falls back to a
		// free-text comment for all the given details.
		void EnterReason (List<ItemReceiptMasterDetailEx> masterDet)
		{
			var reasons = ReasonEx.GetReasons (ReasonType.No_Received);
			if (reasons.Count > 0)
				SelectNotReceivedReason (masterDet, reasons);
			else
				EnterNotReceivedComment (masterDet);
		}

		// The text box starts empty, so accepting writes the same comment over any earlier one on
		// every selected detail; Cancel changes nothing.
		void EnterNotReceivedComment (List<ItemReceiptMasterDetailEx> masterDets)
		{
			AlertDialog.Builder alert = new AlertDialog.Builder (this);

			LinearLayout layout = new LinearLayout (this);
			layout.Orientation = Orientation.Vertical;

			alert.SetMessage ("");
			alert.SetTitle (GetString (Resource.String.CommentString));

			EditText comment = new EditText (this);
			layout.AddView (comment);

			alert.SetView (layout);
			alert.SetCancelable (false);

			comment.Text = "";

			alert.SetPositiveButton (GetString (Resource.String.okay), delegate (object sender, DialogClickEventArgs e1) {
				foreach (var d in masterDets) {
					// Line breaks become spaces so the stored comment stays on one line; a null
					// text is treated as empty.
					d.NotReceivedComment = (comment.Text ?? string.Empty).Replace ('\n', ' ').Replace ('\r', ' '); ;
				}
				DataAccessEx.SetReasonForNotReceivedDetails (po, masterDets);
				adapter.NotifyDataSetChanged ();
			});
			alert.SetNegativeButton (GetString (Resource.String.cancel), delegate (object sender, DialogClickEventArgs e1) {
				// do nothing
			});

			Dialog dialog = alert.Create ();
			dialog.Show ();
			// Asks for the soft keyboard to be shown as soon as the dialog opens.
			dialog.Window.SetSoftInputMode (SoftInput.StateAlwaysVisible);
		}

		void SelectNotReceivedReason (List<ItemReceiptMasterDetailEx> masterDets, List<ReasonEx> reasons)
		{
			AlertDialog.Builder alert = new AlertDialog.Builder (this);

			alert.SetTitle ("Select Reason");

			// Holds the tapped index into reasons; it stays -1 until a choice is tapped, and OK
			// with -1 changes nothing.
			int which = -1;

			// A "None" entry with Id 0 is inserted at the front of the passed list, so index 0
			// clears the reason. For example, reasons A and B become None, A, B, and tapping B
			// (index 2) stores B's Id with B's description as the comment.
			reasons.Insert (0, new ReasonEx { Id = 0, Description = "None" });
			alert.SetSingleChoiceItems (reasons.Select (x => x.Description).ToArray (), -1, delegate (object s1, DialogClickEventArgs e1) {
				which = e1.Which;
			});
			alert.SetCancelable (false);

			alert.SetPositiveButton (GetString (Resource.String.okay), delegate (object s2, DialogClickEventArgs e2) {
				if (which > -1) {
					foreach (var d in masterDets) {
						d.NotReceivedReasonId = reasons [which].Id;
						// The comment mirrors the chosen description, or is emptied for None.
						d.NotReceivedComment = which == 0 ? "" : reasons [which].Description;
					}

					DataAccessEx.SetReasonForNotReceivedDetails (po, masterDets);
					adapter.NotifyDataSetChanged ();
				}
			});
			alert.SetNegativeButton (GetString (Resource.String.cancel), delegate (object s3, DialogClickEventArgs e3) {
				// nothing
			});

			Dialog dialog = alert.Create ();
			dialog.Show ();
		}

		// An existing clock-out time is kept; only the DateTime.MinValue default is replaced with
		// the current time.
		void Finalize_Click (object sender, EventArgs e)
		{
			if (po.ClockOut == DateTime.MinValue)
				po.ClockOut = DateTime.Now;
			SendPo ();
		}

		void SendPo ()
		{
			// The progress dialog is indeterminate and stays up until the worker's UI callback
			// dismisses it.
			var progressDialog = ProgressDialog.Show (this, this.GetString (Resource.String.pleasewaittitle), this.GetString (Resource.String.uploadttingtitle), true);

			WarehouseException ee = null;
			// Network work runs off the UI thread; only WarehouseException is caught, and it is
			// kept in ee for the UI callback.
			ThreadPool.QueueUserWorkItem (delegate {
				try {
                    // Each detail is passed to GetPODetails before the whole receipt is sent.
                    foreach (var d in po.Details)
                    {
						DataAccessEx.GetPODetails (po, d);
                    }
					DataAccessEx.SendPO (po);
				} catch (WarehouseException ex) {
					Logger.CreateLog (ex);
					ee = ex;
				} finally {
					// Runs after both success and a caught error, so the progress dialog is always
					// dismissed on the UI thread.
					RunOnUiThread (delegate {
						progressDialog.Dismiss ();

						if (ee != null) {
							this.DisplayDialog (GetString (Resource.String.msgResultTitle), ee.Message, GetString (Resource.String.okay), delegate {
								// Only a TransactionStatus error deletes the receipt and navigates
								// away; with any other error the user stays on this screen after
								// the message.
								if (ee.Type == WarehouseExceptionType.TransactionStatus) {

									po.Delete ();

									// Purchase orders return to NewPOHeaderActivity and item
									// receipts to ItemReceiptHeaderActivity.
									var n = typeof (NewPOHeaderActivity);

									if (po.Type == EntityTypeEx.ItemReceipt) {
										n = typeof (ItemReceiptHeaderActivity);
									}

									Intent intent = new Intent (this, n);

									// Saved states are dropped down to the target. ClearTop clears
									// the screens above the target if it is already on the stack.
									// VendorId is passed along to the target.
									ActivityState.RemoveStatesUntilGetType (n.FullName);

									intent.AddFlags (ActivityFlags.ClearTop);
									intent.PutExtra ("VendorId", po.VendorId);
									StartActivity (intent);
								}
							});
						}
						else {
							this.DisplayDialog (GetString (Resource.String.msgMessageTitle), "Item Receipt sent successfully", GetString (Resource.String.okay), delegate {

								// The success path deletes the receipt and navigates exactly as
								// the TransactionStatus error path does.
								po.Delete ();

								var n = typeof (NewPOHeaderActivity);

								if (po.Type == EntityTypeEx.ItemReceipt) {
									n = typeof (ItemReceiptHeaderActivity);
								}

								Intent intent = new Intent (this, n);

								ActivityState.RemoveStatesUntilGetType (n.FullName);

								intent.AddFlags (ActivityFlags.ClearTop);
								intent.PutExtra ("VendorId", po.VendorId);
								StartActivity (intent);
							});
						}
					});
				}
			});
		}

		void CollapseClick (object sender, EventArgs e)
		{
			if (collapseLayout.Visibility == ViewStates.Gone) {
				collapseLayout.Visibility = ViewStates.Visible;
				collapseImage.SetImageResource (Resource.Drawable.arrowup);
			}
			else {
				collapseLayout.Visibility = ViewStates.Gone;
				collapseImage.SetImageResource (Resource.Drawable.arrowdown);
			}
		}

		void HideCollapsableLayout (object IntentSender, EventArgs arg)
		{
			collapseLayout.Visibility = ViewStates.Gone;
		}

		// Returns an animator whose every update sets the collapsible layout's height to the
		// current value between start and end; the caller starts it.
		ValueAnimator SlideAnimator (int start, int end) 
		{
			ValueAnimator animator = ValueAnimator.OfInt (start, end);
			animator.Update += (object sender, ValueAnimator.AnimatorUpdateEventArgs e) => {
				int value = (int) animator.AnimatedValue;
				ViewGroup.LayoutParams layoutParams = collapseLayout.LayoutParameters;
				layoutParams.Height = value;
				collapseLayout.LayoutParameters = layoutParams;
			};

			return animator;
		}

		// Back goes through OnBackPressed; returning true consumes every key, not only Back.
		public override bool OnKeyDown (Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
				GoBack ();

			return true;
		}

		void GoBack ()
		{
			OnBackPressed ();;
		}

		// Single-detail version of the reason flow, reached from a row's note button.
		void EnterReason (ItemReceiptMasterDetailEx masterDet)
		{
			var reasons = ReasonEx.GetReasons (ReasonType.No_Received);
			if (reasons.Count > 0)
				SelectNotReceivedReason (masterDet, reasons);
			else
				EnterNotReceivedComment (masterDet);
		}

		void EnterNotReceivedComment (ItemReceiptMasterDetailEx masterDet)
		{
			AlertDialog.Builder alert = new AlertDialog.Builder (this);

			LinearLayout layout = new LinearLayout (this);
			layout.Orientation = Android.Widget.Orientation.Vertical;

			alert.SetMessage ("");
			alert.SetTitle (GetString (Resource.String.CommentString));

			EditText comment = new EditText (this);
			layout.AddView (comment);

			alert.SetView (layout);
			alert.SetCancelable (false);

			// Unlike the bulk dialog, the text box is prefilled with this detail's current
			// comment.
			comment.Text = masterDet.NotReceivedComment;

			alert.SetPositiveButton (GetString (Resource.String.okay), delegate (object sender, DialogClickEventArgs e1) {
				masterDet.NotReceivedComment = (comment.Text ?? string.Empty).Replace ('\n', ' ').Replace('\r', ' '); ;
				DataAccessEx.SetReasonForNotReceivedDetails (po, new List<ItemReceiptMasterDetailEx> { masterDet });
				adapter.NotifyDataSetChanged ();
			});
			alert.SetNegativeButton (GetString (Resource.String.cancel), delegate (object sender, DialogClickEventArgs e1) {
				// do nothing
			});

			Dialog dialog = alert.Create ();
			dialog.Show ();
			dialog.Window.SetSoftInputMode (SoftInput.StateAlwaysVisible);
		}

		void SelectNotReceivedReason (ItemReceiptMasterDetailEx masterDet, List<ReasonEx> reasons)
		{
			AlertDialog.Builder alert = new AlertDialog.Builder (this);

			alert.SetTitle ("Select Reason");

			int which = -1;

			reasons.Insert (0, new ReasonEx { Id = 0, Description = "None" });
			alert.SetSingleChoiceItems (reasons.Select (x => x.Description).ToArray (), -1, delegate (object s1, DialogClickEventArgs e1) {
				which = e1.Which;
			});
			alert.SetCancelable (false);

			alert.SetPositiveButton (GetString (Resource.String.okay), delegate (object s2, DialogClickEventArgs e2) {
				if (which > -1) {
					masterDet.NotReceivedReasonId = reasons [which].Id;
					masterDet.NotReceivedComment = which == 0 ? "" : reasons [which].Description;
					DataAccessEx.SetReasonForNotReceivedDetails (po, new List<ItemReceiptMasterDetailEx> { masterDet });
					adapter.NotifyDataSetChanged ();
				}
			});
			alert.SetNegativeButton (GetString (Resource.String.cancel), delegate (object s3, DialogClickEventArgs e3) {
				// nothing
			});

			Dialog dialog = alert.Create ();
			dialog.Show ();
		}

		// Binds rows straight from the activity's lines list; item ids are the row positions.
		class DetailsAdapter : BaseAdapter
		{
			ItemReceiptReasonsActivity activity;

			public DetailsAdapter (ItemReceiptReasonsActivity context)
			{
				this.activity = context;
			}

			public override int Count {
				get { return activity.lines.Count; }
			}

			public override Java.Lang.Object GetItem (int position)
			{
				return activity.lines [position];
			}

			public override long GetItemId (int position)
			{
				return position;
			}

			public override View GetView (int position, View convertView, ViewGroup parent)
			{
				// Handlers are attached only when a row view is first inflated. Recycled views
				// keep them, and because the Tags are reset on every bind, they act on the row now
				// shown.
				var newView = convertView == null;

				var view = convertView ?? activity.LayoutInflater.Inflate (Resource.Layout.itemReceiptReasonLine, parent, false);
				var line = activity.lines [position];
				var masterDet = line.Detail;

				var productTV = view.FindViewById<TextView> (Resource.Id.productNameTV);
				var quantOrdTV = view.FindViewById<TextView> (Resource.Id.quantOrdTV);
				var quantRecTV = view.FindViewById<TextView> (Resource.Id.quantRecTV);

				var noteButton = view.FindViewById<Button> (Resource.Id.noteButton);

				var checkBox = view.FindViewById<CheckBox> (Resource.Id.detelteCheckbox);

				productTV.Text = masterDet.Product.Name;

				quantOrdTV.Text = "Ordered: " + masterDet.TotalOrdered;
				quantRecTV.Text = "Received: " + masterDet.TotalReceived;

				productTV.SetTextColor (activity.Resources.GetColor (Resource.Color.darkyellow));

				checkBox.Checked = line.Selected;

				// The note button shows the current comment, or "Reason" when none is set.
				noteButton.Text = !String.IsNullOrEmpty (masterDet.NotReceivedComment) ? masterDet.NotReceivedComment : "Reason";

				noteButton.Tag = masterDet;
				checkBox.Tag = line;

				if (newView) {
					noteButton.Click += View_Click;
					checkBox.Click += Checkbox_Click;
				}

				return view;
			}

			/// <summary>
			/// Copies the checkbox state into the Line so the selection survives view recycling and
			/// is seen by SelectReason_Click.
			/// </summary>
			void Checkbox_Click (object sender, EventArgs e)
			{
				var line = (sender as View).Tag as Line;
				line.Selected = (sender as CheckBox).Checked;
			}

			void View_Click (object sender, EventArgs e)
			{
				var detail = (sender as View).Tag as ItemReceiptMasterDetailEx;
				activity.EnterReason (detail);
			}
		}
	}
}
