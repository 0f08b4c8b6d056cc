/*
 * Lists the kinds of RR record as plain integer values, with None as the 0 default.
 */
namespace BelnoLix
{
    public enum RRType
    {
        None = 0,
        Shipment = 1,
        SalesOrder = 2,
        Customer = 3
    }
}
