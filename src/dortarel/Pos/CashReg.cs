/*
 * Static front end that holds one fiscal cash register backend and routes sales, advance payments,
 * slip cancellations and table traces to it. initCashReg must run first: it reads app and database
 * settings and stores the chosen ICashReg in the shared field cr, which every other method reads.
 * While cr is null the send methods report success and do nothing. A send checks the payment mix,
 * picks a sale or refund slip from the signs of the bill's rows, and shows a blocking form during
 * the call. Failures are logged and their message is kept for getErr.
 */
using System;
using System.Configuration;
using System.Data;
using System.Windows.Forms;
using lordetra.Data;
using lordetra.Log;
using lordetra.Model;
using dortarel.Gui;
using dortarel.Pos.Fiscal;
using dortarel.Pos.Fiscal.beko;
using dortarel.Pos.Fiscal.huginT300;
using dortarel.Pos.Fiscal.inpos;
using dortarel.Pos.Fiscal.ingenico;
using dortarel.Pos.Fiscal.profilo;
using dortarel.Pos.Fiscal.verifone;

namespace dortarel.Pos
{
    public class CashReg
    {
        /// <summary>
        /// The one active backend shared by all static methods; null means no register is
        /// configured, so the send methods return true without printing and cancelBelge and izBirak
        /// do nothing.
        /// </summary>
        static ICashReg cr = null;
        /// <summary>
        /// Created on the first showBlock and reused for every later send; stays null while the
        /// blocking form is disabled by setting, and hideBlock then does nothing.
        /// </summary>
        private static CashRegBlockForm block;
        /// <summary>
        /// Message of the latest failed send or advance, returned by getErr; keeps its initial text
        /// until the first failure.
        /// </summary>
        static string LAST_ERROR = "No error message available.";

        public static ICashReg getCr()
        {
            return cr;
        }

        /// <summary>
        /// Replaces the backend directly, without calling start on the new one or stop on the old
        /// one.
        /// </summary>
        public static void setCr(ICashReg cash)
        {
            cr = cash;
        }

        public static void cancelBelge(IBillModel bm, DataRow row, string reason)
        {
            if(getCr()==null)
                return;

            getCr().cancelBelge(bm, row, reason);
        }

        /// <summary>
        /// Passes showErr as false, which in tryToSend means a failure opens a message box with the
        /// register's message.
        /// </summary>
        public static bool send(IBillModel bm, Payment p, BaseForm form = null)
        {
            return tryToSend(bm, p, false, form);
        }

        /// <summary>
        /// Disables the given form and shows the blocking form so no other sale can start while the
        /// register works; the finally block re-enables the form on success and failure alike.
        /// Returns false only when validation or the backend throws, and true otherwise, including
        /// when no backend is set.
        /// </summary>
        public static bool tryToSend(IBillModel bm, Payment p, bool showErr, BaseForm form)
        {

            if(getCr() == null)
                return true;

            showBlock();

            if(form != null)
                form.Enabled = false;

            try
            {
                validatePayment(bm, p);
                internalSend(bm, p);

                return true;
            }
            catch (Exception e)
            {
                LogManager.log(string.Format("{0}\n{1}", e.Message, e.StackTrace));

                LAST_ERROR = e.Message;

                // The message box appears only when showErr is false here; the failure is logged
                // and kept in LAST_ERROR either way.
                if (!showErr)
                {
                    MsgBox.Show(i18n.i18n.t("Kasa Mesajı:") + LAST_ERROR);
                }
                hideBlock();

                return false;
            }
            finally
            {
                hideBlock();

                if (form != null)
                    form.Enabled = true;
            }
        }


        public static bool tryToSend(IBillModel bm, Payment p, bool showErr, System.Windows.Forms.Form form)
        {

            if (getCr() == null)
                return true;

            showBlock();

            if (form != null)
                form.Enabled = false;

            try
            {
                validatePayment(bm, p);
                internalSend(bm, p);

                return true;
            }
            catch (Exception e)
            {
                LogManager.log(string.Format("{0}\n{1}", e.Message, e.StackTrace));

                LAST_ERROR = e.Message;

                if (!showErr)
                {
                    MsgBox.Show(i18n.i18n.t("Kasa Mesajı:") + LAST_ERROR);
                }
                hideBlock();

                return false;
            }
            finally
            {
                hideBlock();

                if (form != null)
                    form.Enabled = true;
            }
        }

        /// <summary>
        /// Sends an advance payment without payment validation or a form to disable; here the
        /// message box appears only when showErr is true.
        /// </summary>
        public static bool tryToSendAdvance(Payment p, bool showErr)
        {
            if (getCr() == null)
                return true;

            showBlock();

            try
            {

                internalAdvance(p);

                return true;
            }
            catch (Exception e)
            {
                LogManager.log(string.Format("{0}\n{1}", e.Message, e.StackTrace));

                LAST_ERROR = e.Message;

                if (showErr)
                {
                    MsgBox.Show(i18n.i18n.t("Kasa Mesajı:") + LAST_ERROR);
                }
                hideBlock();

                return false;
            }
            finally
            {
                hideBlock();
            }
        }

        /// <summary>
        /// Unless cr's ToString() equals the Ingenico type name, a meal ticket amount can't be
        /// combined with any other type: Ticket 50 with Cash 10 throws. Online and debit amounts
        /// need backend support, and a debit amount must stand alone: Debit 100 with every other
        /// amount 0 passes, Debit 100 with Credit 5 throws. Math.Abs makes negative refund amounts
        /// follow the same rules.
        /// </summary>
        private static void validatePayment(IBillModel bm, Payment p)
        {
            if (getCr() != null && getCr().ToString() != "dortarel.Pos.Fiscal.ingenico.IngenicoCashReg")
            {
                if (Math.Abs(p.Ticket) > 0)
                {
                    var total = Math.Abs(p.Cash) + Math.Abs(p.Credit) + Math.Abs(p.Online) + Math.Abs(p.Debit);
                    if (total > 0)
                    {
                        throw new SefException("Kasaya yemekceki ile birlikte baska tip odeme gonderilemez");
                    }
                }
            }
            if (Math.Abs(p.Online) > 0 && !cr.hasOnlineSupport())
            {
                throw new SefException("Bu OKC'ye online hesap islemi gonderilememektedir.");
            }
            if (Math.Abs(p.Debit) > 0 && !cr.hasDebitSupport())
            {
                throw new SefException("Bu OKC'ye acik hesap islemi gonderilememektedir.");
            }

            if (Math.Abs(p.Debit) > 0)
            {
                var total = Math.Abs(p.Cash) + Math.Abs(p.Credit) + Math.Abs(p.Ticket) + Math.Abs(p.Online);
                if (total > 0)
                {
                    throw new SefException("Kasaya acik hesap islemi ile birlikte baska tip odeme gonderilemez");
                }
            }
        }

        /// <summary>
        /// isGiderPusulasi may throw for a bill that mixes signs before either backend method is
        /// called.
        /// </summary>
        private static void internalSend(IBillModel bm, Payment p)
        {
            if (isGiderPusulasi(bm))
            {
                getCr().sendGiderPusulasi(bm, p);
            }
            else
            {
                getCr().send(bm, p);
            }
        }

        /// <summary>
        /// Checks each row's value, quantity times price, in the first table of the order data; bm
        /// must implement HasOrderData or the cast throws. Zero-value rows are ignored. Returns
        /// true when at least one row is negative and none is positive; mixed signs throw whichever
        /// comes first. Example: 2 × 10 then -1 × 5 sets satis on the first row and throws on the
        /// second; -1 × 20 alone returns true; an empty table returns false.
        /// </summary>
        private static bool isGiderPusulasi(IBillModel bm)
        {
            var giderPusulasi = false;
            var satis = false;
            foreach (DataRow row in ((HasOrderData) bm).getData(false).Tables[0].Rows)
            {
                var qantite = DataService.getDecimal(row["Quantity"]);
                var price = DataService.getDecimal(row["Price"]);

                if (qantite*price < 0 && satis)
                    throw new SefException("Pusulada ayni anda hem iade hem satış bulunamaz.");
                if(qantite*price < 0)
                    giderPusulasi = true;
                else if (giderPusulasi && qantite*price>0)
                    throw new SefException("Pusulada ayni anda hem iade hem satış bulunamaz.");
                else if (qantite*price > 0)
                    satis = true;
            }
            return giderPusulasi;

        }

        private static void internalAdvance(Payment p)
        {
            getCr().sendAdvance(p);
        }

        /// <summary>
        /// Pumps pending window messages around delayedHide so the blocking form can react before
        /// control returns to the caller; re-enabling it readies the form for the next showBlock.
        /// </summary>
        static void hideBlock()
        {
            if (block != null)
            {
                Application.DoEvents();
                block.delayedHide();
                Application.DoEvents();
                block.Enabled = true;
            }
        }


        /// <summary>
        /// Skipped when the local setting "disable-cash-reg-block-form" is "1". DoEvents lets the
        /// form paint before the synchronous register call blocks the UI thread, and disabling it
        /// stops it from taking input.
        /// </summary>
        static void showBlock()
        {
            if(DataService.getLocalSettings().getValue("disable-cash-reg-block-form", "0").Equals("1"))
                return;
            

            if (block == null) 
                block = new CashRegBlockForm();
            
            block.Show();
            Application.DoEvents();
            block.Enabled = false;
        }

        


        /// <summary>
        /// Errors from the backend are logged and swallowed, so the caller always continues.
        /// </summary>
        public static void izBirak(string table)
        {
            if (getCr() == null)
                return;

            var amount = DataService.get().getPendingBillTotal(table);

            if (amount <= 0)
            {
                LogManager.log("Adisyon izi birakilamadi. Tutar sıfır veya daha kucuk. Masa:" + table);
                
            }

            try
            {
                getCr().izBirak(table, amount);
            }
            catch (Exception e)
            {
                LogManager.log("Adisyon izi birakilamadi, hata:" + e.Message);
            }
        }

        /// <summary>
        /// Set when the FPUPort app setting exists; nothing in this class clears it.
        /// </summary>
        public static bool olivettiPBTServerMode = false;
        

        /// <summary>
        /// Settings are checked in a fixed order and each match replaces cr with a new, already
        /// started backend, so when several are set the last one checked stays active. result takes
        /// start()'s return value for some backends; the others set it to true or leave it
        /// unchanged. Throws when cr is already set, which is why startFis clears cr before calling
        /// it. With no matching setting cr stays null.
        /// </summary>
        public static bool initCashReg()
        {

           bool result = true;
            
           try
           {
               if (cr != null)
                   throw new ApplicationException("Yazar kasa zaten init edildi.");

               string FPUPort;
               FPUPort = ConfigurationManager.AppSettings["FPUPort"];

               if(FPUPort != null)
               {
                   olivettiPBTServerMode = true;

                    LogManager.log("FPU Server mode enabled.");
                    LogManager.log("Creating server instance");

                    cr = new PBT990CashReg();

                    LogManager.log("Invoking start.");

                    cr.start();

                    result = true;
               }

               FPUPort = ConfigurationManager.AppSettings["FPUClient"];
               if (FPUPort != null)
               {
                   LogManager.log("FPUClient mode enabled.");

                   cr = new PBT990OtherKeosks();

                   cr.start();

                   result = true;
               }

               if (ConfigurationManager.AppSettings["Vera"] != null)
               {
                   LogManager.log("Vera Cashreg mode enabled.");

                   cr = new VeraCashreg();
                   result = cr.start();
               }

               if (ConfigurationManager.AppSettings["VeraNew"] != null)
               {
                   LogManager.log("Vera Cashreg mode enabled.");

                   cr = new Fiscal.vera.VeraCashRegNew();
                   result = cr.start();
               }

               if (ConfigurationManager.AppSettings["DummyCashReg"] != null)
               {
                   LogManager.log("Dummy Cashreg mode enabled.");

                   cr = new DummyCashReg();
                   cr.start();

                   result = true;
               }

               if (DataService.getCfgInt("Ingenico", 0) == 1)
               {
                   LogManager.log("Ingenico Cashreg mode enabled.");
                   cr = new IngenicoCashReg();
                   result = cr.start();
               }

               if (!"".Equals(DataService.getCfgStr("cr_server", "")))
               {
                   LogManager.log("Socket Cashreg mode enabled.");
                   cr = new SocketCashReg();
                   cr.start();
               }

               if (DataService.getCfgInt("Verifone", 0) == 1)
               {
                   LogManager.log("Verifone Cashreg mode enabled.");
                   cr = new VerifoneCashReg();
                   result = cr.start();
               }

               if (DataService.getCfgInt("Beko", 0) == 1)
               {
                   LogManager.log("Beko Cashreg mode enabled.");
                   cr = new BekoCashReg();
                   result = cr.start();
               }

               if (DataService.getCfgInt("Profilo", 0) == 1)
               {
                   LogManager.log("Profilo Cashreg mode enabled.");
                   cr = new ProfiloCashReg();
                   result = cr.start();
               }

               if(DataService.getCfgInt("HuginT300",0) == 1)
               {
                   LogManager.log("HuginT300 Cashreg mode enabled.");
                   cr = new HuginT300CashReg();
                   result = cr.start();
               }

               if (DataService.getCfgInt("Inpos", 0) == 1)
               {
                   LogManager.log("Inpos Cashreg mode enabled.");
                   cr = new InposCashReg();
                   result = cr.start();
               }


               if (DataService.getCfgInt("Pavo507", 0) == 1)
               {
                   LogManager.log("Pavo507 Cashreg mode enabled.");
                   cr = new Fiscal.Pavo507.Pavo507CashReg();
                   cr.start();
               }
           }
           finally
           {
               if(!result )
               {
               }
           }

           return result;
        }

        public static void finalizeCashreg()
        {
            if(cr == null)
                return;

            cr.stop();
        }

        internal static string getErr()
        {
            return LAST_ERROR;
        }

        /// <summary>
        /// Returns "no-cashreg" when no backend is set. If the backend throws, cr is cleared so
        /// initCashReg accepts the re-init, the register is rebuilt from settings and asked once
        /// more; a second failure, including cr still null after re-init, becomes a SefException
        /// carrying the inner message.
        /// </summary>
        internal static string startFis(string tableNo)
        {
            if (cr == null)
                return "no-cashreg";

            try
            {
                return cr.startFis(tableNo);
            }
            catch (Exception)
            {
                try
                {
                    cr = null;
                    initCashReg();
                    return cr.startFis(tableNo);
                }
                catch (Exception e)
                {
                    throw new SefException("Kasadan fis numarasi alinamadi:" + e.Message);
                }
            }
        }

        /// <summary>
        /// A reply starting with "ERROR" becomes a FiscalError; null or any other text passes.
        /// </summary>
        public static void throwIfError(string s)
        {
            if (s != null && s.StartsWith("ERROR"))
            {
                throw new FiscalError(s);
                
            } 
        }
    }
}
