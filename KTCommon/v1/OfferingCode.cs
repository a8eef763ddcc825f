namespace KTCommon.v1
{
    /// <summary>
    /// A barcode of a product and how many pieces it stands for.
    /// </summary>
    public class OfferingCode
    {
        public string ID { get; set; }

        public string Code { get; set; }

        public int Quantifier { get; set; }
    }
}
