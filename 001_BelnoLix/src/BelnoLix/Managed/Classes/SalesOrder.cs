/*
 * Sales order reference with an id and a number that starts empty.
 */
namespace DrameTia
{
	public class SalesOrder : Java.Lang.Object
	{
		public int Id { get; set; }
		public string Number { get; set; }

		public SalesOrder()
		{
			Number = "";
		}
	}
}
