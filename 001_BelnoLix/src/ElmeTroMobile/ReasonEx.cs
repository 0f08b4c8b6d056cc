/*
 * Keeps reason records in a static in-memory map keyed by Id. AddReason fills the map, and Clear
 * and ClearMemory both empty it the same way. Find returns null for an unknown Id. GetReasons
 * treats AvailableIn as a set of ReasonType bit flags and returns every reason that shares any bit
 * with the requested type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DrameTia
{
    public class ReasonEx : Java.Lang.Object
    {
        static Dictionary<int, ReasonEx> map = new Dictionary<int, ReasonEx>();

        public int Id { get; set; }
        public string Description { get; set; }
        public int AvailableIn { get; set; }
        public ReasonUsage Usage { get; set; }

        public ReasonEx() : base()
        {
            Description = "";
        }

        public static ReasonEx Find(int id)
        {
            ReasonEx reason = null;
            map.TryGetValue(id, out reason);
            return reason;
        }

        public static void Clear()
        {
            map.Clear();
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate Id. The exception is logged, and the reason added
        /// first under that Id stays in the map.
        /// </summary>
        public static void AddReason(ReasonEx reason)
        {
            try
            {
                map.Add(reason.Id, reason);
            }
            catch (Exception ex)
            {
                Logger.CreateLog(ex);
            }
        }

        public static List<ReasonEx> GetReasons(ReasonType type)
        {
            // Example: AvailableIn 5 with type 4 gives 5 & 4 = 4 > 0, so the reason is included.
            // Type 2 gives 0 and excludes it.
            return map.Values.Where(x => (x.AvailableIn & (int)type) > 0).ToList();
        }

        public static int ReasonsCount { get { return map.Count; } }

        public static void ClearMemory()
        {
            map.Clear();
        }
    }
}
