/*
 * Plain customer record with an id and a name; the name starts as an empty string.
 */
namespace DrameTia
{
	public class Customer : Java.Lang.Object
	{
		public int Id { get; set; }
		public string Name { get; set; }

		public Customer()
		{
			Name = "";
		}
	}
}
