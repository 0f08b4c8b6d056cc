/*
 * Stores user-defined fields in one string of key=value pairs joined by '|', and downloads
 * salesman settings from the server. The UDF methods parse that string with ExplodeExtraProperties
 * and work on the resulting list. Sync and Remove then rebuild the string with
 * ImplodeExtraProperties. UpdateSettings sends a fixed request sequence over NetAccess and passes
 * the reply to Config.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.Linq;
using SQLite;
using System.Globalization;
using System.Security.Cryptography;
using System.Linq.Expressions;

namespace DrameTia
{
    public class DataAccess
    {
        /// <summary>
        /// ImplodeExtraProperties writes a literal '|', so any change here must be matched there.
        /// </summary>
        public static char[] ExtraPropertiesSeparator = new char[] { '|' };
        /// <summary>
        /// Control character 20 separates fields in line records such as the transfer file written
        /// by TransferEx.
        /// </summary>
        public static char[] DataLineSplitter = new char[] { (char)20 };
        public static char[] ExtraPropertySeparator = new char[] { '=' };

        /// <summary>
        /// Sync at the UDF level, other UDFs may be deleted or added, but we need to keep the ones we have in the current list
        /// </summary>
        public static string SyncSingleUDF(string udfName, string udfValue, string current)
        {
            var currentList = ExplodeExtraProperties(current);
            // The key match is case-sensitive, unlike GetSingleUDF. Example: "a=1|b=2" with "b"
            // and "5" gives "a=1|b=5", while "c" with a null value gives "a=1|b=2|c=".
            var currentValue = currentList.FirstOrDefault(x => x.Key == udfName);
            if (currentValue == null)
            {
                currentValue = new KeyValuePairWritable<string, string>(udfName, udfValue ?? string.Empty);
                currentList.Add(currentValue);
            }
            else
            {
                currentValue.Value = udfValue ?? string.Empty;
            }

            var newExtraPropertiesValue = ImplodeExtraProperties(currentList);
            return newExtraPropertiesValue;
        }

        public static string RemoveSingleUDF(string udfName, string current)
        {
            var currentList = ExplodeExtraProperties(current);
            // Only the first entry with this exact key is removed. If the key is absent, the
            // string is rebuilt unchanged.
            var currentValue = currentList.FirstOrDefault(x => x.Key == udfName);
            if (currentValue != null)
                currentList.Remove(currentValue);

            var newExtraPropertiesValue = ImplodeExtraProperties(currentList);
            return newExtraPropertiesValue;
        }

        public static string GetSingleUDF(string udfName, string current)
        {
            var currentList = ExplodeExtraProperties(current);
            // The match is case-insensitive, and a missing key or empty input yields an empty
            // string.
            var currentValue = currentList.FirstOrDefault(x => x.Key.ToLowerInvariant() == udfName.ToLowerInvariant());
            if (currentValue == null)
                return string.Empty;

            return currentValue.Value;
        }

        public static List<KeyValuePairWritable<string, string>> ExplodeExtraProperties(string ExtraFields)
        {
            var collection = new List<KeyValuePairWritable<string, string>>();
            // Null or empty input gives an empty list, so callers can add to it directly.
            if (!string.IsNullOrEmpty(ExtraFields))
            {
                var split = ExtraFields.Split(DataAccess.ExtraPropertiesSeparator);
                foreach (var item in split)
                {
                    // Text after a second '=' is not kept, so keys and values must not contain '='
                    // or '|'.
                    var fields = item.Split(DataAccess.ExtraPropertySeparator);
                    var key = fields[0];
                    var value = fields[1];
                    collection.Add(new KeyValuePairWritable<string, string>(key, value));
                }
            }

            return collection;
        }

        public static string ImplodeExtraProperties(List<KeyValuePairWritable<string, string>> properties)
        {
            var builder = new StringBuilder();
            foreach (var item in properties)
            {
                if (builder.Length > 0)
                    builder.Append("|");

                builder.Append(item.Key);
                builder.Append("=");
                builder.Append(item.Value);
            }

            return builder.ToString();
        }

        public static void UpdateSettings()
        {
            Logger.CreateLog("downloading salesman settings");
            using (var netAccess = new NetAccess())
            {
                try
                {
                    // The server expects a greeting, the device id paired with the salesman id,
                    // the command name and then its argument, before one reply string is read.
                    netAccess.OpenConnection();

                    netAccess.WriteStringToNetwork("HELO");
                    netAccess.WriteStringToNetwork(Config.DeviceId + "=" + Config.SalesmanId.ToString(CultureInfo.InvariantCulture));
                    netAccess.WriteStringToNetwork("GetUserPermissionsCommand");
                    netAccess.WriteStringToNetwork(Config.SalesmanId.ToString(CultureInfo.InvariantCulture));

                    string settingsAsString = netAccess.ReadStringFromNetwork();
                    // SaveSettings runs only after the connection closes, so if any earlier step
                    // throws, nothing is persisted.
                    Config.SetConfigSettings(settingsAsString);

                    netAccess.CloseConnection();

                    Config.SaveSettings();
                }
                catch (Exception ex)
                {
                    Logger.CreateLog(ex);
                }
            }
        }

        public static void ClearData()
        {
        }

    }
}
