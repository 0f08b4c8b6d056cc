/*
 * Base screen for picking an order: it binds the order header views, makes a details section
 * expand and collapse, and writes an order's header data into those views. Subclasses drive it.
 * They call SetContentView with a layout that has these ids, then call InitializeActivity, and
 * only after setting order do they call FillPickingFields. OnCreate does nothing extra, so both
 * calls are the subclass's job.
 */
using DrameTia;
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using BelnoLix.Activities;
using Exception = System.Exception;

namespace BelnoLix
{
	[Activity(Label = "Pick Order", MainLauncher = false, LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.Locale | Android.Content.PM.ConfigChanges.ScreenSize, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Exported = true)]
	[IntentFilter(new[] { "elmetro.PickOrder" }, Categories = new[] { "android.intent.category.DEFAULT" })]
	public class PickingActivity : ElmetroScanActivityEx
	{
		// Header views. They stay null until InitializeActivity finds them in the current content
		// view.
		protected TextView clientNameTV;
		protected ImageView collapseImage;
		protected TextView pickNumberTV;
		protected TextView orderNumberTV;
		protected TextView shipviaTV;
		protected TextView shipDateTV;
		protected TextView commentTV;
		protected TextView pickerCommentTV;

		// Tapping clickeableLayout shows or hides collapseLayout, which holds the extra order
		// details.
		protected LinearLayout clickeableLayout;
		protected LinearLayout collapseLayout;

		// Set by subclasses. FillPickingFields reads order directly, so it must be loaded first.
		protected string orderId;
		protected OrderEx order;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		// Needs SetContentView called beforehand; otherwise FindViewById returns null and the
		// Click subscription below throws.
		protected virtual void InitializeActivity()
		{
			clientNameTV = FindViewById<TextView>(Resource.Id.clientNameText);
			collapseImage = FindViewById<ImageView>(Resource.Id.collapseImage);
			pickNumberTV = FindViewById<TextView>(Resource.Id.pickNumberText);
			orderNumberTV = FindViewById<TextView>(Resource.Id.orderNumberText);
			shipviaTV = FindViewById<TextView>(Resource.Id.shipviaText);
			shipDateTV = FindViewById<TextView>(Resource.Id.shipDateText);
			commentTV = FindViewById<TextView>(Resource.Id.commentNText);
			pickerCommentTV = FindViewById<TextView>(Resource.Id.pickerCommentText);

			clickeableLayout = FindViewById<LinearLayout>(Resource.Id.clickeableLayout);
			collapseLayout = FindViewById<LinearLayout>(Resource.Id.collapseLayout);

			clickeableLayout.Click += CollapseClick;
			// The section starts collapsed with the down arrow, which is the state CollapseClick
			// checks first.
			collapseLayout.Visibility = ViewStates.Gone;
			collapseImage.SetImageResource(Resource.Drawable.arrowdown);
		}

		// Toggles on the section's current visibility. The up arrow marks it expanded and the down
		// arrow marks it collapsed.
		void CollapseClick(object sender, EventArgs e)
		{
			if (collapseLayout.Visibility == ViewStates.Gone)
			{
				collapseLayout.Visibility = ViewStates.Visible;
				collapseImage.SetImageResource(Resource.Drawable.arrowup);
			}
			else
			{
				collapseLayout.Visibility = ViewStates.Gone;
				collapseImage.SetImageResource(Resource.Drawable.arrowdown);
			}
		}

		protected void FillPickingFields()
		{
			clientNameTV.Text = order.ClientName;
			pickNumberTV.Text = "Pick #: " + order.OrderNumber;
			orderNumberTV.Text = "Order #: " + order.SalesOrderNumber;

			// For a transfer order this label replaces the one set just above.
			if (order.OrderType == OrderType.TransferOrder)
			{
				orderNumberTV.Text = "Transfer Order #: " + order.SalesOrderNumber;
			}

			// Adds the shipment number as a second line of the same view when the customization
			// flag is on.
			if (Config.WestshoreCustomization)
				orderNumberTV.Text += "\nJob #: " + order.ShipmentNumber;

			shipviaTV.Text = "Ship Via: " + order.ShipVia;
			// DateTime.MinValue means no ship date: the text gets an empty value and the view is
			// hidden below.
			shipDateTV.Text = "Ship Date #: " + (order.ShipDate == DateTime.MinValue ? "" : order.ShipDate.ToShortDateString());
			commentTV.Text = order.Comment;
			pickerCommentTV.Text = order.PickerComment;

			shipviaTV.Visibility = !string.IsNullOrEmpty(order.ShipVia) ? ViewStates.Visible : ViewStates.Gone;
			shipDateTV.Visibility = order.ShipDate != DateTime.MinValue ? ViewStates.Visible : ViewStates.Gone;

			// The comment containers are looked up here, and each is hidden when its text is null
			// or empty.
			LinearLayout ll = FindViewById<LinearLayout>(Resource.Id.commentNLayout);
			ll.Visibility = !string.IsNullOrEmpty(order.Comment) ? ViewStates.Visible : ViewStates.Gone;

			LinearLayout ll2 = FindViewById<LinearLayout>(Resource.Id.pickerCommentNLayout);
			ll2.Visibility = !string.IsNullOrEmpty(order.PickerComment) ? ViewStates.Visible : ViewStates.Gone;
		}
	}
}
