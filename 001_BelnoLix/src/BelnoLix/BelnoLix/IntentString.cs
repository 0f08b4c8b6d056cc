/*
 * Holds string constants that act as shared keys, so the code that stores a value and the code
 * that reads it back use one name instead of repeated literals. The values, not the constant
 * names, are what get stored. Several values differ from their names in case or wording, and one
 * value is used twice.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace BelnoLix
{
	/// <summary>
	/// Has no state; every member is a const. C# inlines const values into each caller at compile
	/// time, so changing a value means rebuilding every project that uses it.
	/// </summary>
	public class IntentString
	{
		/// <summary>
		/// In this group, both the names and the values end in "Intent".
		/// </summary>
		public const string CatIdIntent = "CatIdIntent";
		public const string ProdIdIntent = "ProdIdIntent";
		public const string OrderIdIntent = "OrderIdIntent";
		public const string OrderDetIdIntent = "OrderDetIdIntent";
		public const string PoIdIntent = "PoIdIntent";
		public const string PoDetIdIntent = "PoDetIdIntent";
		public const string SiteIdIntent = "SiteIdIntent";
		public const string SearchCriteriaIntent = "SearchCriteriaIntent";
		public const string DocTypeIntent = "DocTypeIntent";
		public const string TransferFromIntent = "TransferFromIntent";
		public const string TransferToIntent = "TransferToIntent";
		public const string TransferIdIntent = "TransferIdIntent";
		public const string TransferDetIdIntent = "TransferDetIdIntent";
		public const string UpcIntent = "UpcIntent";
		public const string InvLineIdIntent = "InvLineIdIntent";
        public const string PreviousActivityIntent = "PreviousActivityIntent";
		public const string FromQrScannerIntent = "FromQrScannerIntent";
		public const string FromScannerIntent = "FromScannerIntent";
		public const string ProdFieldsIntent = "ProdFieldsIntent";
		public const string IsReceivePoIntent = "IsReceivePoIntent";

		/// <summary>
		/// These values start lowercase and some are abbreviated. For example, OnHandValue is
		/// "ohValue", so a lookup by the literal "OnHandValue" would not find the entry.
		/// </summary>
		public const string LastQtyValue = "lastqtyValue";
		public const string SumHistoryValue = "sumhistoryValue";
		public const string NewQtyValue = "newqtyValue";
		public const string OnHandValue = "ohValue";
		public const string LotValue = "lotValue";
		public const string VisitedValue = "visitedValue";
		public const string AuthCode = "authCode";
		public const string VendorId = "VendorId";
		public const string CycleCountId = "CycleCountId";
		public const string CheckInId = "CheckInId";
		public const string Sorting = "Sorting";
		public const string CanExit = "CanExit";
		public const string QtyOfPallets = "QtyOfPallets";
		public const string MainSiteOH = "MainSiteOH";
		public const string PickTicketPrinted = "PickTicketPrinted";
		public const string PickLabelsPrinted = "PickLabelsPrinted";
		public const string Result = "Result";
		public const string MasterDetId = "MasterDetId";
		public const string LastDetId = "LastDetId";
		public const string InventorySaved = "InventorySaved";
		public const string SiteType = "SiteType";
		public const string UsedForPicking = "UsedForPicking";
		public const string FromProductList = "FromProductList";
		public const string ExtraFields = "ExtraFields";
		public const string TruckId = "TruckId";
		public const string LoadDate = "LoadDate";
		public const string DataToUpdate = "DataToUpdate";

		/// <summary>
		/// Plain keys whose values match their names exactly.
		/// </summary>
		public const string ScanData = "ScanData";
		public const string ScanQR = "ScanQR";

		public const string DriverId = "DriverId";
		public const string DateFrom = "DateFrom";
		public const string DateTo = "DateTo";
		public const string SessionId = "SessionId";
		public const string OrderToShow = "OrderToShow";
		public const string LemonGrassFilterByType = "LemonGrassFilterByType";
		public const string PickSiteInventory = "PickSiteInventory";
		public const string FromOrder = "FromOrder";

		public const string ToteId = "ToteId";

		public const string ShipViaId = "ShipViaId";

		public const string LocationId = "LocationId";
		public const string ReceivingType = "ReceivingType";
		public const string CountType = "CountType";
		public const string FilterByInventory = "FilterByInventory";
		public const string OnlyAssignedToUser = "OnlyAssignedToUser";

		/// <summary>
		/// OrdersIdIntent and PoIdsIntent differ from OrderIdIntent and PoIdIntent only by a
		/// trailing s, so each pair names two separate keys that must not be mixed up.
		/// </summary>
		public const string OrdersIdIntent = "OrdersIdIntent";
		public const string FromMultOrders = "FromMultOrders";
		public const string PoIdsIntent = "PoIdsIntent";
		public const string UoMIdIntent = "UoMIdIntent";
		public const string HeaderIdIntent = "HeaderIdIntent";
		public const string ShipmentId = "ShipmentId";
        public const string ScannedPack = "ScannedPack";

        public const string PendingPicks = "PendingPicks";

        public const string PackId = "PackId";

        public const string TaskId = "TaskId";

        /// <summary>
        /// The same value is reused by PalletRefNumber below.
        /// </summary>
        public const string RefNumber = "RefNumber";

        public const string ClientId = "ClientId";

        public const string ReturnType = "ReturnType";
        public const string DetailId = "DetailId";
        public const string PoGroupId = "PoGroupId";

        public const string Name = "Name";

        public const string SwitchWarehouse = "SwitchWarehouse";

        public const string Username = "Username";

        public const string Email = "Email";

        public const string QtyToShow = "QtyToShow";

        public const string PalletId = "PalletId";
		/// <summary>
		/// Has the same value as RefNumber, so both constants address a single entry: a value
		/// written under one is read back under the other.
		/// </summary>
		public const string PalletRefNumber = "RefNumber";
	}
}
