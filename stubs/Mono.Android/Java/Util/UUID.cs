// Stand-in of java.util.UUID: a 128-bit identifier parsed from and printed as its usual text form.
using System;

namespace Java.Util
{
	public sealed partial class UUID : Java.Lang.Object
	{
		readonly Guid value;

		UUID(Guid value)
		{
			this.value = value;
		}

		public static UUID FromString(string name) => new UUID(Guid.Parse(name));

		public static UUID RandomUUID() => new UUID(Guid.NewGuid());

		public override string ToString() => value.ToString("D");

		public override bool Equals(object obj) => obj is UUID u && u.value == value;

		public override int GetHashCode() => value.GetHashCode();
	}
}
