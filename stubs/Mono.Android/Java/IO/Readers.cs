// Stand-in of java.io's character streams (Reader/Writer and their stream and buffered forms) over .NET streams.
using System.IO;
using System.Text;

namespace Java.IO
{
	public abstract partial class Writer : Java.Lang.Object
	{
		public abstract void Write(string str, int off, int len);

		public virtual void Write(string str) { Write(str, 0, str.Length); }

		public abstract void Flush();

		public abstract void Close();

		public override void Dispose() { Close(); }
	}

	public partial class OutputStreamWriter : Writer
	{
		readonly StreamWriter writer;

		public OutputStreamWriter(Stream output)
		{
			writer = new StreamWriter(output, new UTF8Encoding(false));
		}

		public override void Write(string str, int off, int len) { writer.Write(str.Substring(off, len)); }

		bool closed;

		public override void Flush() { writer.Flush(); }

		public override void Close()
		{
			if (closed)
				return;
			closed = true;
			try
			{
				writer.Dispose();
			}
			catch (System.ObjectDisposedException)
			{
			}
		}
	}

	public partial class BufferedWriter : Writer
	{
		readonly Writer output;
		readonly StringBuilder buffer = new StringBuilder();
		readonly int size;

		public BufferedWriter(Writer output) : this(output, 8192) { }

		public BufferedWriter(Writer output, int size)
		{
			this.output = output;
			this.size = size;
		}

		public override void Write(string str, int off, int len)
		{
			buffer.Append(str, off, len);
			if (buffer.Length >= size)
				FlushBuffer();
		}

		public void NewLine() { Write("\n"); }

		void FlushBuffer()
		{
			if (buffer.Length == 0)
				return;
			output.Write(buffer.ToString());
			buffer.Clear();
		}

		public override void Flush()
		{
			FlushBuffer();
			output.Flush();
		}

		bool closed;

		public override void Close()
		{
			if (closed)
				return;
			closed = true;
			FlushBuffer();
			output.Close();
		}
	}

	public abstract partial class Reader : Java.Lang.Object
	{
		public abstract int Read();

		public abstract void Close();

		public override void Dispose() { Close(); }
	}

	public partial class InputStreamReader : Reader
	{
		readonly StreamReader reader;

		public InputStreamReader(Stream input)
		{
			reader = new StreamReader(input, new UTF8Encoding(false));
		}

		public override int Read() => reader.Read();

		public override void Close() { reader.Dispose(); }
	}

	public partial class BufferedReader : Reader
	{
		readonly Reader input;

		public BufferedReader(Reader input)
		{
			this.input = input;
		}

		public override int Read() => input.Read();

		public string ReadLine()
		{
			var line = new StringBuilder();
			int c = input.Read();
			if (c < 0)
				return null;
			// Only '\n' ends a line here, and a '\r' is dropped wherever it appears. Java's
			// readLine also treats a lone '\r' as a line end.
			while (c >= 0 && c != '\n')
			{
				if (c != '\r')
					line.Append((char)c);
				c = input.Read();
			}
			return line.ToString();
		}

		public override void Close() { input.Close(); }
	}
}
