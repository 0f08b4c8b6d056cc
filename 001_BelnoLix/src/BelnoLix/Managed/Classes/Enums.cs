/*
 * Declares the shared enums for barcodes, statuses, entity kinds, site kinds, reasons and printer
 * label layouts. Most members carry explicit integer values, so each name maps to a fixed number
 * in casts and comparisons. EntityTypeEx and PackStatus attach readable names through
 * DescriptionAttribute. ReasonType is a bit-flag set, while the rest are plain single-choice
 * values.
 */
using System;
using System.ComponentModel;

namespace DrameTia
{
    public enum BarcodeType
    {
        QR = 0,
        GS1 = 1,
        GS128 = 2,
        Code128 = 3
    }

    public enum CCLineStatus
    {
        Created = 0,
        InProcess = 1,
        Completed = 2
    }

    /// <summary>
    /// Has the same first three values as CCLineStatus. It adds two more states after Completed.
    /// </summary>
    public enum CycleCountExStatus
    {
        Created = 0,
        InProcess = 1,
        Completed = 2,
        ReadyToExport = 3,
        Exported = 4
    }

    /// <summary>
    /// Numbering starts at 1, so default(EntityTypeEx), which is 0, matches no named member. Each
    /// Description text can be read through reflection as a label for display.
    /// </summary>
    public enum EntityTypeEx
    {
        [Description("Order")]
        Order = 1,
        [Description("Item Receipt")]
        ItemReceipt = 2,
        [Description("Pack")]
        Pack = 3,
        [Description("Cycle Count")]
        CycleCount = 4,
        [Description("Payment")]
        Payment = 5,
        [Description("Client")]
        Client = 6,
        [Description("Product")]
        Product = 7,
        [Description("Salesman")]
        Salesman = 8,
        [Description("Consignment")]
        Consignment = 9,
        [Description("External Invoice")]
        ExternalInvoice = 10,
        [Description("Inventory Site")]
        InventorySite = 11,
        [Description("PO")]
        PO = 12,
        [Description("Route Ex")]
        RouteEx = 13,
        [Description("Shipment")]
        Shipment = 14,
        [Description("Transfer")]
        Transfer = 15
    }

    public enum OrderDetailType
    {
        Picked = 0,
        Damaged = 1,
        Adjustment = 2
    }

    /// <summary>
    /// Has no member for 0, so an unset OrderStatus field holds a value that matches no name here.
    /// </summary>
    public enum OrderStatus
    {
        ReadyToPick = 2,
        Picking = 3,
        Checking = 4
    }

    /// <summary>
    /// Only 0 and 10 are defined. Any other stored number casts to an unnamed value.
    /// </summary>
    public enum OrderType
    {
        Order = 0,
        TransferOrder = 10
    }

    public enum PackStatus
    {
        [Description("Created")]
        Created = 0,
        [Description("Ready To Be Shipped")]
        ReadyToBeShipped = 1,
        [Description("Shipped")]
        Shipped = 2,
        [Description("Ready To Be Received")]
        ReadyToBeReceived = 3,
        [Description("Delivered")]
        Delivered = 4,
        [Description("Completed")]
        Completed = 5,
        [Description("Canceled")]
        Canceled = 6
    }

    public enum ParameterType
    {
        Text = 0,
        Numeric = 1,
        Selection = 2,
        Date = 3
    }

    public enum PickDetailStatus
    {
        None = 0,
        Open = 1,
        PartiallyPicked = 2,
        Replenish = 3,
        OutOfStock = 4,
        Closed = 5,
        Picked = 6,
        Canceled = 7
    }

    /// <summary>
    /// Shares member names with TargetSiteToTransferStatus, but the numbers differ.
    /// OneLotOneProduct is 1 here and 3 there, so converting between the two by integer value gives
    /// the wrong member.
    /// </summary>
    public enum ProductLotRestrictionsEnum
    {
        NoRestriction = 0,
        OneLotOneProduct = 1,
        OneLotMultipleProducts = 2,
        MultLotsMultProducts = 3,
        MultLotsOneProduct = 4
    }

    public enum ProductType
    {
        Inventory = 0,
        Non_Inventory = 1,
        Discount = 2,
        Asset = 3,
        OtherCharges = 4,
        Consumable = 5,
        Allocated = 6
    }

    /// <summary>
    /// Each member is a single bit, so members can be combined with bitwise OR and tested with
    /// HasFlag. For example, No_Picked | No_Received is 768. No member stands for 0, so the empty
    /// set has no name.
    /// </summary>
    [Flags]
    public enum ReasonType
    {
        No_Picked = 256,
        No_Received = 512,
        No_Packed = 2048,
        No_Ship = 4096
    }

    public enum ReasonUsage
    {
        None = 0,
        Loading_Error = 1,
        Short = 2,
        Damaged = 3,
        Canceled = 4,
        Closed = 5,
        Swap = 6
    }

    /// <summary>
    /// Values run from 0 to 18 with no gaps. NotDefined is the 0 default, and Default is a
    /// separate, explicitly named member at 18.
    /// </summary>
    public enum SiteType
    {
        NotDefined = 0,
        Main = 1,
        Location = 2,
        ReceivingArea = 3,
        Consignment = 4,
        Truck = 5,
        Damaged = 6,
        PassThrough = 7,
        LoadingArea = 8,
        ReturnArea = 9,
        DeliveryArea = 10,
        PackingSite = 11,
        ToteSite = 12,
        Warehouse = 13,
        ReceivingLocation = 14,
        PickingArea = 15,
        PackingLocation = 16,
        DeliveryLocation = 17,
        Default = 18
    }

    public enum TargetSiteToTransferStatus
    {
        None = 0,
        Approved = 1,
        ProductNotAllowed = 2,
        OneLotOneProduct = 3,
        OneLotMultipleProducts = 4,
        MultLotsOneProduct = 5,
        Capacity = 6,
        FIFO = 7,
        NotInventory = 8
    }

    /// <summary>
    /// Done is 0, so default(WarehouseExceptionType) is Done. The other values name specific
    /// failure kinds.
    /// </summary>
    public enum WarehouseExceptionType
    {
        Done = 0,
        Error = 1,
        InventoryLocked = 2,
        TransactionStatus = 3,
        LineLocked = 4,
        LineNotFound = 5,
        ExistingGroup = 6,
        GroupNotFound = 7,
        MoreThanOrdered = 8,
        DetailNotFound = 9,
        NotEnoughInventory = 10,
        SwapOverQty = 11,
        UserPasswordReset = 12,
        UserInactive = 13
    }

    /// <summary>
    /// Passed to IPrinter.PrintLabel to select the layout for a batch of labels.
    /// </summary>
    public enum ZebraLabelType
    {
        Old = 0,
        ItemReceipt = 1,
        CheckIn = 2,
        CycleCount = 3,
        PickOrder = 4,
        EditProduct = 5,
        ProdUpc = 6,
        Transfer = 7,
        RouteReturn = 8,
        Mix = 9,
        Bin = 10
    }
}
