/*
 * Constant label header type ids; ProductReceiveLabel is 1.
 */
namespace DrameTia
{
	public static class LabelHeaderTypeDefinition
	{
		public const int ProductReceiveLabel = 1;
	}
}
