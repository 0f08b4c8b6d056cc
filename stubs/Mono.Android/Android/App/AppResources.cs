// Stand-in of Android's resource table: maps the app's Resource designer constants to the XML files in the app's Resources folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.Content.Res;

namespace Android.App
{
	public static partial class AppResources
	{
		static readonly object gate = new object();
		static readonly Dictionary<string, Dictionary<string, int>> constants = new Dictionary<string, Dictionary<string, int>>();
		static readonly Dictionary<string, Dictionary<int, string>> names = new Dictionary<string, Dictionary<int, string>>();
		static readonly Dictionary<string, XDocument> documents = new Dictionary<string, XDocument>();
		static Dictionary<string, XElement> values;

		internal static void Reset()
		{
			lock (gate)
			{
				constants.Clear();
				names.Clear();
				documents.Clear();
				values = null;
			}
		}

		static IEnumerable<Type> ResourceClasses()
		{
			if (Host.App == null)
				return Enumerable.Empty<Type>();
			var preferred = Host.App.GetType(Host.App.GetName().Name + ".Resource");
			var all = Host.App.GetTypes().Where(t => t.Name == "Resource" && t.IsClass && !t.IsNested && t != preferred);
			return preferred == null ? all : new[] { preferred }.Concat(all);
		}

		// Resource.<kind> constants of the app: name -> value.
		public static IReadOnlyDictionary<string, int> Constants(string kind)
		{
			lock (gate)
			{
				if (constants.TryGetValue(kind, out var map))
					return map;
				map = new Dictionary<string, int>();
				foreach (var resource in ResourceClasses())
				{
					var nested = resource.GetNestedType(kind, BindingFlags.Public | BindingFlags.NonPublic);
					if (nested == null)
						continue;
					foreach (var f in nested.GetFields(BindingFlags.Public | BindingFlags.Static))
					{
						if (f.FieldType == typeof(int) && !map.ContainsKey(f.Name))
							map[f.Name] = (int)f.GetValue(null);
					}
				}
				constants[kind] = map;
				var back = new Dictionary<int, string>();
				foreach (var kv in map)
					if (!back.ContainsKey(kv.Value))
						back[kv.Value] = kv.Key;
				names[kind] = back;
				return map;
			}
		}

		public static string NameOf(string kind, int id)
		{
			Constants(kind);
			lock (gate)
				return names[kind].TryGetValue(id, out var name) ? name : null;
		}

		public static int IdOf(string kind, string name)
		{
			if (Constants(kind).TryGetValue(name, out int id))
				return id;
			var match = Constants(kind).FirstOrDefault(kv => string.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase));
			return match.Key == null ? 0 : match.Value;
		}

		static string KindOfFolder(string folder) => char.ToUpperInvariant(folder[0]) + folder.Substring(1);

		// Reads Resources/<folder>/<name>.xml for the id of a Resource.<Folder> constant.
		public static XDocument LoadXml(string folder, int id)
		{
			string name = NameOf(KindOfFolder(folder), id);
			if (name == null)
				throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x") + " is not a " + folder + " resource of the app");
			return LoadXml(folder, name);
		}

		public static XDocument LoadXml(string folder, string name)
		{
			string key = folder + "/" + name;
			lock (gate)
			{
				if (documents.TryGetValue(key, out var cached))
					return cached;
			}
			string path = FindFile(folder, name);
			if (path == null)
				throw new Resources.NotFoundException("File res/" + folder + "/" + name + ".xml not found in " + Host.ResourcesDir);
			var doc = XDocument.Load(path);
			lock (gate)
				documents[key] = doc;
			return doc;
		}

		public static bool HasXml(string folder, string name) => FindFile(folder, name) != null;

		static string FindFile(string folder, string name)
		{
			if (Host.ResourcesDir == null)
				return null;
			// Only the plain folder is searched, never a qualified one such as a locale or density
			// variant, whereas Android picks among qualified folders by the device configuration.
			string dir = Path.Combine(Host.ResourcesDir, folder);
			string exact = Path.Combine(dir, name + ".xml");
			if (File.Exists(exact))
				return exact;
			if (!Directory.Exists(dir))
				return null;
			return Directory.GetFiles(dir, "*.xml").FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
		}

		static Dictionary<string, XElement> Values
		{
			get
			{
				lock (gate)
				{
					if (values != null)
						return values;
					var map = new Dictionary<string, XElement>();
					// Only the unqualified values folder is read. Android also uses values folders
					// with qualifiers that match the current configuration, such as another
					// locale, and those are never looked at here.
					string dir = Host.ResourcesDir == null ? null : Path.Combine(Host.ResourcesDir, "values");
					if (dir != null && Directory.Exists(dir))
					{
						foreach (var file in Directory.GetFiles(dir, "*.xml").OrderBy(f => f, StringComparer.Ordinal))
						{
							var doc = XDocument.Load(file);
							foreach (var e in doc.Root.Elements())
							{
								string name = (string)e.Attribute("name");
								if (name == null)
									continue;
								string type = e.Name.LocalName;
								if (type == "item")
									type = (string)e.Attribute("type") ?? "item";
								if (type == "string-array" || type == "integer-array")
									type = "array";
								map[type + "/" + name] = e;
							}
						}
					}
					values = map;
					return map;
				}
			}
		}

		static XElement Value(string type, string name)
		{
			if (Values.TryGetValue(type + "/" + name, out var e))
				return e;
			return null;
		}

		static XElement ValueById(string type, int id)
		{
			string name = NameOf(KindOfFolder(type), id);
			if (name == null)
				return null;
			return Value(type, name);
		}

		public static string GetString(int id)
		{
			var e = ValueById("string", id);
			if (e != null)
				return Unescape(e);
			if (AndroidResourceValues.Strings.TryGetValue(id, out var s))
				return s;
			throw new Resources.NotFoundException("String resource ID #0x" + id.ToString("x"));
		}

		public static string[] GetStringArray(int id)
		{
			var e = ValueById("array", id);
			if (e == null)
				throw new Resources.NotFoundException("String array resource ID #0x" + id.ToString("x"));
			return e.Elements("item").Select(i => ResolveText(Unescape(i))).ToArray();
		}

		public static int GetColor(int id)
		{
			var e = ValueById("color", id);
			if (e != null)
				return ParseColor(e.Value.Trim());
			if (AndroidResourceValues.Colors.TryGetValue(id, out int c))
				return c;
			throw new Resources.NotFoundException("Color resource ID #0x" + id.ToString("x"));
		}

		public static int GetInteger(int id)
		{
			var e = ValueById("integer", id);
			if (e == null)
				throw new Resources.NotFoundException("Integer resource ID #0x" + id.ToString("x"));
			return int.Parse(ResolveValue(e.Value.Trim()), CultureInfo.InvariantCulture);
		}

		public static bool GetBoolean(int id)
		{
			var e = ValueById("bool", id);
			if (e == null)
				throw new Resources.NotFoundException("Boolean resource ID #0x" + id.ToString("x"));
			return ResolveValue(e.Value.Trim()) == "true";
		}

		public static float GetDimension(int id)
		{
			var e = ValueById("dimen", id);
			if (e == null)
				throw new Resources.NotFoundException("Dimension resource ID #0x" + id.ToString("x"));
			// The unit is cut off and the bare number is returned, so 16dp gives 16. Android's
			// getDimension converts dp, sp and the other units to pixels using the display
			// metrics.
			var m = Regex.Match(ResolveValue(e.Value.Trim()), @"^-?[0-9.]+");
			return m.Success ? float.Parse(m.Value, CultureInfo.InvariantCulture) : 0f;
		}

		static string ResolveValue(string text)
		{
			var m = Regex.Match(text ?? "", @"^@(\w+)/(\w+)$");
			if (!m.Success)
				return text;
			var e = Value(m.Groups[1].Value, m.Groups[2].Value);
			return e == null ? text : ResolveValue(e.Value.Trim());
		}

		public static int ParseColor(string text)
		{
			text = ResolveValue(text);
			if (text.StartsWith("@android:color/"))
			{
				var f = typeof(Android.Resource.Color).GetFields().FirstOrDefault(x => string.Equals(x.Name.Replace("_", ""), text.Substring(15).Replace("_", ""), StringComparison.OrdinalIgnoreCase));
				if (f != null && AndroidResourceValues.Colors.TryGetValue((int)f.GetValue(null), out int ac))
					return ac;
			}
			if (!text.StartsWith("#"))
				throw new FormatException("Unknown color " + text);
			string hex = text.Substring(1);
			if (hex.Length == 3 || hex.Length == 4)
				hex = string.Concat(hex.Select(ch => new string(ch, 2)));
			if (hex.Length == 6)
				hex = "FF" + hex;
			return unchecked((int)uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture));
		}

		// Turns "@string/x" into the string's text; anything else is returned as written.
		public static string ResolveText(string text)
		{
			if (text == null)
				return null;
			if (text.StartsWith("@string/"))
			{
				var e = Value("string", text.Substring(8));
				if (e == null)
					throw new Resources.NotFoundException("String resource " + text + " not found in values");
				return Unescape(e);
			}
			if (text.StartsWith("@android:string/"))
			{
				var f = typeof(Android.Resource.String).GetFields().FirstOrDefault(x => string.Equals(x.Name, text.Substring(16).Replace("_", ""), StringComparison.OrdinalIgnoreCase));
				if (f != null && AndroidResourceValues.Strings.TryGetValue((int)f.GetValue(null), out var s))
					return s;
			}
			if (text.StartsWith("\\@") || text.StartsWith("\\?"))
				return text.Substring(1);
			return text;
		}

		static string Unescape(XElement e)
		{
			string raw = string.Concat(e.Nodes().Select(n => n is XText t ? t.Value : ((XElement)n).Value));
			return ResolveText(UnescapeText(raw));
		}

		static string UnescapeText(string raw)
		{
			var sb = new StringBuilder();
			bool quoted = false;
			for (int i = 0; i < raw.Length; i++)
			{
				char c = raw[i];
				if (c == '\\' && i + 1 < raw.Length)
				{
					char n = raw[++i];
					sb.Append(n == 'n' ? '\n' : n == 't' ? '\t' : n);
				}
				else if (c == '"')
					quoted = !quoted;
				else if (!quoted && char.IsWhiteSpace(c))
				{
					if (sb.Length == 0 || sb[sb.Length - 1] != ' ')
						sb.Append(' ');
				}
				else
					sb.Append(c);
			}
			return quoted ? sb.ToString() : sb.ToString().Trim();
		}

		// Formats a string resource the way java.lang.String.format does for %s, %d, %f and %n$ positions.
		public static string Format(string format, object[] args)
		{
			int next = 0;
			return Regex.Replace(format, @"%(?:(\d+)\$)?([-#+ 0,(]*)(\d+)?(?:\.(\d+))?([sSdfxXc%n])", m =>
			{
				char conv = m.Groups[5].Value[0];
				if (conv == '%')
					return "%";
				if (conv == 'n')
					return "\n";
				int index = m.Groups[1].Success ? int.Parse(m.Groups[1].Value) - 1 : next++;
				// A missing argument becomes null here: %s prints null, and %d, %f and %x parse it
				// as 0. java.lang.String.format throws MissingFormatArgumentException instead.
				object arg = index < args.Length ? args[index] : null;
				string s;
				switch (conv)
				{
					case 'd':
						s = Convert.ToInt64(arg?.ToString() ?? "0", CultureInfo.InvariantCulture).ToString(m.Groups[2].Value.Contains(",") ? "N0" : "D", CultureInfo.InvariantCulture);
						break;
					case 'f':
						s = Convert.ToDouble(arg?.ToString() ?? "0", CultureInfo.InvariantCulture).ToString("F" + (m.Groups[4].Success ? m.Groups[4].Value : "6"), CultureInfo.InvariantCulture);
						break;
					case 'x':
					case 'X':
						s = Convert.ToInt64(arg?.ToString() ?? "0", CultureInfo.InvariantCulture).ToString(conv.ToString());
						break;
					default:
						s = arg?.ToString() ?? "null";
						if (conv == 'S')
							s = s.ToUpperInvariant();
						break;
				}
				if (m.Groups[3].Success)
				{
					int width = int.Parse(m.Groups[3].Value);
					s = m.Groups[2].Value.Contains("-") ? s.PadRight(width) : s.PadLeft(width, m.Groups[2].Value.Contains("0") ? '0' : ' ');
				}
				return s;
			});
		}

		// Resolves an "@+id/x", "@id/x" or "@android:id/x" attribute of an element to its id value.
		public static int IdAttribute(XElement e)
		{
			string value = AndroidXml.Attr(e, "id");
			if (value == null)
				return -1;
			int id = Host.IdOf(value);
			if (id == 0)
				throw new Resources.NotFoundException("No Resource.Id constant for " + value + " (element <" + e.Name.LocalName + ">)");
			return id;
		}
	}

	public static partial class AndroidXml
	{
		public static readonly XNamespace Android = "http://schemas.android.com/apk/res/android";

		public static string Attr(XElement e, string name)
		{
			return (string)e.Attribute(Android + name);
		}
	}

	static partial class AppManifest
	{
		static XDocument doc;
		static string loadedFrom;

		internal static string Attribute(string element, string name)
		{
			var root = Document?.Root;
			if (root == null)
				return null;
			var e = element == "manifest" ? root : root.Descendants(element).FirstOrDefault();
			if (e == null)
				return null;
			if (name.StartsWith("android:"))
				return (string)e.Attribute(AndroidXml.Android + name.Substring(8));
			return (string)e.Attribute(name);
		}

		static XDocument Document
		{
			get
			{
				if (Host.App == null)
					return null;
				string path = Path.Combine(Path.GetDirectoryName(Host.App.Location), "Properties", "AndroidManifest.xml");
				if (loadedFrom == path)
					return doc;
				loadedFrom = path;
				doc = File.Exists(path) ? XDocument.Load(path) : null;
				return doc;
			}
		}
	}
}
