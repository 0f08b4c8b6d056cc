/*
 * Caches a map from product ID to image name, loaded lazily from Config.ProductImageMappingFile,
 * and resolves names to paths under Config.ImageStorePath. UpdateMap merges or replaces entries
 * from another file, saves them, swaps the cache and updates stored products. ClearMap deletes the
 * file and drops the cache, so the next lookup reloads it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DrameTia
{
	public static class ProductImage
	{
		static readonly object mapLock = new object();

		static Dictionary<int, string> map;

		/// <summary>
		/// A missing file gives an empty map. Lines without an integer ID and a non-empty name are
		/// skipped, and a repeated ID keeps its last value.
		/// </summary>
		static Dictionary<int, string> ReadMap(string file)
		{
			var result = new Dictionary<int, string>();

			if (!File.Exists(file))
				return result;

			foreach (var line in File.ReadAllLines(file))
			{
				var parts = line.Split(DataAccessEx.DataLineSplitter);
				int productId;

				if (parts.Length < 2 || !int.TryParse(parts[0], out productId) || string.IsNullOrEmpty(parts[1]))
					continue;

				result[productId] = parts[1].Trim();
			}

			return result;
		}

		/// <summary>
		/// Not locked itself; every caller holds mapLock.
		/// </summary>
		static Dictionary<int, string> Map
		{
			get
			{
				if (map == null)
					map = ReadMap(Config.ProductImageMappingFile);

				return map;
			}
		}

		public static void UpdateMap(string mapFile, bool replaceAll)
		{
			lock (mapLock)
			{
				// Merge example: cache {1:a, 2:b} plus file {2:c, 3:d} gives {1:a, 2:c, 3:d}.
				var newMap = replaceAll ? new Dictionary<int, string>() : new Dictionary<int, string>(Map);

				foreach (var pair in ReadMap(mapFile))
					newMap[pair.Key] = pair.Value;

				if (!Directory.Exists(Config.ImageStorePath))
					Directory.CreateDirectory(Config.ImageStorePath);

				File.WriteAllLines(Config.ProductImageMappingFile, newMap.Select(x => x.Key + "|" + x.Value));

				// The cache is swapped only after the file is written, so a failed write leaves
				// the old cache in place.
				map = newMap;

				foreach (var pair in newMap)
				{
					var product = DatabaseEx.GetProduct(pair.Key);
					if (product == null)
						continue;

					product.Image = Path.Combine(Config.ImageStorePath, pair.Value);
					DatabaseEx.InsertProduct(product);
				}

				Config.LastProductsImgUpdate = DateTime.Now;
				Config.SaveDownloadStatus();
			}
		}

		public static void ClearMap()
		{
			lock (mapLock)
			{
				if (File.Exists(Config.ProductImageMappingFile))
					File.Delete(Config.ProductImageMappingFile);

				map = null;
			}
		}

		public static string GetProductImage(int productId)
		{
			lock (mapLock)
			{
				string file;
				if (!Map.TryGetValue(productId, out file))
					return string.Empty;

				return Path.Combine(Config.ImageStorePath, file);
			}
		}
	}
}
