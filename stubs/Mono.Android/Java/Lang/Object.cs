// Stand-in of Mono.Android's Java.Lang.Object: a plain managed object with no JVM behind it.
using System;

namespace Java.Lang
{
	public partial class Object : IDisposable
	{
		public Object() { }

		/// <summary>
		/// Empty here, while Mono.Android's Dispose releases the Java peer reference.
		/// </summary>
		public virtual void Dispose() { }

		public static implicit operator Object(string value) => new String(value);

		public static implicit operator Object(int value) => new Integer(value);
	}

	public partial class String : Object
	{
		readonly string value;

		public String(string value) { this.value = value; }

		public override string ToString() => value;
	}

	public partial class Integer : Object
	{
		readonly int value;

		public Integer(int value) { this.value = value; }

		public int IntValue() => value;

		public override string ToString() => value.ToString();
	}
}
