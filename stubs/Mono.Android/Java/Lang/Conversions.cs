// Stand-in of Xamarin's explicit conversions from Java.Lang.Object to managed values.
namespace Java.Lang
{
	public partial class Object
	{
		public static explicit operator int(Object value) => ((Integer)value).IntValue();

		public static explicit operator string(Object value) => value?.ToString();
	}
}
