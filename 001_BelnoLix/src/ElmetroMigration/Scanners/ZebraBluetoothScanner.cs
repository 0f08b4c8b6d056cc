/*
 * Receives barcodes from SdkHandler events, queues them and hands them to ScannedBarcode.Deliver
 * one at a time while IsWorking is false. Construction subscribes to the event and tries to
 * reconnect the scanner saved in Config.CurrentScannerPath, recording it in Globals.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.OS;
using BarcodeSannerApp.API;
using ScannerControlApp.API;

namespace DrameTia
{
	public class ZebraBluetoothScanner
	{
		class ScannedCode
		{
			public string Data { get; set; }
			public bool IsQr { get; set; }
		}

		readonly List<ScannedCode> barcodeList = new List<ScannedCode>();
		bool isWorking;

		public event EventHandler HandleData;
		public event EventHandler HandleDataQR;

		public bool IsWorking
		{
			get { return isWorking; }
			// Setting false posts one DeliverNext to the main looper; setting true only holds the
			// queue.
			set
			{
				isWorking = value;
				if (!isWorking)
					new Handler(Looper.MainLooper).Post(DeliverNext);
			}
		}

		public bool IsConnected
		{
			get { return Globals.ConnectedScanner != null && Globals.ConnectedScanner.IsConnected; }
		}

		public ZebraBluetoothScanner()
		{
			SdkHandler.BarcodeReceived += SdkHandler_BarcodeReceived;
			ConnectLastScanner();
		}

		void ConnectLastScanner()
		{
			// The saved file holds the name on its first line and the ID on its second; with fewer
			// lines, nothing is reconnected.
			if (IsConnected || !File.Exists(Config.CurrentScannerPath))
				return;

			try
			{
				var lines = File.ReadAllLines(Config.CurrentScannerPath);
				if (lines.Length < 2)
					return;

				string name = lines[0].Trim();
				string id = lines[1].Trim();

				var scanners = SdkHandler.GetScanerList();
				// A scanner matching both ID and name is preferred; otherwise the first scanner
				// with that name is used.
				var scanner = scanners.FirstOrDefault(x => x.Id == id && x.Name == name) ?? scanners.FirstOrDefault(x => x.Name == name);
				if (scanner == null)
				{
					Logger.CreateLog("Zebra scanner " + name + " is not available");
					return;
				}

				scanner.ScannerObject.Connect();
				Globals.ConnectedScanner = scanner.ScannerObject;
				Globals.ConnectedId = scanner.Id;
				Globals.ConnectedRow = scanners.IndexOf(scanner);
				Logger.CreateLog("Zebra scanner connected: " + name);
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
			}
		}

		public void ClearBarcodeList()
		{
			lock (barcodeList)
				barcodeList.Clear();
		}

		void SdkHandler_BarcodeReceived(object sender, BarcodeEventArgs e)
		{
			lock (barcodeList)
				barcodeList.Add(new ScannedCode { Data = e.Data, IsQr = e.IsQr });

			DeliverNext();
		}

		/// <summary>
		/// Delivers at most one code per call, oldest first. If A and B arrive while busy, clearing
		/// IsWorking delivers A, and B waits for the next clear or the next arriving barcode.
		/// </summary>
		void DeliverNext()
		{
			if (isWorking)
				return;

			ScannedCode code;
			lock (barcodeList)
			{
				if (barcodeList.Count == 0)
					return;
				code = barcodeList[0];
				barcodeList.RemoveAt(0);
			}

			ScannedBarcode.Deliver(this, code.Data, code.IsQr, HandleData, HandleDataQR);
		}
	}
}
