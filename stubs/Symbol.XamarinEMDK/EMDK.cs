// Stand-in of Zebra's EMDK for Xamarin (Symbol.XamarinEMDK): the EMDK manager and the barcode scanner of a Zebra device; the device feeds scans in through Scanner.SimulateScan.
using System;
using System.Collections.Generic;
using Android.Content;
using Symbol.XamarinEMDK.Barcode;

namespace Symbol.XamarinEMDK
{
	public partial class EMDKResults : Java.Lang.Object
	{
		public enum STATUS_CODE
		{
			Success,
			Failure,
			NullPointer,
		}

		internal EMDKResults(STATUS_CODE code) { StatusCode = code; }

		public STATUS_CODE StatusCode { get; private set; }
	}

	public partial class EMDKManager : Java.Lang.Object
	{
		public interface IEMDKListener
		{
			void OnOpened(EMDKManager emdkManager);
			void OnClosed();
		}

		public sealed partial class FEATURE_TYPE : Java.Lang.Object
		{
			readonly string name;

			FEATURE_TYPE(string name) { this.name = name; }

			public static readonly FEATURE_TYPE Barcode = new FEATURE_TYPE("BARCODE");
			public static readonly FEATURE_TYPE Profile = new FEATURE_TYPE("PROFILE");

			public override string ToString() => name;
		}

		readonly IEMDKListener listener;
		BarcodeManager barcodeManager;

		EMDKManager(IEMDKListener listener) { this.listener = listener; }

		// Opens the manager; the listener's OnOpened runs later on the UI queue, once it is ready.
		public static EMDKResults GetEMDKManager(Context context, IEMDKListener listener)
		{
			if (context == null || listener == null)
				return new EMDKResults(EMDKResults.STATUS_CODE.NullPointer);
			var manager = new EMDKManager(listener);
			Android.App.Host.Post(() => listener.OnOpened(manager));
			return new EMDKResults(EMDKResults.STATUS_CODE.Success);
		}

		public Java.Lang.Object GetInstance(FEATURE_TYPE featureType)
		{
			if (featureType == FEATURE_TYPE.Barcode)
				return barcodeManager ?? (barcodeManager = new BarcodeManager());
			// Profile and any other feature give null in this stub, unlike EMDK, which returns a
			// ProfileManager for Profile.
			return null;
		}

		public void Release(FEATURE_TYPE featureType)
		{
			if (featureType == FEATURE_TYPE.Barcode && barcodeManager != null)
			{
				barcodeManager.Release();
				barcodeManager = null;
			}
		}

		public void Release()
		{
			Release(FEATURE_TYPE.Barcode);
			// OnClosed runs on every Release here; in EMDK it reports the manager being closed by
			// the EMDK service itself, not a Release by the app.
			listener.OnClosed();
		}
	}
}

namespace Symbol.XamarinEMDK.Barcode
{
	public enum ScannerResults
	{
		Success,
		Failure,
		ScannerNotEnabled,
		ScannerInUse,
	}

	public partial class BarcodeManager : Java.Lang.Object
	{
		public sealed partial class DeviceIdentifier : Java.Lang.Object
		{
			DeviceIdentifier() { }

			public static readonly DeviceIdentifier Default = new DeviceIdentifier();
		}

		Scanner scanner;

		internal BarcodeManager() { }

		public Scanner GetDevice(DeviceIdentifier deviceIdentifier) => scanner ?? (scanner = new Scanner());

		internal void Release()
		{
			if (scanner != null)
				scanner.Release();
			scanner = null;
		}
	}

	public partial class ScanDataCollection : Java.Lang.Object
	{
		public sealed partial class LabelType : Java.Lang.Object
		{
			readonly string name;

			LabelType(string name) { this.name = name; }

			public static readonly LabelType Code128 = new LabelType("CODE128");
			public static readonly LabelType Qrcode = new LabelType("QRCODE");

			public override string ToString() => name;
		}

		public partial class ScanData : Java.Lang.Object
		{
			internal ScanData(string data, LabelType labelType)
			{
				Data = data;
				LabelType = labelType;
				TimeStamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
			}

			public string Data { get; private set; }

			public LabelType LabelType { get; private set; }

			public string TimeStamp { get; private set; }
		}

		readonly List<ScanData> data;

		internal ScanDataCollection(ScannerResults result, List<ScanData> data)
		{
			Result = result;
			this.data = data;
		}

		public ScannerResults Result { get; private set; }

		public IList<ScanData> GetScanData() => data;
	}

	public partial class StatusData : Java.Lang.Object
	{
		public enum ScannerStates
		{
			Disabled,
			Idle,
			Waiting,
			Scanning,
			Error,
		}

		internal StatusData(ScannerStates state) { State = state; }

		public ScannerStates State { get; private set; }
	}

	// One read is pending after Read(); a scan delivers its data and ends the read, and the scanner goes back to Idle.
	public partial class Scanner : Java.Lang.Object
	{
		public enum TriggerTypes
		{
			Hard,
			Soft,
			SoftAlways,
			SoftOnce,
		}

		public partial class DataEventArgs : EventArgs
		{
			public DataEventArgs(ScanDataCollection p0) { P0 = p0; }

			public ScanDataCollection P0 { get; private set; }
		}

		public partial class StatusEventArgs : EventArgs
		{
			public StatusEventArgs(StatusData p0) { P0 = p0; }

			public StatusData P0 { get; private set; }
		}

		static readonly List<Scanner> enabledScanners = new List<Scanner>();

		internal Scanner() { }

		public event EventHandler<DataEventArgs> Data;

		public event EventHandler<StatusEventArgs> Status;

		public bool IsEnabled { get; private set; }

		public bool IsReadPending { get; private set; }

		/// <summary>
		/// TriggerType is stored but never read here: in EMDK a soft trigger type lets Read start a
		/// scan without the hardware trigger, while here data arrives only through SimulateScan.
		/// </summary>
		public TriggerTypes TriggerType { get; set; } = TriggerTypes.Hard;

		void RaiseStatus(StatusData.ScannerStates state) { Status?.Invoke(this, new StatusEventArgs(new StatusData(state))); }

		public void Enable()
		{
			if (IsEnabled)
				return;
			IsEnabled = true;
			lock (enabledScanners)
				enabledScanners.Add(this);
			RaiseStatus(StatusData.ScannerStates.Idle);
		}

		public void Disable()
		{
			if (!IsEnabled)
				return;
			IsEnabled = false;
			IsReadPending = false;
			lock (enabledScanners)
				enabledScanners.Remove(this);
			RaiseStatus(StatusData.ScannerStates.Disabled);
		}

		public void Read()
		{
			// Failures throw InvalidOperationException here, unlike EMDK, whose Read throws
			// ScannerException, so catch blocks written for ScannerException do not see them.
			if (!IsEnabled)
				throw new InvalidOperationException("Scanner is not enabled");
			if (IsReadPending)
				throw new InvalidOperationException("A read is already pending");
			IsReadPending = true;
			RaiseStatus(StatusData.ScannerStates.Waiting);
		}

		public void CancelRead()
		{
			if (!IsReadPending)
				return;
			IsReadPending = false;
			RaiseStatus(StatusData.ScannerStates.Idle);
		}

		internal void Release()
		{
			Disable();
			Data = null;
			Status = null;
		}

		// The trigger was pressed over a barcode: every enabled scanner with a pending read reports it.
		public static void SimulateScan(string data, bool isQr)
		{
			Scanner[] scanners;
			lock (enabledScanners)
				scanners = enabledScanners.ToArray();
			foreach (var scanner in scanners)
			{
				if (!scanner.IsReadPending)
					continue;
				scanner.IsReadPending = false;
				scanner.RaiseStatus(StatusData.ScannerStates.Scanning);
				var collection = new ScanDataCollection(ScannerResults.Success, new List<ScanDataCollection.ScanData>
				{
					new ScanDataCollection.ScanData(data, isQr ? ScanDataCollection.LabelType.Qrcode : ScanDataCollection.LabelType.Code128),
				});
				scanner.Data?.Invoke(scanner, new DataEventArgs(collection));
				scanner.RaiseStatus(StatusData.ScannerStates.Idle);
			}
		}
	}
}
