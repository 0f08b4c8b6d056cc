/*
 * Keeps a process-wide stack of per-activity key/value dictionaries, saved as XML at
 * Config.ActivitiesStatePath. Each AddState and Remove call saves right after changing the list.
 * Writes made into a returned entry's State dictionary are saved only at the next Save. Load
 * replaces the in-memory list with the file's contents. Every access to States in this class is
 * under statesLock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace DrameTia
{
	public class ActivityState
	{
		static readonly object statesLock = new object();

		public static List<ActivityState> States { get; } = new List<ActivityState>();

		public string ActivityType { get; set; }

		public Dictionary<string, string> State { get; set; }

		public ActivityState()
		{
			ActivityType = string.Empty;
			State = new Dictionary<string, string>();
		}

		public static ActivityState GetState(string activityType)
		{
			lock (statesLock)
			{
				// When several entries share a type, the most recent one is returned; null means
				// none exists.
				return States.LastOrDefault(x => x.ActivityType == activityType);
			}
		}

		public static string GetLastActivity()
		{
			lock (statesLock)
			{
				var last = States.LastOrDefault();
				return last == null ? string.Empty : last.ActivityType;
			}
		}

		public static void AddState(ActivityState state)
		{
			lock (statesLock)
			{
				States.Add(state);
			}
			Save();
		}

		public static void AddState(ActivityState state, int position)
		{
			lock (statesLock)
			{
				// The position is clamped to the list. For example, -3 inserts at 0, and 10 with 4
				// entries appends.
				States.Insert(Math.Min(Math.Max(position, 0), States.Count), state);
			}
			Save();
		}

		public static void RemoveStatesUntilGetType(string activityType)
		{
			lock (statesLock)
			{
				// Entries are popped from the top until the top has the given type, and that entry
				// is kept. If no entry has that type, the list ends up empty.
				while (States.Count > 0 && States[States.Count - 1].ActivityType != activityType)
					States.RemoveAt(States.Count - 1);
			}
			Save();
		}

		public static void RemoveStatesOnTop()
		{
			lock (statesLock)
			{
				if (States.Count > 0)
					States.RemoveAt(States.Count - 1);
			}
			Save();
		}

		public static void Save()
		{
			lock (statesLock)
			{
				try
				{
					// The folder is created first because XmlWriter.Create cannot create a missing
					// folder.
					string folder = Path.GetDirectoryName(Config.ActivitiesStatePath);
					if (!Directory.Exists(folder))
						Directory.CreateDirectory(folder);

					var settings = new XmlWriterSettings() { Indent = true };
					using (var writer = XmlWriter.Create(Config.ActivitiesStatePath, settings))
					{
						writer.WriteStartElement("ActivityStates");
						foreach (var state in States)
						{
							writer.WriteStartElement("Activity");
							writer.WriteAttributeString("Type", state.ActivityType ?? string.Empty);
							foreach (var pair in state.State)
							{
								writer.WriteStartElement("State");
								writer.WriteAttributeString("Key", pair.Key);
								writer.WriteAttributeString("Value", pair.Value ?? string.Empty);
								writer.WriteEndElement();
							}
							writer.WriteEndElement();
						}
						writer.WriteEndElement();
					}
				}
				catch (Exception ex)
				{
					// Save errors are logged and not rethrown, so callers carry on with state that
					// may not have been saved.
					Logger.CreateLog(ex);
				}
			}
		}

		public static void Load()
		{
			lock (statesLock)
			{
				// The list is cleared first, so a missing file or a parse error both leave it
				// empty.
				States.Clear();

				if (!File.Exists(Config.ActivitiesStatePath))
					return;

				try
				{
					var doc = new XmlDocument();
					doc.Load(Config.ActivitiesStatePath);

					foreach (XmlElement activity in doc.DocumentElement.GetElementsByTagName("Activity"))
					{
						var state = new ActivityState();
						state.ActivityType = activity.GetAttribute("Type");
						foreach (XmlElement item in activity.GetElementsByTagName("State"))
							state.State[item.GetAttribute("Key")] = item.GetAttribute("Value");

						States.Add(state);
					}
				}
				catch (Exception ex)
				{
					States.Clear();
					Logger.CreateLog(ex);
				}
			}
		}
	}
}
