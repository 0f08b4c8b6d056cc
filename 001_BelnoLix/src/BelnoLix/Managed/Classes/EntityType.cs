/*
 * Entity type codes with fixed explicit values, so integer casts map to stable members.
 */
namespace DrameTia
{
	public enum EntityType
	{
		ItemReceipt = 2,
		Po = 12
	}
}
