/*
 * Holds the module switches copied from Config. The static constructor copies them on first
 * access. After the Config values change, call SetModules again, because the properties do not
 * follow Config by themselves.
 */
namespace DrameTia
{
	public static class WarehouseModule
	{
		public static bool ItemReceiptEnabled { get; private set; }
		public static bool CheckInEnabled { get; private set; }
		public static bool PickOrderEnabled { get; private set; }
		public static bool CycleCountEnabled { get; private set; }
		public static bool TransferEnabled { get; private set; }
		public static bool ProductsEnabled { get; private set; }
		public static bool ShippingEnabled { get; private set; }
		public static bool RouteReturnEnabled { get; private set; }
		public static bool CheckInventoryEnabled { get; private set; }
		public static bool PrintLabelEnabled { get; private set; }
		public static bool PackOrderEnabled { get; private set; }

		static WarehouseModule()
		{
			SetModules();
		}

		public static void SetModules()
		{
			ItemReceiptEnabled = Config.EnableItemReceipt;
			CheckInEnabled = Config.EnableCheckIn;
			PickOrderEnabled = Config.EnablePicking;
			CycleCountEnabled = Config.EnableCycleCount;
			TransferEnabled = Config.EnableTransfer;
			ShippingEnabled = Config.EnableShipping;
			RouteReturnEnabled = Config.EnableReturns;
			CheckInventoryEnabled = Config.EnableCheckInventory;
			PrintLabelEnabled = Config.EnablePrintLabel;
			PackOrderEnabled = Config.EnablePackOrder;
			// Products has no Config flag and is always enabled.
			ProductsEnabled = true;
		}
	}
}
