using System.Collections.Generic;

namespace KTCommon.v1.Models.Storing
{
    /// <summary>
    /// A line of a storing task: the product and where its quantity stands.
    /// </summary>
    public class StoringOffering
    {
        public string ID { get; set; }

        public string Index { get; set; }

        public string Name { get; set; }

        public double InTask { get; set; }

        public double OnBucketSlot { get; set; }

        public double OnRegularSlot { get; set; }

        public double OnPrimarySlot { get; set; }

        public double Quantity { get; set; }

        public OfferingCode Barcode { get; set; }

        public List<OfferingCode> Barcodes { get; set; }

        public List<string> StoredSlots { get; set; }
    }
}
