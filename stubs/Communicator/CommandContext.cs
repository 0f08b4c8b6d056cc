// Stand-in of the communicator's command plumbing: the attribute that registers a command and the context a command works with.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace Communicator
{
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public class CommandAttribute : Attribute
	{
		public string Name { get; private set; }

		public CommandAttribute(string name)
		{
			Name = name;
		}
	}

	public enum WarehouseExceptionType
	{
		Done = 0,
		Error = 1,
		InventoryLocked = 2,
		TransactionStatus = 3,
		LineLocked = 4,
		LineNotFound = 5,
		ExistingGroup = 6,
		GroupNotFound = 7,
		MoreThanOrdered = 8,
		DetailNotFound = 9,
		NotEnoughInventory = 10,
		SwapOverQty = 11,
		UserPasswordReset = 12,
		UserInactive = 13
	}

	public partial class CommandHandlers
	{
	}

	public class CommandContext
	{
		public const char Separator = '\u0014';

		readonly Stream stream;

		public CommandContext(CommunicatorServer server, Stream stream)
		{
			Server = server;
			this.stream = stream;
		}

		public CommunicatorServer Server { get; private set; }

		public WarehouseState State
		{
			get { return Server.State; }
		}

		public List<string> Log
		{
			get { return Server.Log; }
		}

		public string Command { get; internal set; }

		public string AuthString { get; internal set; }

		public string DeviceId
		{
			get
			{
				if (string.IsNullOrEmpty(AuthString))
					return string.Empty;

				int index = AuthString.LastIndexOf('=');
				return index < 0 ? AuthString : AuthString.Substring(0, index);
			}
		}

		public int SalesmanId
		{
			get
			{
				if (string.IsNullOrEmpty(AuthString))
					return 0;

				int index = AuthString.LastIndexOf('=');
				return index < 0 ? 0 : WarehouseState.ParseInt(AuthString.Substring(index + 1));
			}
		}

		public Row User
		{
			get { return State["users"].ById(SalesmanId); }
		}

		public void WriteLog(string message)
		{
			Server.WriteLog(message);
		}

		// ---- strings: 4-byte little-endian length + UTF-8 bytes

		public string ReadString()
		{
			byte[] header = ReadExactly(4);
			int length = BinaryPrimitives.ReadInt32LittleEndian(header);

			if (length < 0)
				throw new IOException("Invalid string length " + length);

			string value = Encoding.UTF8.GetString(ReadExactly(length));
			Server.WriteDetail("  < " + Shorten(value));
			return value;
		}

		public string[] ReadFields(char separator = '|')
		{
			return ReadString().Split(separator);
		}

		public void WriteString(string value)
		{
			byte[] data = Encoding.UTF8.GetBytes(value ?? string.Empty);
			byte[] header = new byte[4];
			BinaryPrimitives.WriteInt32LittleEndian(header, data.Length);

			stream.Write(header, 0, header.Length);
			stream.Write(data, 0, data.Length);
			stream.Flush();

			Server.WriteDetail("  > " + Shorten(value));
		}

		public void WriteError(WarehouseExceptionType type)
		{
			WriteString("Exception_" + (int)type);
		}

		public void WriteDone()
		{
			WriteError(WarehouseExceptionType.Done);
		}

		// ---- files: 8-byte little-endian length + raw bytes

		public byte[] ReceiveFile()
		{
			long length = BinaryPrimitives.ReadInt64LittleEndian(ReadExactly(8));

			if (length < 0 || length > int.MaxValue)
				throw new IOException("Invalid file length " + length);

			byte[] data = ReadExactly((int)length);
			Server.WriteDetail("  < file of " + length + " bytes");
			return data;
		}

		public string ReceiveFileText()
		{
			return Encoding.UTF8.GetString(ReceiveFile());
		}

		public List<string> ReceiveFileLines()
		{
			return ReceiveFileText().Replace("\r\n", "\n").Split('\n').Where(x => x.Length > 0).ToList();
		}

		public void SendFile(byte[] data)
		{
			data = data ?? new byte[0];

			byte[] header = new byte[8];
			BinaryPrimitives.WriteInt64LittleEndian(header, data.LongLength);

			stream.Write(header, 0, header.Length);
			stream.Write(data, 0, data.Length);
			stream.Flush();

			Server.WriteDetail("  > file of " + data.Length + " bytes");
		}

		public void SendFile(string text)
		{
			SendFile(Encoding.UTF8.GetBytes(text ?? string.Empty));
		}

		public void SendLines(IEnumerable<string> lines)
		{
			var sb = new StringBuilder();

			foreach (string line in lines)
				sb.Append(line).Append('\n');

			SendFile(sb.ToString());
		}

		// ---- helpers to build the lines the client's parsers split

		public static string Join(params object[] values)
		{
			return string.Join("|", values.Select(WarehouseState.Format));
		}

		public static string Join20(params object[] values)
		{
			return string.Join(Separator.ToString(), values.Select(WarehouseState.Format));
		}

		public static string Bool(bool value)
		{
			return value ? "True" : "False";
		}

		public static string Number(double value)
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}

		public static int Int(string value)
		{
			return WarehouseState.ParseInt(value);
		}

		public static long Long(string value)
		{
			return WarehouseState.ParseLong(value);
		}

		public static double Double(string value)
		{
			return WarehouseState.ParseDouble(value);
		}

		public static string Field(string[] fields, int index)
		{
			return fields != null && index < fields.Length ? fields[index] : string.Empty;
		}

		internal string ReadCommandName()
		{
			int first = stream.ReadByte();

			if (first < 0)
				return null;

			byte[] rest = ReadExactly(3);
			byte[] header = new byte[] { (byte)first, rest[0], rest[1], rest[2] };
			int length = BinaryPrimitives.ReadInt32LittleEndian(header);

			if (length < 0)
				throw new IOException("Invalid string length " + length);

			return Encoding.UTF8.GetString(ReadExactly(length));
		}

		byte[] ReadExactly(int count)
		{
			byte[] data = new byte[count];
			int offset = 0;

			while (offset < count)
			{
				int read = stream.Read(data, offset, count - offset);

				if (read <= 0)
					throw new EndOfStreamException("The client closed the connection.");

				offset += read;
			}

			return data;
		}

		static string Shorten(string value)
		{
			if (value == null)
				return string.Empty;

			value = value.Replace(Separator, '^');
			return value.Length > 200 ? value.Substring(0, 200) + "..." : value;
		}
	}
}
