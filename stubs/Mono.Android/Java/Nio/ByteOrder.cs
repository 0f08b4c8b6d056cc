// Stand-in of java.nio.ByteOrder.
namespace Java.Nio
{
	public sealed partial class ByteOrder : Java.Lang.Object
	{
		readonly string name;

		ByteOrder(string name)
		{
			this.name = name;
		}

		public static readonly ByteOrder BigEndian = new ByteOrder("BIG_ENDIAN");
		public static readonly ByteOrder LittleEndian = new ByteOrder("LITTLE_ENDIAN");

		public static ByteOrder NativeOrder() => System.BitConverter.IsLittleEndian ? LittleEndian : BigEndian;

		public override string ToString() => name;
	}
}
