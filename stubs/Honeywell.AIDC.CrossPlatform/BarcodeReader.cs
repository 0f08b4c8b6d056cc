// Stand-in of Honeywell's Honeywell.AIDC.CrossPlatform barcode reader API; the device feeds scans in through BarcodeReader.SimulateScan.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Honeywell.AIDC.CrossPlatform
{
	public partial class BarcodeDataArgs : EventArgs
	{
		public BarcodeDataArgs(string data, uint symbologyType, string symbologyName, DateTime timeStamp)
		{
			Data = data;
			SymbologyType = symbologyType;
			SymbologyName = symbologyName;
			TimeStamp = timeStamp;
		}

		public string Data { get; private set; }
		public uint SymbologyType { get; private set; }
		public string SymbologyName { get; private set; }
		public DateTime TimeStamp { get; private set; }
	}

	public static partial class BarcodeSymbologies
	{
		public const uint Code128 = 0x6A;
		public const uint Qr = 0x73;
	}

	public partial class BarcodeReaderInfo
	{
		public BarcodeReaderInfo(string scannerName, string friendlyName)
		{
			ScannerName = scannerName;
			FriendlyName = friendlyName;
		}

		public string ScannerName { get; private set; }
		public string FriendlyName { get; private set; }
	}

	public partial class BarcodeReader
	{
		public const string DefaultReaderName = "dcs.scanner.imager";

		static readonly List<BarcodeReader> openReaders = new List<BarcodeReader>();

		public partial class Result
		{
			public enum Codes
			{
				SUCCESS = 0,
				READER_ALREADY_OPENED = 1,
				NO_ACTIVE_CONNECTION = 2,
				INVALID_PARAMETER = 3,
				EXCEPTION = 4,
			}

			public Result(Codes code, string message)
			{
				Code = code;
				Message = message;
			}

			public Codes Code { get; private set; }
			public string Message { get; private set; }
		}

		readonly Dictionary<string, object> settings = new Dictionary<string, object>();

		public BarcodeReader() : this(DefaultReaderName) { }

		public BarcodeReader(string readerName)
		{
			ReaderName = string.IsNullOrEmpty(readerName) ? DefaultReaderName : readerName;
		}

		public string ReaderName { get; private set; }

		public bool IsReaderOpened { get; private set; }

		public bool IsEnabled { get; private set; }

		public event EventHandler<BarcodeDataArgs> BarcodeDataReady;

		/// <summary>
		/// Always returns one fixed internal reader in this stub, while the real API reports the
		/// readers actually present on the device.
		/// </summary>
		public static Task<IList<BarcodeReaderInfo>> GetConnectedBarcodeReaders()
		{
			IList<BarcodeReaderInfo> list = new List<BarcodeReaderInfo> { new BarcodeReaderInfo(DefaultReaderName, "Internal Scanner") };
			return Task.FromResult(list);
		}

		public Task<Result> OpenAsync()
		{
			lock (openReaders)
			{
				if (IsReaderOpened)
					return Task.FromResult(new Result(Result.Codes.READER_ALREADY_OPENED, "Reader already opened"));
				IsReaderOpened = true;
				IsEnabled = true;
				openReaders.Add(this);
			}
			return Task.FromResult(new Result(Result.Codes.SUCCESS, "Success"));
		}

		public Task<Result> CloseAsync()
		{
			lock (openReaders)
			{
				if (!IsReaderOpened)
					return Task.FromResult(new Result(Result.Codes.NO_ACTIVE_CONNECTION, "Reader not opened"));
				IsReaderOpened = false;
				openReaders.Remove(this);
			}
			return Task.FromResult(new Result(Result.Codes.SUCCESS, "Success"));
		}

		public Task<Result> EnableAsync(bool enable)
		{
			if (!IsReaderOpened)
				return Task.FromResult(new Result(Result.Codes.NO_ACTIVE_CONNECTION, "Reader not opened"));
			IsEnabled = enable;
			return Task.FromResult(new Result(Result.Codes.SUCCESS, "Success"));
		}

		public Task<Result> SetSettingsAsync(Dictionary<string, object> newSettings)
		{
			if (!IsReaderOpened)
				return Task.FromResult(new Result(Result.Codes.NO_ACTIVE_CONNECTION, "Reader not opened"));
			if (newSettings == null)
				return Task.FromResult(new Result(Result.Codes.INVALID_PARAMETER, "No settings"));
			// Settings are only stored in this stub and never affect later scans, while on a real
			// reader they configure the scan engine.
			lock (settings)
				foreach (var kv in newSettings)
					settings[kv.Key] = kv.Value;
			return Task.FromResult(new Result(Result.Codes.SUCCESS, "Success"));
		}

		// Delivers one decoded barcode to every opened, enabled reader, as the scan engine does.
		public static void SimulateScan(string data, bool isQr)
		{
			BarcodeReader[] readers;
			lock (openReaders)
				readers = openReaders.ToArray();
			foreach (var reader in readers)
			{
				if (!reader.IsEnabled)
					continue;
				var args = new BarcodeDataArgs(data, isQr ? BarcodeSymbologies.Qr : BarcodeSymbologies.Code128, isQr ? "QR Code" : "Code 128", DateTime.Now);
				var handler = reader.BarcodeDataReady;
				if (handler != null)
					handler(reader, args);
			}
		}
	}
}
