/*
 * Lets the user choose printers and a label format. On open the radio buttons reflect
 * Config.PrinterToUse, and Save writes a Zebra printer type back only when ZPL is chosen together
 * with a width, then persists settings and calls SetupPrinter. The label and report buttons each
 * open a dialog that lists PrinterProvider.AvailablePrinters by name. Tapping a printer stores its
 * address and name for that role and saves at once. Back finishes the screen without saving the
 * radio choices.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Nfc;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using DrameTia;

namespace BelnoLix
{
	[Activity(Label = "Setup Printer", MainLauncher = false, LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.Locale
		 | ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait, Exported = true)]
	public class SetupPrinterActivity : ElmetroActivityEx
	{

		RadioButton zpl;
		RadioButton text;
		RadioButton fourInches;
		RadioButton threeInches;

		Button labelPrinter;
		Button receiptPrinter;
		Button saveBtn;

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			SetContentView (Resource.Layout.SetupPrinter);

			RequestedOrientation = ScreenOrientation.Portrait;

			zpl = FindViewById<RadioButton> (Resource.Id.zpl);
			text = FindViewById<RadioButton> (Resource.Id.text);
			fourInches = FindViewById<RadioButton> (Resource.Id.fourInches);
			threeInches = FindViewById<RadioButton> (Resource.Id.threeInches);

			labelPrinter = FindViewById<Button> (Resource.Id.labelPrinterBtn);
			receiptPrinter = FindViewById<Button> (Resource.Id.receiptPrinterBtn);
			saveBtn = FindViewById<Button> (Resource.Id.saveBtn);

			labelPrinter.Click += LabelPrinter_Click;
			receiptPrinter.Click += ReceiptPrinter_Click;
			saveBtn.Click += SaveBtn_Click;

			// ZPL is checked for either Zebra type, and each width button matches one type, so any
			// other configured printer leaves all three unchecked.
			zpl.Checked = Config.PrinterToUse == typeof (ZebraFourInchesPrinter).FullName
				|| Config.PrinterToUse == typeof (ZebraThreeInchesPrinter).FullName;

			fourInches.Checked = Config.PrinterToUse == typeof (ZebraFourInchesPrinter).FullName;
			threeInches.Checked = Config.PrinterToUse == typeof (ZebraThreeInchesPrinter).FullName;
		}

		void SaveBtn_Click (object sender, EventArgs e)
		{
			// If ZPL is not checked, or no width is, PrinterToUse keeps its previous value.
			// Settings are still saved and SetupPrinter still runs.
			if (zpl.Checked &&  fourInches.Checked)
				Config.PrinterToUse = typeof (ZebraFourInchesPrinter).FullName;
			else if (zpl.Checked && threeInches.Checked)
				Config.PrinterToUse = typeof (ZebraThreeInchesPrinter).FullName;

			Config.SaveSettings();

			SetupPrinter ();
		}

		void ReceiptPrinter_Click(object sender, EventArgs e)
		{
			var b = new AlertDialog.Builder(this);
			b.SetTitle ("Report Printer");

			var infalter = LayoutInflater.From (this);
			var view = infalter.Inflate(Resource.Layout.SetupPrinterItem, null);

			var textView = view.FindViewById<TextView>(Resource.Id.setupPrinterHeaderText);

			// Whether a printer is defined is decided by the stored address, but the header shows
			// the stored name.
			if (String.IsNullOrEmpty(Config.ReceiptPrinterAddress))
				textView.Text = "Not Defined";
			else
				textView.Text = "Default Printer: " + Config.ReceiptPrinterName;

			// Fetched once per dialog. The tap handler indexes this same list by row position, so
			// row n maps to printers[n].
			var printers = PrinterProvider.AvailablePrinters();
			ListView listView = view.FindViewById<ListView> (Resource.Id.setupPrinterItemsList);
			var adapter = new ArrayAdapter(this, Android.Resource.Layout.SimpleListItem1, printers.Select(x => x.Name).ToList());
			listView.Adapter = adapter;

			b.SetView(view);
			b.SetNegativeButton (GetString (Resource.String.cancel), delegate( object sender1, DialogClickEventArgs e1 ) {
				return;
			});
			// Not cancelable, so the dialog closes only through its cancel button or a printer
			// tap.
			b.SetCancelable (false);

			var dialog = b.Create ();
			// Saves immediately on tap, independent of the screen's Save button.
			listView.ItemClick += (o, args) => {
				var printer = printers[args.Position];
				Config.ReceiptPrinterAddress = printer.Address;
				Config.ReceiptPrinterName = printer.Name;
				Config.SaveSettings();

				if (dialog != null)
					dialog.Cancel ();
			};

			dialog.Show ();
		}

		void LabelPrinter_Click (object sender, EventArgs e)
		{
			var b = new AlertDialog.Builder(this);
			b.SetTitle ("Label Printer");

			var infalter = LayoutInflater.From (this);
			var view = infalter.Inflate(Resource.Layout.SetupPrinterItem, null);

			var textView = view.FindViewById<TextView>(Resource.Id.setupPrinterHeaderText);

			if (String.IsNullOrEmpty (Config.LabelPrinterAddress))
				textView.Text = "Not Defined";
			else
				textView.Text = "Default Printer: " + Config.LabelPrinterName;

			var printers = PrinterProvider.AvailablePrinters ();
			ListView listView = view.FindViewById<ListView> (Resource.Id.setupPrinterItemsList);
			var adapter = new ArrayAdapter (this, Android.Resource.Layout.SimpleListItem1, printers.Select (x => x.Name).ToList ());
			listView.Adapter = adapter;

			b.SetView(view);
			// Same flow as the report printer dialog, except that it writes the label printer
			// fields and puts cancel in the neutral button slot.
			b.SetNeutralButton (GetString (Resource.String.cancel), delegate (object sender1, DialogClickEventArgs e1) {
				return;
			});
			b.SetCancelable (false);

			var dialog = b.Create ();
			listView.ItemClick += (o, args) => {
				var printer = printers[args.Position];
				Config.LabelPrinterAddress = printer.Address;
				Config.LabelPrinterName = printer.Name;
				Config.SaveSettings();

				if (dialog != null)
					dialog.Cancel ();
			};

			dialog.Show();
		}

		public override bool OnKeyDown(Android.Views.Keycode keyCode, KeyEvent e)
		{
			if(keyCode == Keycode.Back)
			{
				GoBack();
			}

			// All keys are reported handled, and only Back acts.
			return true;
		}

		void GoBack()
		{
			this.Finish();
		}
	}
}
