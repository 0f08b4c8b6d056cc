// Stand-in of Android's android.content.SharedPreferences: typed key/value settings kept in <data>/shared_prefs/<name>.xml in Android's own file format.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;

namespace Android.Content
{
	public partial interface ISharedPreferences : IDisposable
	{
		IDictionary<string, object> All { get; }

		bool Contains(string key);

		string GetString(string key, string defValue);

		int GetInt(string key, int defValue);

		long GetLong(string key, long defValue);

		float GetFloat(string key, float defValue);

		bool GetBoolean(string key, bool defValue);

		ICollection<string> GetStringSet(string key, ICollection<string> defValues);

		ISharedPreferencesEditor Edit();
	}

	public partial interface ISharedPreferencesEditor : IDisposable
	{
		ISharedPreferencesEditor PutString(string key, string value);

		ISharedPreferencesEditor PutInt(string key, int value);

		ISharedPreferencesEditor PutLong(string key, long value);

		ISharedPreferencesEditor PutFloat(string key, float value);

		ISharedPreferencesEditor PutBoolean(string key, bool value);

		ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values);

		ISharedPreferencesEditor Remove(string key);

		ISharedPreferencesEditor Clear();

		bool Commit();

		void Apply();
	}

	public partial class SharedPreferences : Java.Lang.Object, ISharedPreferences
	{
		static readonly object gate = new object();
		static readonly Dictionary<string, SharedPreferences> open = new Dictionary<string, SharedPreferences>();

		readonly string path;
		Dictionary<string, object> map;

		SharedPreferences(string path)
		{
			this.path = path;
			map = Load(path);
		}

		internal static SharedPreferences Open(string name)
		{
			string dir = Host.DataFolder("shared_prefs").AbsolutePath;
			string path = Path.Combine(dir, name + ".xml");
			lock (gate)
			{
				if (!open.TryGetValue(path, out var prefs))
				{
					prefs = new SharedPreferences(path);
					open[path] = prefs;
				}
				return prefs;
			}
		}

		internal static void CloseAll()
		{
			lock (gate)
				open.Clear();
		}

		static Dictionary<string, object> Load(string path)
		{
			var result = new Dictionary<string, object>();
			if (!File.Exists(path))
				return result;
			var doc = XDocument.Load(path);
			foreach (var e in doc.Root.Elements())
			{
				string name = (string)e.Attribute("name");
				string value = (string)e.Attribute("value");
				switch (e.Name.LocalName)
				{
					case "string":
						result[name] = e.Value;
						break;
					case "int":
						result[name] = int.Parse(value, CultureInfo.InvariantCulture);
						break;
					case "long":
						result[name] = long.Parse(value, CultureInfo.InvariantCulture);
						break;
					case "float":
						result[name] = float.Parse(value, CultureInfo.InvariantCulture);
						break;
					case "boolean":
						result[name] = value == "true";
						break;
					case "set":
						result[name] = e.Elements("string").Select(s => s.Value).ToList();
						break;
				}
			}
			return result;
		}

		void Save()
		{
			var root = new XElement("map");
			foreach (var kv in map.OrderBy(k => k.Key, StringComparer.Ordinal))
			{
				switch (kv.Value)
				{
					case string s:
						root.Add(new XElement("string", new XAttribute("name", kv.Key), s));
						break;
					case int i:
						root.Add(new XElement("int", new XAttribute("name", kv.Key), new XAttribute("value", i.ToString(CultureInfo.InvariantCulture))));
						break;
					case long l:
						root.Add(new XElement("long", new XAttribute("name", kv.Key), new XAttribute("value", l.ToString(CultureInfo.InvariantCulture))));
						break;
					case float f:
						root.Add(new XElement("float", new XAttribute("name", kv.Key), new XAttribute("value", f.ToString("R", CultureInfo.InvariantCulture))));
						break;
					case bool b:
						root.Add(new XElement("boolean", new XAttribute("name", kv.Key), new XAttribute("value", b ? "true" : "false")));
						break;
					case ICollection<string> set:
						root.Add(new XElement("set", new XAttribute("name", kv.Key), set.Select(x => new XElement("string", x))));
						break;
				}
			}
			new XDocument(new XDeclaration("1.0", "utf-8", "yes"), root).Save(path);
		}

		public IDictionary<string, object> All
		{
			get
			{
				lock (gate)
					return new Dictionary<string, object>(map);
			}
		}

		public bool Contains(string key)
		{
			lock (gate)
				return map.ContainsKey(key);
		}

		T Get<T>(string key, T defValue)
		{
			lock (gate)
			{
				if (!map.TryGetValue(key, out var v))
					return defValue;
				if (v is T t)
					return t;
				// Android throws ClassCastException when the stored value has another type, while
				// this stub throws InvalidCastException.
				throw new InvalidCastException(v.GetType().Name + " cannot be cast to " + typeof(T).Name + " (preference " + key + ")");
			}
		}

		public string GetString(string key, string defValue) => Get(key, defValue);

		public int GetInt(string key, int defValue) => Get(key, defValue);

		public long GetLong(string key, long defValue) => Get(key, defValue);

		public float GetFloat(string key, float defValue) => Get(key, defValue);

		public bool GetBoolean(string key, bool defValue) => Get(key, defValue);

		public ICollection<string> GetStringSet(string key, ICollection<string> defValues) => Get(key, defValues);

		public ISharedPreferencesEditor Edit() => new Editor(this);

		public override void Dispose() { }

		partial class Editor : Java.Lang.Object, ISharedPreferencesEditor
		{
			readonly SharedPreferences prefs;
			readonly Dictionary<string, object> changes = new Dictionary<string, object>();
			readonly HashSet<string> removals = new HashSet<string>();
			bool clear;

			public Editor(SharedPreferences prefs)
			{
				this.prefs = prefs;
			}

			ISharedPreferencesEditor Put(string key, object value)
			{
				if (value == null)
					return Remove(key);
				changes[key] = value;
				removals.Remove(key);
				return this;
			}

			public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);

			public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);

			public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);

			public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);

			public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);

			/// <summary>
			/// Values are copied into a list, so duplicates are kept, while Android stores a set,
			/// which drops them.
			/// </summary>
			public ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values) => Put(key, values == null ? null : new List<string>(values));

			public ISharedPreferencesEditor Remove(string key)
			{
				changes.Remove(key);
				removals.Add(key);
				return this;
			}

			public ISharedPreferencesEditor Clear()
			{
				clear = true;
				return this;
			}

			public bool Commit()
			{
				lock (gate)
				{
					if (clear)
						prefs.map.Clear();
					foreach (var key in removals)
						prefs.map.Remove(key);
					foreach (var kv in changes)
						prefs.map[kv.Key] = kv.Value;
					prefs.Save();
				}
				clear = false;
				removals.Clear();
				changes.Clear();
				// Android returns false when the write fails, while here a failing Save throws out
				// of Commit.
				return true;
			}

			/// <summary>
			/// Writes to disk at once on the calling thread, while Android's apply writes in the
			/// background.
			/// </summary>
			public void Apply() { Commit(); }

			public override void Dispose() { }
		}
	}
}
