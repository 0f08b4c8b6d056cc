/*
 * Wraps the Honeywell AIDC BarcodeReader. Opening it enables Code 128, GS1-128 and QR decoding,
 * and each decoded barcode goes to ScannedBarcode.Deliver unless IsWorking is set.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Honeywell.AIDC.CrossPlatform;

namespace DrameTia
{
	public class HoneywellWorker
	{
		readonly BarcodeReader barcodeReader;

		public event EventHandler HandleData;
		public event EventHandler HandleDataQR;

		public bool IsWorking { get; set; }

		public bool IsOpened
		{
			get { return barcodeReader.IsReaderOpened; }
		}

		public HoneywellWorker()
		{
			barcodeReader = new BarcodeReader();
			barcodeReader.BarcodeDataReady += BarcodeReader_BarcodeDataReady;
		}

		/// <summary>
		/// This is async void, so callers cannot wait for the reader to open, and failures are only
		/// logged. An already-open reader counts as success and has its settings applied again.
		/// </summary>
		public async void OpenBarcodeReader()
		{
			try
			{
				var result = await barcodeReader.OpenAsync();
				if (result.Code != BarcodeReader.Result.Codes.SUCCESS && result.Code != BarcodeReader.Result.Codes.READER_ALREADY_OPENED)
				{
					Logger.CreateLog("Honeywell reader not opened: " + result.Message);
					return;
				}

				var settings = new Dictionary<string, object>();
				settings.Add("DEC_CODE128_ENABLED", true);
				settings.Add("DEC_GS1_128_ENABLED", true);
				settings.Add("DEC_QR_ENABLED", true);
				// Settings are applied before decoding is enabled.
				await barcodeReader.SetSettingsAsync(settings);
				await barcodeReader.EnableAsync(true);
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
			}
		}

		public async void CloseBarcodeReader()
		{
			try
			{
				if (barcodeReader.IsReaderOpened)
					await barcodeReader.CloseAsync();
			}
			catch (Exception ex)
			{
				Logger.CreateLog(ex);
			}
		}

		/// <summary>
		/// Scans that arrive while busy are logged and dropped rather than queued.
		/// </summary>
		void BarcodeReader_BarcodeDataReady(object sender, BarcodeDataArgs e)
		{
			if (IsWorking)
			{
				Logger.CreateLog("Scanner busy, barcode ignored: " + e.Data);
				return;
			}

			ScannedBarcode.Deliver(this, e.Data, e.SymbologyType == BarcodeSymbologies.Qr, HandleData, HandleDataQR);
		}
	}
}
