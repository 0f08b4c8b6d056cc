/*
 * Resets and restores this device's local working state. ClearData empties every in-memory cache
 * through ClearMemory and clears the local database. It then deletes the saved transaction files,
 * the cycle-count files and any half-processed download file. Finally it resets each last-update
 * time and the download cursor and saves them with SaveDownloadStatus. The two Load…InStorage
 * methods reload a saved check-in or transfer. None of the three public entry points reads its
 * args list.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DrameTia
{
	public partial class DataAccessEx
	{
		/// <summary>
		/// File names under Config.DataPath that hold an in-progress transfer, check-in and route
		/// returns; ClearData deletes each one that exists and skips any that are missing.
		/// </summary>
		static readonly string[] TransactionFiles = { "currentTransfer", "currentCheckIn", "currentRouteReturn", "currentRouteReturnByOrder.txt" };

		public static void ClearData(List<object> args)
		{
			Logger.CreateLog("Clearing local data");

			ClearMemory();

			DatabaseEx.ClearDatabase();

			foreach (var name in TransactionFiles)
			{
				var file = Path.Combine(Config.DataPath, name);
				if (File.Exists(file))
					File.Delete(file);
			}

			if (Directory.Exists(Config.CurrentCycleCountPath))
			{
				foreach (var file in Directory.GetFiles(Config.CurrentCycleCountPath))
					File.Delete(file);
			}

			ProductImage.ClearMap();

			// Removes the recorded partly processed download file; the cursor fields below are
			// cleared in the same pass, so no saved status is left pointing at it.
			if (!string.IsNullOrEmpty(Config.CurrentProcessingFile) && File.Exists(Config.CurrentProcessingFile))
				File.Delete(Config.CurrentProcessingFile);

			// Resetting the update times and the processing cursor (file line -1, count 0) only
			// lasts if SaveDownloadStatus persists them, which is why it runs last.
			Config.LastProductsUpdate = DateTime.MinValue;
			Config.LastProductsImgUpdate = DateTime.MinValue;
			Config.LastVendorsUpdate = DateTime.MinValue;
			Config.LastParameterUpdate = DateTime.MinValue;
			Config.LastQrUpdate = DateTime.MinValue;
			Config.LastMasterDetailUpdate = DateTime.MinValue;
			Config.LastCategoriesUpdate = DateTime.MinValue;
			Config.CurrentProcessingFile = string.Empty;
			Config.CurrentProcessingFileType = 0;
			Config.CurrentProcessingFileLine = -1;
			Config.CurrentProcessingFileLinesCount = 0;
			Config.SaveDownloadStatus();
		}

		public static void LoadCheckInInStorage(List<object> args)
		{
			// A null from LoadCurrentCheckIn means nothing usable was read back, so the stored
			// check-in is deleted rather than left to fail again on the next load.
			if (CheckInEx.LoadCurrentCheckIn() == null)
			{
				Logger.CreateLog("No readable check in stored on this device");
				CheckInEx.Delete();
			}
		}

		public static void LoadTransferInStorage(List<object> args)
		{
			// Clearing first means an empty or failed load leaves no earlier transfer in memory.
			TransferEx.CurrentTransfer = null;
			TransferEx.LoadCurrentTransfer();
		}

		public static void ClearMemory()
		{
			OrderEx.ClearMemory();
			OrderHeaderEx.Clear();
			PickedOrder.Clear();
			OrderInRoute.List.Clear();
			ItemReceiptEx.ClearMemory();
			POHeader.ClearMemory();
			PoGroup.Groups.Clear();
			TransferEx.ClearMemory();
			TransferEx.CurrentTransfer = null;
			RouteReturnEx.ClearMemory();
			RouteReturnEx.CurrentRouteReturn = null;
			ShipOrder.Clear();
			ShipVia.Clear();
			Tote.Clear();
			ReasonEx.ClearMemory();
			SiteEx.ClearMemory();
			Warehouse.ClearMemory();
			UnitOfMeasure.Clear();
		}
	}
}
