/*
 * Keeps a static registry of carriers, each with an id and a name, which Add fills, Clear empties
 * and Find searches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DrameTia
{
    public class ShipVia : Java.Lang.Object
    {
        static List<ShipVia> list = new List<ShipVia>();

        public int Id { get; set; }
        public string Name { get; set; }

        public static List<ShipVia> List
        {
            get { return list; }
        }

        public static void Add(ShipVia sv)
        {
            list.Add(sv);
        }

        public static void Clear()
        {
            list.Clear();
        }

        /// <summary>
        /// Returns the first carrier with this id, or null when none matches.
        /// </summary>
        public static ShipVia Find(int id)
        {
            return list.FirstOrDefault(x => x.Id == id);
        }
    }
}
