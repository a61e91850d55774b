/*
 * Forwards sales to a remote cash register service through a socket client whose host and port
 * come from the cr_server and cr_port settings. A bill is converted to the Ingenico header format,
 * serialized to JSON and sent; the reply is either an ERROR-prefixed string, a result with a hata
 * message, or payment totals that overwrite the Payment. start only checks the license.
 * Cancellation, traces and advances do nothing here.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Newtonsoft.Json;
using SefimUtil;
using lordetra.Data;
using lordetra.Log;
using lordetra.Model;
using dortarel.Model.License;
using dortarel.Pos.Fiscal;
using dortarel.Pos.Fiscal.ingenico;
using dortarel.Utils;
using VegaIngenicoWrapper.jsonobjects;

namespace dortarel.Pos
{
    public class SocketCashReg : ICashReg
    {
        private SefimdbClient sdc;

        public SocketCashReg()
        {
            // Port defaults to 50001 when cr_port is unset.
            sdc = new SefimdbClient(DataService.getCfgStr("cr_server", ""), DataService.getCfgInt("cr_port", 50001));
        }

        public void cancelBelge(IBillModel bm, DataRow row, string reason)
        {
        }

        public void izBirak(string tableNumber, decimal currentTotal)
        {
        }

        /// <summary>
        /// throwIfError runs before parsing so a reply starting with ERROR becomes a FiscalError
        /// instead of reaching the JSON parser. The register's returned amounts replace cash,
        /// credit and ticket: card totals 30 and 20 in slots one and two give Credit 50. Online and
        /// Debit stay as sent.
        /// </summary>
        public void send(IBillModel bm, Payment p)
        {
            var baslik = IngenicoCashReg.convert(bm, p, null);
            var json = JsonConvert.SerializeObject(baslik);
            LogManager.log("socket-send rq\n" + json);
            var res = sdc.send("sendCashReg", json, bm.getTableNumber());
            LogManager.log("socket-send rs\n" + res);

            CashReg.throwIfError(res);

            var sonuc = JsonConvert.DeserializeObject<SatisSonuc>(res);
            if (!string.IsNullOrEmpty(sonuc.hata))
            {
                throw new FiscalError("Kasadan donen hata:" + sonuc.hata);
            }

            p.Cash = sonuc.odemeler.nakitTutar;
            p.Credit = sonuc.odemeler.krediKartiTutari1 + sonuc.odemeler.krediKartiTutari2 +
                       sonuc.odemeler.krediKartiTutari3 + sonuc.odemeler.krediKartiTutari4 +
                       sonuc.odemeler.krediKartiTutari5;
            p.Ticket = sonuc.odemeler.yemekcekiTutari;
        }

        public void sendAdvance(Payment p)
        {
        }

        public SatisSonuc sendBaslik(Baslik baslikj, string tableNo)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Refund slips take the same path as sales, with the bill passed unchanged to convert.
        /// </summary>
        public void sendGiderPusulasi(IBillModel bm, Payment p)
        {
            this.send(bm, p);
        }

        /// <summary>
        /// With no license or a failed status it shows a message, drops the client and returns
        /// false; a license for another product shows a message and exits the process with code -1.
        /// </summary>
        public bool start()
        {
            var rslt = true;
            LicenseStatusResult result = LicenseManager.LicenseCotnrol(PRODUCT.SOCKET,"");
            if (result == null || !result.Status)
            {
                MsgBox.Show(result != null && !result.Status
                        ? i18n.i18n.t("ÖKC Lisans:\n {0}", result.Message)
                        : i18n.i18n.t("ÖKC Lisans:\nLisans Bulunamadı"));
                rslt = false;
                sdc = null;
            
            }
            else if (result != null && result.UrunId != (int)PRODUCT.SOCKET)
            {
                MsgBox.Show(i18n.i18n.t("{0} Lisans Oluşturuldu \n Programı çalıştırabilmek için lütfen {1} lisansınızı giriniz", (PRODUCT)result.UrunId, (PRODUCT)PRODUCT.SOCKET));
                rslt = false;
                Environment.Exit(-1);
            }
            return rslt;
        }

        /// <summary>
        /// The reply is a JSON string literal, so it is deserialized to get the plain identifier.
        /// </summary>
        public string startFis(string table)
        {
            var s = sdc.send("createCashRegId",table);
            s = JsonConvert.DeserializeObject<string>(s);
            return s;
        }

        public void stop()
        {
        }

        public bool hasDebitSupport()
        {
            return true;
        }

        /// <summary>
        /// False makes validatePayment reject any online amount before it is sent.
        /// </summary>
        public bool hasOnlineSupport()
        {
            return false;
        }

        public void createIniqueID()
        {
          
        }

        public void createCash()
        {
        }
    }
}
