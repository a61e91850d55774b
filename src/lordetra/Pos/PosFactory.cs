using System;
using lordetra.Model;
using lordetra.Data;
using lordetra.Controller;
using System.IO.Ports;
using lordetra.Pos.Implementations;
using lordetra.Pos.Implementations.Hugin;

namespace lordetra.Pos
{
    /// <summary>
    /// Creates and caches the one fiscal register (IPos) used for the whole process.
    /// </summary>
    public class PosFactory
    {

        public static string POSNAMEs_Hugin_ER_425TX = "Hugin ER-425TX";//en cok kullanilan, modem ile bagli
        public static string POSNAMEs_Hugin_POS = "Hugin POS";//posgenel dizinine yazilan sanal kasa, diyalar kabul
        public static string POSNAMEs_IPOS_POS = "Inter IPOS";//ipos, Interational kasalari
        public static string POSNAMEs_GENERIC = "Generic";//Bizim protokol islemedi durumunda kullanilacak. Eski yazicilar siparis ayirma icin.
        public static string POSNAMEs_GENERIC2 = "Generic2";//Bizim protokol islemedi durumunda kullanilacak. 2728 yazicilar siparis ayirma icin
        public static string POSNAMEs_INCOTEX = "IncotexMercury";//Mat kasalarince kullanilan

        private static IPos instance;

        /// <summary>
        /// The parameter is set on the cached instance, so each call overwrites the port or path
        /// used by earlier calls.
        /// </summary>
        private static IPos getPos(string paramval)
        {
            getCurrentPos().setParameterValue(paramval);
            return instance;
        }

        /// <summary>
        /// Süper sef icin
        /// </summary>
        /// <param name="model"></param>
        public static void sendToDefaultPos(HasOrderData model, lordetra.Data.Payment p)
        {
            // A payment with no cash and no credit is not sent. A null payment is passed on as it
            // is.
            if (p!= null)
            {
                if (p.Cash<=0 && p.Credit <=0)
                    return;
            }

            string posParam = SettingsModel.getPosParam();
            if (!String.IsNullOrEmpty(posParam))
            {
                try
                {
                    IPos pos = getPos(posParam);
                    pos.setModel(model, p);
                    pos.send();
                }
                catch (SefException ex)
                {
                    MsgBox.Show(i18n.i18n.dt("POS ERROR: ") + ex.Message);
                }

            }
            else
                MsgBox.Show(i18n.i18n.t("POS cihazına gönderim yapilamiyor. Lütfen port tanımı yapınız."));
        }

        /// <summary>
        /// Implements pattern factory. If a pos instance yet created returns the existing instance.
        /// If new, creates an instance of Pos according to the local PosModel setting.
        /// </summary>
        /// <returns></returns>
        public static IPos getCurrentPos()
        {

            // Without a PosModel setting, Hugin ER-425TX is used. The setting is read every call
            // but only takes effect when the first instance is created.
            String posModel = DataService.getLocalSettings().getValue(
                "PosModel", POSNAMEs_Hugin_ER_425TX);

            if (instance == null)
            {
                //default hugin er425tx auto pos
                if (POSNAMEs_Hugin_ER_425TX.Equals(posModel))
                {
                    instance = new lordetra.Pos.Implementations.Hugin.HuginCashRegister();
                }
                if (POSNAMEs_Hugin_POS.Equals(posModel))
                {
                    instance = new lordetra.Pos.Implementations.HuginPos();
                }
                if (POSNAMEs_IPOS_POS.Equals(posModel))
                {
                    instance = new lordetra.Pos.Implementations.InterIpos();
                }
                if (POSNAMEs_GENERIC.Equals(posModel))
                {
                    instance = new lordetra.Pos.Implementations.GenericPos();
                }
                if (POSNAMEs_GENERIC2.Equals(posModel))
                {
                    instance = new lordetra.Pos.Implementations.GenericPos2728();
                }
                // An unknown model name shows a message and falls back to HuginCashRegister. The
                // IncotexMercury name has no branch here, so it also falls back.
                if (instance == null)
                {
                    MsgBox.Show(i18n.i18n.t("{0} posu sistemde tanımlanamıyor.", new object[] { posModel }));
                    instance = new HuginCashRegister();
                }
            }

            return instance;

        }
    }
}
