/*
 * Looks the scanned text up as a product and keeps that product's Id, or 0 when no product
 * matches.
 */
namespace DrameTia
{
	public class Code128Decoder : BarcodeDecoder
	{
		public Code128Decoder(string s) : base(s)
		{
			ProductEx prod = BelnoLix.ActivityExtensionMethods.GetProduct(s);
			
			ProductId = prod != null ? prod.Id : 0;
		}
	}
}
