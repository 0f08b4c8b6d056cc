/*
 * Represents a task with its creation date, reference, processing flags, count and a summary of
 * its first product. Tasks are kept in a static list that Find searches by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DrameTia
{
    public class TaskEx : Java.Lang.Object
    {
        public static List<TaskEx> List { get; set; } = new List<TaskEx>();

        public int Id { get; set; }
        public DateTime DateCreated { get; set; }
        public string RefNumber { get; set; }
        public bool InProcess { get; set; }
        public string TransactionId { get; set; }
        public string Extrafields { get; set; }
        public int Counted { get; set; }
        public bool Selected { get; set; }
        public string FirstProduct { get; set; }
        public string FirstParameters { get; set; }

        public TaskEx()
        {
            RefNumber = "";
            FirstParameters = "";
            FirstProduct = "";
        }

        /// <summary>
        /// Returns the first task with this id, or null. When ids repeat, only the one earliest in
        /// the list is found.
        /// </summary>
        public static TaskEx Find(int id)
        {
            return List.FirstOrDefault(x => x.Id == id);
        }
    }
}
