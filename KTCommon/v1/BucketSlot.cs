/*
 * A bucket: its ID and the Code a barcode is matched against.
 */
namespace KTCommon.v1
{
    public class BucketSlot
    {
        public string ID { get; set; }

        public string Code { get; set; }
    }
}
