// Stand-ins for the fiscal register drivers that CashReg.initCashReg picks by setting. Each drives
// a device (a fiscal cash register) whose protocol is not part of this program, so each one
// behaves as the program's own DummyCashReg: it logs what it would send and answers as a device
// that worked. They run only when their setting names them.
using lordetra.Data;
using lordetra.Model;

namespace dortarel.Pos.Fiscal.vera
{
    public class VeraCashRegNew : DummyCashReg { }
}

namespace dortarel.Pos.Fiscal.ingenico
{
    public class IngenicoCashReg : DummyCashReg
    {
        /// <summary>
        /// The receipt a register is sent for a bill: one line per order row, the payment split
        /// into cash, card and meal ticket, the discount and the customer.
        /// </summary>
        public static VegaIngenicoWrapper.jsonobjects.Baslik convert(IBillModel bm, Payment p, string fisNo)
        {
            var baslik = new VegaIngenicoWrapper.jsonobjects.Baslik();
            baslik.masaNo = bm.getTableNumber();
            baslik.fisNo = fisNo;
            baslik.musteriAdi = p.getCustomerName();
            baslik.vergiNo = p.getTaxNumber();
            baslik.indirimTutari = p.Discount;
            foreach (System.Data.DataRow row in bm.getData().Tables[0].Rows)
            {
                if (row.RowState == System.Data.DataRowState.Deleted)
                    continue;
                baslik.satirlar.Add(new VegaIngenicoWrapper.jsonobjects.Satir
                {
                    urunAdi = DataService.getString(row["ProductName"]),
                    miktar = DataService.getDecimal(row["Quantity"]),
                    birimFiyat = DataService.getDecimal(row["Price"]),
                    kdvOrani = row.Table.Columns.Contains("VatRate") ? DataService.getDecimal(row["VatRate"]) : 0
                });
            }
            baslik.odemeler.nakitTutar = p.Cash;
            baslik.odemeler.krediKartiTutari1 = p.Credit;
            baslik.odemeler.yemekcekiTutari = p.Ticket;
            return baslik;
        }
    }
}

namespace dortarel.Pos.Fiscal.verifone
{
    public class VerifoneCashReg : DummyCashReg { }
}

namespace dortarel.Pos.Fiscal.beko
{
    public class BekoCashReg : DummyCashReg { }
}

namespace dortarel.Pos.Fiscal.profilo
{
    public class ProfiloCashReg : DummyCashReg { }
}

namespace dortarel.Pos.Fiscal.huginT300
{
    public class HuginT300CashReg : DummyCashReg { }
}

namespace dortarel.Pos.Fiscal.inpos
{
    public class InposCashReg : DummyCashReg { }
}

namespace dortarel.Pos.Fiscal.Pavo507
{
    public class Pavo507CashReg : DummyCashReg { }
}
