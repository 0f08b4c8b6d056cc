// Stand-in of the communicator's warehouse database: tables of named columns loaded from a plain text data file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Communicator
{
	public partial class WarehouseState
	{
		public readonly object Lock = new object();

		readonly Dictionary<string, Table> tables = new Dictionary<string, Table>(StringComparer.OrdinalIgnoreCase);

		public DateTime LoadedOn { get; private set; }

		public string DataFile { get; private set; }

		public WarehouseState()
		{
			LoadedOn = DateTime.Now;
		}

		public IEnumerable<Table> Tables
		{
			get { return tables.Values; }
		}

		public Table this[string name]
		{
			get { return Table(name); }
		}

		public bool HasTable(string name)
		{
			return tables.ContainsKey(name);
		}

		public Table Table(string name)
		{
			Table table;
			if (!tables.TryGetValue(name, out table))
			{
				table = new Table(name, new List<string>());
				tables.Add(name, table);
			}

			return table;
		}

		public static WarehouseState Load(string path)
		{
			var state = new WarehouseState();
			state.DataFile = path;

			if (File.Exists(path))
			{
				state.LoadedOn = File.GetLastWriteTime(path);
				state.Parse(File.ReadAllLines(path));
			}

			return state;
		}

		public static WarehouseState Parse(string text)
		{
			var state = new WarehouseState();
			state.Parse(text.Replace("\r\n", "\n").Split('\n'));
			return state;
		}

		void Parse(string[] lines)
		{
			Table current = null;
			bool expectHeader = false;

			foreach (string raw in lines)
			{
				string line = raw.Trim();

				if (line.Length == 0)
					continue;

				if (line.StartsWith("[") && line.EndsWith("]"))
				{
					current = Table(line.Substring(1, line.Length - 2).Trim());
					expectHeader = current.Columns.Count == 0;
					continue;
				}

				if (line.StartsWith("#"))
				{
					if (current != null && expectHeader)
					{
						foreach (string column in line.Substring(1).Split('|'))
							current.Columns.Add(column.Trim());

						expectHeader = false;
					}

					continue;
				}

				if (current == null)
					continue;

				expectHeader = false;

				string[] cells = line.Split('|');
				var row = new Row(current);

				for (int i = 0; i < current.Columns.Count && i < cells.Length; i++)
				{
					string value = cells[i].Trim();

					if (i == current.Columns.Count - 1 && cells.Length > current.Columns.Count)
						value = string.Join("|", cells.Skip(i)).Trim();

					row[current.Columns[i]] = value;
				}

				current.Rows.Add(row);
			}
		}

		public string Serialize()
		{
			var sb = new StringBuilder();

			foreach (var table in tables.Values)
			{
				sb.Append('[').Append(table.Name).Append(']').Append('\n');
				sb.Append("# ").Append(string.Join("|", table.Columns)).Append('\n');

				foreach (var row in table.Rows)
					sb.Append(string.Join("|", table.Columns.Select(c => row[c]))).Append('\n');

				sb.Append('\n');
			}

			return sb.ToString();
		}

		public static string Format(object value)
		{
			if (value == null)
				return string.Empty;

			if (value is bool)
				return (bool)value ? "1" : "0";

			if (value is DateTime)
				return ((DateTime)value).Ticks.ToString(CultureInfo.InvariantCulture);

			if (value is Enum)
				return Convert.ToInt32(value).ToString(CultureInfo.InvariantCulture);

			var formattable = value as IFormattable;
			if (formattable != null)
				return formattable.ToString(null, CultureInfo.InvariantCulture);

			return value.ToString();
		}

		public static int ParseInt(string value)
		{
			if (string.IsNullOrWhiteSpace(value))
				return 0;

			int result;
			if (int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
				return result;

			return (int)ParseDouble(value);
		}

		public static long ParseLong(string value)
		{
			if (string.IsNullOrWhiteSpace(value))
				return 0;

			long result;
			if (long.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
				return result;

			return (long)ParseDouble(value);
		}

		public static double ParseDouble(string value)
		{
			if (string.IsNullOrWhiteSpace(value))
				return 0;

			double result;
			if (double.TryParse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result))
				return result;

			if (double.TryParse(value.Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out result))
				return result;

			return 0;
		}

		public static bool ParseBool(string value)
		{
			if (string.IsNullOrWhiteSpace(value))
				return false;

			value = value.Trim().ToLowerInvariant();
			return value == "1" || value == "true" || value == "yes" || value == "y";
		}
	}

	public class Table
	{
		public string Name { get; private set; }

		public List<string> Columns { get; private set; }

		public List<Row> Rows { get; private set; }

		public Table(string name, List<string> columns)
		{
			Name = name;
			Columns = columns;
			Rows = new List<Row>();
		}

		public void EnsureColumns(params string[] columns)
		{
			foreach (string column in columns)
			{
				if (!Columns.Any(x => string.Equals(x, column, StringComparison.OrdinalIgnoreCase)))
					Columns.Add(column);
			}
		}

		public int NextId(string column = "id")
		{
			return Rows.Count == 0 ? 1 : Rows.Max(x => x.Int(column)) + 1;
		}

		public Row Add(params object[] columnValuePairs)
		{
			var row = new Row(this);

			for (int i = 0; i + 1 < columnValuePairs.Length; i += 2)
			{
				string column = (string)columnValuePairs[i];
				EnsureColumns(column);
				row[column] = WarehouseState.Format(columnValuePairs[i + 1]);
			}

			Rows.Add(row);
			return row;
		}

		public bool Remove(Row row)
		{
			return Rows.Remove(row);
		}

		public Row ById(int id)
		{
			return Find("id", id);
		}

		public Row Find(string column, object value)
		{
			string text = WarehouseState.Format(value);
			return Rows.FirstOrDefault(x => string.Equals(x[column], text, StringComparison.OrdinalIgnoreCase));
		}

		public List<Row> Where(string column, object value)
		{
			string text = WarehouseState.Format(value);
			return Rows.Where(x => string.Equals(x[column], text, StringComparison.OrdinalIgnoreCase)).ToList();
		}

		public List<Row> Where(Func<Row, bool> predicate)
		{
			return Rows.Where(predicate).ToList();
		}
	}

	public class Row
	{
		readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public Table Table { get; private set; }

		public Row(Table table)
		{
			Table = table;
		}

		public string this[string column]
		{
			get
			{
				string value;
				return values.TryGetValue(column, out value) ? value : string.Empty;
			}
			set
			{
				values[column] = value ?? string.Empty;
			}
		}

		public Row Set(string column, object value)
		{
			if (Table != null)
				Table.EnsureColumns(column);

			values[column] = WarehouseState.Format(value);
			return this;
		}

		public int Int(string column)
		{
			return WarehouseState.ParseInt(this[column]);
		}

		public long Long(string column)
		{
			return WarehouseState.ParseLong(this[column]);
		}

		public double Double(string column)
		{
			return WarehouseState.ParseDouble(this[column]);
		}

		public bool Bool(string column)
		{
			return WarehouseState.ParseBool(this[column]);
		}

		public DateTime Date(string column)
		{
			string value = this[column].Trim();

			if (value.Length == 0)
				return DateTime.MinValue;

			DateTime date;
			if (DateTime.TryParseExact(value, new[] { "yyyy-MM-dd", "yyyy-MM-dd HH:mm", "yyyy-MM-dd HH:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
				return date;

			long ticks;
			if (long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out ticks))
				return new DateTime(ticks);

			return DateTime.MinValue;
		}

		public int Id
		{
			get { return Int("id"); }
		}

		public List<string> List(string column)
		{
			return this[column].Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList();
		}

		public List<int> IntList(string column)
		{
			return List(column).Select(WarehouseState.ParseInt).ToList();
		}

		public override string ToString()
		{
			return Table == null ? string.Join("|", values.Values) : string.Join("|", Table.Columns.Select(c => this[c]));
		}
	}
}
