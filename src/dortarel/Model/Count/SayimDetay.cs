namespace dortarel.Model.Count
{
    /// <summary>
    /// One line of a stock count (table SayimDetay): the stock item and unit, the counted, expected
    /// and lost quantities and the purchase price, kept as text, and the cost.
    /// </summary>
    public class SayimDetay
    {
        public int SAYIMID { get; set; }
        public int STOKID { get; set; }
        public int BIRIMID { get; set; }
        public string BARCODE { get; set; }
        public string STOKKODU { get; set; }
        public string MALINCINSI { get; set; }
        public string BIRIMADI { get; set; }
        public string SAYIM { get; set; }
        public string ENVANTER_ORG { get; set; }
        public string ZAYI { get; set; }
        public string ALISFIYATI { get; set; }
        public decimal MALIYET { get; set; }
        public int KAYNAK { get; set; }
    }
}
