/*
 * Lists paired Bluetooth devices as printer choices, keeps the chosen printer in Config and builds
 * the printer object that Config names. Printing first asks for a copy count. It then runs the
 * caller's delegate with that count on a thread-pool thread behind a progress dialog. Any
 * non-empty text the delegate returns, or a thrown exception's message, is shown as an error on
 * the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Bluetooth;
using BelnoLix;

namespace DrameTia
{
	public class PrinterDescription
	{
		public string Name { get; set; }
		public string Address { get; set; }

		public override string ToString()
		{
			return Name;
		}
	}

	public static class PrinterProvider
	{
		static readonly string[] CopiesChoices = { "1", "2", "3", "4", "5" };

		/// <summary>
		/// Never returns null: a missing adapter or bonded set, or an exception (which is logged),
		/// gives the list built so far. Unnamed devices are listed under their address, so every
		/// entry has visible text.
		/// </summary>
		public static IList<PrinterDescription> AvailablePrinters()
		{
			var list = new List<PrinterDescription>();

			try
			{
				var adapter = BluetoothAdapter.DefaultAdapter;
				if (adapter == null || adapter.BondedDevices == null)
					return list;

				foreach (BluetoothDevice device in adapter.BondedDevices)
					list.Add(new PrinterDescription() { Name = string.IsNullOrEmpty(device.Name) ? device.Address : device.Name, Address = device.Address });
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
			}

			return list;
		}

		public static string PrinterAddress
		{
			get { return Config.LabelPrinterAddress; }
			set
			{
				Config.LabelPrinterAddress = value;
				// The name comes from the devices paired right now; if value is not among them,
				// the address changes but the previously stored name stays.
				var printer = AvailablePrinters().FirstOrDefault(x => x.Address == value);
				if (printer != null)
					Config.LabelPrinterName = printer.Name;
				Config.SaveSettings();
			}
		}

		public static IPrinter CurrentPrinter()
		{
			IPrinter printer = null;

			try
			{
				// An empty or unresolvable type name, a type that is not a concrete IPrinter, and
				// a throwing constructor all leave printer null, so ZebraFourInchesPrinter is used
				// instead.
				Type type = string.IsNullOrEmpty(Config.PrinterToUse) ? null : Type.GetType(Config.PrinterToUse);
				if (type != null && typeof(IPrinter).IsAssignableFrom(type) && !type.IsAbstract)
					printer = (IPrinter)Activator.CreateInstance(type);
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
			}

			if (printer == null)
				printer = new ZebraFourInchesPrinter();

			printer.FillDictionary();

			return printer;
		}

		public static void PrintDocument(Activity activity, Func<int, string> print)
		{
			AskCopiesAndPrint(activity, activity.GetString(Resource.String.printers), print);
		}

		public static void PrintLabelDocument(Activity activity, Func<int, string> print)
		{
			AskCopiesAndPrint(activity, "Labels to print", print);
		}

		static void AskCopiesAndPrint(Activity activity, string title, Func<int, string> print)
		{
			if (string.IsNullOrEmpty(PrinterAddress))
			{
				activity.DisplayDialog(activity.GetString(Resource.String.printers), "There is no printer selected. Please set up a printer.");
				return;
			}

			var builder = new AlertDialog.Builder(activity);
			builder.SetTitle(title);
			// e.Which is the zero-based row, so tapping "3" (row 2) prints with copies = 3.
			builder.SetItems(CopiesChoices, (sender, e) => Print(activity, print, e.Which + 1));
			builder.SetNegativeButton(activity.GetString(Resource.String.cancel), (sender, e) => { });
			builder.SetCancelable(false);
			builder.Create().Show();
		}

		static void Print(Activity activity, Func<int, string> print, int copies)
		{
			var progress = ProgressDialog.Show(activity, activity.GetString(Resource.String.please_wait), activity.GetString(Resource.String.loading), true);

			ThreadPool.QueueUserWorkItem(state =>
			{
				string result;

				try
				{
					// A null or empty return means success; any other text is the error to show.
					result = print(copies);
				}
				catch (Exception ex)
				{
					Logger.CreateLog(ex);
					result = ex.Message;
				}

				// Dialogs are touched only on the UI thread, and the progress dialog is dismissed
				// whether the print succeeded or failed.
				activity.RunOnUiThread(() =>
				{
					progress.Dismiss();

					if (!string.IsNullOrEmpty(result))
						activity.DisplayDialog(activity.GetString(Resource.String.error), result);
				});
			});
		}
	}
}
