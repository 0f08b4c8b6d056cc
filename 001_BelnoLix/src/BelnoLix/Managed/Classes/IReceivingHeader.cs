/*
 * Describes the common header data shared by receiving documents. Type is read-only, so each
 * implementer fixes its own EntityTypeEx.
 */
using System;

namespace DrameTia
{
    public interface IReceivingHeader
    {
        string UniqueId { get; set; }

        int VendorId { get; set; }

        int SiteId { get; set; }

        DateTime CreatedOn { get; set; }

        string TransactionNumber { get; set; }

        EntityTypeEx Type { get; }
    }
}
