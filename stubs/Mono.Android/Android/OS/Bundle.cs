// Stand-in of Android's android.os.Bundle: a map of typed values keyed by string.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.OS
{
	public partial class Bundle : Java.Lang.Object, IParcelable
	{
		readonly Dictionary<string, object> map = new Dictionary<string, object>();

		public Bundle() { }

		public Bundle(Bundle b)
		{
			if (b != null)
				PutAll(b);
		}

		public int Size() => map.Count;

		public bool IsEmpty => map.Count == 0;

		/// <summary>
		/// Returns a copy, so removing keys from it leaves the bundle unchanged; Android's key set
		/// is backed by the map.
		/// </summary>
		public ICollection<string> KeySet() => map.Keys.ToList();

		public bool ContainsKey(string key) => key != null && map.ContainsKey(key);

		public void Remove(string key) { map.Remove(key); }

		public void Clear() { map.Clear(); }

		public void PutAll(Bundle b)
		{
			foreach (var kv in b.map)
				map[kv.Key] = kv.Value;
		}

		public object Get(string key) => key != null && map.TryGetValue(key, out var v) ? v : null;

		/// <summary>
		/// Converts mismatched types where Android returns the default: GetString on an int 5 gives
		/// "5" and GetInt on a string "7" gives 7; only values that cannot convert give the
		/// default.
		/// </summary>
		internal T GetValue<T>(string key, T defaultValue)
		{
			var v = Get(key);
			if (v is T t)
				return t;
			if (v == null)
				return defaultValue;
			try
			{
				if (typeof(T) == typeof(string))
					return (T)(object)v.ToString();
				if (v is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T)))
					return (T)Convert.ChangeType(v, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
			}
			catch (FormatException) { }
			catch (InvalidCastException) { }
			catch (OverflowException) { }
			return defaultValue;
		}

		/// <summary>
		/// A null key throws ArgumentNullException from Dictionary in every Put method here;
		/// Android's Bundle stores null keys, while ContainsKey and Get here give false or null for
		/// them.
		/// </summary>
		internal void Put(string key, object value) { map[key] = value; }

		public void PutString(string key, string value) { map[key] = value; }

		public void PutInt(string key, int value) { map[key] = value; }

		public void PutLong(string key, long value) { map[key] = value; }

		public void PutBoolean(string key, bool value) { map[key] = value; }

		public void PutDouble(string key, double value) { map[key] = value; }

		public void PutFloat(string key, float value) { map[key] = value; }

		public void PutShort(string key, short value) { map[key] = value; }

		public void PutByte(string key, sbyte value) { map[key] = value; }

		public void PutChar(string key, char value) { map[key] = value; }

		public void PutStringArray(string key, string[] value) { map[key] = value; }

		public void PutIntArray(string key, int[] value) { map[key] = value; }

		public void PutLongArray(string key, long[] value) { map[key] = value; }

		public void PutBooleanArray(string key, bool[] value) { map[key] = value; }

		public void PutDoubleArray(string key, double[] value) { map[key] = value; }

		public void PutByteArray(string key, byte[] value) { map[key] = value; }

		public void PutStringArrayList(string key, IList<string> value) { map[key] = value; }

		public void PutIntegerArrayList(string key, IList<Java.Lang.Integer> value) { map[key] = value; }

		public void PutBundle(string key, Bundle value) { map[key] = value; }

		public void PutSerializable(string key, Java.IO.ISerializable value) { map[key] = value; }

		public void PutParcelable(string key, IParcelable value) { map[key] = value; }

		public void PutCharSequence(string key, Java.Lang.ICharSequence value) { map[key] = value; }

		public string GetString(string key) => GetValue<string>(key, null);

		public string GetString(string key, string defaultValue) => GetValue(key, defaultValue);

		public int GetInt(string key) => GetValue(key, 0);

		public int GetInt(string key, int defaultValue) => GetValue(key, defaultValue);

		public long GetLong(string key) => GetValue(key, 0L);

		public long GetLong(string key, long defaultValue) => GetValue(key, defaultValue);

		public bool GetBoolean(string key) => GetValue(key, false);

		public bool GetBoolean(string key, bool defaultValue) => GetValue(key, defaultValue);

		public double GetDouble(string key) => GetValue(key, 0.0);

		public double GetDouble(string key, double defaultValue) => GetValue(key, defaultValue);

		public float GetFloat(string key) => GetValue(key, 0f);

		public float GetFloat(string key, float defaultValue) => GetValue(key, defaultValue);

		public short GetShort(string key) => GetValue(key, (short)0);

		public char GetChar(string key) => GetValue(key, '\0');

		public sbyte GetByte(string key) => GetValue(key, (sbyte)0);

		public string[] GetStringArray(string key) => Get(key) as string[];

		public int[] GetIntArray(string key) => Get(key) as int[];

		public long[] GetLongArray(string key) => Get(key) as long[];

		public bool[] GetBooleanArray(string key) => Get(key) as bool[];

		public double[] GetDoubleArray(string key) => Get(key) as double[];

		public byte[] GetByteArray(string key) => Get(key) as byte[];

		public IList<string> GetStringArrayList(string key) => Get(key) as IList<string>;

		public IList<Java.Lang.Integer> GetIntegerArrayList(string key) => Get(key) as IList<Java.Lang.Integer>;

		public Bundle GetBundle(string key) => Get(key) as Bundle;

		public Java.IO.ISerializable GetSerializable(string key) => Get(key) as Java.IO.ISerializable;

		public Java.Lang.Object GetParcelable(string key) => Get(key) as Java.Lang.Object;

		/// <summary>
		/// Wraps the ToString of any stored value, so an int gives its digits; Android gives null
		/// for a value that is not a CharSequence.
		/// </summary>
		public Java.Lang.ICharSequence GetCharSequence(string key)
		{
			var v = Get(key);
			if (v is Java.Lang.ICharSequence cs)
				return cs;
			return v == null ? null : new Java.Lang.String(v.ToString());
		}

		public override string ToString()
		{
			return "Bundle[{" + string.Join(", ", map.Select(kv => kv.Key + "=" + FormatValue(kv.Value))) + "}]";
		}

		static string FormatValue(object v)
		{
			if (v is string[] sa)
				return "[" + string.Join(", ", sa) + "]";
			if (v is int[] ia)
				return "[" + string.Join(", ", ia) + "]";
			return v?.ToString() ?? "null";
		}
	}

	public partial interface IParcelable
	{
	}
}
