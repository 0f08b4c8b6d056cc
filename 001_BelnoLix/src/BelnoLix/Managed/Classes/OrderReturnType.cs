/*
 * Each value equals its RRType counterpart, so casts between the two types keep their meaning.
 */
namespace DrameTia
{
	public enum OrderReturnType
	{
		None = BelnoLix.RRType.None,
		Shipment = BelnoLix.RRType.Shipment,
		SalesOrder = BelnoLix.RRType.SalesOrder,
		Customer = BelnoLix.RRType.Customer
	}
}
