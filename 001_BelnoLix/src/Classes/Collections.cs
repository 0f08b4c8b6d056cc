/*
 * Holds the in-memory models for orders, item receipts, routing and products, plus static lists
 * and a dictionary that act as process-wide stores. Orders and receipts are two-level: a master
 * detail per product groups the individual detail lines beneath it. Header classes carry a reduced
 * set of fields for list screens. Quantity properties keep the raw value and round it with
 * Config.Round on every read, so derived totals are built from rounded parts. Several properties
 * look up a related entity by id on first read and cache it, and two serializers write one
 * separator-delimited line per record.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Globalization;

namespace DrameTia
{
    /// <summary>
    /// Per-product line of an order: OrderedQty is the requested amount, and Details holds the
    /// individual lines whose Picked entries make up PickedQty.
    /// </summary>
    public class OrderDetailMasterEx : Java.Lang.Object
    {
        public string UniqueId { get; set; }
        public ProductEx Product { get; set; }

        double orderedQty;
        /// <summary>
        /// Only the getter rounds, so the backing field keeps full precision and every read returns
        /// it rounded to Config.Round decimal places, with midpoints going to the even digit.
        /// </summary>
        public double OrderedQty
        {
            get
            {
                return Math.Round(orderedQty, Config.Round);

            }
            set
            {
                orderedQty = value;
            }
        }
        /// <summary>
        /// Adds the Qty of each detail whose Type is Picked and skips every other type, then rounds
        /// the sum. For example, Picked lines of 2 and 3 plus a line of another type with 5 give 5.
        /// An empty Details list gives 0.
        /// </summary>
        public double PickedQty
        {
            get
            {
                double picked = Details.Sum(x => x.Type == OrderDetailType.Picked ? x.Qty : 0);

                return Math.Round(picked, Config.Round);
            }
        }
        public UnitOfMeasure UoM { get; set; }
        public double ProductWarehouseAvailability { get; set; }
        public List<OrderDetailEx> Details { get; set; }

        /// <summary>
        /// Every string, list and dictionary starts non-null so callers can append or read without
        /// null checks, and each instance gets a fresh Guid as its UniqueId.
        /// </summary>
        public OrderDetailMasterEx () : base()
        {
            UniqueId = Guid.NewGuid().ToString();
            Details = new List<OrderDetailEx>();
            Extrafields = "";
            Comments = "";
			ParameterValueSt = "";
			ParameterValue = new Dictionary<string, string>();
			Inventories = new List<SiteInventoryEx>();
        }

        public string Extrafields { get; set; }
        public string Comments { get; set; }

        public int LastPickedLocationId { get; set; }
        SiteEx lastPickedLocation;
        /// <summary>
        /// The site is looked up from LastPickedLocationId on first read and cached. If the lookup
        /// returns null it runs again on the next read. Once a site is cached, changing
        /// LastPickedLocationId does not refresh it.
        /// </summary>
        public SiteEx LastPickedLocation
        {
            get
            {
                if (lastPickedLocation == null)
                {
                    lastPickedLocation = SiteEx.Find(LastPickedLocationId);
                }

                return lastPickedLocation;
            }
        }

        public Dictionary<string, string> ParameterValue { get; set; }
        public string ParameterValueSt { get; set; }
        public int Soli { get; set; }
		public PickDetailStatus Status { get; set; }
		public ReasonEx Reason { get; set; }
		public List<SiteInventoryEx> Inventories { get; set; }
		public ProductEx SwapFrom { get; set; }
	}

    /// <summary>
    /// A single line under a master detail, carrying its own quantity, source and target sites,
    /// picker data and parameter values; Type decides whether the parent counts it as picked.
    /// </summary>
    public class OrderDetailEx : Java.Lang.Object
    {
        public string UniqueId { get; set; }
        public ProductEx Product { get; set; }

        double expectedQty;
        public double ExpectedQty
        {
            get
            {
                return Math.Round(expectedQty, Config.Round);
                
            }
            set
            {
                expectedQty = value;
            }
        }

        double qty;
        /// <summary>
        /// Qty is rounded on read, so the parent's PickedQty adds values that are already rounded.
        /// </summary>
        public double Qty
        {
            get
            {
                return Math.Round(qty, Config.Round);

            }
            set
            {
                qty = value;
            }
        }

        public UnitOfMeasure UoM { get; set; }
        public SiteEx SourceSite { get; set; }
        public SiteEx TargetSite { get; set; }
        public ReasonEx Reason { get; set; }
        public int PickerId { get; set; }
        public DateTime PickedDate { get; set; }
        public bool Scanned { get; set; }
        public string QrUniqueId { get; set; }
        public string Comment { get; set; }
        public List<ParameterValue> ParameterValues { get; set; }
        public OrderDetailType Type { get; set; }
        public int Soli { get; set; }

        public OrderDetailEx()
        {
            UniqueId = Guid.NewGuid().ToString();
            QrUniqueId = "";
            ParameterValues = new List<ParameterValue>();
            Comment = "";
        }

        /// <summary>
        /// Builds one line per visible parameter value, joined with newlines and with no leading or
        /// trailing newline; if nothing is visible the result is an empty string. Each value must
        /// have a non-null Parameter because IsVisible is read before the visibility check can skip
        /// it.
        /// </summary>
        public string ParameterValuesToString()
        {
            string result = "";
            foreach (ParameterValue v in ParameterValues)
            {
                if (!v.Parameter.IsVisible)
                    continue;

                if (!string.IsNullOrEmpty(result))
                {
                    result += "\n";
                }

                result += v.ToString();
            }

            return result;
        }
    }

	/// <summary>
	/// Full order with its per-product master details. Instances are kept in the static List until
	/// they are removed with Delete or ClearMemory.
	/// </summary>
	public class OrderEx : Java.Lang.Object
	{
        public int OrderId { get; set; }
        public string UniqueId { get; set; }
        public string ClientName { get; set; }
        public string ShipVia { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime ShipDate { get; set; }
        public string OrderNumber { get; set; }
        public string SalesOrderNumber { get; set; }
        public SiteEx Site { get; set; }
        public DateTime ClockIn { get; set; }
        public DateTime ClockOut { get; set; }
        public string Comment { get; set; }
        public string ClientAddress1 { get; set; }
        public string ClientAddress2 { get; set; }
        public bool PickUp { get; set; }
        public int PalletsQty { get; set; }
        public bool Locked { get; set; }
        public string PickerComment { get; set; }
        public string ExtraFields { get; set; }
        public int DriverId { get; set; }
        public OrderStatus Status { get; set; }
        public string PalletsIds { get; set; }
        public string ShipmentNumber { get; set; }
		public bool Allocated { get; set; }
		public OrderType OrderType { get; set; }
		public DateTime LastMasterDetailUpdate { get; set; }
		public List<OrderDetailMasterEx> Details { get; set; }
        public bool SplitPick { get; set; }

        public OrderEx() : base()
        {
            UniqueId = Guid.NewGuid().ToString();
            ClientName = "";
            ShipVia = "";
            OrderNumber = "";
            SalesOrderNumber = "";
            Comment = "";
            ClientAddress1 = "";
            ClientAddress2 = "";
			PickerComment = "";
			ExtraFields = "";
			PalletsIds = "";
			Details = new List<OrderDetailMasterEx>();
        }

        //in-memory storage of the orders
        public static List<OrderEx> List { get; } = new List<OrderEx>();
        /// <summary>
        /// Appends without checking for an existing UniqueId, so duplicates are possible, and Find
        /// will only ever return the first of them.
        /// </summary>
        public static void AddOrder(OrderEx order)
        {
            List.Add(order);
        }

        /// <summary>
        /// Linear search by UniqueId that returns null when nothing matches.
        /// </summary>
        public static OrderEx Find(string uniqueId)
        {
            return List.FirstOrDefault(x => x.UniqueId == uniqueId);
        }

        /// <summary>
        /// Writes the order as one line with every field separated by sep. The first field is the
        /// literal 0, dates are written as Ticks, booleans as "1" or "0", and Status as its integer
        /// value. InvariantCulture keeps number formatting independent of the device locale. Site
        /// must be set, because Site.Id is read.
        /// </summary>
        public void SerializeOrderEx(System.IO.StreamWriter stream)
        {
            char sep = '\u0014';
            string line = string.Format(CultureInfo.InvariantCulture, "{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}{0}{7}{0}{8}{0}{9}{0}{10}{0}{11}{0}{12}{0}{13}{0}" +
                "{14}{0}{15}{0}{16}{0}{17}{0}{18}{0}{19}{0}{20}{0}{21}{0}{22}{0}{23}", sep, 0, UniqueId, ClientName, this.ShipVia, 
				DateCreated.Ticks, ShipDate.Ticks, OrderNumber, Site.Id, ClockIn.Ticks,
				ClockOut.Ticks, Comment, ClientAddress1, ClientAddress2, PickUp ? "1" : "0", 
				PalletsQty, Locked ? "1" : "0", PickerComment, ExtraFields ?? string.Empty, DriverId, PalletsIds, (int)Status, 
				SplitPick ? "1" : "0", SalesOrderNumber);

            stream.WriteLine(line);
        }

        /// <summary>
        /// Removes the first list entry equal to this instance; the call does nothing if the order
        /// is not in the list.
        /// </summary>
        public void Delete()
        {
            List.Remove(this);
        }

        public static void ClearMemory()
        {
            List.Clear();
        }
    }

    //OrderHeader is used as a light version of Order that only brings the main data for faster response time on the UI 
    public class OrderHeaderEx : Java.Lang.Object
    {
        public string UniqueId { get; set; }
        public string ClientName { get; set; }
        public string ShipViaName { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime ShipDate { get; set; }
		public DateTime PickingDate { get; set; }
		public string OrderNumber { get; set; }
        public string SalesOrderNumber { get; set; }
        public int PercentageCompleted { get; set; }
        public string ClientAddress1 { get; set; }
        public string ClientAddress2 { get; set; }
        public string Comment { get; set; }
        public bool PickUp { get; set; }
        public bool Locked { get; set; }
        public string LockedBy { get; set; }
        public int SiteId { get; set; }
        public OrderStatus Status { get; set; }
        public string ExtraFields { get; set; }
        public bool? SingleTote { get; set; }
        public string ShipmentNumber { get; set; }
		public OrderType OrderType { get; set; }

		//in-memory storage of the order headers
		//as we may have several order headers in memory with same id because of dates, storing them in an array doesn't work.
		//we need to have a map of id->headers
		static Dictionary<string, OrderHeaderEx> map = new Dictionary<string, OrderHeaderEx>();
        /// <summary>
        /// Counts distinct UniqueIds, because a header added with an existing id replaces the old
        /// one.
        /// </summary>
        public static int Count
        {
            get
            {
                return map.Count;
            }
        }

		/// <summary>
		/// Returns a new list built from the map's values on every read, so changing the returned
		/// list leaves the map untouched. The order follows the dictionary's enumeration.
		/// </summary>
		public static List<OrderHeaderEx> OrdersToPick
		{
			get
			{
				return map.Select(x => x.Value).ToList();
			}
		}

        public OrderHeaderEx() : base()
        {
            UniqueId = Guid.NewGuid().ToString();
            ClientName = "";
            ShipViaName = "";
            OrderNumber = "";
            ClientAddress1 = "";
            ClientAddress2 = "";
            LockedBy = "";
        }

        /// <summary>
        /// Adding a header whose UniqueId is already present replaces the old entry, so the last
        /// header added for an id wins.
        /// </summary>
        public static void AddOrderHeader(OrderHeaderEx h)
        {
            if (map.ContainsKey(h.UniqueId))
            {
				map.Remove(h.UniqueId);
			}

            // Add can still throw, for example on a null UniqueId; the exception is logged and the
            // header is not stored.
            try
            {
                map.Add(h.UniqueId, h);
            }
            catch (Exception err)
            {
                Logger.CreateLog (err);
            }
        }

        /// <summary>
        /// Removing an id that is not present just returns false with no effect; exceptions such as
        /// a null id are logged instead of being thrown.
        /// </summary>
        public static void RemovePOHeader(OrderHeaderEx h)
        {
            try
            {
                map.Remove(h.UniqueId);
            }
            catch (Exception err)
            {
                Logger.CreateLog (err);
            }
        }

        /// <summary>
        /// Returns null when the id is not in the map. A null id makes TryGetValue throw, and
        /// unlike the add and remove methods this one does not catch it.
        /// </summary>
        public static OrderHeaderEx Find(string id)
        {
            OrderHeaderEx header = null;
            map.TryGetValue(id, out header);

            return header;
        }

        public static void Clear()
        {
            map.Clear();
        }
    }

    // This class is used to save a list of Picked Orders to start the routing.
    public class OrderInRoute : Java.Lang.Object
    {
        public int OrderId { get; set; }
        public string ClientName { get; set; }
        public string OrderNumber { get; set; }
        public ShipVia ShipVia { get; set; }
        public DateTime ShipDate { get; set; }
        public List<OrderDetailInRoute> Details { get; set; }

        public OrderInRoute()
        {
            ClientName = "";
            OrderNumber = "";
            Details = new List<OrderDetailInRoute>();
        }

        public static List<OrderInRoute> List { get; set; } = new List<OrderInRoute>();
	}

    //this class will hold in memory the details that are going to be adjusted.
    public class OrderDetailInRoute : Java.Lang.Object
    {
        public int DetailId { get; set; }
        public ProductEx Product { get; set; }
        public double Qty { get; set; }
        public string Lot { get; set; }
        public UnitOfMeasure UoM { get; set; }
        public double ReturnedQty { get; set; }
        public SiteEx ReturnSite { get; set; }
        public double DumpQty { get; set; }
        public SiteEx DamagedSite { get; set; }
    }

    //this class is used to save a list of PickedOrders, to start a routing
    public class PickedOrder : Java.Lang.Object
    {
        public int OrderId { get; set; }
        public string ClientName { get; set; }
        public int ClientId { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime ShipDate { get; set; }
        public string OrderNumber { get; set; }
        public ShipVia ShipVia { get; set; }
        public List<PickedOrderDetail> Details { get; set; }

        public PickedOrder ()
        {
            ClientName = "";
            OrderNumber = "";
            Details = new List<PickedOrderDetail>();
        }

        static List<PickedOrder> orders = new List<PickedOrder>();
        public static List<PickedOrder> Orders
        {
            get
            {
                return orders;
            }
        }

        /// <summary>
        /// True only when every detail is selected. An order with no details counts as selected,
        /// because All returns true for an empty sequence.
        /// </summary>
        public bool Selected
        {
            get
            {
                return Details.All(x => x.Selected);
            }
        }

        /// <summary>
        /// Sets the same flag on every detail, which makes Selected follow the value passed in
        /// whenever Details is not empty.
        /// </summary>
        public void Select(bool selected)
        {
            foreach (var det in Details)
            {
                det.Selected = selected;
            }
        }

        public static void Clear()
        {
            orders.Clear();
        }

        public static void Add(PickedOrder order)
        {
            orders.Add(order);
        }
    }

    public class PickedOrderDetail : Java.Lang.Object
    {
        public PickedOrder Order { get; set; }
        public int OrderId { get; set; }
        public int DetailId { get; set; }
        public ProductEx Product { get; set; }
        public double Qty { get; set; }
        public double QtyToPack { get; set; }
        public string QrUniqueId { get; set; }
        public List<ParameterValue> ParameterValues { get; set; }
        public int Soli { get; set; }
        public SiteEx Location { get; set; }
        public UnitOfMeasure UoM { get; set; }
        public bool Selected { get; set; }

        public PickedOrderDetail ()
        {
            ParameterValues = new List<ParameterValue>();
            QrUniqueId = "";
        }

        /// <summary>
        /// Same joining rule as the order detail version: visible values only, separated by
        /// newlines, with an empty string when none are visible.
        /// </summary>
        public string ParameterValuesToString()
        {
            string result = "";
            foreach (ParameterValue v in ParameterValues)
            {
                if (!v.Parameter.IsVisible)
                    continue;

                if (!string.IsNullOrEmpty(result))
                {
                    result += "\n";
                }

                result += v.ToString();
            }

            return result;
        }
    }

    // This class aggregates the ItemReceiptDetail by product for consolidation purposes
    public class ItemReceiptMasterDetailEx : Java.Lang.Object
    {
        public string UniqueId { get; set; }
        public ProductEx Product { get; set; }
        public List<ItemReceiptDetailEx> Details { get; set; }

        public ItemReceiptMasterDetailEx() : base()
        {
            UniqueId = Guid.NewGuid().ToString();
            Details = new List<ItemReceiptDetailEx>();
            NotReceivedComment = "";
            Extrafields = "";
            ParameterValue = new Dictionary<string, string>();
            ItemDescription = "";
            ParameterValueSt = "";
        }
        public UnitOfMeasure UoM { get; set; }

        public string UoMName
        {
            get
            {
                if (UoM == null)
                    return "";
                return UoM.Name;
            }
        }

        double totalOrdered;
        /// <summary>
        /// TotalOrdered and TotalReceived are stored totals set by callers, not sums over Details.
        /// Pending and the capacity checks below read these stored values.
        /// </summary>
        public double TotalOrdered
        {
            get
            {
                return Math.Round(totalOrdered, Config.Round);

            }
            set
            {
                totalOrdered = value;
            }
        }

        double totalRec;
        public double TotalReceived
        {
            get
            {
                return Math.Round(totalRec, Config.Round);

            }
            set
            {
                totalRec = value;
            }
        }

        /// <summary>
        /// For example, 10 ordered and 7 received gives 3 pending. Receiving more than was ordered
        /// makes Pending negative.
        /// </summary>
        public double Pending
        {
            get
            {
                return Math.Round(TotalOrdered - TotalReceived, Config.Round);
            }
        }
        
        public int NotReceivedReasonId { get; set; }
        public string NotReceivedComment { get; set; }

        /// <summary>
        /// True once nothing is pending, which includes over-receipt. A product with zero ordered
        /// and zero received counts as visited.
        /// </summary>
        public bool Visited
        {
            get
            {
                return Pending <= 0;
            }
        }

        /// <summary>
        /// Checks whether adding qty keeps the received total within the ordered total. With 10
        /// ordered and 7 received, a qty of 3 passes (10 &gt;= 10) and a qty of 4 fails.
        /// </summary>
        public bool CanAddUnderOrderedQty(double qty)
        {
            double totalOrdered = TotalOrdered;
            double totalReceived = TotalReceived;

            // TotalOrdered = 0 it is an ad-hoc item or the order is zero
            if (totalOrdered == 0)
                return true;

            // Equality passes, so the received total may reach the ordered total exactly but not
            // go past it.
            return (totalOrdered >= totalReceived + qty);
        }

        /// <summary>
        /// Same check as adding, except the edited detail's current Received is taken out first so
        /// it is not counted twice. With 10 ordered, 9 received including a detail of 4, changing
        /// that detail to 5 passes (10 &gt;= 9 - 4 + 5). The detail must be non-null.
        /// </summary>
        public bool CanEditUnderOrderedQty(ItemReceiptDetailEx detail, double qty)
        {
            double totalOrdered = TotalOrdered;
            double totalReceived = TotalReceived;

            // TotalOrdered = 0 it is an ad-hoc item or the order is zero
            if (totalOrdered == 0)
                return true;

            return (totalOrdered >= totalReceived - detail.Received + qty);
        }

        /// <summary>
        /// An empty Details list counts as fully printed; otherwise every detail's LabelPrinted
        /// must be set.
        /// </summary>
        public bool AllLabelsPrinted
        {
            get
            {
                if (Details.Count == 0)
                    return true;

                return Details.All(x => x.LabelPrinted);
            }
        }

        public double ProductOH { get; set; }
        public double DamagedQty { get; set; }
        public string Extrafields { get; set; }
        public Dictionary<string,string> ParameterValue { get; set; }
        public string ItemDescription { get; set; }
        public int Soli { get; set; }
		public string ParameterValueSt { get; set; }
	}

	// This class holds the data for every individual item received. It could be that the same item shows up
	// twice in an Item Receipt because it has two batch numbers or was received at different sites. 
	public class ItemReceiptDetailEx : Java.Lang.Object
	{
        public int Id { get; set; }
        public string UniqueId { get; set; }
        public ProductEx Product { get; set; }

        double ordered;
        public double Ordered
        {
            get
            {
                return Math.Round(ordered, Config.Round);

            }
            set
            {
                ordered = value;
            }
        }

        double received;
        public double Received
        {
            get
            {
                return Math.Round(received, Config.Round);

            }
            set
            {
                received = value;
            }
        }
        public UnitOfMeasure UoM { get; set; }
        public string Comment { get; set; }
        public int SiteId { get; set; }

        SiteEx site;
        /// <summary>
        /// Resolved from SiteId on first read and cached. A null result is looked up again on the
        /// next read.
        /// </summary>
        public SiteEx Site
        {
            get
            {
                if (site == null)
                {
                    site = SiteEx.Find(SiteId);
                }

                return site;
            }

            // Assigning a site also copies its Id into SiteId so the two stay in step. Assigning
            // null clears the cache but keeps SiteId, so the next read looks the site up again by
            // id.
            set
            {
                site = value;
                if (site != null && site.Id != SiteId)
                {
                    SiteId = site.Id;
                }
            }
        }

        public bool Scanned { get; set; }
        public bool Damaged { get; set; }
        public int PalletId { get; set; }
        public string Lot { get; set; }
        public string QrUniqueId { get; set; }
        public List<ParameterValue> ParameterValues { get; set; }
        public string NonVisibleExtraFields { get; set; }
        public int NotReceivedReasonId { get; set; }
        public bool LabelPrinted { get; set; }
        public int Soli { get; set; }
        public string ItemDescription { get; set; }

        /// <summary>
        /// SiteId is required at construction so the Site getter has an id to resolve; strings and
        /// the parameter list start non-null.
        /// </summary>
        public ItemReceiptDetailEx(int siteId) : base()
		{
			UniqueId = Guid.NewGuid().ToString();
			Comment = "";
            NonVisibleExtraFields = "";
			SiteId = siteId;
			Lot = "";
            QrUniqueId = "";
            ParameterValues = new List<ParameterValue>();
        }

        /// <summary>
        /// Places a "Lot: value" line ahead of the visible parameter values so the lot appears even
        /// when no parameter carries it.
        /// </summary>
        public string ParameterValuesToString()
        {
            string result = "";

            if (!string.IsNullOrEmpty(Lot))
            {
                // The name check runs over all parameters, hidden ones included, and ignores case.
                // A hidden parameter named lot therefore suppresses the Lot line, and that hidden
                // value is not printed either.
                if (ParameterValues.All(x => x.Parameter.Name.ToLower() != "lot"))
                {
                    result += "Lot: "+Lot;
                }
            }

            foreach (ParameterValue v in ParameterValues)
            {
                if (!v.Parameter.IsVisible)
                    continue;

                if (!string.IsNullOrEmpty(result))
                {
                    result += "\n";
                }

                result += v.ToString();
            }

            return result;
        }

		/// <summary>
		/// Returns the line rather than writing it, with booleans as "1" or "0" and a missing UoM
		/// written as 0. Product must be set because Product.Id is read.
		/// </summary>
		public string Serialize()
		{
			char sep = '\u0014';
			//Id, UniqueId, Product.Id, Ordered, Received, UoM is null? 0 : Uom.Id, lote, QrUniqueId, Comment,
			//LabelPrinted, NotReceivedReasonId, SiteId, Scanned, Damaged
			string line = string.Format(CultureInfo.InvariantCulture, "{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}{0}{7}{0}{8}{0}{9}{0}{10}{0}{11}{0}{12}{0}{13}{0}{14}",
				sep, Id, UniqueId, Product.Id, Ordered, Received, UoM == null ? 0 : UoM.Id, Lot, QrUniqueId, Comment,
				LabelPrinted ? "1" : "0", NotReceivedReasonId, SiteId, Scanned ? "1" : "0" , Damaged ? "1" : "0");

			return line;
		}
	}

	//this class is the same as the POData , will hold the PO data adjusted in memory.
	public class ItemReceiptEx : Java.Lang.Object
	{
		public string UniqueId { get; set; }
		public string PoNumber { get; set; }
		public string Comment { get; set; }
		public DateTime DateCreated { get; set; }
		public DateTime DueDate { get; set; }
		public int VendorId { get; set; }

		public DateTime ClockIn { get; set; }
		public DateTime ClockOut { get; set; }
		public string Sorting { get; set; }
		public bool Locked { get; set; }
		public string ItemReceiptNumber { get; set; }
        public string Extrafields { get; set; }
        public EntityTypeEx Type { get; set; }
        public string SalesOrderNumber { get; set; }
        public string ShipmentNumber { get; set; }
		public DateTime LastMasterUpdate { get; set; }
		public List<ItemReceiptMasterDetailEx> Details { get; set; }

		VendorEx vendor;
		/// <summary>
		/// Looked up from VendorId on first read and cached. A null result is retried on later
		/// reads, and a later change to VendorId does not refresh a vendor that is already cached.
		/// </summary>
		public VendorEx Vendor
		{
			get
			{
				if (vendor == null)
				{
					vendor = VendorEx.Find(VendorId);
				}

				return vendor;
			}
		}

        /// <summary>
        /// Sorting starts as "name". The other strings and Details start non-null, but UniqueId is
        /// not set here, unlike most classes in this file.
        /// </summary>
        public ItemReceiptEx() : base()
        {
			Extrafields = "";
			ItemReceiptNumber = "";
			PoNumber = "";
			Comment = "";
			Sorting = "name";
            SalesOrderNumber = "";
			Details = new List<ItemReceiptMasterDetailEx>();
        }

		//in-memory storage of the pos
		static List<ItemReceiptEx> pos = new List<ItemReceiptEx>();
		/// <summary>
		/// The shared store returned by this property is also the one that AddPO, Find, Delete and
		/// ClearMemory work on.
		/// </summary>
		public static List<ItemReceiptEx> List
		{
			get
			{
				return pos;
			}
		}

		public static void AddPO(ItemReceiptEx po)
		{
			pos.Add(po);
		}

		public static ItemReceiptEx Find(string uniqueId)
		{
			return pos.FirstOrDefault(x => x.UniqueId == uniqueId);
		}

		/// <summary>
		/// Writes one separator-delimited line using the same conventions as the order serializer:
		/// Ticks for dates, "1" or "0" for Locked, and the integer value of Type.
		/// </summary>
		public void SerializePOEx(System.IO.StreamWriter stream)
		{
			char sep = '\u0014';
            //UniqueId, PONumber, Comment, DateCreated.Ticks, DueDate.Ticks, VendorId, 0, ClockIn.Ticks, ClockOut.Ticks, Sorting, Locked, ItemReceiptNumber, Type
            string line = string.Format(CultureInfo.InvariantCulture, "{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}{0}{7}{0}{8}{0}{9}{0}{10}{0}{11}{0}{12}{0}{13}", 
				sep, UniqueId, PoNumber, Comment, DateCreated.Ticks, DueDate.Ticks, 
				VendorId, 0, ClockIn.Ticks, ClockOut.Ticks, Sorting, Locked ? "1" : "0", ItemReceiptNumber, (int)Type);

			stream.WriteLine(line);
		}

		public void Delete()
		{
			pos.Remove(this);
		}

		public static void ClearMemory()
		{
			pos.Clear();
		}
	}

	public class POEx : Java.Lang.Object
	{

	}

	//this class is a light version of Item Receipt to improve loadtime on the UI
	public class POHeader : Java.Lang.Object
	{
		public string UniqueId { get; set; }
		public int VendorId { get; set; }
		public DateTime CreatedOn { get; set; }
		public string TransactionNumber { get; set; }
		/// <summary>
		/// Fixed value with no setter, so every header reports PO whatever it was built from.
		/// </summary>
		public EntityTypeEx Type
		{
			get
			{
				return EntityTypeEx.PO;
			}
		}
		public int PercentageCompleted { get; set; }
		public bool Locked { get; set; }
		public string OrderNumber { get; set; }
        public string Extrafields { get; set; }
        public string ShipmentNumber { get; set; }
        public int GroupId { get; set; }

        public POHeader() : base()
        {
			TransactionNumber = "";
			UniqueId = Guid.NewGuid().ToString();
			OrderNumber = "";
        }

		//in-memory storage of the PO Headers
		public static List<POHeader> List { get; set; } = new List<POHeader>();
		public static POHeader Find(string id)
        {
            return List.FirstOrDefault(x => x.UniqueId == id);
        }

		/// <summary>
		/// Returns a new filtered list; an unknown vendor id gives an empty list, not null.
		/// </summary>
		public static List<POHeader> GetPOForVendor(int id)
		{
			return List.Where(x => x.VendorId == id).ToList();
		}

		public static void ClearMemory()
		{
			List.Clear();
		}
	}

	public class PoGroup
	{
        public int Id { get; set; }
        public string UniqueId { get; set; }
		public string Name { get; set; }
        public List<POHeader> Pos { get; set; }
        /// <summary>
        /// Shared static list of groups. Each group holds its own list of headers in Pos.
        /// </summary>
        public static List<PoGroup> Groups { get; set; } = new List<PoGroup>();

        public PoGroup()
        {
            UniqueId = Guid.NewGuid().ToString();
            Name = "";
            Pos = new List<POHeader>();
        }

		/// <summary>
		/// Joins the UniqueIds of the group's headers with commas and no spaces, for example "a,b".
		/// An empty group gives an empty string.
		/// </summary>
		public string POIds
		{
			get
			{
				return string.Join(',', Pos.Select(x => x.UniqueId));
			}
		}
	}

	//this class will represent the Product in memory
	[SQLite.Table("Product")]
	public class ProductEx : Java.Lang.Object
	{
		/// <summary>
		/// Id is the SQLite primary key and is also the key used by Find and by the Parameters
		/// lookup. Properties marked Ignore are not stored in the table.
		/// </summary>
		[SQLite.PrimaryKey, SQLite.Column("Id")]
		public int Id { get; set; }

		[SQLite.Column("Name")]
		public string Name { get; set; }

		[SQLite.Column("Description")]
		public string Description { get; set; }

		[SQLite.Column("Code")]
		public string Code { get; set; }

		[SQLite.Column("UPC")]
		public string UPC { get; set; }

		[SQLite.Column("SKU")]
		public string SKU { get; set; }

		[SQLite.Column("ItemTypeId")]
		public int ItemTypeId { get; set; }

		[SQLite.Column("Extrafields")]
		public string Extrafields { get; set; }

        [SQLite.Column("NonVisibleExtrafields")]
        public string NonVisibleExtrafields { get; set; }

        [SQLite.Column("UoMFamilyId")]
		public string UoMFamilyId { get; set; }

        //this will be a RowId autogenerated, is needed to assign the UoMs
        [SQLite.Column("RowId"), SQLite.AutoIncrement]
        public int? RowId { get; }

		[SQLite.Column("CategoryId")]
		public int CategoryId { get; set; }

		[SQLite.Column("AverageWeight")]
		public double AverageWeight { get; set; }

		[SQLite.Column("PalletSize")]
		public double PalletSize { get; set; }

        [SQLite.Column("Image")]
        public string Image { get; set; }

        [SQLite.Column("IsActive")]
        public bool IsActive { get; set; }

		public ProductEx() : base()
		{
			Name = "";
			Description = "";
			Code = "";
			UPC = "";
			SKU = "";
			Extrafields = "";
			NonVisibleExtrafields = "";
			UoMFamilyId = "";
			uoms = null;
            Image = "";
        }

		/// <summary>
		/// Casts the stored integer directly, so an id with no matching ProductType member still
		/// yields that numeric value.
		/// </summary>
		[SQLite.Ignore]
		public ProductType ItemType
		{
			get
			{
				return (ProductType)ItemTypeId;
			}
		}

		List<UnitOfMeasure> uoms;

		/// <summary>
		/// Filters the global UnitsOfM list by UoMFamilyId once and caches the result. An empty
		/// match is cached too, so units added later are not picked up.
		/// </summary>
		[SQLite.Ignore]
		public List<UnitOfMeasure> UoMFamily
		{
			get
			{
				if (uoms == null)
				{
					uoms = UnitOfMeasure.UnitsOfM.Where(x => x.FamilyId == UoMFamilyId).ToList();
				}

				return uoms;
			}
		}

		CategoryEx cat;
		[SQLite.Ignore]
		public CategoryEx Category
		{
			get
			{
				if (cat == null)
				{
                    cat = CategoryEx.Find(CategoryId);
				}

				return cat;
			}
		}

		/// <summary>
		/// Resolved once from UoMFamily. When no base unit exists the cached value is an empty
		/// string, which is not null, so the lookup is not repeated.
		/// </summary>
		string baseUoMName;
		[SQLite.Ignore]
		public string BaseUoM
		{
			get
			{
				if (baseUoMName == null)
				{
					var uom = UoMFamily.FirstOrDefault(x => x.IsBase == true);
					baseUoMName = uom == null ? "" : uom.Name;
				}

				return baseUoMName;
			}
		}

		List<ProductParameter> prodParm;

		/// <summary>
		/// Loaded from the database on first read and cached for the life of the instance. A null
		/// result from the database leads to another query on the next read.
		/// </summary>
		public List<ProductParameter> Parameters
		{
			get
			{
				if (prodParm == null)
				{
					prodParm = DatabaseEx.GetParametersForProduct(Id);
				}

				return prodParm;
			}
		}

        /// <summary>
        /// Goes straight to the database on every call; this class keeps no cache of product
        /// instances.
        /// </summary>
        public static ProductEx Find(int id)
        {
            return DatabaseEx.GetProduct(id);
        }

    }

    public class Shipment : Java.Lang.Object
    {
        public int Id { get; set; }
        public string RefNumber { get; set; }
        public DateTime ShipDate { get; set; }
        public ShipVia ShipVia { get; set; }
        public List<int> PackIds { get; set; }
        public int PicksCount { get; set; }

        /// <summary>
        /// RefNumber and PackIds start non-null, so pack ids can be appended right away.
        /// </summary>
        public Shipment() : base()
        {
            RefNumber = "";
            PackIds = new List<int>();
        }
    }

	//This class is used to hold the shipment information that is going to be returned
	public class ShipmentReturn : Java.Lang.Object
	{
		/// <summary>
		/// Plain data holder with no constructor, so the string properties stay null until they are
		/// assigned.
		/// </summary>
		public int Id { get; set; }
		public string RefNumber { get; set; }
        public ShipVia ShipVia { get; set; }
        public DateTime ShipDate { get; set; }
        public string SalesOrders { get; set; }
    }
}
