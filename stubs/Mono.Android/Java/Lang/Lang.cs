// Stand-in of java.lang's CharSequence, Runnable, Throwable/Exception family, Thread and System, as managed types.
using System;

namespace Java.Lang
{
	public partial interface ICharSequence
	{
		int Length();

		char CharAt(int index);

		string ToString();
	}

	public partial class String : ICharSequence
	{
		public int Length() => ToString().Length;

		public char CharAt(int index) => ToString()[index];
	}

	public partial interface IRunnable
	{
		void Run();
	}

	public partial class Runnable : Object, IRunnable
	{
		readonly Action handler;

		public Runnable(Action handler)
		{
			this.handler = handler;
		}

		public virtual void Run()
		{
			handler?.Invoke();
		}
	}

	public partial class Throwable : System.Exception
	{
		public Throwable() { }

		public Throwable(string message) : base(message) { }

		public Throwable(string message, System.Exception cause) : base(message, cause) { }

		public virtual string Message => base.Message;

		public string LocalizedMessage => Message;

		public Throwable Cause => InnerException as Throwable;

		public void PrintStackTrace()
		{
			Console.Error.WriteLine(this);
		}
	}

	public partial class Exception : Throwable
	{
		public Exception() { }

		public Exception(string message) : base(message) { }

		public Exception(string message, System.Exception cause) : base(message, cause) { }
	}

	public partial class RuntimeException : Exception
	{
		public RuntimeException() { }

		public RuntimeException(string message) : base(message) { }

		public RuntimeException(string message, System.Exception cause) : base(message, cause) { }
	}

	public partial class IllegalStateException : RuntimeException
	{
		public IllegalStateException() { }

		public IllegalStateException(string message) : base(message) { }
	}

	public partial class IllegalArgumentException : RuntimeException
	{
		public IllegalArgumentException() { }

		public IllegalArgumentException(string message) : base(message) { }
	}

	public static partial class JavaSystem
	{
		public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

		public static long NanoTime() => System.Diagnostics.Stopwatch.GetTimestamp() * (1000000000L / System.Diagnostics.Stopwatch.Frequency);

		/// <summary>
		/// Only these three keys are answered, and every other key gives null. Java's
		/// System.getProperty also answers standard keys such as java.version or os.name.
		/// </summary>
		public static string GetProperty(string key)
		{
			switch (key)
			{
				case "line.separator":
					return "\n";
				case "file.separator":
					return "/";
				case "user.home":
					return Android.App.Host.DataDir;
				default:
					return null;
			}
		}
	}
}
