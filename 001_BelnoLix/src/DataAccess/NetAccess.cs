/*
 * Talks to the gateway over TCP with 15-second timeouts for connecting, reading and writing. A
 * string is sent as a 4-byte little-endian byte count followed by UTF-8, and a file as an 8-byte
 * little-endian length followed by its raw bytes. Socket errors and early disconnects surface as
 * ConnectionException naming the endpoint. An instance holds one connection at a time, and opening
 * again closes the previous one.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;

namespace DrameTia
{
	public class NetAccess : IDisposable
	{
		public const int TimeoutMilliseconds = 15000;

		TcpClient client;
		NetworkStream stream;
		string endPoint;

		public bool Connected
		{
			get { return client != null && client.Connected; }
		}

		public void OpenConnection()
		{
			OpenConnection(Config.IPAddressGateway, Config.Port);
		}

		public void OpenConnection(string host, int port)
		{
			CloseConnection();

			// The endpoint is set before the address check so every error message can name it.
			endPoint = host + ":" + port;

			if (string.IsNullOrEmpty(host))
				throw new ConnectionException("The server address is not configured.");

			try
			{
				client = new TcpClient();
				client.ReceiveTimeout = TimeoutMilliseconds;
				client.SendTimeout = TimeoutMilliseconds;

				var connecting = client.ConnectAsync(host, port);
				// Wait wraps connect faults in an AggregateException; the catch unwraps it so the
				// message shows the socket error.
				if (!connecting.Wait(TimeoutMilliseconds))
					throw new TimeoutException("The connection timed out.");

				stream = client.GetStream();
				stream.ReadTimeout = TimeoutMilliseconds;
				stream.WriteTimeout = TimeoutMilliseconds;
			}
			catch (Exception ex)
			{
				CloseConnection();

				var reason = ex is AggregateException && ex.InnerException != null ? ex.InnerException : ex;
				throw new ConnectionException("Cannot connect to the server at " + endPoint + ". " + reason.Message, reason);
			}
		}

		/// <summary>
		/// Can be called repeatedly: dispose errors are ignored and both fields are reset to null.
		/// </summary>
		public void CloseConnection()
		{
			if (stream != null)
			{
				try
				{
					stream.Dispose();
				}
				catch
				{
				}

				stream = null;
			}

			if (client != null)
			{
				try
				{
					client.Close();
				}
				catch
				{
				}

				client = null;
			}
		}

		public void Dispose()
		{
			CloseConnection();
		}

		public void WriteStringToNetwork(string value)
		{
			byte[] data = Encoding.UTF8.GetBytes(value ?? string.Empty);

			byte[] header = new byte[4];
			// The header counts bytes, not characters: "HELO" sends 4, and an é adds 2.
			BinaryPrimitives.WriteInt32LittleEndian(header, data.Length);

			Write(header, data);
		}

		public string ReadStringFromNetwork()
		{
			int length = BinaryPrimitives.ReadInt32LittleEndian(ReadExactly(4));

			if (length < 0)
				throw new ConnectionException("The server at " + endPoint + " sent an invalid answer.");

			return Encoding.UTF8.GetString(ReadExactly(length));
		}

		public void SendFile(string path)
		{
			using (var file = File.OpenRead(path))
			{
				byte[] header = new byte[8];
				BinaryPrimitives.WriteInt64LittleEndian(header, file.Length);
				// The length header goes out first with no data, then the file follows in
				// 81920-byte chunks.
				Write(header, new byte[0]);

				byte[] buffer = new byte[81920];
				int read;

				while ((read = file.Read(buffer, 0, buffer.Length)) > 0)
					Write(new byte[0], buffer, read);
			}
		}

		public long ReceiveFile(string path, object progress = null)
		{
			long length = BinaryPrimitives.ReadInt64LittleEndian(ReadExactly(8));

			if (length < 0)
				throw new ConnectionException("The server at " + endPoint + " sent an invalid file.");

			PropertyInfo progressProperty = null;
			if (progress != null)
			{
				progressProperty = progress.GetType().GetProperty("Progress");
				// Progress goes only to an object with a writable int property named Progress;
				// anything else is ignored.
				if (progressProperty != null && (progressProperty.PropertyType != typeof(int) || !progressProperty.CanWrite))
					progressProperty = null;
			}

			using (var file = File.Create(path))
			{
				byte[] buffer = new byte[81920];
				long received = 0;

				while (received < length)
				{
					// It never asks for more than the bytes still due, so the stream stops exactly
					// at the end of the file.
					int toRead = (int)Math.Min(buffer.Length, length - received);
					int read = Read(buffer, 0, toRead);

					file.Write(buffer, 0, read);
					received += read;

					if (progressProperty != null)
						progressProperty.SetValue(progress, (int)(received * 10 / length));
				}
			}

			return length;
		}

		public static string GetCommunicatorVersion()
		{
			using (var netAccess = new NetAccess())
			{
				netAccess.OpenConnection();
				// Unlike the DataAccessEx commands, this sends no HELO or auth string and ends the
				// exchange with "Goodbye".
				netAccess.WriteStringToNetwork("GetCommunicatorVersionCommand");

				string version = netAccess.ReadStringFromNetwork();

				netAccess.WriteStringToNetwork("Goodbye");
				netAccess.CloseConnection();

				return version;
			}
		}

		void Write(byte[] header, byte[] data, int count = -1)
		{
			if (stream == null)
				throw new ConnectionException("There is no open connection to the server.");

			try
			{
				if (header.Length > 0)
					stream.Write(header, 0, header.Length);

				stream.Write(data, 0, count < 0 ? data.Length : count);
			}
			catch (Exception ex)
			{
				throw new ConnectionException("The connection to the server at " + endPoint + " was lost. " + ex.Message, ex);
			}
		}

		int Read(byte[] buffer, int offset, int count)
		{
			if (stream == null)
				throw new ConnectionException("There is no open connection to the server.");

			int read;

			try
			{
				read = stream.Read(buffer, offset, count);
			}
			catch (Exception ex)
			{
				throw new ConnectionException("The connection to the server at " + endPoint + " was lost. " + ex.Message, ex);
			}

			// A zero-byte read means the server closed the socket. Raising an exception keeps
			// ReadExactly and ReceiveFile from looping forever.
			if (read <= 0)
				throw new ConnectionException("The server at " + endPoint + " closed the connection.");

			return read;
		}

		byte[] ReadExactly(int count)
		{
			byte[] data = new byte[count];
			int offset = 0;

			// A single Read can return fewer bytes than asked, so this loops until count bytes
			// have arrived.
			while (offset < count)
				offset += Read(data, offset, count - offset);

			return data;
		}
	}
}
