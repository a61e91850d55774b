// Stand-in for Vega.Belge.Wrapper, the Vega accounting system's document library. It does the
// library's work for real: the documents are written through System.Data.SqlClient into the
// accounting database named by the connection string, into tables with the firm/period prefix
// (firmaPrefix + donemPrefix + table) that the project's own SQL reads:
//   sales and returns (BelgeAlSat SATIS/Satis)        -> TBLALFATBASLIK / TBLALFATHAREKET
//   stock count in/out (BELGE_GIRIS / BELGE_CIKIS)    -> TBLSAYIMGIRISBASLIK / TBLSAYIMGIRISHAREKET
//   production in/out (Cikis / GirisBelgesi)          -> TBLSTKGIRBASLIK / TBLSTKGIRHAREKET
//   collections (no BelgeAlSat set, e.g. TAHSILAT)    -> TBLTAHSILATBASLIK / TBLTAHSILATHAREKET,
//                                                        card lines (BankaId > 0) also TBLVISAGIRIS
//   cash income/expense (KasaGelirGider)              -> TBLKASAHAREKET
// Header columns: IND (the document id), BELGETIPI (= Izahat), IADE, CARINO, DEPO, TARIH, ...;
// line columns: EVRAKNO (= header IND), STOKNO, BIRIMEX, DEPO, MIKTAR, AFIYATI, STOKKODU, ...
// A missing table is created on first use. BelgeKaydet returns the new document id; BelgeSil
// deletes a document (header and lines) by id and Izahat and says whether one was found.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Vega.Belge.Wrapper
{
    /// <summary>Document kinds, under the names the integration code uses (some in two spellings).</summary>
    public enum VegaBelgeHareketTipi
    {
        SATIS,
        Satis = SATIS,
        Cikis,
        GirisBelgesi,
        BELGE_CIKIS,
        BELGE_GIRIS,
    }

    public enum VegaEfatura
    {
        E_FISE_BAGLI_DEGIL = 0,
        _efatura = 1,
        E_FATURA = _efatura,
        _earsiv = 2,
    }

    public class VegaBelgeBaslik
    {
        VegaBelgeHareketTipi belgeAlSat;
        internal bool BelgeAlSatSet { get; private set; }

        public int CariNo { get; set; }
        public VegaBelgeHareketTipi BelgeAlSat { get { return belgeAlSat; } set { belgeAlSat = value; BelgeAlSatSet = true; } }
        public int Izahat { get; set; }
        public int DepoNo { get; set; }
        public int HareketDeposu { get; set; }
        public DateTime Tarih { get; set; } = DateTime.Now;
        public string OzelKod1 { get; set; } = "";
        public string OzelKod2 { get; set; } = "";
        public string OzelKod3 { get; set; } = "";
        public string OzelKod4 { get; set; } = "";
        public string OzelKod5 { get; set; } = "";
        public string OzelKod6 { get; set; } = "";
        public decimal Iskonto { get; set; }
        public int KdvDahil { get; set; }
        public string AltNot { get; set; } = "";
        /// <summary>Id of an existing document that setBelgeBaslik adds lines to.</summary>
        public int BaslikInd { get; set; }
        public VegaEfatura EFatura { get; set; }
        public string EFaturaUUID { get; set; }
        public string EFaturaNumber { get; set; }
        public string EFaturaAlias { get; set; }
        public int SentStatus { get; set; }
        public int IntegrationFolder { get; set; }
    }

    public class VegaBelgeHareket
    {
        public int StokNo { get; set; }
        public int BirimNo { get; set; }
        public int DepoNo { get; set; }
        public decimal Miktar { get; set; }
        public decimal BirimMiktar { get; set; } = 1;
        public decimal Fiyat { get; set; }
        public decimal Kdv { get; set; }
        public DateTime Tarih { get; set; } = DateTime.Now;
        public string StokKodu { get; set; } = "";
        public string MalinCinsi { get; set; } = "";
        public string Aciklama { get; set; } = "";
        public int BankaId { get; set; }
        public int Izahat { get; set; }
        public decimal Kur { get; set; } = 1;
        public string ParaBirimi { get; set; } = "TL";
        public int Vade { get; set; }
        public decimal Envanter { get; set; }
        public decimal Sayim { get; set; }
        public decimal Maliyet { get; set; }
    }

    public class VegaBelgeKasa
    {
        public DateTime Tarih { get; set; } = DateTime.Now;
        public decimal Gelir { get; set; }
        public decimal Gider { get; set; }
        public string ParaBirimi { get; set; } = "TL";
        public decimal Kur { get; set; } = 1;
        public string Aciklama { get; set; } = "";
        public int IslemTipi { get; set; }
        public DateTime IslemTarihi { get; set; } = DateTime.Now;
        public string Sube { get; set; } = "";
        public string Kasa { get; set; } = "";
        public int KdvDahil { get; set; }
        public int Izahat { get; set; }
    }

    public class VegaBelgeWrapper : IDisposable
    {
        /// <summary>The Izahat the integration uses for returns by default (named value "Iade").</summary>
        const int IadeIzahat = 22;

        static readonly HashSet<string> createdTables = new HashSet<string>();
        static readonly string[] families = { "TBLALFAT", "TBLSAYIMGIRIS", "TBLSTKGIR", "TBLTAHSILAT" };

        readonly string connectionString;
        readonly string prefix;
        readonly int timeout;
        VegaBelgeBaslik baslik;
        bool existingHeader;
        readonly List<VegaBelgeHareket> satirlar = new List<VegaBelgeHareket>();

        public VegaBelgeWrapper(string connectionString, string firmaPrefix, string donemPrefix, int commandTimeout)
        {
            this.connectionString = connectionString;
            prefix = (firmaPrefix ?? "") + (donemPrefix ?? "");
            timeout = commandTimeout > 0 ? commandTimeout : 30;
        }

        /// <summary>Starts a new document with this header.</summary>
        public bool BelgeEkle(VegaBelgeBaslik b)
        {
            if (b == null) return false;
            baslik = b;
            existingHeader = false;
            satirlar.Clear();
            return true;
        }

        /// <summary>Continues the saved document whose id is b.BaslikInd: new lines go to it.</summary>
        public bool setBelgeBaslik(VegaBelgeBaslik b)
        {
            if (b == null || b.BaslikInd <= 0) return false;
            baslik = b;
            existingHeader = true;
            satirlar.Clear();
            return true;
        }

        public bool SatirEkle(VegaBelgeHareket h)
        {
            if (h == null || baslik == null) return false;
            satirlar.Add(h);
            return true;
        }

        static string Family(VegaBelgeBaslik b)
        {
            if (!b.BelgeAlSatSet) return "TBLTAHSILAT";
            switch (b.BelgeAlSat)
            {
                case VegaBelgeHareketTipi.BELGE_GIRIS:
                case VegaBelgeHareketTipi.BELGE_CIKIS: return "TBLSAYIMGIRIS";
                case VegaBelgeHareketTipi.Cikis:
                case VegaBelgeHareketTipi.GirisBelgesi: return "TBLSTKGIR";
                default: return "TBLALFAT";
            }
        }

        /// <summary>Writes the header (unless it continues a saved one) and the lines in one
        /// transaction and returns the document id.</summary>
        public int BelgeKaydet()
        {
            if (baslik == null) throw new InvalidOperationException("BelgeKaydet: önce BelgeEkle ile belge başlığı eklenmeli.");
            var family = Family(baslik);
            using (var con = Open())
            {
                EnsureDocumentTables(con, family);
                using (var tx = con.BeginTransaction())
                {
                    int id = existingHeader ? baslik.BaslikInd : InsertHeader(con, tx, family);
                    foreach (var s in satirlar)
                    {
                        InsertLine(con, tx, family, id, s);
                        if (family == "TBLTAHSILAT" && s.BankaId > 0) InsertVisa(con, tx, id, s);
                    }
                    tx.Commit();
                    satirlar.Clear();
                    return id;
                }
            }
        }

        int InsertHeader(SqlConnection con, SqlTransaction tx, string family)
        {
            var b = baslik;
            var cmd = Command(con, tx, "INSERT INTO " + prefix + family + "BASLIK (BELGETIPI,IADE,CARINO,DEPO,HAREKETDEPOSU,TARIH,OZELKOD1,OZELKOD2,OZELKOD3,OZELKOD4,OZELKOD5,OZELKOD6,ISKONTO,KDVDAHIL,ALTNOT,EFATURA,EFATURAUUID,EFATURANO,EFATURAALIAS,GONDERIMDURUMU,ENTEGRASYONKLASORU) " +
                "OUTPUT INSERTED.IND VALUES (@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,@p10,@p11,@p12,@p13,@p14,@p15,@p16,@p17,@p18,@p19,@p20)",
                b.Izahat, b.Izahat == IadeIzahat ? 1 : 0, b.CariNo, b.DepoNo, b.HareketDeposu, b.Tarih, b.OzelKod1, b.OzelKod2, b.OzelKod3, b.OzelKod4, b.OzelKod5, b.OzelKod6,
                b.Iskonto, b.KdvDahil, b.AltNot, (int)b.EFatura, b.EFaturaUUID, b.EFaturaNumber, b.EFaturaAlias, b.SentStatus, b.IntegrationFolder);
            int id = Convert.ToInt32(cmd.ExecuteScalar());
            Command(con, tx, "UPDATE " + prefix + family + "BASLIK SET BELGENO=@p0 WHERE IND=@p1", id.ToString(), id).ExecuteNonQuery();
            return id;
        }

        void InsertLine(SqlConnection con, SqlTransaction tx, string family, int id, VegaBelgeHareket s)
        {
            Command(con, tx, "INSERT INTO " + prefix + family + "HAREKET (EVRAKNO,STOKNO,BIRIMEX,DEPO,MIKTAR,BIRIMMIKTAR,AFIYATI,KDV,TARIH,STOKKODU,MALINCINSI,ACIKLAMA,BANKAID,IZAHAT,KUR,PARABIRIMI,VADE,ENVANTER,SAYIM,MALIYET) " +
                "VALUES (@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,@p10,@p11,@p12,@p13,@p14,@p15,@p16,@p17,@p18,@p19)",
                id, s.StokNo, s.BirimNo, s.DepoNo, s.Miktar, s.BirimMiktar, s.Fiyat, s.Kdv, s.Tarih, s.StokKodu, s.MalinCinsi, s.Aciklama, s.BankaId, s.Izahat, s.Kur, s.ParaBirimi, s.Vade, s.Envanter, s.Sayim, s.Maliyet).ExecuteNonQuery();
        }

        void InsertVisa(SqlConnection con, SqlTransaction tx, int id, VegaBelgeHareket s)
        {
            Command(con, tx, "INSERT INTO " + prefix + "TBLVISAGIRIS (EVRAKNO,BANKAID,TUTAR,TARIH,ACIKLAMA,LN,KARTADI) VALUES (@p0,@p1,@p2,@p3,@p4,0,'')",
                id, s.BankaId, s.Fiyat, s.Tarih, s.Aciklama).ExecuteNonQuery();
        }

        /// <summary>Writes a cash income/expense record and returns its id.</summary>
        public int KasaGelirGider(VegaBelgeKasa k)
        {
            if (k == null) throw new ArgumentNullException("k");
            using (var con = Open())
            {
                EnsureTable(con, prefix + "TBLKASAHAREKET", "IND int IDENTITY(1,1) PRIMARY KEY, TARIH datetime, GELIR decimal(18,4), GIDER decimal(18,4), PARABIRIMI nvarchar(10), KUR decimal(18,4), ACIKLAMA nvarchar(250), ISLEMTIPI int, ISLEMTARIHI datetime, SUBE nvarchar(100), KASA nvarchar(100), KDVDAHIL int, IZAHAT int");
                var cmd = Command(con, null, "INSERT INTO " + prefix + "TBLKASAHAREKET (TARIH,GELIR,GIDER,PARABIRIMI,KUR,ACIKLAMA,ISLEMTIPI,ISLEMTARIHI,SUBE,KASA,KDVDAHIL,IZAHAT) OUTPUT INSERTED.IND VALUES (@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,@p10,@p11)",
                    k.Tarih, k.Gelir, k.Gider, k.ParaBirimi, k.Kur, k.Aciklama, k.IslemTipi, k.IslemTarihi, k.Sube, k.Kasa, k.KdvDahil, k.Izahat);
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        /// <summary>Deletes the document with this id and Izahat (header, lines, card lines, or a
        /// cash record). False when there is no such document.</summary>
        public bool BelgeSil(int belgeInd, int izahat)
        {
            if (belgeInd <= 0) return false;
            using (var con = Open())
            {
                foreach (var family in families)
                {
                    int n;
                    if (!TryExecute(con, "DELETE FROM " + prefix + family + "BASLIK WHERE IND=@p0 AND BELGETIPI=@p1", out n, belgeInd, izahat) || n == 0) continue;
                    TryExecute(con, "DELETE FROM " + prefix + family + "HAREKET WHERE EVRAKNO=@p0", out n, belgeInd);
                    if (family == "TBLTAHSILAT") TryExecute(con, "DELETE FROM " + prefix + "TBLVISAGIRIS WHERE EVRAKNO=@p0", out n, belgeInd);
                    return true;
                }
                int k;
                return TryExecute(con, "DELETE FROM " + prefix + "TBLKASAHAREKET WHERE IND=@p0 AND IZAHAT=@p1", out k, belgeInd, izahat) && k > 0;
            }
        }

        public void Dispose()
        {
            baslik = null;
            satirlar.Clear();
        }

        SqlConnection Open()
        {
            var con = new SqlConnection(connectionString);
            con.Open();
            return con;
        }

        SqlCommand Command(SqlConnection con, SqlTransaction tx, string sql, params object[] values)
        {
            var cmd = new SqlCommand(sql, con, tx) { CommandTimeout = timeout };
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            return cmd;
        }

        bool TryExecute(SqlConnection con, string sql, out int rows, params object[] values)
        {
            rows = 0;
            try { rows = Command(con, null, sql, values).ExecuteNonQuery(); return true; }
            catch (SqlException) { return false; } // the table does not exist: nothing to delete
        }

        void EnsureDocumentTables(SqlConnection con, string family)
        {
            EnsureTable(con, prefix + family + "BASLIK", "IND int IDENTITY(1,1) PRIMARY KEY, BELGENO nvarchar(50), BELGETIPI int, IADE int, CARINO int, DEPO int, HAREKETDEPOSU int, TARIH datetime, " +
                "OZELKOD1 nvarchar(100), OZELKOD2 nvarchar(100), OZELKOD3 nvarchar(100), OZELKOD4 nvarchar(100), OZELKOD5 nvarchar(100), OZELKOD6 nvarchar(100), ISKONTO decimal(18,4), KDVDAHIL int, ALTNOT nvarchar(250), " +
                "EFATURA int, EFATURAUUID nvarchar(50), EFATURANO nvarchar(50), EFATURAALIAS nvarchar(250), GONDERIMDURUMU int, ENTEGRASYONKLASORU int");
            EnsureTable(con, prefix + family + "HAREKET", "IND int IDENTITY(1,1) PRIMARY KEY, EVRAKNO int, STOKNO int, BIRIMEX int, DEPO int, MIKTAR decimal(18,4), BIRIMMIKTAR decimal(18,4), AFIYATI decimal(18,4), KDV decimal(18,4), " +
                "TARIH datetime, STOKKODU nvarchar(100), MALINCINSI nvarchar(250), ACIKLAMA nvarchar(250), BANKAID int, IZAHAT int, KUR decimal(18,4), PARABIRIMI nvarchar(10), VADE int, ENVANTER decimal(18,4), SAYIM decimal(18,4), MALIYET decimal(18,4)");
            if (family == "TBLTAHSILAT")
                EnsureTable(con, prefix + "TBLVISAGIRIS", "IND int IDENTITY(1,1) PRIMARY KEY, EVRAKNO int, BANKAID int, TUTAR decimal(18,4), TARIH datetime, ACIKLAMA nvarchar(250), LN int, KARTADI nvarchar(100)");
        }

        /// <summary>Creates the table unless it is there already (checked once per process).</summary>
        void EnsureTable(SqlConnection con, string table, string columns)
        {
            var key = con.DataSource + "|" + con.Database + "|" + table;
            lock (createdTables)
            {
                if (createdTables.Contains(key)) return;
                bool exists;
                try
                {
                    Command(con, null, "SELECT COUNT(*) FROM " + table + " WHERE 1=0").ExecuteScalar();
                    exists = true;
                }
                catch (SqlException) { exists = false; }
                if (!exists) Command(con, null, "CREATE TABLE " + table + " (" + columns + ")").ExecuteNonQuery();
                createdTables.Add(key);
            }
        }
    }
}
