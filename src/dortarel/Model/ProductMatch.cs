/*
 * Data holder pairing a product Id with the strings StokAdi, Grup, C1 and C2.
 */
namespace dortarel.Model
{
    public class ProductMatch
    {
        public int ProductId { get; set; }
        public string StokAdi { get; set; }
        public string Grup { get; set; }
        public string C1 { get; set; }
        public string C2 { get; set; }
    }
}
