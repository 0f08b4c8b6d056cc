/*
 * Keeps totes in a static list. Each tote has a home site and a current location, and both are
 * looked up from their ids through SiteEx.Find only when first read. AddTote accepts a tote only
 * if its home site can be found, and AvailableTotes picks the totes that are not at any location.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DrameTia
{
    public class Tote : Java.Lang.Object
    {
        private static List<Tote> totes = new List<Tote>();

        /// <summary>
        /// These cached sites are not looked up again once found, so setting SiteId or
        /// CurrentLocationId directly leaves them out of date; SetCurrentLocation updates both the
        /// id and the cache.
        /// </summary>
        SiteEx site;
        SiteEx currentLocation;

        public int Id { get; set; }
        public string Name { get; set; }
        public string Sku { get; set; }
        public string ExtraFields { get; set; }
        public int SiteId { get; set; }
        public int CurrentLocationId { get; set; }

        public SiteEx Site
        {
            get
            {
                if (site == null)
                {
                    site = SiteEx.Find(SiteId);
                }
                return site;
            }
        }

        public SiteEx CurrentLocation
        {
            get
            {
                if (currentLocation == null)
                {
                  
                    currentLocation = SiteEx.Find(CurrentLocationId);
                }
                return currentLocation;
            }
        }

        public void SetCurrentLocation(int id)
        {
            CurrentLocationId = id;
            currentLocation = SiteEx.Find(CurrentLocationId);
        }

        public static List<Tote> Totes
        {
            get
            {
                // Returns a copy, so callers can change the result without changing the registry.
                return totes.ToList();
            }
        }

        public static List<Tote> AvailableTotes
        {
            get
            {

                // A CurrentLocationId of 0 counts as not placed at any location.
                return totes.Where(x => x.CurrentLocationId == 0).ToList();
            }
        }

        public static void Clear()
        {
            totes.Clear();
        }

        public static void AddTote(Tote tote)
        {
            // Reading Site here runs the lookup; if no site has this SiteId, the tote is logged
            // and not added.
            if (tote.Site == null)
            {

                Logger.CreateLog("Tote with id=" + tote.Id.ToString() + " doesn't have inventory site");
                return;

            }

            totes.Add(tote);
        }

        public static Tote Find(int id)
        {
            return totes.FirstOrDefault(x => x.Id == id);
        }
    }
}
