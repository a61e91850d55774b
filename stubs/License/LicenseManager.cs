// Stand-in for the licence server client that the register drivers ask before they start.
// No licence server can be had here, so every check is refused: the drivers that need a licence
// stay unusable, as they would without one.
namespace dortarel.Model.License
{
    public enum PRODUCT
    {
        SOCKET = 1,
        VERA_FUNCTION = 2
    }

    public class LicenseStatusResult
    {
        public bool Status { get; set; }
        public string Message { get; set; }
        public int UrunId { get; set; }
    }

    public static class LicenseManager
    {
        public static LicenseStatusResult LicenseCotnrol(PRODUCT product, string key)
        {
            return new LicenseStatusResult { Status = false, Message = "Lisans sunucusuna ulaşılamadı.", UrunId = 0 };
        }
    }
}
