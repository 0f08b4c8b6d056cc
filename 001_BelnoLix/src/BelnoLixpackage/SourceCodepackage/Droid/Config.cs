/*
 * Holds the app's shared settings as static properties, loads them from Android default shared
 * preferences, saves them back, and builds the file paths the app stores data under. Initialize
 * must run first with an Activity: it stores that Activity in CurrentContext, which every
 * preference read and write, the Version getter and the device id lookup use. AssigntValues fills
 * the properties from preferences, using a fixed fallback for each key, and creates the data,
 * image and cycle-count folders. SaveSettings and SaveDownloadStatus each write back a separate
 * group of values. SetConfigSettings replaces the workflow settings from a pipe-separated
 * key=value string and saves them, while SerializeConfig, GetAuthString and GetDeviceInfo turn the
 * current state into text.
 */
using System;
using System.Text;

using System.IO;

using System.Globalization;

using LaceByteArray = System.Byte[];
using Android.App;
using Android.OS;
using Android.Content;
using Android.Content.PM;
using Android.Telephony;
using Android.Preferences;

using Environment = System.Environment;

namespace DrameTia
{
    /// <summary>
    /// Everything is static, so every screen shares one copy of each setting. Values live only in
    /// memory until SaveSettings or SaveDownloadStatus writes them, and a new process sees only
    /// what was committed.
    /// </summary>
    public static class Config
    {
        // Path constants
        static string codebase = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        /// <summary>
        /// Relative folder name that DataPath joins to codebase. If a rooted path is assigned
        /// through the setter, Path.Combine returns that path on its own and codebase is dropped.
        /// </summary>
        static string datapath = "Data";

        public static string ProductImageMappingFile
        {
            get
            {
                // Sits under ImageStorePath, not DataPath, so changing DataPath does not move it.
                // With the defaults this is codebase/Images/map.txt.
                return Path.Combine(ImageStorePath, "map.txt");
            }
        }

        public static string EmployeesPath
        {
            get
            {
                // Like the other files under DataPath, this path is rebuilt on every read, so a
                // change to DataPath takes effect here at once. With the default folder it is
                // codebase/Data/employees.xml.
                return Path.Combine(DataPath, "employees.xml");
            }
        }

        public static string CurrentScannerPath
        {
            get
            {
                return Path.Combine(DataPath, "currentZebraScanner.txt");
            }
        }

        public static string ActivitiesStatePath
        {
            get
            {
                return Path.Combine(DataPath, "activitystates.xml");
            }
        }

        /// <summary>
        /// Images are kept directly under codebase, beside the data folder, and this segment has no
        /// setter.
        /// </summary>
        static string imagePath = "Images";
        public static string ImageStorePath
        {
            get
            {
                // Recomputed on each read from codebase and the fixed Images segment.
                return Path.Combine(codebase, imagePath);
            }
        }

        public static string LogFile
        {
            get
            {
                // The current log file; LogFilePrevious below is a second file name in the same
                // folder.
                return Path.Combine(DataPath, "log.txt");
            }
        }

        public static string LogFilePrevious
        {
            get
            {
                return Path.Combine(DataPath, "log1.txt");
            }
        }

        /// <summary>
        /// Same DataPath rule applies. The file name is fixed, so renaming it here leaves any file
        /// already on the device behind.
        /// </summary>
        public static string CompanyInfoStoreFile
        {
            get
            {
                return Path.Combine(DataPath, "companies.cvs");
            }
        }

        /// <summary>
        /// The getter joins codebase with the current datapath segment, and the setter changes only
        /// that segment. For example, after DataPath = "X" the path becomes codebase/X, and every
        /// path built from DataPath follows.
        /// </summary>
        public static string DataPath
        {
            get
            {
                // Path.Combine inserts the separator, so datapath needs no leading or trailing
                // slash.
                return Path.Combine(codebase, datapath);
            }
            set
            {
                // Nothing here creates the new folder; AssigntValues makes it only when Initialize
                // runs.
                datapath = value;
            }
        }

        public static string ExportImportPath
        {
            get
            {
                // Fixed archive path at codebase level, outside DataPath.
                return Path.Combine(codebase, "ElmeTroData.zip");
            }
        }

        static string cycleCountPath = "CurrentCycleCounts";
        /// <summary>
        /// Nested under DataPath, so it moves with both DataPath and its own setter. The defaults
        /// give codebase/Data/CurrentCycleCounts.
        /// </summary>
        public static string CurrentCycleCountPath
        {
            get
            {
                // DataPath is resolved first, so setting either DataPath or this segment moves the
                // folder.
                return Path.Combine(DataPath, cycleCountPath);
            }
            set
            {
                // As with DataPath, assigning here does not create the folder.
                cycleCountPath = value;
            }
        }

		public static string DatabasePath
		{
			get
			{
				// Both database files sit under DataPath and are rebuilt on each read.
				return Path.Combine(DataPath, "database.db");
			}
		}

		public static string DatabaseExPath
		{
			get
			{
				return Path.Combine(DataPath, "databaseEx.db");
			}
		}

        // Common info
        public static Android.App.Activity CurrentContext { get; set; }

        /// <summary>
        /// Returns a new Color built from RGB 204, 255, 255 on each read. Color is a struct, so
        /// each caller gets its own value.
        /// </summary>
        public static Android.Graphics.Color BlueColor { get { return new Android.Graphics.Color(204, 255, 255); } }

        // Preferences keys
        const string PortKey = "Port";
        const string IPAddressGatewayKey = "IPAddressGateway";
        /// <summary>
        /// This key stores SalesmanId. AssigntValues, SaveSettings and SerializeConfig all use it
        /// for that value.
        /// </summary>
        const string VendorIdKey = "VendorId";
        const string SalesmanNameKey = "SalesmanNameKey";
        const string UsernameKey = "UsernameKey";
        const string UserPasswordKey = "UserPasswordKey";
        const string LabelPrinterAddressKey = "LabelPrinterAddressKey";
        const string LabelPrinterNameKey = "LabelPrinterNameKey";
        const string ReceiptPrinterNameKey = "ReceiptPrinterNameKey";
        const string ReceiptPrinterAddressKey = "ReceiptPrinterAddressKey";
        /// <summary>
        /// Keys from here on carry a W_ prefix. Each string serves three roles: it is the
        /// preference key, the key SetConfigSettings matches case-insensitively, and the label
        /// SerializeConfig prints. Changing a value orphans any setting already stored under the
        /// old key.
        /// </summary>
        const string PrinterToUseKey = "W_PrinterToUseKey";
        const string ScannerToUseKey = "W_ScannerToUseKey";
        const string ZebraLabelTemplateIdKey = "W_ZebraLabelTemplateIdKey";
        const string RoundKey = "W_RoundKey";
        const string MaxLabelToPrintKey = "W_MaxLabelToPrintKey";
        const string InactivityMinutesKey = "W_InactivityMinutesKey";
        const string SystemWorkFlowKey = "W_SystemWorkFlowKey";
        const string BarcodeDecoderKey = "W_BarcodeDecoderKey";
        const string CheckInKey = "W_CheckInKey";
        const string CheckInventoryKey = "W_CheckInventoryKey";
        const string CycleCountKey = "W_CycleCountKey";
        const string ItemReceiptKey = "W_ItemReceiptKey";
        const string PackOrderKey = "W_PackOrderKey";
        const string PickingKey = "W_PickingKey";
        const string PrintLabelKey = "W_PrintLabelKey";
        const string ReturnsKey = "W_ReturnsKey";
        const string ShippingKey = "W_ShippingKey";
        const string TransferKey = "W_TransferKey";
        const string WestshoreCustomizationKey = "W_WestshoreCustomizationKey";
        const string ChristieCustomizationKey = "W_ChristieCustomizationKey";
        const string BrarenoCustomizationKey = "W_BrarenoCustomizationKey";
        /// <summary>
        /// The stored key text differs from the constant's name. Preferences and SetConfigSettings
        /// match the text, not the name.
        /// </summary>
        const string AllowCheckInInReceivingKey = "W_AllowCheckInInItemReceiptKey";
        const string PrintLabelPerReceivedQtyKey = "W_PrintLabelPerReceivedQtyKey";
        const string AllowChangeUoMInReceivingKey = "W_AllowChangeUoMInReceivingKey";
        const string ReceiveMoreThanOrderedKey = "W_ReceiveMoreThanOrderedKey";
        const string BlindReceivingKey = "W_BlindReceivingKey";
        const string PalletizeKey = "W_PalletizeKey";
        const string ScanRequiredInPickingKey = "W_ScanRequiredInPickingKey";
        const string PickMoreThanOrderedKey = "W_PickMoreThanOrderedKey";
        const string PickLessThanOrderedKey = "W_PickLessThanOrderedKey";

		/// <summary>
		/// Defaults to 9987 when nothing is stored.
		/// </summary>
		public static int Port { get; set; }

		public static string IPAddressGateway { get; set; }

		/// <summary>
		/// Read from and written to VendorIdKey. It is also the number after the '=' in
		/// GetAuthString.
		/// </summary>
		public static int SalesmanId { get; set; }

		public static string SalesmanName { get; set; }

		public static string Username { get; set; }

        /// <summary>
        /// SaveSettings stores this as a preference string. SerializeConfig includes neither
        /// Username nor this value.
        /// </summary>
        public static string UserPassword { get; set; }

        public static string LabelPrinterAddress { get; set; }

        public static string LabelPrinterName { get; set; }

        public static string ReceiptPrinterAddress { get; set; }

        public static string ReceiptPrinterName { get; set; }

        /// <summary>
        /// SetConfigSettings does not reset this, so it keeps its earlier value when the config
        /// string has no printer entry.
        /// </summary>
        public static string PrinterToUse { get; set; }

        /// <summary>
        /// Defaults to 2 from preferences. Like PrinterToUse, SetConfigSettings leaves it unchanged
        /// unless the string names it.
        /// </summary>
        public static int ScannerToUse { get; set; }

        public static int ZebraLabelTemplateId { get; set; }

        /// <summary>
        /// With a private setter, only AssigntValues and SetConfigSettings change this value, as
        /// with every property declared the same way below. Both use 2 as the default.
        /// </summary>
        public static int Round { get; private set; }

        /// <summary>
        /// Falls back to 100 when read from preferences, but SetConfigSettings resets it to 50
        /// before parsing.
        /// </summary>
        public static int MaxLabelToPrint { get; private set; }

        /// <summary>
        /// Defaults to 10 both in preferences and in SetConfigSettings.
        /// </summary>
        public static int InactivityMinutes { get; private set; }

        public static string SystemWorkFlow { get; private set; }

        public static int BarcodeDecoder { get; private set; }

        /// <summary>
        /// Set by GetDeviceID to "Warehouse" followed by the stored id. It is null until that
        /// method runs.
        /// </summary>
        public static string DeviceId { get; set; }

        /// <summary>
        /// The Enable flags default to false, both from preferences and in SetConfigSettings. A
        /// module is off unless a config string turns it on with a value above zero.
        /// </summary>
        public static bool EnableCheckIn { get; set; }

        public static bool EnableCheckInventory { get; set; }

        public static bool EnableCycleCount { get; set; }

        public static bool EnableItemReceipt { get; set; }

        public static bool EnablePackOrder { get; set; }

        public static bool EnablePicking { get; set; }

        public static bool EnablePrintLabel { get; set; }

        public static bool EnableReturns { get; set; }

        public static bool EnableShipping { get; set; }

        public static bool EnableTransfer { get; set; }

        /// <summary>
        /// The three customization flags can only be changed inside this class, and
        /// SetConfigSettings resets them to false.
        /// </summary>
        public static bool WestshoreCustomization { get; private set; }

        public static bool ChristieCustomization { get; private set; }

        public static bool BrarenoCustomization { get; private set; }

        /// <summary>
        /// Unlike the receiving and picking flags around it, this one has a public setter.
        /// </summary>
        public static bool AllowCheckInInReceiving { get; set; }

        public static bool PrintLabelPerReceivedQty { get; private set; }

        public static bool AllowChangeUoMInReceiving { get; private set; }

        public static bool ReceiveMoreThanOrdered { get; private set; }

        public static bool BlindReceiving { get; private set; }

        public static bool Palletize { get; private set; }

        public static bool ScanRequiredInPicking { get; private set; }

        public static bool PickMoreThanOrdered { get; private set; }

        public static bool PickLessThanOrdered { get; private set; }

        /// <summary>
        /// SaveDownloadStatus saves the Last…Update times as ticks. A missing value loads as ticks
        /// 0, which is DateTime.MinValue.
        /// </summary>
        public static DateTime LastProductsUpdate { get; set; }

        public static DateTime LastProductsImgUpdate { get; set; }

        public static DateTime LastVendorsUpdate { get; set; }

        public static DateTime LastParameterUpdate { get; set; }

        public static DateTime LastQrUpdate { get; set; }

        public static DateTime LastMasterDetailUpdate { get; set; }

        public static DateTime LastCategoriesUpdate { get; set; }

        /// <summary>
        /// This string and the three ints below are saved together by SaveDownloadStatus;
        /// SaveSettings does not touch them.
        /// </summary>
        public static string CurrentProcessingFile { get; set; }

        public static int CurrentProcessingFileType { get; set; }

        /// <summary>
        /// Loads as -1 when nothing is stored, while the line count loads as 0.
        /// </summary>
        public static int CurrentProcessingFileLine { get; set; }

        public static int CurrentProcessingFileLinesCount { get; set; }

        /// <summary>
        /// Numbered from 1, so the stored default of 0 for CurrentProcessingFileType matches
        /// neither member.
        /// </summary>
        public enum DownloadFileType
        {
            Product = 1,
            Parameters = 2
        }

        /// <summary>
        /// Writes only the download-progress group: the update times as long ticks, plus the
        /// current file name, type, line and line count. It uses literal key strings that must
        /// match the ones AssigntValues reads. It needs CurrentContext from Initialize.
        /// </summary>
        public static void SaveDownloadStatus()
        {
            // The preferences wrapper is disposed at the end of the block, after the editor has
            // committed.
            using (var prefs = PreferenceManager.GetDefaultSharedPreferences(Config.CurrentContext))
            {
                var editor = prefs.Edit();
                // Ticks hold the full date and time value, so a stored 0 round-trips to
                // DateTime.MinValue.
                editor.PutLong("LastProductsUpdate", LastProductsUpdate.Ticks);
                editor.PutLong("LastProductsImgUpdate", LastProductsImgUpdate.Ticks);
                editor.PutLong("LastVendorsUpdate", LastVendorsUpdate.Ticks);
                editor.PutLong("LastParameterUpdate", LastParameterUpdate.Ticks);
                editor.PutLong("LastQrUpdate", LastQrUpdate.Ticks);
                editor.PutLong("LastMasterDetailUpdate", LastMasterDetailUpdate.Ticks);
                editor.PutLong("LastCategoriesUpdate", LastCategoriesUpdate.Ticks);
                editor.PutString("CurrentProcessingFile", CurrentProcessingFile);
                editor.PutInt("CurrentProcessingFileType", CurrentProcessingFileType);
                editor.PutInt("CurrentProcessingFileLine", CurrentProcessingFileLine);
                editor.PutInt("CurrentProcessingFileLinesCount", CurrentProcessingFileLinesCount);
                // Commit writes all the pairs at once, synchronously, before the method returns.
                editor.Commit();
            }
        }

		public static string Version
		{
            // Queries the package manager on every read, and throws if CurrentContext has not been
            // set. Flag 0 asks for basic package info, and VersionName is the version text of the
            // installed package.
            get { return CurrentContext.PackageManager.GetPackageInfo(CurrentContext.PackageName, 0).VersionName; }
		}

		/// <summary>
		/// Keeps one id per installation. The first run copies the Android secure id into a file in
		/// the app's private files folder, and later runs read it back from that file. The
		/// "Warehouse" prefix is added after the read or write, so the file holds the bare id and
		/// repeated starts do not stack prefixes; a stored abc gives Warehouseabc.
		/// </summary>
		static void GetDeviceID()
		{
			// http://stackoverflow.com/questions/2785485/is-there-a-unique-android-device-id
			// http://android-developers.blogspot.rs/2011/03/identifying-app-installations.html

			var installationIdentifierFile = System.IO.Path.Combine(Config.CurrentContext.FilesDir.AbsolutePath, "instalation.id");

            // ReadToEnd returns the whole file. The writer below adds no newline, so the text read
            // back equals the text written.
            if (File.Exists(installationIdentifierFile))
            {
                // The reader is disposed at the end of the block, which releases the file.
                using (var inputStream = new StreamReader(installationIdentifierFile))
                {
                    DeviceId = inputStream.ReadToEnd();
                }
            }
            else
            {
                    // Reached only when the file is missing. The raw value is saved before the
                    // prefix is added.
                    DeviceId = Android.Provider.Settings.Secure.GetString(Config.CurrentContext.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
                    // StreamWriter creates the file, or overwrites it if one appeared in between.
                    using (var outputStream = new StreamWriter(installationIdentifierFile))
                    {
                        outputStream.Write(DeviceId);
                    }
            }

            // Runs after both branches.
            DeviceId = "Warehouse" + DeviceId;
        }

        // Initialization, data access methods
		// How this is used:
		//   MyActivity.onCreate() -> Config.Initialize()
		public static void Initialize(Activity referenceActivity)
		{
			// Must come first, because AssigntValues, GetDeviceID, Version and both save methods
			// all read CurrentContext.
			CurrentContext = referenceActivity;

            // Any exception is logged and swallowed, so these calls never make Initialize throw.
            // If AssigntValues fails, GetDeviceID is skipped and DeviceId is not refreshed.
            // Properties assigned before the failure keep their new values; the rest keep their
            // old ones.
            try
            {
                AssigntValues();
                GetDeviceID();
            }
            catch (Exception ex)
            {
                // Two log calls: a fixed marker line, then the exception itself.
                Logger.CreateLog("EROR IN INITIALIZE CONFIG");
                Logger.CreateLog(ex);
            }
		}

        /// <summary>
        /// Loads every setting from default shared preferences, using a fixed fallback for each
        /// key, then makes sure the data, image and cycle-count folders exist. The folder checks
        /// run after the using block and read the current path properties, so a DataPath set before
        /// Initialize decides where the folders are created.
        /// </summary>
        static void AssigntValues()
        {
            using (var prefs = PreferenceManager.GetDefaultSharedPreferences(Config.CurrentContext))
            {
                // SalesmanId comes from VendorIdKey; 0 means nothing has been stored.
                SalesmanId = prefs.GetInt(VendorIdKey, 0);
				SalesmanName = prefs.GetString(SalesmanNameKey, string.Empty);
				Username = prefs.GetString(UsernameKey, string.Empty);
                UserPassword = prefs.GetString(UserPasswordKey, string.Empty);
                // Fallbacks apply only to keys that were never saved. Once SaveSettings has run,
                // every key it writes has a stored value.
                Port = prefs.GetInt(PortKey, 9987);
                IPAddressGateway = prefs.GetString(IPAddressGatewayKey, "app.warehouse-gateway.example");
                LabelPrinterAddress = prefs.GetString(LabelPrinterAddressKey, string.Empty);
                LabelPrinterName = prefs.GetString(LabelPrinterNameKey, string.Empty);
				ReceiptPrinterAddress = prefs.GetString(ReceiptPrinterAddressKey, string.Empty);
                ReceiptPrinterName = prefs.GetString(ReceiptPrinterNameKey, string.Empty);
                PrinterToUse = prefs.GetString(PrinterToUseKey, "DrameTia.ZebraFourInchesPrinter");
                ScannerToUse = prefs.GetInt(ScannerToUseKey, 2);
                ZebraLabelTemplateId = prefs.GetInt(ZebraLabelTemplateIdKey, 1);
                Round = prefs.GetInt(RoundKey, 2);
                MaxLabelToPrint = prefs.GetInt(MaxLabelToPrintKey, 100);
                InactivityMinutes = prefs.GetInt(InactivityMinutesKey, 10);
                SystemWorkFlow = prefs.GetString(SystemWorkFlowKey, "");
                BarcodeDecoder = prefs.GetInt(BarcodeDecoderKey, 2);
                EnableCheckIn = prefs.GetBoolean(CheckInKey, false);
                EnableCheckInventory = prefs.GetBoolean(CheckInventoryKey, false);
                EnableCycleCount = prefs.GetBoolean(CycleCountKey, false);
                EnableItemReceipt = prefs.GetBoolean(ItemReceiptKey, false);
                EnablePackOrder = prefs.GetBoolean(PackOrderKey, false);
                EnablePicking = prefs.GetBoolean(PickingKey, false);
                EnablePrintLabel = prefs.GetBoolean(PrintLabelKey, false);
                EnableReturns = prefs.GetBoolean(ReturnsKey, false);
                EnableShipping = prefs.GetBoolean(ShippingKey, false);
                EnableTransfer = prefs.GetBoolean(TransferKey, false);
                WestshoreCustomization = prefs.GetBoolean(WestshoreCustomizationKey, false);
                ChristieCustomization = prefs.GetBoolean(ChristieCustomizationKey, false);
                BrarenoCustomization = prefs.GetBoolean(BrarenoCustomizationKey, false);
                AllowCheckInInReceiving = prefs.GetBoolean(AllowCheckInInReceivingKey, false);
                PrintLabelPerReceivedQty = prefs.GetBoolean(PrintLabelPerReceivedQtyKey, false);
                AllowChangeUoMInReceiving = prefs.GetBoolean(AllowChangeUoMInReceivingKey, false);
                ReceiveMoreThanOrdered = prefs.GetBoolean(ReceiveMoreThanOrderedKey, false);
                BlindReceiving = prefs.GetBoolean(BlindReceivingKey, false);
                Palletize = prefs.GetBoolean(PalletizeKey, false);
                ScanRequiredInPicking = prefs.GetBoolean(ScanRequiredInPickingKey, false);
                PickMoreThanOrdered = prefs.GetBoolean(PickMoreThanOrderedKey, false);
                PickLessThanOrdered = prefs.GetBoolean(PickLessThanOrderedKey, false);
                // A missing time gives new DateTime(0), the earliest DateTime.
                LastProductsUpdate = new DateTime(prefs.GetLong("LastProductsUpdate", 0));
                LastProductsImgUpdate = new DateTime(prefs.GetLong("LastProductsImgUpdate", 0));
                LastVendorsUpdate = new DateTime(prefs.GetLong("LastVendorsUpdate", 0));
                LastParameterUpdate = new DateTime(prefs.GetLong("LastParameterUpdate", 0));
                LastQrUpdate = new DateTime(prefs.GetLong("LastQrUpdate", 0));
                LastMasterDetailUpdate = new DateTime(prefs.GetLong("LastMasterDetailUpdate", 0));
                LastCategoriesUpdate = new DateTime(prefs.GetLong("LastCategoriesUpdate", 0));
                // Processing-state defaults are an empty file name, type 0, line -1 and count 0.
                CurrentProcessingFile = prefs.GetString("CurrentProcessingFile", "");
                CurrentProcessingFileType = prefs.GetInt("CurrentProcessingFileType", 0);
                CurrentProcessingFileLine = prefs.GetInt("CurrentProcessingFileLine", -1);
                CurrentProcessingFileLinesCount = prefs.GetInt("CurrentProcessingFileLinesCount", 0);
            }

            // CreateDirectory also builds any missing parent folders and does nothing for a folder
            // that already exists, so the Exists checks only save work.
            if (!Directory.Exists(DataPath))
                Directory.CreateDirectory(DataPath);

            if (!Directory.Exists(ImageStorePath))
                Directory.CreateDirectory(ImageStorePath);

            // CurrentCycleCountPath is inside DataPath, which the first check has already created.
            if (!Directory.Exists(CurrentCycleCountPath))
                Directory.CreateDirectory(CurrentCycleCountPath);
        }

		/// <summary>
		/// Writes back every setting AssigntValues reads, except the download times and
		/// processing-file fields, which belong to SaveDownloadStatus. It uses the same key
		/// constants, so the values reload unchanged on the next Initialize. SetConfigSettings
		/// calls it as its last step.
		/// </summary>
		public static void SaveSettings()
		{
			// Needs CurrentContext from Initialize to open the preferences.
			using (var prefs = PreferenceManager.GetDefaultSharedPreferences(Config.CurrentContext))
			{
				var editor = prefs.Edit();
				editor.PutInt(VendorIdKey, SalesmanId);
				editor.PutString(SalesmanNameKey, SalesmanName);
				editor.PutString(UsernameKey, Username);
                editor.PutString(UserPasswordKey, UserPassword);
                editor.PutInt(PortKey, Port);
				editor.PutString(IPAddressGatewayKey, IPAddressGateway);
				editor.PutString(LabelPrinterNameKey, LabelPrinterName);
				editor.PutString(LabelPrinterAddressKey, LabelPrinterAddress);
				editor.PutString(ReceiptPrinterNameKey, ReceiptPrinterName);
				editor.PutString(ReceiptPrinterAddressKey, ReceiptPrinterAddress);
                editor.PutString(PrinterToUseKey, PrinterToUse);
                editor.PutInt(ScannerToUseKey, ScannerToUse);
                editor.PutInt(ZebraLabelTemplateIdKey, ZebraLabelTemplateId);
                editor.PutInt(RoundKey, Round);
                editor.PutInt(MaxLabelToPrintKey, MaxLabelToPrint);
                editor.PutInt(InactivityMinutesKey, InactivityMinutes);
                editor.PutString(SystemWorkFlowKey, SystemWorkFlow);
                editor.PutInt(BarcodeDecoderKey, BarcodeDecoder);
                editor.PutBoolean(CheckInKey, EnableCheckIn);
                editor.PutBoolean(CheckInventoryKey, EnableCheckInventory);
                editor.PutBoolean(CycleCountKey, EnableCycleCount);
                editor.PutBoolean(ItemReceiptKey, EnableItemReceipt);
                editor.PutBoolean(PackOrderKey, EnablePackOrder);
                editor.PutBoolean(PickingKey, EnablePicking);
                editor.PutBoolean(PrintLabelKey, EnablePrintLabel);
                editor.PutBoolean(ReturnsKey, EnableReturns);
                editor.PutBoolean(ShippingKey, EnableShipping);
                editor.PutBoolean(TransferKey, EnableTransfer);
                editor.PutBoolean(WestshoreCustomizationKey, WestshoreCustomization);
                editor.PutBoolean(ChristieCustomizationKey, ChristieCustomization);
                editor.PutBoolean(BrarenoCustomizationKey, BrarenoCustomization);
                editor.PutBoolean(AllowCheckInInReceivingKey, AllowCheckInInReceiving);
                editor.PutBoolean(ScanRequiredInPickingKey, ScanRequiredInPicking);
                editor.PutBoolean(PrintLabelPerReceivedQtyKey, PrintLabelPerReceivedQty);
                editor.PutBoolean(AllowChangeUoMInReceivingKey, AllowChangeUoMInReceiving);
                editor.PutBoolean(ReceiveMoreThanOrderedKey, ReceiveMoreThanOrdered);
                editor.PutBoolean(PickMoreThanOrderedKey, PickMoreThanOrdered);
                editor.PutBoolean(PickLessThanOrderedKey, PickLessThanOrdered);
                editor.PutBoolean(BlindReceivingKey, BlindReceiving);
                editor.PutBoolean(PalletizeKey, Palletize);
                // Commits all the pairs together, synchronously.
                editor.Commit();
            }
        }

        /// <summary>
        /// Parses '|'-separated key=value pairs after first resetting the workflow settings to
        /// defaults, so any setting missing from the string ends at its default rather than its old
        /// value. PrinterToUse and ScannerToUse are not reset. Keys are compared case-insensitively
        /// with the key constants, including the W_ prefix. For example,
        /// "W_PickingKey=1|w_roundkey=3" leaves EnablePicking true, Round 3 and MaxLabelToPrint 50.
        /// </summary>
        public static void SetConfigSettings(string configSettings)
        {
            // The reset runs before parsing, so every call starts from the same baseline instead
            // of the previous config.
            ZebraLabelTemplateId = 1;
            Round = 2;
            MaxLabelToPrint = 50;
            InactivityMinutes = 10;
            SystemWorkFlow = "";
            BarcodeDecoder = 2;
            EnableCheckIn = false;
            EnableCheckInventory = false;
            EnableCycleCount = false;
            EnableItemReceipt = false;
            EnablePackOrder = false;
            EnablePicking = false;
            EnablePrintLabel = false;
            EnableReturns = false;
            EnableShipping = false;
            EnableTransfer = false;
            WestshoreCustomization = false;
            ChristieCustomization = false;
            BrarenoCustomization = false;
            AllowChangeUoMInReceiving = false;
            PrintLabelPerReceivedQty = false;
            ScanRequiredInPicking = false;
            AllowCheckInInReceiving = false;
            ReceiveMoreThanOrdered = false;
            PickLessThanOrdered = false;
            PickMoreThanOrdered = false;
            BlindReceiving = false;
            Palletize = false;

            // Splitting an empty string yields one empty item, which matches no key. A null string
            // throws here, outside the try, leaving the reset values in memory and unsaved.
            var list = configSettings.Split('|');
            foreach (var item in list)
            {
                // Only parts[0] and parts[1] are used, so "A=1=2" reads the value 1. An item
                // without '=' throws IndexOutOfRangeException on parts[1]; the exception is logged
                // and the item skipped. Keys are not trimmed, so a space next to a key stops it
                // from matching.
                var parts = item.Split('=');
                try
                {
                    // Each check ends in continue, so one item sets at most one setting. An
                    // unknown key falls through every check and is ignored.
                    if (string.Compare(parts[0], PrinterToUseKey, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        PrinterToUse = parts[1];
                        continue;
                    }

                    if (string.Compare(parts[0], ScannerToUseKey, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        // Integers are parsed with the invariant culture, so digits read the same
                        // under any device locale. A value such as 2.5 throws, and the exception
                        // is logged.
                        ScannerToUse = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture);
                        continue;
                    }

                    if (string.Compare(parts[0], ZebraLabelTemplateIdKey, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        ZebraLabelTemplateId = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture);
                        continue;
                    }

                    if (string.Compare(parts[0], RoundKey, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        Round = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture);
                        continue;
                    }

                    if (string.Compare(parts[0], MaxLabelToPrintKey, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        MaxLabelToPrint = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture);
                        continue;
                    }

                    if (string.Compare(parts[0], InactivityMinutesKey, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        InactivityMinutes = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture);
                        continue;
                    }

                    if (string.Compare(parts[0], SystemWorkFlowKey, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        // Text values are taken as they are, including an empty string after '='.
                        SystemWorkFlow = parts[1];
                        continue;
                    }

                    if (string.Compare(parts[0], BarcodeDecoderKey, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        BarcodeDecoder = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture);
                        continue;
                    }

                    if (string.Compare(parts[0], CheckInKey, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        // Any integer above zero turns the flag on; 0 or a negative number turns
                        // it off. Text such as "true" is not an integer, so Convert throws
                        // FormatException, the flag keeps its reset value of false, and the loop
                        // continues.
                        EnableCheckIn = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture) > 0 ? true : false;
                        continue;
                    }

                    if (string.Compare(parts[0], CheckInventoryKey, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        EnableCheckInventory = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture) > 0 ? true : false;
                        continue;
                    }

                    if (string.Compare(parts[0], CycleCountKey, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        EnableCycleCount = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture) > 0 ? true : false;
                        continue;
                    }

                    if (string.Compare(parts[0], ItemReceiptKey, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        EnableItemReceipt = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture) > 0 ? true : false;
                        continue;
                    }

                    if (string.Compare(parts[0], PackOrderKey, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        EnablePackOrder = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture) > 0 ? true : false;
                        continue;
                    }

                    if (string.Compare(parts[0], PickingKey, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        EnablePicking = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture) > 0 ? true : false;
                        continue;
                    }

                    if (string.Compare(parts[0], PrintLabelKey, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        EnablePrintLabel = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture) > 0 ? true : false;
                        continue;
                    }

                    if (string.Compare(parts[0], ReturnsKey, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        EnableReturns = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture) > 0 ? true : false;
                        continue;
                    }

                    if (string.Compare(parts[0], ShippingKey, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        EnableShipping = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture) > 0 ? true : false;
                        continue;
                    }

                    if (string.Compare(parts[0], TransferKey, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        EnableTransfer = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture) > 0 ? true : false;
                        continue;
                    }

                    if (string.Compare(parts[0], WestshoreCustomizationKey, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        WestshoreCustomization = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture) > 0 ? true : false;
                        continue;
                    }

                    if (string.Compare(parts[0], ChristieCustomizationKey, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        ChristieCustomization = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture) > 0 ? true : false;
                        continue;
                    }

                    if (string.Compare(parts[0], BrarenoCustomizationKey, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        BrarenoCustomization = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture) > 0 ? true : false;
                        continue;
                    }

                    if (string.Compare(parts[0], AllowCheckInInReceivingKey, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        AllowCheckInInReceiving = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture) > 0 ? true : false;
                        continue;
                    }

                    if (string.Compare(parts[0], ScanRequiredInPickingKey, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        ScanRequiredInPicking = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture) > 0 ? true : false;
                        continue;
                    }

                    if (string.Compare(parts[0], PrintLabelPerReceivedQtyKey, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        PrintLabelPerReceivedQty = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture) > 0 ? true : false;
                        continue;
                    }

                    if (string.Compare(parts[0], AllowChangeUoMInReceivingKey, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        AllowChangeUoMInReceiving = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture) > 0 ? true : false;
                        continue;
                    }

                    if (string.Compare(parts[0], ReceiveMoreThanOrderedKey, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        ReceiveMoreThanOrdered = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture) > 0 ? true : false;
                        continue;
                    }

                    if (string.Compare(parts[0], PickMoreThanOrderedKey, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        PickMoreThanOrdered = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture) > 0 ? true : false;
                        continue;
                    }

                    if (string.Compare(parts[0], PickLessThanOrderedKey, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        PickLessThanOrdered = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture) > 0 ? true : false;
                        continue;
                    }

                    if (string.Compare(parts[0], BlindReceivingKey, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        BlindReceiving = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture) > 0 ? true : false;
                        continue;
                    }

                    if (string.Compare(parts[0], PalletizeKey, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        Palletize = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture) > 0 ? true : false;
                        continue;
                    }
                }
                catch(Exception ex)
                {
                    // This catch is per item, so one bad pair is logged and the remaining pairs
                    // still apply.
                    Logger.CreateLog(ex);
                }
            }

            // Runs after all the pairs are applied and before SaveSettings, so it sees the new
            // values.
            WarehouseModule.SetModules();
            // Saves the parsed values, including the defaults for keys the string did not contain.
            SaveSettings();
        }

        /// <summary>
        /// Builds a readable report with one entry per line: device build fields, the selected
        /// company's details, the version, the device id and most settings as key=value. Booleans
        /// print as True or False and lines end with Environment.NewLine, so this text is not in
        /// the '|' and 1/0 form that SetConfigSettings parses.
        /// </summary>
        public static string SerializeConfig()
        {
            // One StringBuilder collects every line, and the result ends with a trailing newline.
            var sb = new StringBuilder();

            sb.Append("Android Version");
            sb.Append("=");
            // Packs five build fields into a single value.
            sb.Append(string.Format("Version Codename: {0}  Release: {1} Incremental: {2} Sdk: {3} SdkInt {4}", Build.VERSION.Codename, Build.VERSION.Release, Build.VERSION.Incremental, Build.VERSION.Sdk, Build.VERSION.SdkInt));
            sb.Append(Environment.NewLine);

            sb.Append("Android Model");
            sb.Append("=");
            sb.Append(Build.Model);
            sb.Append(Environment.NewLine);

            sb.Append("Android Device");
            sb.Append("=");
            sb.Append(Build.Device);
            sb.Append(Environment.NewLine);

            sb.Append("Android Brand");
            sb.Append("=");
            sb.Append(Build.Brand);
            sb.Append(Environment.NewLine);

            sb.Append("Android Display");
            sb.Append("=");
            sb.Append(Build.Display);
            sb.Append(Environment.NewLine);

            sb.Append("Android Board");
            sb.Append("=");
            sb.Append(Build.Board);
            sb.Append(Environment.NewLine);

            sb.Append("Android Host");
            sb.Append("=");
            sb.Append(Build.Host);
            sb.Append(Environment.NewLine);

            sb.Append("Android Manufacturer");
            sb.Append("=");
            sb.Append(Build.Manufacturer);
            sb.Append(Environment.NewLine);

            sb.Append("Android Product");
            sb.Append("=");
            sb.Append(Build.Product);
            sb.Append(Environment.NewLine);

            // The company lines use a two-space indent and " : " instead of key=value.
            var info = CompanyInfo.SelectedCompany;

            sb.Append("  Company name : " + info.CompanyName);
            sb.Append(Environment.NewLine);
            sb.Append("  Company CompanyAddress1 : " + info.CompanyAddress1);
            sb.Append(Environment.NewLine);
            sb.Append("  Company CompanyAddress2 : " + info.CompanyAddress2);
            sb.Append(Environment.NewLine);
            sb.Append("  Company CompanyPhone : " + info.CompanyPhone);
            sb.Append(Environment.NewLine);

            sb.Append("Version");
            sb.Append("=");
            // Version asks the package manager, so CurrentContext must already be set.
            sb.Append(Version);
            sb.Append(Environment.NewLine);

            sb.Append("DeviceId");
            sb.Append("=");
            sb.Append(DeviceId);
            sb.Append(Environment.NewLine);

            // Printed under VendorIdKey, but the value is SalesmanId.
            sb.Append(VendorIdKey);
            sb.Append("=");
            sb.Append(SalesmanId);
            sb.Append(Environment.NewLine);

            sb.Append(PortKey);
            sb.Append("=");
            sb.Append(Port);
            sb.Append(Environment.NewLine);

            sb.Append(IPAddressGatewayKey);
            sb.Append("=");
            sb.Append(IPAddressGateway);
            sb.Append(Environment.NewLine);

			sb.Append(BarcodeDecoderKey);
			sb.Append("=");
			sb.Append(BarcodeDecoder);
			sb.Append(Environment.NewLine);

			sb.Append(SystemWorkFlowKey);
			sb.Append("=");
			sb.Append(SystemWorkFlow);
			sb.Append(Environment.NewLine);

			sb.Append(InactivityMinutesKey);
			sb.Append("=");
			sb.Append(InactivityMinutes);
			sb.Append(Environment.NewLine);

			sb.Append(LabelPrinterAddressKey);
			sb.Append("=");
			sb.Append(LabelPrinterAddress);
			sb.Append(Environment.NewLine);

			sb.Append(LabelPrinterNameKey);
			sb.Append("=");
			sb.Append(LabelPrinterName);
			sb.Append(Environment.NewLine);

			sb.Append(ReceiptPrinterAddressKey);
			sb.Append("=");
			sb.Append(ReceiptPrinterAddress);
			sb.Append(Environment.NewLine);

			sb.Append(ReceiptPrinterNameKey);
			sb.Append("=");
			sb.Append(ReceiptPrinterName);
			sb.Append(Environment.NewLine);

			sb.Append(MaxLabelToPrintKey);
			sb.Append("=");
			sb.Append(MaxLabelToPrint);
			sb.Append(Environment.NewLine);

			sb.Append(RoundKey);
			sb.Append("=");
			sb.Append(Round);
			sb.Append(Environment.NewLine);

			sb.Append(PrinterToUseKey);
			sb.Append("=");
			sb.Append(PrinterToUse);
			sb.Append(Environment.NewLine);

			sb.Append(ScannerToUseKey);
			sb.Append("=");
			sb.Append(ScannerToUse);
			sb.Append(Environment.NewLine);

			sb.Append(ZebraLabelTemplateIdKey);
			sb.Append("=");
			sb.Append(ZebraLabelTemplateId);
			sb.Append(Environment.NewLine);

			// From here on the flag values print through bool.ToString, giving True or False.
			sb.Append(CheckInKey);
			sb.Append("=");
			sb.Append(EnableCheckIn);
			sb.Append(Environment.NewLine);

			sb.Append(CheckInventoryKey);
			sb.Append("=");
			sb.Append(EnableCheckInventory);
			sb.Append(Environment.NewLine);

			sb.Append(CycleCountKey);
			sb.Append("=");
			sb.Append(EnableCycleCount);
			sb.Append(Environment.NewLine);

			sb.Append(ItemReceiptKey);
			sb.Append("=");
			sb.Append(EnableItemReceipt);
			sb.Append(Environment.NewLine);

			sb.Append(PackOrderKey);
			sb.Append("=");
			sb.Append(EnablePackOrder);
			sb.Append(Environment.NewLine);

			sb.Append(PickingKey);
			sb.Append("=");
			sb.Append(EnablePicking);
			sb.Append(Environment.NewLine);

			sb.Append(PrintLabelKey);
			sb.Append("=");
			sb.Append(EnablePrintLabel);
			sb.Append(Environment.NewLine);

			sb.Append(ReturnsKey);
			sb.Append("=");
			sb.Append(EnableReturns);
			sb.Append(Environment.NewLine);

			sb.Append(ShippingKey);
			sb.Append("=");
			sb.Append(EnableShipping);
			sb.Append(Environment.NewLine);

			sb.Append(TransferKey);
			sb.Append("=");
			sb.Append(EnableTransfer);
			sb.Append(Environment.NewLine);

			sb.Append(WestshoreCustomizationKey);
			sb.Append("=");
			sb.Append(WestshoreCustomization);
			sb.Append(Environment.NewLine);

			sb.Append(ChristieCustomizationKey);
			sb.Append("=");
			sb.Append(ChristieCustomization);
			sb.Append(Environment.NewLine);

			sb.Append(AllowChangeUoMInReceivingKey);
			sb.Append("=");
			sb.Append(AllowChangeUoMInReceiving);
			sb.Append(Environment.NewLine);

			sb.Append(PrintLabelPerReceivedQtyKey);
			sb.Append("=");
			sb.Append(PrintLabelPerReceivedQty);
			sb.Append(Environment.NewLine);

			sb.Append(ScanRequiredInPickingKey);
			sb.Append("=");
			sb.Append(ScanRequiredInPicking);
            sb.Append(Environment.NewLine);

            sb.Append(AllowCheckInInReceivingKey);
            sb.Append("=");
            sb.Append(AllowCheckInInReceiving);
            sb.Append(Environment.NewLine);

            sb.Append(ReceiveMoreThanOrderedKey);
            sb.Append("=");
            sb.Append(ReceiveMoreThanOrdered);
            sb.Append(Environment.NewLine);

            sb.Append(PickMoreThanOrderedKey);
            sb.Append("=");
            sb.Append(PickMoreThanOrdered);
            sb.Append(Environment.NewLine);

            sb.Append(PickLessThanOrderedKey);
            sb.Append("=");
            sb.Append(PickLessThanOrdered);
            sb.Append(Environment.NewLine);

            sb.Append(BlindReceivingKey);
            sb.Append("=");
            sb.Append(BlindReceiving);
            sb.Append(Environment.NewLine);

            sb.Append(PalletizeKey);
            sb.Append("=");
            sb.Append(Palletize);
            sb.Append(Environment.NewLine);

            return sb.ToString();
        }

        // For network authentication headers, to give the server every piece of info it needs to validate without doing a bunch of lookups
        public static string GetAuthString()
        {
            // DeviceId Warehouseabc with SalesmanId 12 gives Warehouseabc=12. The invariant
            // culture keeps the number's format the same under every device locale. If DeviceId is
            // null, concatenation treats it as empty and the result is just =12.
            return DeviceId + "=" + SalesmanId.ToString(CultureInfo.InvariantCulture);
        }

		public static string GetDeviceInfo()
		{
            // Combines the version name from the package manager with Build.Model in a fixed
            // format. Like Version, it needs CurrentContext.
            return string.Format("Elmetro WMS {0} Android {1}", Version, Build.Model);
		}

        /// <summary>
        /// A public static field rather than a property, starting as false.
        /// </summary>
        public static bool Initialized = false;
    }
}
