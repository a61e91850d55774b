// Stand-in for the JSON objects of the Vega register wrappers (VegaIngenicoWrapper.jsonobjects,
// VegaVerifoneWrapper.jsonobjects): Baslik, a receipt sent to a register, and SatisSonuc, the
// register's answer (hata: the error text; odemeler: the amounts it took). Plain data objects,
// serialised with Newtonsoft.Json by the project.
using System.Collections.Generic;

namespace VegaIngenicoWrapper.jsonobjects
{
    public class Satir
    {
        public string urunAdi { get; set; }
        public decimal miktar { get; set; }
        public decimal birimFiyat { get; set; }
        public decimal kdvOrani { get; set; }
        public int departmanNo { get; set; }
        public decimal indirim { get; set; }
    }

    public class Odemeler
    {
        public decimal nakitTutar { get; set; }
        public decimal krediKartiTutari1 { get; set; }
        public decimal krediKartiTutari2 { get; set; }
        public decimal krediKartiTutari3 { get; set; }
        public decimal krediKartiTutari4 { get; set; }
        public decimal krediKartiTutari5 { get; set; }
        public decimal yemekcekiTutari { get; set; }
    }

    public class Baslik
    {
        public string masaNo { get; set; }
        public string fisNo { get; set; }
        public int belgeTipi { get; set; }
        public string musteriAdi { get; set; }
        public string vergiNo { get; set; }
        public decimal indirimTutari { get; set; }
        public List<Satir> satirlar { get; set; } = new List<Satir>();
        public Odemeler odemeler { get; set; } = new Odemeler();
    }

    public class SatisSonuc
    {
        public string hata { get; set; }
        public string fisNo { get; set; }
        public Odemeler odemeler { get; set; } = new Odemeler();
    }
}

namespace VegaVerifoneWrapper.jsonobjects
{
    public class Satir
    {
        public string urunAdi { get; set; }
        public decimal miktar { get; set; }
        public decimal birimFiyat { get; set; }
        public decimal kdvOrani { get; set; }
        public int departmanNo { get; set; }
    }

    public class Odemeler
    {
        public decimal nakitTutar { get; set; }
        public decimal krediKartiTutari { get; set; }
        public decimal yemekcekiTutari { get; set; }
    }

    public class Baslik
    {
        public string masaNo { get; set; }
        public string fisNo { get; set; }
        public List<Satir> satirlar { get; set; } = new List<Satir>();
        public Odemeler odemeler { get; set; } = new Odemeler();
    }

    public class SatisSonuc
    {
        public string hata { get; set; }
        public Odemeler odemeler { get; set; } = new Odemeler();
    }
}
