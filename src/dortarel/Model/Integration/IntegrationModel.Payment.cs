/*
 * Posts TAHSILAT documents for one branch and date range through VegaBelgeWrapper. Payment rows
 * come from GetPartialPaymentList, GetPaymentList and GetPaymentDetailList, and each document is
 * built as a header plus lines. Under myLock the sections run in a fixed order: FastSale 1 rows
 * without a customer name, then FastSale 0 rows (split by the checkPaketCari setting), then passes
 * per name from GetPaymentCustomer and GetDebitPaymentCustomer, then the remaining FastSale 1 and
 * FastSale 0 rows by method. Each section calls BelgeEkle with a header, SatirEkle for each line,
 * BelgeKaydet only when a line set calisti, and then InsertIntegrationData for each covered
 * payment Id with the returned document id. An exception inside a section's try ends only that
 * section and is reported by message box or by WriteToFile, depending on hataMsjVer.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using lordetra.Data;
using lordetra.Production.Utility;
using Vega.Belge.Wrapper;
using System.Data;

namespace dortarel.Model.Integration
{
    public partial class IntegrationModel
    {
        /// <summary>
        /// Returns one "Ödemeler İşlendi" entry for each integration record whose
        /// InsertIntegrationData call returned a positive number. An empty list means no document
        /// was saved or no insert reported success. startDate gives both the time-of-day cut used
        /// for dates and the header date of grouped documents. endDate limits rows by calendar day
        /// only. isOkcClosed decides whether discounts become lines in most sections, and
        /// hataMsjVer chooses where errors go.
        /// </summary>
        private List<string> SendPayment(SqlConnection bCon, DateTime startDate, DateTime endDate,BranchDef branchItem, string dbName,DateTime endTimeOfDay, bool isOkcClosed , bool hataMsjVer)
        {
            // Every section runs inside lock(myLock), so a second caller locking the same object
            // waits until this call has saved all its documents. The lock statement releases the
            // lock even when an exception escapes a section, for example from a list fetch placed
            // before a try.
            lock (myLock)
            {
                // modul is passed as the module argument of every InsertIntegrationData call
                // below, so all records written by this method are filed under "Payment".
                string modul = "Payment";
                // pk_key is looked up once for the module and reused unchanged by every section. A
                // change to the key lookup therefore affects every integration record this method
                // writes.
                var pk_key = GetPrimaryKeyName(bCon,modul);

                // result only ever receives the same success text, once per positive insert.
                // Callers can read the count of entries, but not which section produced them.
                List<string> result = new List<string>();
     

                #region fastSale start

                // calisti is shared by all sections and is reset before each document's lines are
                // built. It becomes true when a line counted for saving is added. BelgeKaydet and
                // the integration inserts depend on it, so a header that got no counted line is
                // never passed to BelgeKaydet.
                Boolean calisti;

                
                // Keeps FastSale 1 rows with an empty CustomerName and a TableNo other than
                // "DEBIT", whose payment day is not after endDate's day. Example: endDate 10 March
                // 23:59 keeps a payment at 10 March 23:30 and drops one at 11 March 00:10. The
                // fetch runs before the try, so an exception from GetPartialPaymentList is not
                // handled by this section's catch.
                var fastSaleKpn =  GetPartialPaymentList(bCon ,startDate , endDate, branchItem ,dbName )
                    .Where(x => x.FastSale == 1 && x.TableNo !="DEBIT" && String.IsNullOrEmpty(x.CustomerName) && x.PaymentTime.Date <= endDate.Date) .ToList();

                // With an empty list the section is skipped entirely: no wrapper is created and
                // nothing is written.
                if (fastSaleKpn.Count > 0)
                {
                    // One try wraps the whole loop. An exception on any payment abandons that
                    // payment and every later payment of this section, while the following
                    // sections still run.
                    try
                    {
                        // Each payment gets its own wrapper, header and save, so one saved
                        // document corresponds to exactly one payment Id in the integration
                        // record.
                        foreach (var paymentItem in fastSaleKpn)
                        {
                            // The wrapper is built from conStr, the firm and period prefixes of
                            // UserSettings.Instance and the literal 100. It is disposed when the
                            // using block ends, whether BelgeKaydet ran or not.
                            using (VegaBelgeWrapper vg = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                            {
                                // The header fields are filled before BelgeEkle. Its Tarih is
                                // passed twice to InsertIntegrationData after saving.
                                VegaBelgeBaslik vegaBaslik = new VegaBelgeBaslik();
                                // Rows here have no customer name, so every document in this
                                // section is booked to the branch's SefCustomer account.
                                vegaBaslik.CariNo = branchItem.SefCustomer.IND;
                                vegaBaslik.Izahat = TAHSILAT;
                                // Only times of day are compared. With startDate at 06:00, a
                                // payment at 03:15 the next day gets startDate as its date, while
                                // one at 14:20 keeps its own timestamp. So payments made before
                                // the start hour of a later day are dated at the start moment.
                                if(startDate.TimeOfDay > paymentItem.PaymentTime.TimeOfDay)
                                    vegaBaslik.Tarih = startDate;
                                else
                                    vegaBaslik.Tarih = paymentItem.PaymentTime;

                                // AltNot, OzelKod3 and OzelKod4 are set to empty strings on every
                                // header this method creates.
                                vegaBaslik.AltNot = "";
                                // OzelKod1 and OzelKod2 copy the branch name SUBEADI and the till
                                // name KASAADI from branchItem.
                                vegaBaslik.OzelKod1 = branchItem.Branch.SUBEADI;
                                vegaBaslik.OzelKod2 = branchItem.Case.KASAADI;
                                vegaBaslik.OzelKod3 = "";
                                vegaBaslik.OzelKod4 = "";
                                // OzelKod5 is "SEFIM" on all headers here. OzelKod6 is
                                // "SEFSATIS-1" only in this section, while the later FastSale 1
                                // sections use "SEFSATIS" and the FastSale 0 ones "PAKETSERVIS".
                                vegaBaslik.OzelKod5 = "SEFIM";
                                vegaBaslik.OzelKod6 = "SEFSATIS-1";
                                // The header goes in first. Each SatirEkle below adds a line after
                                // it, and BelgeKaydet comes only after all lines of this payment.
                                vg.BelgeEkle(vegaBaslik);

                                // Reset for each payment, so lines added for the previous payment
                                // cannot make this header count as filled.
                                calisti = false;

                                // The detail rows of this payment are read by its Id. Each row
                                // yields at most one line, with its own Amount and PaymentMethod.
                                var paymentTypeList=GetPaymentDetailList(bCon ,paymentItem.Id);

                                foreach (var paymentTypeList1 in paymentTypeList)
                                {

                                    VegaBelgeHareket vegaHareket = new VegaBelgeHareket();
                                    // A null PaymentDetail becomes "YOK", while an empty string
                                    // stays empty. "YOK" is also the value the "Kredi Kartı"
                                    // branch treats as having no bank detail.
                                    vegaHareket.Aciklama = paymentTypeList1.PaymentDetail ?? "YOK";
                                    // The line amount is the detail row's Amount. Rate 1 and "TL"
                                    // are fixed for every line in this method.
                                    vegaHareket.Fiyat = paymentTypeList1.Amount;
                                    vegaHareket.Kur = 1;
                                    vegaHareket.ParaBirimi = "TL";
                                    // The same start-time rule as the header gives the line date,
                                    // so this payment's header and lines carry the same date.
                                    if(startDate.TimeOfDay > paymentItem.PaymentTime.TimeOfDay)
                                        vegaHareket.Tarih = startDate;
                                    else
                                        vegaHareket.Tarih = paymentItem.PaymentTime;
                                    // Vade is 0 on every line built in this method.
                                    vegaHareket.Vade = 0;
                                    // PaymentMethod is matched against exact strings. A value
                                    // spelled differently matches none of the branches and keeps
                                    // the Izahat a new VegaBelgeHareket starts with.
                                    if (paymentTypeList1.PaymentMethod == "Nakit")
                                    {
                                        vegaHareket.Izahat = Nakit;
                                    }
                                    else if (paymentTypeList1.PaymentMethod == "Kredi Kartı")
                                    {
                                        // bankAccount starts at 0 and is always replaced. A usable
                                        // PaymentDetail (not empty, not "YOK") is looked up, and
                                        // anything else falls back to branchItem.Bank.IND.
                                        // Example: a detail of "YOK" skips the lookup entirely.
                                        int bankAccount = 0;
                                        if (!String.IsNullOrEmpty(paymentTypeList1.PaymentDetail) && paymentTypeList1.PaymentDetail != "YOK")
                                        {
                                            // The lookup receives the detail text and the row's
                                            // PaymentId. A result of 0 or below is treated as not
                                            // found and replaced by the branch bank.
                                            bankAccount = GetBankOrCustomerAcoount(bCon,paymentTypeList1.PaymentDetail, paymentTypeList1.PaymentId);
                                            if (bankAccount <= 0)
                                            {
                                                bankAccount =  branchItem.Bank.IND;
                                            }
                                        }
                                        else
                                        {
                                            bankAccount =  branchItem.Bank.IND;
                                        }

                                        // "Kredi Kartı" lines carry Visa and the chosen bank in
                                        // BankaId. The other branches leave BankaId unset.
                                        vegaHareket.Izahat = Visa;
                                        vegaHareket.BankaId = bankAccount;

                                    }
                                    else if (paymentTypeList1.PaymentMethod == "Yemek Kartı" || paymentTypeList1.PaymentMethod == "Yemek Çeki")
                                    {
                                        // "Yemek Kartı" and "Yemek Çeki" share one Izahat value,
                                        // YemekKarti.
                                        vegaHareket.Izahat = YemekKarti;
                                    }

                                    else if (paymentTypeList1.PaymentMethod == "Online")
                                    {
                                        // "Online" rows are booked with the same YemekKarti Izahat
                                        // as meal cards, so they are told apart from those rows
                                        // only by the description.
                                        vegaHareket.Izahat = YemekKarti;

                                    }
                                    else if ((paymentTypeList1.PaymentMethod == "İndirim" && isOkcClosed) ||
                                             (paymentTypeList1.PaymentMethod == "İndirim" && !isOkcClosed && DataService.getBoolean(DataService.get().getNamedValue("checkPaketCari")))
                                             )
                                    {
                                        // The condition reduces to: PaymentMethod "İndirim" and
                                        // (isOkcClosed or the checkPaketCari setting). The setting
                                        // is read again from DataService for each such row.
                                        vegaHareket.Izahat = YemekKarti;
                                        // The detail text set above is overwritten, so discount
                                        // lines here always read "indirim".
                                        vegaHareket.Aciklama = "indirim";

                                    }

                                    // A line is added, and calisti set, only when its Izahat is
                                    // non-zero. The branches above assign Izahat only for the
                                    // methods they match.
                                    if (vegaHareket.Izahat != 0)
                                    {
                                        vg.SatirEkle(vegaHareket);
                                        calisti = true;
                                    }                                

                                }

                                // Saving happens once per payment, after all its lines. If none of
                                // a payment's detail rows produced a line, BelgeKaydet is not
                                // called and no integration record is written for it.
                                if (calisti == true)
                                {
                                    // The id returned by BelgeKaydet ties the saved document to
                                    // the payment in the integration record. It exists only after
                                    // the save, which is why the insert follows it.
                                    var belgeId = vg.BelgeKaydet();
                                    // Stores the payment Id as text, the new document id, TAHSILAT
                                    // and the header date twice. A return of 0 or below adds
                                    // nothing to result and raises no error.
                                    int c = InsertIntegrationData(dbName , modul, pk_key, paymentItem.Id.ToString(), belgeId, TAHSILAT, vegaBaslik.Tarih, vegaBaslik.Tarih, 0);
                                    if (c > 0)
                                    {
                                        // String.Format with no arguments returns the text as
                                        // given, so each success adds the identical message.
                                        result.Add(String.Format("Ödemeler İşlendi"));
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {

                        // With hataMsjVer the full exception text goes to a message box; otherwise
                        // a line with DateTime.Now and ex.Message goes to WriteToFile. The number
                        // after "Oluşturulamadı-" differs in each catch of this method, which
                        // tells the failing block apart in the log.
                        if (hataMsjVer)
                            MessageBox.Show("Ödeme Belgesi Oluşturulamadı \n" + ex, "", MessageBoxButtons.OK,
                            MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0x40000);
                        else
                            WriteToFile(DateTime.Now + ">>>Ödeme Belgesi Oluşturulamadı-27" + ex.Message);

                    }

                }
                #endregion


                #region paketkpn

                // When checkPaketCari is false, FastSale 0 rows that are not "DEBIT" get one
                // document each here, with a named customer when one is present. When it is true,
                // the else branch books them to PaketCustomer. The same setting is read again for
                // the cariPaketKpn block further down.
                if (!lordetra.Data.DataService.getBoolean(lordetra.Data.DataService.get().getNamedValue("checkPaketCari")))
                {
                    // There is no CustomerName test in this filter, so FastSale 0 rows with and
                    // without a customer name both arrive here.
                    var packageKPn = GetPartialPaymentList(bCon, startDate, endDate, branchItem, dbName)
                    .Where(x => x.FastSale == 0 && x.TableNo != "DEBIT" && x.PaymentTime.Date <= endDate.Date).ToList();

                    // An empty list skips the section with no wrapper, header or log entry.
                    if (packageKPn.Count > 0)
                    {
                        // One try covers every payment. A failure ends this section's loop and the
                        // rest of its payments, and the method goes on to the next block.
                        try
                        {
                            // PaymentItem is one FastSale 0 payment. As in the first section, each
                            // payment is saved as its own document.
                            foreach (var PaymentItem in packageKPn)
                            {
                                // A fresh wrapper per payment, disposed at the end of each
                                // iteration.
                                using (VegaBelgeWrapper ga = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                                {
                                    VegaBelgeBaslik vegaBaslik = new VegaBelgeBaslik();
                                    // A named customer is created or found with SaveOrGetCustomer,
                                    // with "Adres" passed when the address is null or empty. An
                                    // unnamed payment goes to branchItem.PaketCustomer.
                                    if (!String.IsNullOrEmpty(PaymentItem.CustomerName))
                                        vegaBaslik.CariNo = SaveOrGetCustomer(PaymentItem.CustomerName, string.IsNullOrEmpty(PaymentItem.CustomerAddress) ? "Adres" : PaymentItem.CustomerAddress, branchItem);
                                    else
                                        vegaBaslik.CariNo = branchItem.PaketCustomer.IND;

                                    // TAHSILAT is the header's Izahat and is also what
                                    // InsertIntegrationData receives for every document here.
                                    vegaBaslik.Izahat = TAHSILAT;
                                    // Start-time rule: if the payment's time of day is earlier
                                    // than startDate's, the document is dated startDate. Example:
                                    // start 07:00 and payment 01:40 gives the start moment.
                                    if(startDate.TimeOfDay > PaymentItem.PaymentTime.TimeOfDay)
                                        vegaBaslik.Tarih = startDate;
                                    else
                                        vegaBaslik.Tarih = PaymentItem.PaymentTime;

                                    vegaBaslik.AltNot = "";
                                    vegaBaslik.OzelKod1 = branchItem.Branch.SUBEADI;
                                    vegaBaslik.OzelKod2 = branchItem.Case.KASAADI;
                                    vegaBaslik.OzelKod3 = "";
                                    vegaBaslik.OzelKod4 = "";
                                    vegaBaslik.OzelKod5 = "SEFIM";
                                    // "PAKETSERVIS" in OzelKod6 is shared by all FastSale 0
                                    // sections and by the per-payment debit package section.
                                    vegaBaslik.OzelKod6 = "PAKETSERVIS";
                                    // The header must be in place before the SatirEkle calls of
                                    // the loop below.
                                    ga.BelgeEkle(vegaBaslik);

                                    // Reset for each payment, so only this payment's lines can
                                    // allow BelgeKaydet.
                                    calisti = false;

                                    // Detail rows become lines as in the first section, except for
                                    // the discount rule below.
                                    var paymentTypeList = GetPaymentDetailList(bCon, PaymentItem.Id);

                                    foreach (var paymentTypeList3 in paymentTypeList)
                                    {

                                        VegaBelgeHareket vegaHareket = new VegaBelgeHareket();
                                        // A null detail gives "YOK" as the description, and an
                                        // empty detail stays empty.
                                        vegaHareket.Aciklama = paymentTypeList3.PaymentDetail ?? "YOK";
                                        vegaHareket.Fiyat = paymentTypeList3.Amount;
                                        vegaHareket.Kur = 1;
                                        vegaHareket.ParaBirimi = "TL";
                                        // Line date follows the payment time, not the detail row's
                                        // time, so header and lines agree.
                                        if(startDate.TimeOfDay > PaymentItem.PaymentTime.TimeOfDay)
                                            vegaHareket.Tarih = startDate;
                                        else
                                            vegaHareket.Tarih = PaymentItem.PaymentTime;
                                        vegaHareket.Vade = 0;
                                        // Exact string match. Any other method keeps the Izahat a
                                        // new line starts with.
                                        if (paymentTypeList3.PaymentMethod == "Nakit")
                                        {
                                            vegaHareket.Izahat = Nakit;
                                        }
                                        else if (paymentTypeList3.PaymentMethod == "Kredi Kartı")
                                        {
                                            // Same bank choice as before: the looked-up account
                                            // when the detail is usable and the result is
                                            // positive, otherwise branchItem.Bank.IND.
                                            int bankAccount =0;
                                            if (!String.IsNullOrEmpty(paymentTypeList3.PaymentDetail) && paymentTypeList3.PaymentDetail != "YOK")
                                            {
                                                bankAccount = GetBankOrCustomerAcoount(bCon, paymentTypeList3.PaymentDetail, paymentTypeList3.PaymentId);
                                                if (bankAccount <= 0)
                                                {
                                                    bankAccount = branchItem.Bank.IND;
                                                }
                                            }
                                            else
                                            {
                                                bankAccount = branchItem.Bank.IND;
                                            }

                                            // Visa with the chosen BankaId marks a "Kredi Kartı"
                                            // line.
                                            vegaHareket.Izahat = Visa;
                                            vegaHareket.BankaId = bankAccount;
                                        }
                                        else if (paymentTypeList3.PaymentMethod == "Yemek Kartı" || paymentTypeList3.PaymentMethod == "Yemek Çeki")
                                        {
                                            // Both meal methods map to YemekKarti.
                                            vegaHareket.Izahat = YemekKarti;
                                        }

                                        else if (paymentTypeList3.PaymentMethod == "Online")
                                        {
                                            // "Online" also maps to YemekKarti.
                                            vegaHareket.Izahat = YemekKarti;

                                        }
                                        else if (paymentTypeList3.PaymentMethod == "İndirim")
                                        {

                                            // A discount detail row becomes an "İndirim" line only
                                            // when isOkcClosed is true and the payment's Discount
                                            // is 0. With Discount above 0 the separate line below
                                            // carries the discount instead, so one payment never
                                            // gets both. With isOkcClosed false neither is
                                            // written.
                                            if (isOkcClosed && PaymentItem.Discount == 0)
                                            {
                                                vegaHareket.Izahat = YemekKarti;
                                                vegaHareket.Aciklama = "İndirim";
                                            }

                                        }


                                        // Detail lines set calisti here; the payment-level
                                        // discount line below does not.
                                        if (vegaHareket.Izahat != 0)
                                        {
                                            ga.SatirEkle(vegaHareket);
                                            calisti = true;
                                        }

                                    }

                                    // Under isOkcClosed a positive Discount adds one "Tahsilattan
                                    // İskonto" line with the YemekKarti Izahat. Example: Discount
                                    // 15 adds a 15 TL line after the detail lines. It leaves
                                    // calisti as it is, so a payment whose only line is this one
                                    // is not saved.
                                    if (PaymentItem.Discount > 0 && isOkcClosed)
                                    {
                                        VegaBelgeHareket vegaHareket = new VegaBelgeHareket();
                                        vegaHareket.Aciklama = "Tahsilattan İskonto";
                                        vegaHareket.Kur = 1;
                                        vegaHareket.ParaBirimi = "TL";
                                        vegaHareket.Vade = 0;
                                        if(startDate.TimeOfDay > PaymentItem.PaymentTime.TimeOfDay)
                                            vegaHareket.Tarih = startDate;
                                        else
                                            vegaHareket.Tarih = PaymentItem.PaymentTime;
                                        // The amount is the payment-level Discount, not a detail
                                        // row's Amount.
                                        vegaHareket.Fiyat = PaymentItem.Discount;
                                        vegaHareket.Izahat = YemekKarti;
                                        ga.SatirEkle(vegaHareket);
                                    }

                                    // BelgeKaydet runs once per payment when at least one detail
                                    // line was added.
                                    if (calisti == true)
                                    {
                                        // The document id returned here is what links the payment
                                        // Id in the integration record.
                                        var belgeId = ga.BelgeKaydet();
                                        // One record per payment, keyed by its Id as text. A
                                        // positive return adds a success entry.
                                        int c = InsertIntegrationData(dbName , modul, pk_key, PaymentItem.Id.ToString(), belgeId, TAHSILAT, vegaBaslik.Tarih, vegaBaslik.Tarih, 0);
                                        if (c > 0)
                                        {
                                            result.Add(String.Format("Ödemeler İşlendi"));
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {

                            // Same reporting as the other catches, with its own number in the log
                            // text.
                            if (hataMsjVer)
                                MessageBox.Show("Ödeme Belgesi Oluşturulamadı \n" + ex, "", MessageBoxButtons.OK,
                            MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0x40000);
                            else
                                WriteToFile(DateTime.Now + ">>>Ödeme Belgesi Oluşturulamadı-26" + ex.Message);
                        }

                    }

                }
                else
                {
                    // With checkPaketCari set, the same FastSale 0, non-"DEBIT" rows are posted
                    // one document per payment, but always to PaketCustomer. CustomerName and
                    // address are not used here.
                    var packageKPn = GetPartialPaymentList(bCon, startDate, endDate, branchItem, dbName)
                     .Where(x => x.FastSale == 0 && x.TableNo != "DEBIT" && x.PaymentTime.Date <= endDate.Date).ToList();

                    // Nothing happens for an empty list.
                    if (packageKPn.Count > 0)
                    {
                        try
                        {
                            // Each iteration creates, fills and saves its own document, and the
                            // try around the loop ends the section on the first exception.
                            foreach (var PaymentItem in packageKPn)
                            {
                                using (VegaBelgeWrapper ga = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                                {
                                    VegaBelgeBaslik vegaBaslik = new VegaBelgeBaslik();
                                    // PaketCustomer is used for every payment in this branch,
                                    // named or not.
                                    vegaBaslik.CariNo = branchItem.PaketCustomer.IND;

                                    vegaBaslik.Izahat = TAHSILAT;
                                    // Start-time rule again: a payment earlier in the day than
                                    // startDate's time is dated startDate.
                                    if (startDate.TimeOfDay > PaymentItem.PaymentTime.TimeOfDay)
                                        vegaBaslik.Tarih = startDate;
                                    else
                                        vegaBaslik.Tarih = PaymentItem.PaymentTime;

                                    vegaBaslik.AltNot = "";
                                    vegaBaslik.OzelKod1 = branchItem.Branch.SUBEADI;
                                    vegaBaslik.OzelKod2 = branchItem.Case.KASAADI;
                                    vegaBaslik.OzelKod3 = "";
                                    vegaBaslik.OzelKod4 = "";
                                    vegaBaslik.OzelKod5 = "SEFIM";
                                    // The OzelKod6 tag matches the other FastSale 0 sections.
                                    vegaBaslik.OzelKod6 = "PAKETSERVIS";
                                    ga.BelgeEkle(vegaBaslik);

                                    calisti = false;

                                    // Detail rows of this payment supply the lines and their
                                    // amounts.
                                    var paymentTypeList = GetPaymentDetailList(bCon, PaymentItem.Id);

                                    foreach (var paymentTypeList3 in paymentTypeList)
                                    {
                                        VegaBelgeHareket vegaHareket = new VegaBelgeHareket();
                                        // A null detail is written as "YOK".
                                        vegaHareket.Aciklama = paymentTypeList3.PaymentDetail ?? "YOK";
                                        vegaHareket.Fiyat = paymentTypeList3.Amount;
                                        vegaHareket.Kur = 1;
                                        vegaHareket.ParaBirimi = "TL";
                                        if (startDate.TimeOfDay > PaymentItem.PaymentTime.TimeOfDay)
                                            vegaHareket.Tarih = startDate;
                                        else
                                            vegaHareket.Tarih = PaymentItem.PaymentTime;
                                        vegaHareket.Vade = 0;
                                        if (paymentTypeList3.PaymentMethod == "Nakit")
                                        {
                                            vegaHareket.Izahat = Nakit;
                                        }
                                        else if (paymentTypeList3.PaymentMethod == "Kredi Kartı")
                                        {
                                            // Bank: lookup for a usable detail with PaymentId,
                                            // with the branch bank as fallback for a missing
                                            // detail or a result of 0 or below.
                                            int bankAccount = 0;
                                            if (!String.IsNullOrEmpty(paymentTypeList3.PaymentDetail) && paymentTypeList3.PaymentDetail != "YOK")
                                            {
                                                bankAccount = GetBankOrCustomerAcoount(bCon, paymentTypeList3.PaymentDetail, paymentTypeList3.PaymentId);
                                                if (bankAccount <= 0)
                                                {
                                                    bankAccount = branchItem.Bank.IND;
                                                }
                                            }
                                            else
                                            {
                                                bankAccount = branchItem.Bank.IND;
                                            }

                                            // Visa plus BankaId identifies the "Kredi Kartı" line.
                                            vegaHareket.Izahat = Visa;
                                            vegaHareket.BankaId = bankAccount;
                                        }
                                        else if (paymentTypeList3.PaymentMethod == "Yemek Kartı" || paymentTypeList3.PaymentMethod == "Yemek Çeki")
                                        {
                                            vegaHareket.Izahat = YemekKarti;
                                        }

                                        else if (paymentTypeList3.PaymentMethod == "Online")
                                        {
                                            // "Online" is booked as YemekKarti, like the meal
                                            // methods.
                                            vegaHareket.Izahat = YemekKarti;

                                        }
                                        else if (paymentTypeList3.PaymentMethod == "İndirim" && PaymentItem.Discount == 0 && isOkcClosed)
                                        {
                                            // A single combined test: "İndirim", payment Discount
                                            // 0 and isOkcClosed. The outcome equals the nested
                                            // test in the other branch, so the two settings treat
                                            // discount rows alike.
                                            vegaHareket.Izahat = YemekKarti;
                                            vegaHareket.Aciklama = "İndirim";

                                        }


                                        // Only lines with a non-zero Izahat are added, and only
                                        // they turn calisti on.
                                        if (vegaHareket.Izahat != 0)
                                        {
                                            ga.SatirEkle(vegaHareket);
                                            calisti = true;
                                        }

                                    }

                                    // A positive Discount under isOkcClosed adds the "Tahsilattan
                                    // İskonto" line after the detail lines. It does not change
                                    // calisti.
                                    if ((PaymentItem.Discount > 0 && isOkcClosed))
                                    {
                                        VegaBelgeHareket vegaHareket = new VegaBelgeHareket();
                                        vegaHareket.Aciklama = "Tahsilattan İskonto";
                                        vegaHareket.Kur = 1;
                                        vegaHareket.ParaBirimi = "TL";
                                        vegaHareket.Vade = 0;
                                        if (startDate.TimeOfDay > PaymentItem.PaymentTime.TimeOfDay)
                                            vegaHareket.Tarih = startDate;
                                        else
                                            vegaHareket.Tarih = PaymentItem.PaymentTime;
                                        vegaHareket.Fiyat = PaymentItem.Discount;
                                        vegaHareket.Izahat = YemekKarti;
                                        ga.SatirEkle(vegaHareket);
                                    }


                                    // The save needs at least one detail line; a discount line
                                    // alone does not trigger it.
                                    if (calisti == true)
                                    {
                                        var belgeId = ga.BelgeKaydet();
                                        // The payment Id, the saved document id and the header
                                        // date are recorded for this payment.
                                        int c = InsertIntegrationData(dbName , modul, pk_key, PaymentItem.Id.ToString(), belgeId, TAHSILAT, vegaBaslik.Tarih, vegaBaslik.Tarih, 0);
                                        if (c > 0)
                                        {
                                            result.Add(String.Format("Ödemeler İşlendi"));
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {

                            // An exception stops the remaining payments of this section only.
                            if (hataMsjVer)
                                MessageBox.Show("Ödeme Belgesi Oluşturulamadı \n" + ex, "", MessageBoxButtons.OK,
                            MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0x40000);
                            else
                                WriteToFile(DateTime.Now + ">>>Ödeme Belgesi Oluşturulamadı-25" + ex.Message);
                        }

                    }
                }
                #endregion


                //customerName kadar dön 
                var pkCustomers = GetPaymentCustomer(bCon ,startDate, endDate,branchItem , dbName);

                // Each name gets two passes: per-payment documents from GetPartialPaymentList,
                // then one grouped document from GetPaymentList. Both lists are fetched again for
                // every name and filtered in memory, so 5 names mean 10 fetches.
                foreach (var customer in pkCustomers)
                {
                    #region debitList
                    // FastSale 1, non-"DEBIT" rows of this name up to endDate's day. CustomerName
                    // must equal the name exactly, so a difference in case or spacing drops the
                    // row.
                    var debitOrFastSaleKPnList = GetPartialPaymentList(bCon, startDate, endDate,branchItem , dbName).
                        Where(x => x.FastSale == 1 && x.TableNo != "DEBIT" && x.CustomerName == customer && x.PaymentTime.Date <= endDate.Date).ToList();

                    // A name with no matching rows in this list skips straight to the grouped
                    // pass.
                    if (debitOrFastSaleKPnList.Count > 0)
                    {
                        try
                        {
                            // One document per payment of this customer.
                            foreach (var paymentItem in debitOrFastSaleKPnList)
                            {

                                // A new wrapper per payment, disposed after the save or after the
                                // loop body ends.
                                using (VegaBelgeWrapper vg = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                                {
                                    VegaBelgeBaslik vegaBaslik = new VegaBelgeBaslik();
                                    // The account is obtained with SaveOrGetCustomer, passing an
                                    // empty address. It is requested again for every payment of
                                    // the same name.
                                    vegaBaslik.CariNo = SaveOrGetCustomer(customer, "", branchItem);
                                    vegaBaslik.Izahat = TAHSILAT;
                                    // Header date by the start-time rule, based on the payment's
                                    // time.
                                    if (startDate.TimeOfDay > paymentItem.PaymentTime.TimeOfDay)
                                        vegaBaslik.Tarih = startDate;
                                    else
                                        vegaBaslik.Tarih = paymentItem.PaymentTime;
                                    vegaBaslik.AltNot = "";
                                    vegaBaslik.OzelKod1 = branchItem.Branch.SUBEADI;
                                    vegaBaslik.OzelKod2 = branchItem.Case.KASAADI;
                                    vegaBaslik.OzelKod3 = "";
                                    vegaBaslik.OzelKod4 = "";
                                    vegaBaslik.OzelKod5 = "SEFIM";
                                    // "SEFSATIS" is the OzelKod6 tag for named and "DEBIT"
                                    // FastSale 1 documents.
                                    vegaBaslik.OzelKod6 = "SEFSATIS";
                                    vg.BelgeEkle(vegaBaslik);

                                    // Reset so this payment's own lines decide whether it is
                                    // saved.
                                    calisti = false;

                                    // Detail rows of this payment are read by its Id.
                                    var paymentTypeList =GetPaymentDetailList(bCon , paymentItem.Id);

                                    foreach (var paymentTypeList1 in paymentTypeList)
                                    {
                                        VegaBelgeHareket vegaHareket = new VegaBelgeHareket();
                                        vegaHareket.Aciklama = paymentTypeList1.PaymentDetail ?? "YOK";
                                        vegaHareket.Fiyat = paymentTypeList1.Amount;
                                        vegaHareket.Kur = 1;
                                        vegaHareket.ParaBirimi = "TL";
                                        // The line date here compares startDate with the detail
                                        // row's own PaymentTime, not the payment's. When the two
                                        // times differ, a line's date can differ from the
                                        // header's.
                                        if (startDate.TimeOfDay > paymentTypeList1.PaymentTime.TimeOfDay)
                                            vegaHareket.Tarih = startDate;
                                        else
                                            vegaHareket.Tarih = paymentTypeList1.PaymentTime;
                                        vegaHareket.Vade = 0;
                                        // Exact method strings choose the Izahat, as in the
                                        // earlier sections.
                                        if (paymentTypeList1.PaymentMethod == "Nakit")
                                        {
                                            vegaHareket.Izahat = Nakit;
                                        }
                                        else if (paymentTypeList1.PaymentMethod == "Kredi Kartı")
                                        {
                                            // The bank comes from the detail when it is usable and
                                            // the lookup result is above 0, otherwise from
                                            // branchItem.Bank.IND.
                                            int bankAccount = 0;
                                            if (!String.IsNullOrEmpty(paymentTypeList1.PaymentDetail) && paymentTypeList1.PaymentDetail != "YOK")
                                            {
                                                bankAccount =  GetBankOrCustomerAcoount(bCon, paymentTypeList1.PaymentDetail, paymentTypeList1.PaymentId);
                                                if (bankAccount <= 0)
                                                {
                                                    bankAccount = branchItem.Bank.IND;
                                                }
                                            }
                                            else
                                            {
                                                bankAccount = branchItem.Bank.IND;
                                            }

                                            vegaHareket.Izahat = Visa;
                                            vegaHareket.BankaId = bankAccount;
                                        }
                                        else if (paymentTypeList1.PaymentMethod == "Yemek Kartı" || paymentTypeList1.PaymentMethod == "Yemek Çeki")
                                        {
                                            // Meal card and meal voucher rows become YemekKarti
                                            // lines.
                                            vegaHareket.Izahat = YemekKarti;
                                        }
                                        else if (paymentTypeList1.PaymentMethod == "Online")
                                        {
                                            // "Online" detail rows use YemekKarti too.
                                            vegaHareket.Izahat = YemekKarti;

                                        }
                                        else if (paymentTypeList1.PaymentMethod == "İndirim" && paymentItem.Discount == 0 && isOkcClosed)
                                        {
                                            // A discount row is written only with payment Discount
                                            // 0 and isOkcClosed. Its description becomes lowercase
                                            // "indirim", as in the first section.
                                            vegaHareket.Izahat = YemekKarti;
                                            vegaHareket.Aciklama = "indirim";
                                        }

                                        // A non-zero Izahat decides whether the line is added and
                                        // counted.
                                        if (vegaHareket.Izahat != 0)
                                        {
                                            vg.SatirEkle(vegaHareket);
                                            calisti = true;
                                        }

                                    }

                                    // Under isOkcClosed a positive payment Discount adds its own
                                    // line. With Discount 0 any discount detail row above was used
                                    // instead.
                                    if ((paymentItem.Discount > 0 && isOkcClosed))
                                    {
                                        VegaBelgeHareket vegaHareket = new VegaBelgeHareket();
                                        vegaHareket.Aciklama = "Tahsilattan İskonto";
                                        vegaHareket.Kur = 1;
                                        vegaHareket.ParaBirimi = "TL";
                                        vegaHareket.Vade = 0;
                                        if (startDate.TimeOfDay > paymentItem.PaymentTime.TimeOfDay)
                                            vegaHareket.Tarih = startDate;
                                        else
                                            vegaHareket.Tarih = paymentItem.PaymentTime;
                                        // The payment-level Discount is the amount of this line.
                                        vegaHareket.Fiyat = paymentItem.Discount;
                                        vegaHareket.Izahat = YemekKarti;
                                        vg.SatirEkle(vegaHareket);
                                    }


                                    // Saving and recording happen only if a detail line was added.
                                    if (calisti == true)
                                    {
                                        var belgeId = vg.BelgeKaydet();
                                        // One integration record for this payment, pointing at the
                                        // just-saved document.
                                        int c = InsertIntegrationData(dbName , modul, pk_key, paymentItem.Id.ToString(), belgeId, TAHSILAT, vegaBaslik.Tarih, vegaBaslik.Tarih, 0);
                                        if (c > 0)
                                        {
                                            result.Add(String.Format("Ödemeler İşlendi"));
                                        }
                                    }
                                }
                            }

                        }
                        catch (Exception ex)
                        {

                            // An exception abandons the remaining payments of this name's
                            // per-payment pass, and the grouped pass still follows.
                            if (hataMsjVer)
                                MessageBox.Show("Ödeme Belgesi Oluşturulamadı \n" + ex, "", MessageBoxButtons.OK,
                            MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0x40000);
                            else
                                WriteToFile(DateTime.Now + ">>>Ödeme Belgesi Oluşturulamadı-24" + ex.Message);

                        }
                    }
                    #endregion

                    #region nakitfastsale

                    // The grouped pass reads GetPaymentList with the same FastSale 1, non-"DEBIT"
                    // and name filters. All matching rows go into one document, and each row's Id
                    // is recorded against it after saving.
                    var nakitFastSaleKPnList = GetPaymentList(bCon, startDate, endDate, branchItem, dbName, false).
                           Where(x => x.FastSale == 1 && x.TableNo != "DEBIT" && x.CustomerName == customer && x.PaymentTime.Date <= endDate.Date).ToList();

                    // An empty list skips the wrapper, so no empty header is created.
                    if (nakitFastSaleKPnList.Count() > 0)
                    {
                        try
                        {
                            // A single wrapper and header serve every row of this list, unlike the
                            // per-payment passes.
                            using (VegaBelgeWrapper ga = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                            {
                                // kpnIdList collects row Ids as comma-separated text, which is
                                // split again after the save.
                                var kpnIdList = "";
                                VegaBelgeBaslik vegaBaslik = new VegaBelgeBaslik();
                                // The account is resolved once for the grouped document, with an
                                // empty address.
                                vegaBaslik.CariNo = SaveOrGetCustomer(customer, "", branchItem);
                                vegaBaslik.Izahat = TAHSILAT;
                                // The header takes startDate as it is, without the start-time
                                // rule, because one header spans rows with different times.
                                vegaBaslik.Tarih = startDate;
                                vegaBaslik.AltNot = "";
                                vegaBaslik.OzelKod1 = branchItem.Branch.SUBEADI;
                                vegaBaslik.OzelKod2 = branchItem.Case.KASAADI;
                                vegaBaslik.OzelKod3 = "";
                                vegaBaslik.OzelKod4 = "";
                                vegaBaslik.OzelKod5 = "SEFIM";
                                vegaBaslik.OzelKod6 = "SEFSATIS";
                                ga.BelgeEkle(vegaBaslik);

                                // Set true by the first line added in the loop below.
                                calisti = false;

                                int tpw = 0;
                                foreach (var nakitKpn in nakitFastSaleKPnList)
                                {
                                    // Each payment's Id is collected only when its row is added,
                                    // so an Id whose row the Izahat check drops is not recorded.

                                    VegaBelgeHareket vegaHareket = new VegaBelgeHareket();
                                    // A null PaymentDetail gives "YOK".
                                    vegaHareket.Aciklama = nakitKpn.PaymentDetail ?? "YOK";
                                    vegaHareket.Kur = 1;
                                    vegaHareket.ParaBirimi = "TL";
                                    vegaHareket.Vade = 0;
                                    // Each line keeps its own date under the start-time rule,
                                    // while the header stays at startDate.
                                    if (startDate.TimeOfDay > nakitKpn.PaymentTime.TimeOfDay)
                                        vegaHareket.Tarih = startDate;
                                    else
                                        vegaHareket.Tarih = nakitKpn.PaymentTime;

                                    // Each row carries one method, and the amount comes from the
                                    // matching column: CashPayment for "Nakit", CreditPayment for
                                    // "Kredi Kartı", TicketPayment for the meal methods,
                                    // OnlinePayment for "Online" and Discount for "İndirim".
                                    if (nakitKpn.PaymentMethod == "Nakit")
                                    {
                                        // A "Nakit" row is worth its CashPayment amount.
                                        vegaHareket.Fiyat = nakitKpn.CashPayment;
                                        vegaHareket.Izahat = tpw = Nakit;
                                    }
                                    else if (nakitKpn.PaymentMethod == "Kredi Kartı")
                                    {
                                        // The bank lookup here is given the row's Id together with
                                        // the detail text, and falls back to branchItem.Bank.IND
                                        // on a missing detail or a result of 0 or below.
                                        int bankAccount = 0;
                                        if (!String.IsNullOrEmpty(nakitKpn.PaymentDetail) && nakitKpn.PaymentDetail != "YOK")
                                        {
                                            bankAccount = GetBankOrCustomerAcoount(bCon, nakitKpn.PaymentDetail, nakitKpn.Id);
                                            if (bankAccount <= 0)
                                            {
                                                bankAccount = branchItem.Bank.IND;
                                            }
                                        }
                                        else
                                        {
                                            bankAccount = branchItem.Bank.IND;
                                        }

                                        // BankaId is set before the amount and Izahat, but the
                                        // order has no effect until SatirEkle reads the finished
                                        // line.
                                        vegaHareket.BankaId = bankAccount;
                                        vegaHareket.Fiyat = nakitKpn.CreditPayment;
                                        vegaHareket.Izahat = tpw = Visa;
                                    }
                                    else if (nakitKpn.PaymentMethod == "Yemek Kartı" || nakitKpn.PaymentMethod == "Yemek Çeki")
                                    {
                                        // Both meal methods take TicketPayment as the amount.
                                        vegaHareket.Fiyat = nakitKpn.TicketPayment;
                                        vegaHareket.Izahat = tpw = YemekKarti;
                                    }
                                    else if (nakitKpn.PaymentMethod == "Online")
                                    {
                                        // "Online" rows take OnlinePayment and the YemekKarti
                                        // Izahat.
                                        vegaHareket.Fiyat = nakitKpn.OnlinePayment;
                                        vegaHareket.Izahat = tpw = YemekKarti;
                                    }
                                    else if (nakitKpn.PaymentMethod == "İndirim" && isOkcClosed)
                                    {
                                        // An "İndirim" row becomes a YemekKarti line with its
                                        // Discount amount only when isOkcClosed is true. There is
                                        // no Discount == 0 test in this pass.
                                        vegaHareket.Fiyat = nakitKpn.Discount;
                                        vegaHareket.Izahat = tpw = YemekKarti;
                                    }

                                    // The Id is appended only here, so kpnIdList and the added
                                    // lines stay in step. A list whose rows all fail the tests
                                    // leaves calisti false and nothing is saved.
                                    if (vegaHareket.Izahat != 0)
                                    {
                                        ga.SatirEkle(vegaHareket);
                                        kpnIdList = kpnIdList + nakitKpn.Id + ",";
                                        calisti = true;
                                    }

                                }

                                // TrimEnd drops the trailing comma so Split gives no empty last
                                // item. Example: rows 41 and 57 give "41,57," then "41,57", then
                                // two records that share one belgeId.
                                kpnIdList = kpnIdList.TrimEnd(new Char[] { ',' });

                                // calisti true means at least one Id is in kpnIdList, so the split
                                // below never yields only an empty string.
                                if (calisti == true)
                                {
                                    // One save for all rows of this customer's list.
                                    var belgeId = ga.BelgeKaydet();

                                    // Split on commas restores the individual Ids in the order
                                    // their lines were added.
                                    String[] substrings = kpnIdList.Split(',');
                                    foreach (var substring in substrings)
                                    {
                                        // Every covered row gets its own record pointing to the
                                        // same document, and each positive return adds one success
                                        // entry.
                                        int c = InsertIntegrationData(dbName , modul, pk_key, substring, belgeId, TAHSILAT, vegaBaslik.Tarih, vegaBaslik.Tarih, 0);

                                        if (c > 0)
                                        {
                                            result.Add(String.Format("Ödemeler İşlendi"));
                                        }
                                    }
                                }
                            }

                        }
                        catch(Exception ex)
                        {

                            // A failure here loses the whole grouped document, since saving
                            // happens only after every row has been added.
                            if (hataMsjVer)
                                MessageBox.Show("Ödeme Belgesi Oluşturulamadı \n" + ex, "", MessageBoxButtons.OK,
                            MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0x40000);
                            else
                                WriteToFile(DateTime.Now + ">>>Ödeme Belgesi Oluşturulamadı-23" + ex.Message);

                        }
                    }

                    #endregion
                }

                // Each debit customer from GetDebitPaymentCustomer gets its own pass. Every list
                // below is re-read and filtered to that name and to DEBIT
                // rows.
                var debitCustomers = GetDebitPaymentCustomer(bCon, startDate, endDate, branchItem, dbName);

                // For each name from GetDebitPaymentCustomer there are nine passes: two
                // per-payment passes from GetPartialPaymentList (FastSale 1, then FastSale 0) and
                // seven grouped passes from GetPaymentList, split by FastSale and method.
                foreach (var customer in debitCustomers)
                {
                    #region debitlistFastSale

                    // TableNo must equal "DEBIT" here, the reverse of the earlier sections, and
                    // FastSale must be 1.
                    var debitKPnListField = GetPartialPaymentList(bCon, startDate, endDate, branchItem, dbName)
                        .Where(x => x.FastSale == 1 && x.TableNo == "DEBIT"
                         && x.CustomerName == customer && x.PaymentTime.Date <= endDate.Date).ToList();

                    // A name with no such rows goes on to the FastSale 0 pass.
                    if (debitKPnListField.Count > 0)
                    {
                        try
                        {
                            // One document per "DEBIT" FastSale 1 payment of this name.
                            foreach (var PaymentItem in debitKPnListField)
                            {
                                using (VegaBelgeWrapper ga = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                                {
                                    VegaBelgeBaslik vegaBaslik = new VegaBelgeBaslik();
                                    // The account comes from SaveOrGetCustomer with an empty
                                    // address, once per payment.
                                    vegaBaslik.CariNo = SaveOrGetCustomer(customer, "", branchItem);
                                    vegaBaslik.Izahat = TAHSILAT;
                                    if (startDate.TimeOfDay > PaymentItem.PaymentTime.TimeOfDay)
                                        vegaBaslik.Tarih = startDate;
                                    else
                                        vegaBaslik.Tarih = PaymentItem.PaymentTime;
                                    vegaBaslik.AltNot = "";
                                    vegaBaslik.OzelKod1 = branchItem.Branch.SUBEADI;
                                    vegaBaslik.OzelKod2 = branchItem.Case.KASAADI;
                                    vegaBaslik.OzelKod3 = "";
                                    vegaBaslik.OzelKod4 = "";
                                    vegaBaslik.OzelKod5 = "SEFIM";
                                    // "SEFSATIS" tags these FastSale 1 "DEBIT" documents.
                                    vegaBaslik.OzelKod6 = "SEFSATIS";
                                    ga.BelgeEkle(vegaBaslik);

                                    calisti = false;

                                    // Detail rows provide each line's amount and method.
                                    var paymentTypeList =  GetPaymentDetailList(bCon , PaymentItem.Id);

                                    foreach (var paymentTypeList3 in paymentTypeList)
                                    {
                                        VegaBelgeHareket vegaHareket = new VegaBelgeHareket();
                                        vegaHareket.Aciklama = paymentTypeList3.PaymentDetail ?? "YOK";
                                        vegaHareket.Fiyat = paymentTypeList3.Amount;
                                        vegaHareket.Kur = 1;
                                        vegaHareket.ParaBirimi = "TL";
                                        // The line date follows the payment's time, so lines match
                                        // the header date.
                                        if (startDate.TimeOfDay > PaymentItem.PaymentTime.TimeOfDay)
                                            vegaHareket.Tarih = startDate;
                                        else
                                            vegaHareket.Tarih = PaymentItem.PaymentTime;
                                        vegaHareket.Vade = 0;
                                        if (paymentTypeList3.PaymentMethod == "Nakit")
                                        {
                                            // "Nakit" detail rows take the Nakit Izahat with their
                                            // detail Amount.
                                            vegaHareket.Izahat = Nakit;
                                        }
                                        else if (paymentTypeList3.PaymentMethod == "Kredi Kartı")
                                        {
                                            // Bank for "Kredi Kartı": the lookup by detail and
                                            // PaymentId, with branchItem.Bank.IND when the detail
                                            // is missing or "YOK", or the result is 0 or below.
                                            int bankAccount = 0;
                                            if (!String.IsNullOrEmpty(paymentTypeList3.PaymentDetail) && paymentTypeList3.PaymentDetail != "YOK")
                                            {
                                                bankAccount =  GetBankOrCustomerAcoount(bCon, paymentTypeList3.PaymentDetail, paymentTypeList3.PaymentId);
                                                if (bankAccount <= 0)
                                                {
                                                    bankAccount = branchItem.Bank.IND;
                                                }
                                            }
                                            else
                                            {
                                                bankAccount = branchItem.Bank.IND;
                                            }

                                            // Visa and BankaId are set together for every "Kredi
                                            // Kartı" line.
                                            vegaHareket.Izahat = Visa;
                                            vegaHareket.BankaId = bankAccount;
                                        }
                                        else if (paymentTypeList3.PaymentMethod == "Yemek Kartı" || paymentTypeList3.PaymentMethod == "Yemek Çeki")
                                        {
                                            // Meal methods become YemekKarti lines.
                                            vegaHareket.Izahat = YemekKarti;
                                        }
                                        else if (paymentTypeList3.PaymentMethod == "Online")
                                        {
                                            vegaHareket.Izahat = YemekKarti;

                                        }
                                        else if (paymentTypeList3.PaymentMethod == "İndirim" && PaymentItem.Discount == 0 && isOkcClosed)
                                        {
                                            // A discount detail row is written as "İndirim" only
                                            // with payment Discount 0 and isOkcClosed true.
                                            vegaHareket.Izahat = YemekKarti;
                                            vegaHareket.Aciklama = "İndirim";
                                        }

                                        // Added lines are the only ones that enable saving.
                                        if (vegaHareket.Izahat != 0)
                                        {
                                            ga.SatirEkle(vegaHareket);
                                            calisti = true;
                                        }

                                    }

                                    // Here the payment-level discount line depends only on
                                    // Discount > 0 and isOkcClosed is not tested. With isOkcClosed
                                    // false, a payment with Discount 20 still gets a 20 TL
                                    // "Tahsilattan İskonto" line. It does not set calisti.
                                    if (PaymentItem.Discount > 0)
                                    {
                                        VegaBelgeHareket vegaHareket = new VegaBelgeHareket();
                                        vegaHareket.Aciklama = "Tahsilattan İskonto";
                                        vegaHareket.Fiyat = PaymentItem.Discount;
                                        vegaHareket.Kur = 1;
                                        vegaHareket.ParaBirimi = "TL";
                                        if (startDate.TimeOfDay > PaymentItem.PaymentTime.TimeOfDay)
                                            vegaHareket.Tarih = startDate;
                                        else
                                            vegaHareket.Tarih = PaymentItem.PaymentTime;
                                        vegaHareket.Vade = 0;
                                        vegaHareket.Izahat = YemekKarti;
                                        ga.SatirEkle(vegaHareket);
                                    }
                                    // Saving needs a detail line; the discount line alone does not
                                    // cause a save.
                                    if (calisti == true)
                                    {
                                        var belgeId = ga.BelgeKaydet();
                                        // The record links this payment's Id with the new
                                        // document.
                                        int c = InsertIntegrationData(dbName , modul, pk_key, PaymentItem.Id.ToString(), belgeId, TAHSILAT, vegaBaslik.Tarih, vegaBaslik.Tarih, 0);
                                        if (c > 0)
                                        {
                                            result.Add(String.Format("Ödemeler İşlendi"));
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {

                            // An exception stops this pass for the current name only; the next
                            // passes for the same name still run.
                            if (hataMsjVer)
                                MessageBox.Show("Ödeme Belgesi Oluşturulamadı \n" + ex, "", MessageBoxButtons.OK,
                            MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0x40000);
                            else
                                WriteToFile(DateTime.Now + ">>>Ödeme Belgesi Oluşturulamadı-22" + ex.Message);
                        }
                    }

                    #endregion

                    #region debitlistPK

                    // FastSale 0 "DEBIT" rows of this name, again one document per payment, tagged
                    // "PAKETSERVIS".
                    var debitKPnList =GetPartialPaymentList(bCon ,startDate , endDate , branchItem , dbName ).
                        Where(x => x.FastSale == 0 && x.TableNo == "DEBIT" && x.CustomerName == customer && x.PaymentTime.Date <= endDate.Date).ToList();

                    // An empty list moves on to the grouped passes.
                    if (debitKPnList.Count > 0)
                    {
                        try
                        {
                            // Each payment is handled and saved on its own.
                            foreach (var PaymentItem in debitKPnList)
                            {
                                using (VegaBelgeWrapper ga = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                                {
                                    VegaBelgeBaslik vegaBaslik = new VegaBelgeBaslik();
                                    // Same account resolution as the FastSale 1 debit pass, with
                                    // an empty address.
                                    vegaBaslik.CariNo = SaveOrGetCustomer(customer, "", branchItem);
                                    vegaBaslik.Izahat = TAHSILAT;
                                    if (startDate.TimeOfDay > PaymentItem.PaymentTime.TimeOfDay)
                                        vegaBaslik.Tarih = startDate;
                                    else
                                        vegaBaslik.Tarih = PaymentItem.PaymentTime;
                                    vegaBaslik.AltNot = "";
                                    vegaBaslik.OzelKod1 = branchItem.Branch.SUBEADI;
                                    vegaBaslik.OzelKod2 = branchItem.Case.KASAADI;
                                    vegaBaslik.OzelKod3 = "";
                                    vegaBaslik.OzelKod4 = "";
                                    vegaBaslik.OzelKod5 = "SEFIM";
                                    // OzelKod6 "PAKETSERVIS" separates these from the "SEFSATIS"
                                    // debit documents.
                                    vegaBaslik.OzelKod6 = "PAKETSERVIS";
                                    ga.BelgeEkle(vegaBaslik);

                                    calisti = false;

                                    // Lines come from the detail rows of this payment.
                                    var paymentTypeList = GetPaymentDetailList(bCon , PaymentItem.Id);

                                    foreach (var paymentTypeList3 in paymentTypeList)
                                    {
                                        VegaBelgeHareket vegaHareket = new VegaBelgeHareket();
                                        vegaHareket.Aciklama = paymentTypeList3.PaymentDetail ?? "YOK";
                                        vegaHareket.Fiyat = paymentTypeList3.Amount;
                                        vegaHareket.Kur = 1;
                                        vegaHareket.ParaBirimi = "TL";
                                        // Line date by the start-time rule on the payment's time.
                                        if (startDate.TimeOfDay > PaymentItem.PaymentTime.TimeOfDay)
                                            vegaHareket.Tarih = startDate;
                                        else
                                            vegaHareket.Tarih = PaymentItem.PaymentTime;
                                        vegaHareket.Vade = 0;
                                        if (paymentTypeList3.PaymentMethod == "Nakit")
                                        {
                                            vegaHareket.Izahat = Nakit;
                                          
                                        }
                                        else if (paymentTypeList3.PaymentMethod == "Kredi Kartı")
                                        {
                                            // Bank choice identical to the other per-payment
                                            // sections.
                                            int bankAccount = 0;
                                            if (!String.IsNullOrEmpty(paymentTypeList3.PaymentDetail) && paymentTypeList3.PaymentDetail != "YOK")
                                            {
                                                bankAccount = GetBankOrCustomerAcoount(bCon, paymentTypeList3.PaymentDetail, paymentTypeList3.PaymentId);
                                                if (bankAccount <= 0)
                                                {
                                                    bankAccount = branchItem.Bank.IND;
                                                }
                                            }
                                            else
                                            {
                                                bankAccount = branchItem.Bank.IND;
                                            }

                                            vegaHareket.Izahat = Visa;
                                            vegaHareket.BankaId = bankAccount;
                                        }
                                        else if (paymentTypeList3.PaymentMethod == "Yemek Kartı" || paymentTypeList3.PaymentMethod == "Yemek Çeki")
                                        {
                                            // Meal methods share YemekKarti.
                                            vegaHareket.Izahat = YemekKarti;
                                        }

                                        else if (paymentTypeList3.PaymentMethod == "Online")
                                        {
                                            vegaHareket.Izahat = YemekKarti;

                                        }
                                        else if (paymentTypeList3.PaymentMethod == "İndirim")
                                        {

                                            // Nested discount test: the row is written only when
                                            // isOkcClosed is true and the payment's Discount is 0.
                                            // Otherwise it keeps its initial Izahat.
                                            if (isOkcClosed && PaymentItem.Discount == 0)
                                            {
                                                vegaHareket.Izahat = YemekKarti;
                                                vegaHareket.Aciklama = "İndirim";
                                            }

                                        }


                                        // Non-zero Izahat adds the line and enables the save.
                                        if (vegaHareket.Izahat != 0)
                                        {
                                            ga.SatirEkle(vegaHareket);
                                            calisti = true;
                                        }

                                    }

                                    // As in the FastSale 1 debit pass, any positive Discount adds
                                    // the line regardless of isOkcClosed.
                                    if (PaymentItem.Discount > 0 )
                                    {
                                        VegaBelgeHareket vegaHareket = new VegaBelgeHareket();
                                        vegaHareket.Aciklama = "Tahsilattan İskonto";
                                        vegaHareket.Fiyat = PaymentItem.Discount;
                                        vegaHareket.Kur = 1;
                                        vegaHareket.ParaBirimi = "TL";
                                        if (startDate.TimeOfDay > PaymentItem.PaymentTime.TimeOfDay)
                                            vegaHareket.Tarih = startDate;
                                        else
                                            vegaHareket.Tarih = PaymentItem.PaymentTime;
                                        vegaHareket.Vade = 0;
                                        vegaHareket.Izahat = YemekKarti;
                                        ga.SatirEkle(vegaHareket);
                                    }

                                    // Saved only when a detail line was added.
                                    if (calisti == true)
                                    {
                                        var belgeId = ga.BelgeKaydet();
                                        int c = InsertIntegrationData(dbName , modul, pk_key, PaymentItem.Id.ToString(), belgeId, TAHSILAT, vegaBaslik.Tarih, vegaBaslik.Tarih, 0);
                                        if (c > 0)
                                        {
                                            result.Add(String.Format("Ödemeler İşlendi"));
                                        }
                                    }
                                }

                            }
                        }
                        catch (Exception ex)
                        {

                            // A failure stops the remaining payments of this pass for this name.
                            if (hataMsjVer)
                                MessageBox.Show("Ödeme Belgesi Oluşturulamadı \n" + ex, "", MessageBoxButtons.OK,
                            MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0x40000);
                            else
                                WriteToFile(DateTime.Now + ">>>Ödeme Belgesi Oluşturulamadı-21" + ex.Message);
                        }
                    }
                    #endregion

                    #region nakitFastSalePk


                    // FastSale 0, "Nakit", "DEBIT" rows of this name. Because the method filter is
                    // in the query, every row becomes a "Nakit" line worth its CashPayment,
                    // grouped in one document.
                    var nakitKPnList = GetPaymentList(bCon, startDate, endDate, branchItem, dbName ,false ).
                        Where(x => x.FastSale == 0 && x.PaymentMethod == "Nakit" && x.TableNo == "DEBIT" && x.CustomerName == customer && x.PaymentTime.Date <= endDate.Date).ToList();

                    // Count() on the list gives the same result as Count; an empty list skips the
                    // pass.
                    if (nakitKPnList.Count() > 0)
                    {
                        try
                        {

                            // One wrapper for the whole grouped document.
                            using (VegaBelgeWrapper ga = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                            {
                                // Comma-separated Ids of every row in this document.
                                string kpnIdList = "";
                                VegaBelgeBaslik vegaBaslik = new VegaBelgeBaslik();
                                // The name's account, requested once for this grouped document.
                                vegaBaslik.CariNo = SaveOrGetCustomer(customer, "", branchItem);
                                vegaBaslik.Izahat = TAHSILAT;
                                // The header date is startDate; each line keeps its own date
                                // below.
                                vegaBaslik.Tarih = startDate;
                                vegaBaslik.AltNot = "";
                                vegaBaslik.OzelKod1 = branchItem.Branch.SUBEADI;
                                vegaBaslik.OzelKod2 = branchItem.Case.KASAADI;
                                vegaBaslik.OzelKod3 = "";
                                vegaBaslik.OzelKod4 = "";
                                vegaBaslik.OzelKod5 = "SEFIM";
                                vegaBaslik.OzelKod6 = "PAKETSERVIS";
                                ga.BelgeEkle(vegaBaslik);

                                // Reset before the loop; the first row sets it again.
                                calisti = false;

                                // Every row here adds a line, and the list is not empty on entry,
                                // so calisti is true after the loop and BelgeKaydet runs unless an
                                // exception occurs.
                                foreach (var nakitKpn in nakitKPnList)
                                {
                                    // The Id is appended before the line is built, which matches
                                    // the fact that every row here produces a line.
                                    kpnIdList = kpnIdList + nakitKpn.Id + ",";
                                   
                                    VegaBelgeHareket vegaHareket = new VegaBelgeHareket();
                                    vegaHareket.Aciklama = nakitKpn.PaymentDetail ?? "YOK";
                                    vegaHareket.Kur = 1;
                                    vegaHareket.ParaBirimi = "TL";
                                    vegaHareket.Vade = 0;
                                    if (startDate.TimeOfDay > nakitKpn.PaymentTime.TimeOfDay)
                                        vegaHareket.Tarih = startDate;
                                    else
                                        vegaHareket.Tarih = nakitKpn.PaymentTime;
                                    // Izahat is fixed to Nakit since the query only returned
                                    // "Nakit" rows.
                                    vegaHareket.Izahat = Nakit;
                                    // Amount is the row's CashPayment.
                                    vegaHareket.Fiyat = nakitKpn.CashPayment;

                                    ga.SatirEkle(vegaHareket);

                                    calisti = true;

                                    // A row with Discount above 0 adds its own line right after
                                    // its cash line, with no isOkcClosed test. Example: rows with
                                    // Discount 0 and 5 give lines cash, cash, discount 5.
                                    if (nakitKpn.Discount > 0)
                                    {
                                        VegaBelgeHareket vegaHareketdiscount = new VegaBelgeHareket();
                                        vegaHareketdiscount.Aciklama = "Tahsilattan İskonto";
                                        vegaHareketdiscount.Kur = 1;
                                        vegaHareketdiscount.ParaBirimi = "TL";
                                        vegaHareketdiscount.Vade = 0;
                                        if (startDate.TimeOfDay > nakitKpn.PaymentTime.TimeOfDay)
                                            vegaHareketdiscount.Tarih = startDate;
                                        else
                                            vegaHareketdiscount.Tarih = nakitKpn.PaymentTime;
                                        // The line amount is the row's own Discount.
                                        vegaHareketdiscount.Fiyat = nakitKpn.Discount;
                                        vegaHareketdiscount.Izahat = YemekKarti;
                                        ga.SatirEkle(vegaHareketdiscount);
                                    }

                                }

                                // Removes the trailing comma before splitting.
                                kpnIdList = kpnIdList.TrimEnd(new char[] { ',' });

                                // Always true after a loop that ran at least once, since each row
                                // sets calisti.
                                if (calisti == true)
                                {
                                    var belgeId = ga.BelgeKaydet();

                                    // Split yields one Id string per row.
                                    string[] substrings = kpnIdList.Split(',');
                                    foreach (var substring in substrings)
                                    {
                                        // One record per row Id, all pointing at the same saved
                                        // document.
                                        int c = InsertIntegrationData(dbName , modul, pk_key, substring, belgeId, TAHSILAT, vegaBaslik.Tarih, vegaBaslik.Tarih, 0);

                                        if (c > 0)
                                        {
                                            result.Add(String.Format("Ödemeler İşlendi"));
                                        }
                                    }
                                }
                            }
                        }
                        catch(Exception ex)
                        {

                            // On failure no row of this grouped document is recorded.
                            if (hataMsjVer)
                                MessageBox.Show("Ödeme Belgesi Oluşturulamadı \n" + ex, "", MessageBoxButtons.OK,
                            MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0x40000);
                            else
                                WriteToFile(DateTime.Now + ">>>Ödeme Belgesi Oluşturulamadı-20" + ex.Message);
                        }

                    }
                    #endregion

                    #region kartPK

                    // FastSale 0 "Kredi Kartı" "DEBIT" rows of this name, grouped into one
                    // document.
                    var kartKPnList = GetPaymentList(bCon, startDate, endDate, branchItem, dbName , false ).
                          Where(x => x.FastSale == 0 && x.PaymentMethod == "Kredi Kartı" && x.TableNo == "DEBIT" && x.CustomerName == customer && x.PaymentTime.Date <= endDate.Date).ToList();

                    if (kartKPnList.Count() > 0)
                    {
                        try
                        {
                            // One wrapper and header for all rows of this pass.
                            using (VegaBelgeWrapper ga = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                            {
                                var kpnIdList = "";
                                VegaBelgeBaslik vegaBaslik = new VegaBelgeBaslik();
                                vegaBaslik.CariNo = SaveOrGetCustomer(customer, "", branchItem);
                                vegaBaslik.Izahat = TAHSILAT;
                                vegaBaslik.Tarih = startDate;
                                vegaBaslik.AltNot = "";
                                vegaBaslik.OzelKod1 = branchItem.Branch.SUBEADI;
                                vegaBaslik.OzelKod2 = branchItem.Case.KASAADI;
                                vegaBaslik.OzelKod3 = "";
                                vegaBaslik.OzelKod4 = "";
                                vegaBaslik.OzelKod5 = "SEFIM";
                                vegaBaslik.OzelKod6 = "PAKETSERVIS";
                                ga.BelgeEkle(vegaBaslik);

                                calisti = false;

                                foreach (var kartKpn in kartKPnList)
                                {
                                    // Each row adds a line, so its Id is collected at the start of
                                    // the iteration.
                                    kpnIdList = kpnIdList + kartKpn.Id + ",";
                                    // The bank is chosen per row: a lookup by detail and row Id
                                    // when the detail is usable, otherwise branchItem.Bank.IND,
                                    // which also covers lookup results of 0 or below.
                                    int bankAccount = 0;
                                    if (!String.IsNullOrEmpty(kartKpn.PaymentDetail) && kartKpn.PaymentDetail != "YOK")
                                    {
                                        bankAccount =  GetBankOrCustomerAcoount(bCon, kartKpn.PaymentDetail, kartKpn.Id);
                                        if (bankAccount <= 0)
                                        {
                                            bankAccount = branchItem.Bank.IND;
                                        }
                                    }
                                    else
                                    {
                                        bankAccount = branchItem.Bank.IND;
                                    }

                                    VegaBelgeHareket vegaHareket = new VegaBelgeHareket();
                                    vegaHareket.Aciklama = kartKpn.PaymentDetail ?? "YOK";
                                    vegaHareket.Kur = 1;
                                    vegaHareket.ParaBirimi = "TL";
                                    vegaHareket.Vade = 0;
                                    if (startDate.TimeOfDay > kartKpn.PaymentTime.TimeOfDay)
                                        vegaHareket.Tarih = startDate;
                                    else
                                        vegaHareket.Tarih = kartKpn.PaymentTime;
                                    // Every line in this pass is a Visa line with its own BankaId.
                                    vegaHareket.Izahat = Visa;
                                    vegaHareket.BankaId = bankAccount;
                                    
                                    // Amount is the row's CreditPayment.
                                    vegaHareket.Fiyat = kartKpn.CreditPayment;

                                    ga.SatirEkle(vegaHareket);

                                    calisti = true;

                                    // A positive row Discount adds a separate YemekKarti discount
                                    // line, without an isOkcClosed test.
                                    if (kartKpn.Discount > 0)
                                    {
                                        VegaBelgeHareket vegaHareket1 = new VegaBelgeHareket();
                                        vegaHareket1.Aciklama = "Tahsilattan İskonto";
                                        vegaHareket1.Kur = 1;
                                        vegaHareket1.ParaBirimi = "TL";
                                        vegaHareket1.Vade = 0;
                                        if (startDate.TimeOfDay > kartKpn.PaymentTime.TimeOfDay)
                                            vegaHareket1.Tarih = startDate;
                                        else
                                            vegaHareket1.Tarih = kartKpn.PaymentTime;
                                        vegaHareket1.Fiyat = kartKpn.Discount;
                                        vegaHareket1.Izahat = YemekKarti;
                                        ga.SatirEkle(vegaHareket1);
                                    }

                                }
                                // The trailing comma is dropped so Split gives exactly one string
                                // per row.
                                kpnIdList = kpnIdList.TrimEnd(new char[] { ',' });

                                // Always true after at least one row.
                                if (calisti == true)
                                {
                                    var belgeId = ga.BelgeKaydet();

                                    string[] substrings = kpnIdList.Split(',');
                                    foreach (var substring in substrings)
                                    {
                                        // Each row's record shares the belgeId of this one
                                        // document.
                                        int c = InsertIntegrationData(dbName , modul, pk_key, substring, belgeId, TAHSILAT, vegaBaslik.Tarih, vegaBaslik.Tarih, 0);

                                        if (c > 0)
                                        {
                                            result.Add(String.Format("Ödemeler İşlendi"));
                                        }
                                    }
                                }
                            }
                        }
                        catch(Exception ex)
                        {

                            // An exception drops the whole grouped document and its records.
                            if (hataMsjVer)
                                MessageBox.Show("Ödeme Belgesi Oluşturulamadı \n" + ex, "", MessageBoxButtons.OK,
                            MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0x40000);
                            else
                                WriteToFile(DateTime.Now + ">>>Ödeme Belgesi Oluşturulamadı-19" + ex.Message);

                        }

                    }
                    #endregion

                    #region yemekPK

                    // FastSale 0 "DEBIT" rows of this name paid by "Yemek Kartı" or "Yemek Çeki",
                    // grouped into one document.
                    var yemekKPnList = GetPaymentList(bCon, startDate, endDate, branchItem, dbName , false ).
                        Where(x => x.FastSale == 0 && (x.PaymentMethod == "Yemek Kartı" || x.PaymentMethod == "Yemek Çeki")
                         && x.TableNo == "DEBIT" && x.CustomerName == customer && x.PaymentTime.Date <= endDate.Date).ToList();

                    if (yemekKPnList.Count() > 0)
                    {
                        try
                        {
                            // One wrapper for the whole pass.
                            using (VegaBelgeWrapper ga = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                            {
                                var kpnIdList = "";
                                VegaBelgeBaslik vegaBaslik = new VegaBelgeBaslik();
                                vegaBaslik.CariNo = SaveOrGetCustomer(customer, "", branchItem);
                                vegaBaslik.Izahat = TAHSILAT;
                                vegaBaslik.Tarih = startDate;
                                vegaBaslik.AltNot = "";
                                vegaBaslik.OzelKod1 = branchItem.Branch.SUBEADI;
                                vegaBaslik.OzelKod2 = branchItem.Case.KASAADI;
                                vegaBaslik.OzelKod3 = "";
                                vegaBaslik.OzelKod4 = "";
                                vegaBaslik.OzelKod5 = "SEFIM";
                                vegaBaslik.OzelKod6 = "PAKETSERVIS";
                                ga.BelgeEkle(vegaBaslik);

                                calisti = false;

                                foreach (var yemekKpn in yemekKPnList)
                                {
                                    // The Id is collected first, since every row yields a line.
                                    kpnIdList = kpnIdList + yemekKpn.Id + ",";

                                    VegaBelgeHareket vegaHareket = new VegaBelgeHareket();
                                    vegaHareket.Aciklama = yemekKpn.PaymentDetail ?? "YOK";
                                    vegaHareket.Kur = 1;
                                    vegaHareket.ParaBirimi = "TL";
                                    vegaHareket.Vade = 0;
                                    if (startDate.TimeOfDay > yemekKpn.PaymentTime.TimeOfDay)
                                        vegaHareket.Tarih = startDate;
                                    else
                                        vegaHareket.Tarih = yemekKpn.PaymentTime;
                                    // The meal methods are booked as YemekKarti with the row's
                                    // TicketPayment.
                                    vegaHareket.Izahat = YemekKarti;
                                    vegaHareket.Fiyat = yemekKpn.TicketPayment;

                                    ga.SatirEkle(vegaHareket);

                                    calisti = true;

                                    // A positive Discount adds a separate line after the meal
                                    // line.
                                    if (yemekKpn.Discount > 0)
                                    {
                                        VegaBelgeHareket vegaHareket1 = new VegaBelgeHareket();
                                        vegaHareket1.Aciklama = "Tahsilattan İskonto";
                                        vegaHareket1.Kur = 1;
                                        vegaHareket1.ParaBirimi = "TL";
                                        vegaHareket1.Vade = 0;
                                        if (startDate.TimeOfDay > yemekKpn.PaymentTime.TimeOfDay)
                                            vegaHareket1.Tarih = startDate;
                                        else
                                            vegaHareket1.Tarih = yemekKpn.PaymentTime;
                                        vegaHareket1.Fiyat = yemekKpn.Discount;
                                        vegaHareket1.Izahat = YemekKarti;
                                        ga.SatirEkle(vegaHareket1);
                                    }


                                }
                                // Trailing comma removed before the split.
                                kpnIdList = kpnIdList.TrimEnd(new char[] { ',' });

                                if (calisti == true)
                                {
                                    // One save covers all rows of this pass.
                                    var belgeId = ga.BelgeKaydet();

                                    string[] substrings = kpnIdList.Split(',');
                                    foreach (var substring in substrings)
                                    {
                                        int c = InsertIntegrationData(dbName , modul, pk_key, substring, belgeId, TAHSILAT, vegaBaslik.Tarih, vegaBaslik.Tarih, 0);

                                        if (c > 0)
                                        {
                                            result.Add(String.Format("Ödemeler İşlendi"));
                                        }
                                    }
                                }
                            }
                        }
                        catch(Exception ex)
                        {

                            // On failure none of these rows is recorded.
                            if (hataMsjVer)
                                MessageBox.Show("Ödeme Belgesi Oluşturulamadı \n" + ex, "", MessageBoxButtons.OK,
                            MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0x40000);
                            else
                                WriteToFile(DateTime.Now + ">>>Ödeme Belgesi Oluşturulamadı-18" + ex.Message);
                        }

                    }
                    #endregion

                    #region nakitDebitFastSale

                    // FastSale 1 "Nakit" "DEBIT" rows of this name, grouped into one document
                    // tagged "SEFSATIS".
                    var nakitDebitFastSaleKPnList = GetPaymentList(bCon, startDate, endDate, branchItem, dbName, false).
                        Where(x => x.FastSale == 1 && x.PaymentMethod == "Nakit" && x.TableNo == "DEBIT" && x.CustomerName == customer && x.PaymentTime.Date <= endDate.Date).ToList();

                    if (nakitDebitFastSaleKPnList.Count() > 0)
                    {
                        try
                        {
                            // A single wrapper and header for all rows.
                            using (VegaBelgeWrapper ga = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                            {
                                string kpnIdList = "";
                                VegaBelgeBaslik vegaBaslik = new VegaBelgeBaslik();
                                vegaBaslik.CariNo = SaveOrGetCustomer(customer, "", branchItem);
                                vegaBaslik.Izahat = TAHSILAT;
                                vegaBaslik.Tarih = startDate;
                                vegaBaslik.AltNot = "";
                                vegaBaslik.OzelKod1 = branchItem.Branch.SUBEADI;
                                vegaBaslik.OzelKod2 = branchItem.Case.KASAADI;
                                vegaBaslik.OzelKod3 = "";
                                vegaBaslik.OzelKod4 = "";
                                vegaBaslik.OzelKod5 = "SEFIM";
                                // The tag differs from the FastSale 0 cash pass above, which uses
                                // "PAKETSERVIS".
                                vegaBaslik.OzelKod6 = "SEFSATIS";
                                ga.BelgeEkle(vegaBaslik);

                                calisti = false;

                                foreach (var nakitKpn in nakitDebitFastSaleKPnList)
                                {
                                    // Every row's Id is kept, since every row adds a line.
                                    kpnIdList = kpnIdList + nakitKpn.Id + ",";

                                    VegaBelgeHareket vegaHareket = new VegaBelgeHareket();
                                    vegaHareket.Aciklama = nakitKpn.PaymentDetail ?? "YOK";
                                    vegaHareket.Kur = 1;
                                    vegaHareket.ParaBirimi = "TL";
                                    vegaHareket.Vade = 0;
                                    if (startDate.TimeOfDay > nakitKpn.PaymentTime.TimeOfDay)
                                        vegaHareket.Tarih = startDate;
                                    else
                                        vegaHareket.Tarih = nakitKpn.PaymentTime;
                                    // Nakit Izahat with CashPayment, as in the FastSale 0 cash
                                    // pass.
                                    vegaHareket.Izahat = Nakit;
                                    vegaHareket.Fiyat = nakitKpn.CashPayment;

                                    ga.SatirEkle(vegaHareket);

                                    calisti = true;

                                    // A positive Discount adds its own line, regardless of
                                    // isOkcClosed.
                                    if (nakitKpn.Discount > 0)
                                    {
                                        VegaBelgeHareket vegaHareket1 = new VegaBelgeHareket();
                                        vegaHareket1.Aciklama = "Tahsilattan İskonto";
                                        vegaHareket1.Kur = 1;
                                        vegaHareket1.ParaBirimi = "TL";
                                        vegaHareket1.Vade = 0;
                                        if (startDate.TimeOfDay > nakitKpn.PaymentTime.TimeOfDay)
                                            vegaHareket1.Tarih = startDate;
                                        else
                                            vegaHareket1.Tarih = nakitKpn.PaymentTime;
                                        vegaHareket1.Fiyat = nakitKpn.Discount;
                                        vegaHareket1.Izahat = YemekKarti;
                                        ga.SatirEkle(vegaHareket1);
                                    }

                                }

                                // Trimming the comma gives a clean list for Split.
                                kpnIdList = kpnIdList.TrimEnd(new char[] { ',' });

                                if (calisti == true)
                                {
                                    // One document id for all rows of this pass.
                                    var belgeId = ga.BelgeKaydet();

                                    string[] substrings = kpnIdList.Split(',');
                                    foreach (var substring in substrings)
                                    {
                                        int c = InsertIntegrationData(dbName, modul, pk_key, substring, belgeId, TAHSILAT, vegaBaslik.Tarih, vegaBaslik.Tarih, 0);

                                        if (c > 0)
                                        {
                                            result.Add(String.Format("Ödemeler İşlendi"));
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {

                            // An exception loses the whole grouped document.
                            if (hataMsjVer)
                                MessageBox.Show("Ödeme Belgesi Oluşturulamadı \n" + ex, "", MessageBoxButtons.OK,
                            MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0x40000);
                            else
                                WriteToFile(DateTime.Now + ">>>Ödeme Belgesi Oluşturulamadı-17" + ex.Message);
                        }

                    }
                    #endregion

                    #region kartFastSale

                    // FastSale 1 "Kredi Kartı" "DEBIT" rows of this name, grouped into one
                    // document.
                    var kartFastSaleKPnList = GetPaymentList(bCon, startDate, endDate, branchItem, dbName ,false ).
                          Where(x => x.FastSale == 1 && x.PaymentMethod == "Kredi Kartı" && x.TableNo == "DEBIT" && x.CustomerName == customer && x.PaymentTime.Date <= endDate.Date).ToList();

                    if (kartFastSaleKPnList.Count() > 0)
                    {
                        try
                        {
                            // One wrapper covers every row of this pass.
                            using (VegaBelgeWrapper ga = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                            {
                                string kpnIdList = "";
                                VegaBelgeBaslik vegaBaslik = new VegaBelgeBaslik();
                                vegaBaslik.CariNo = SaveOrGetCustomer(customer, "", branchItem);
                                vegaBaslik.Izahat = TAHSILAT;
                                vegaBaslik.Tarih = startDate;
                                vegaBaslik.AltNot = "";
                                vegaBaslik.OzelKod1 = branchItem.Branch.SUBEADI;
                                vegaBaslik.OzelKod2 = branchItem.Case.KASAADI;
                                vegaBaslik.OzelKod3 = "";
                                vegaBaslik.OzelKod4 = "";
                                vegaBaslik.OzelKod5 = "SEFIM";
                                // "SEFSATIS" like the other FastSale 1 debit passes.
                                vegaBaslik.OzelKod6 = "SEFSATIS";
                                ga.BelgeEkle(vegaBaslik);

                                calisti = false;

                                foreach (var kartKpn in kartFastSaleKPnList)
                                {
                                    // The Id is recorded for every row, since each row adds a
                                    // line.
                                    kpnIdList = kpnIdList + kartKpn.Id + ",";
                                    int bankAccount = 0;
                                    // A usable detail is looked up with the row Id, and anything
                                    // else falls back to branchItem.Bank.IND.
                                    if (!String.IsNullOrEmpty(kartKpn.PaymentDetail) && kartKpn.PaymentDetail != "YOK")
                                    {
                                        bankAccount =  GetBankOrCustomerAcoount(bCon, kartKpn.PaymentDetail, kartKpn.Id);
                                        if (bankAccount <= 0)
                                        {
                                            bankAccount = branchItem.Bank.IND;
                                        }
                                    }
                                    else
                                    {
                                        bankAccount = branchItem.Bank.IND;
                                    }

                                    VegaBelgeHareket vegaHareket = new VegaBelgeHareket();
                                    vegaHareket.Aciklama = kartKpn.PaymentDetail ?? "YOK";
                                    vegaHareket.Kur = 1;
                                    vegaHareket.ParaBirimi = "TL";
                                    vegaHareket.Vade = 0;
                                    if (startDate.TimeOfDay > kartKpn.PaymentTime.TimeOfDay)
                                        vegaHareket.Tarih = startDate;
                                    else
                                        vegaHareket.Tarih = kartKpn.PaymentTime;
                                    // Each line is Visa with its own BankaId, so rows of different
                                    // banks can share this document.
                                    vegaHareket.Izahat = Visa;
                                    vegaHareket.BankaId = bankAccount;
                                    vegaHareket.Fiyat = kartKpn.CreditPayment;

                                    ga.SatirEkle(vegaHareket);

                                    calisti = true;

                                    // A positive Discount adds a discount line after the card
                                    // line.
                                    if (kartKpn.Discount > 0)
                                    {
                                        VegaBelgeHareket vegaHareket1 = new VegaBelgeHareket();
                                        vegaHareket1.Aciklama = "Tahsilattan İskonto";
                                        vegaHareket1.Kur = 1;
                                        vegaHareket1.ParaBirimi = "TL";
                                        vegaHareket1.Vade = 0;
                                        if (startDate.TimeOfDay > kartKpn.PaymentTime.TimeOfDay)
                                            vegaHareket1.Tarih = startDate;
                                        else
                                            vegaHareket1.Tarih = kartKpn.PaymentTime;
                                        vegaHareket1.Fiyat = kartKpn.Discount;
                                        vegaHareket1.Izahat = YemekKarti;
                                        ga.SatirEkle(vegaHareket1);
                                    }

                                }

                                // The comma is trimmed before the split.
                                kpnIdList = kpnIdList.TrimEnd(new char[] { ',' });

                                if (calisti == true)
                                {
                                    var belgeId = ga.BelgeKaydet();

                                    // One record per row Id, all linked to this document.
                                    string[] substrings = kpnIdList.Split(',');
                                    foreach (var substring in substrings)
                                    {
                                        int c = InsertIntegrationData(dbName , modul, pk_key, substring, belgeId, TAHSILAT, vegaBaslik.Tarih, vegaBaslik.Tarih, 0);

                                        if (c > 0)
                                        {
                                            result.Add(String.Format("Ödemeler İşlendi"));
                                        }
                                    }
                                }
                            }
                        }
                        catch(Exception ex)
                        {

                            // An exception ends this pass for the current name.
                            if (hataMsjVer)
                                MessageBox.Show("Ödeme Belgesi Oluşturulamadı \n" + ex, "", MessageBoxButtons.OK,
                            MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0x40000);
                            else
                                WriteToFile(DateTime.Now + ">>>Ödeme Belgesi Oluşturulamadı-16" + ex.Message);
                        }

                    }
                    #endregion

                    #region yemekFastSale

                    // FastSale 1 "DEBIT" rows of this name paid by either meal method, grouped
                    // into one document.
                    var yemekFastSaleKPnList = GetPaymentList(bCon, startDate, endDate, branchItem, dbName ,false ).
                                                   Where(x => x.FastSale == 1 && (x.PaymentMethod == "Yemek Kartı" || x.PaymentMethod == "Yemek Çeki")
                                                    && x.TableNo == "DEBIT" && x.CustomerName == customer && x.PaymentTime.Date <= endDate.Date).ToList();

                    if (yemekFastSaleKPnList.Count() > 0)
                    {
                        try
                        {
                            // One wrapper and one header for the pass.
                            using (VegaBelgeWrapper ga = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                            {
                                var kpnIdList = "";
                                VegaBelgeBaslik vegaBaslik = new VegaBelgeBaslik();
                                vegaBaslik.CariNo = SaveOrGetCustomer(customer, "", branchItem);
                                vegaBaslik.Izahat = TAHSILAT;
                                vegaBaslik.Tarih = startDate;
                                vegaBaslik.AltNot = "";
                                vegaBaslik.OzelKod1 = branchItem.Branch.SUBEADI;
                                vegaBaslik.OzelKod2 = branchItem.Case.KASAADI;
                                vegaBaslik.OzelKod3 = "";
                                vegaBaslik.OzelKod4 = "";
                                vegaBaslik.OzelKod5 = "SEFIM";
                                vegaBaslik.OzelKod6 = "SEFSATIS";
                                ga.BelgeEkle(vegaBaslik);

                                calisti = false;

                                // Every row contributes its Id and a line.
                                foreach (var yemekKpn in yemekFastSaleKPnList)
                                {
                                    kpnIdList = kpnIdList + yemekKpn.Id + ",";

                                    VegaBelgeHareket vegaHareket = new VegaBelgeHareket();
                                    vegaHareket.Aciklama = yemekKpn.PaymentDetail ?? "YOK";
                                    vegaHareket.Kur = 1;
                                    vegaHareket.ParaBirimi = "TL";
                                    vegaHareket.Vade = 0;
                                    if (startDate.TimeOfDay > yemekKpn.PaymentTime.TimeOfDay)
                                        vegaHareket.Tarih = startDate;
                                    else
                                        vegaHareket.Tarih = yemekKpn.PaymentTime;
                                    // Booked as YemekKarti with TicketPayment.
                                    vegaHareket.Izahat = YemekKarti;
                                    vegaHareket.Fiyat = yemekKpn.TicketPayment;

                                    ga.SatirEkle(vegaHareket);

                                    calisti = true;

                                    // A positive Discount adds a separate discount line.
                                    if (yemekKpn.Discount > 0)
                                    {
                                        VegaBelgeHareket vegaHareket1 = new VegaBelgeHareket();
                                        vegaHareket1.Aciklama = "Tahsilattan İskonto";
                                        vegaHareket1.Kur = 1;
                                        vegaHareket1.ParaBirimi = "TL";
                                        vegaHareket1.Vade = 0;
                                        if (startDate.TimeOfDay > yemekKpn.PaymentTime.TimeOfDay)
                                            vegaHareket1.Tarih = startDate;
                                        else
                                            vegaHareket1.Tarih = yemekKpn.PaymentTime;
                                        vegaHareket1.Fiyat = yemekKpn.Discount;
                                        vegaHareket1.Izahat = YemekKarti;
                                        ga.SatirEkle(vegaHareket1);
                                    }

                                }
                                // The comma is trimmed so Split gives one Id per row.
                                kpnIdList = kpnIdList.TrimEnd(new char[] { ',' });

                                if (calisti == true)
                                {
                                    var belgeId = ga.BelgeKaydet();

                                    // The split Ids map back to the rows in the order they were
                                    // added.
                                    string[] substrings = kpnIdList.Split(',');
                                    foreach (var substring in substrings)
                                    {
                                        int c = InsertIntegrationData(dbName , modul, pk_key, substring, belgeId, TAHSILAT, vegaBaslik.Tarih, vegaBaslik.Tarih, 0);

                                        if (c > 0)
                                        {
                                            result.Add(String.Format("Ödemeler İşlendi"));
                                        }
                                    }
                                }
                            }
                        }
                        catch(Exception ex)
                        {

                            // A failure loses this grouped document for the name.
                            if (hataMsjVer)
                                MessageBox.Show("Ödeme Belgesi Oluşturulamadı \n" + ex, "", MessageBoxButtons.OK,
                            MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0x40000);
                            else
                                WriteToFile(DateTime.Now + ">>>Ödeme Belgesi Oluşturulamadı-15" + ex.Message);
                        }

                    }

                    #endregion

                    #region onlineFastSale

                    // This list keeps DEBIT Online rows, like the DEBIT filters of the other
                    // lists in this loop. It is re-read for each debit customer and filtered to
                    // that name.
                    var onlineFastSaleKPnList = GetPaymentList(bCon, startDate, endDate, branchItem, dbName ,false ).
                        Where(x => x.FastSale == 1 && x.PaymentMethod == "Online" && x.TableNo == "DEBIT" && x.CustomerName == customer && x.PaymentTime.Date <= endDate.Date).ToList();

                    // Every row in this list becomes a YemekKarti line worth its OnlinePayment,
                    // the same Izahat online rows get in the other sections.
                    if (onlineFastSaleKPnList.Count() > 0)
                    {
                        try
                        {
                            using (VegaBelgeWrapper ga = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                            {
                                // Ids collected for the records written after the save.
                                var kpnIdList = "";
                                VegaBelgeBaslik vegaBaslik = new VegaBelgeBaslik();
                                vegaBaslik.CariNo = SaveOrGetCustomer(customer, "", branchItem);
                                vegaBaslik.Izahat = TAHSILAT;
                                vegaBaslik.Tarih = startDate;
                                vegaBaslik.AltNot = "";
                                vegaBaslik.OzelKod1 = branchItem.Branch.SUBEADI;
                                vegaBaslik.OzelKod2 = branchItem.Case.KASAADI;
                                vegaBaslik.OzelKod3 = "";
                                vegaBaslik.OzelKod4 = "";
                                vegaBaslik.OzelKod5 = "SEFIM";
                                vegaBaslik.OzelKod6 = "SEFSATIS";
                                ga.BelgeEkle(vegaBaslik);

                                calisti = false;

                                // Each row adds its Id, a line and possibly a discount line.
                                foreach (var yemekKpn in onlineFastSaleKPnList)
                                {
                                    kpnIdList = kpnIdList + yemekKpn.Id + ",";

                                    VegaBelgeHareket vegaHareket = new VegaBelgeHareket();
                                    vegaHareket.Aciklama = yemekKpn.PaymentDetail ?? "YOK";
                                    vegaHareket.Kur = 1;
                                    vegaHareket.ParaBirimi = "TL";
                                    vegaHareket.Vade = 0;
                                    if (startDate.TimeOfDay > yemekKpn.PaymentTime.TimeOfDay)
                                        vegaHareket.Tarih = startDate;
                                    else
                                        vegaHareket.Tarih = yemekKpn.PaymentTime;
                                    vegaHareket.Izahat = YemekKarti;
                                    // The amount is OnlinePayment, not TicketPayment.
                                    vegaHareket.Fiyat = yemekKpn.OnlinePayment;
                                    ga.SatirEkle(vegaHareket);

                                    calisti = true;

                                    // A positive Discount adds its own line, with no isOkcClosed
                                    // test.
                                    if (yemekKpn.Discount > 0)
                                    {
                                        VegaBelgeHareket vegaHareket1 = new VegaBelgeHareket();
                                        vegaHareket1.Aciklama = "Tahsilattan İskonto";
                                        vegaHareket1.Kur = 1;
                                        vegaHareket1.ParaBirimi = "TL";
                                        vegaHareket1.Vade = 0;
                                        if (startDate.TimeOfDay > yemekKpn.PaymentTime.TimeOfDay)
                                            vegaHareket1.Tarih = startDate;
                                        else
                                            vegaHareket1.Tarih = yemekKpn.PaymentTime;
                                        vegaHareket1.Fiyat = yemekKpn.Discount;
                                        vegaHareket1.Izahat = YemekKarti;
                                        ga.SatirEkle(vegaHareket1);
                                    }

                                }
                                // The trailing comma is trimmed before splitting.
                                kpnIdList = kpnIdList.TrimEnd(new char[] { ',' });

                                if (calisti == true)
                                {
                                    var belgeId = ga.BelgeKaydet();

                                    string[] substrings = kpnIdList.Split(',');
                                    foreach (var substring in substrings)
                                    {

                                        // Each row Id is recorded against the one saved document.
                                        int c = InsertIntegrationData(dbName , modul, pk_key, substring, belgeId, TAHSILAT, vegaBaslik.Tarih, vegaBaslik.Tarih, 0);
                                        if (c > 0)
                                        {
                                            result.Add(String.Format("Ödemeler İşlendi"));
                                        }
                                    }
                                }
                            }
                        }
                        catch(Exception ex)
                        {

                            // An exception here drops only this name's online document.
                            if (hataMsjVer)
                                MessageBox.Show("Ödeme Belgesi Oluşturulamadı \n" + ex, "", MessageBoxButtons.OK,
                            MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0x40000);
                            else
                                WriteToFile(DateTime.Now + ">>>Ödeme Belgesi Oluşturulamadı-14" + ex.Message);

                        }

                    }
                    #endregion
                }

                #region nakitCariFastSale

                // From here on, rows of FastSale 1 with no customer name and a non-"DEBIT" table
                // are grouped by method into documents for branchItem.SefCustomer, each dated
                // startDate. This first one holds the "Nakit" rows.
                var cariNakitFastSaleKpn = GetPaymentList(bCon, startDate, endDate, branchItem, dbName , false )
                    .Where(x => x.FastSale == 1 && x.PaymentMethod == "Nakit" && x.TableNo != "DEBIT" && String.IsNullOrEmpty(x.CustomerName)
                     && x.PaymentTime.Date <= endDate.Date).ToList();
                // An empty list creates no document.
                if (cariNakitFastSaleKpn.Count() > 0)
                {
                    try
                    {

                        // One wrapper and header for all cash rows without a customer name.
                        using (VegaBelgeWrapper ga = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                        {
                            var kpnIdList = "";
                            VegaBelgeBaslik vegaBaslik = new VegaBelgeBaslik();
                            // No customer lookup is needed here, since the filter keeps only rows
                            // without a name.
                            vegaBaslik.CariNo = branchItem.SefCustomer.IND;
                            vegaBaslik.Izahat = TAHSILAT;
                            // startDate is the header date for the whole group.
                            vegaBaslik.Tarih = startDate;
                            vegaBaslik.AltNot = "";
                            vegaBaslik.OzelKod1 = branchItem.Branch.SUBEADI;
                            vegaBaslik.OzelKod2 = branchItem.Case.KASAADI;
                            vegaBaslik.OzelKod3 = "";
                            vegaBaslik.OzelKod4 = "";
                            vegaBaslik.OzelKod5 = "SEFIM";
                            vegaBaslik.OzelKod6 = "SEFSATIS";
                            ga.BelgeEkle(vegaBaslik);

                            calisti = false;

                            // Each row adds its Id and exactly one line.
                            foreach (var nakitKpn in cariNakitFastSaleKpn)
                            {
                                kpnIdList = kpnIdList + nakitKpn.Id + ",";

                                VegaBelgeHareket vegaHareket = new VegaBelgeHareket();
                                vegaHareket.Aciklama = nakitKpn.PaymentDetail ?? "YOK";
                                vegaHareket.Kur = 1;
                                vegaHareket.ParaBirimi = "TL";
                                vegaHareket.Vade = 0;
                                if (startDate.TimeOfDay > nakitKpn.PaymentTime.TimeOfDay)
                                    vegaHareket.Tarih = startDate;
                                else
                                    vegaHareket.Tarih = nakitKpn.PaymentTime;
                                // No discount lines are written in this cash pass; "İndirim" rows
                                // of the same kind are posted by their own pass below.
                                vegaHareket.Fiyat = nakitKpn.CashPayment;
                                vegaHareket.Izahat = Nakit;

                                // Every row adds a line, so calisti is true after the loop.
                                ga.SatirEkle(vegaHareket);

                                calisti = true;


                            }
                            // Trimming the comma keeps Split from producing an empty last Id.
                            kpnIdList = kpnIdList.TrimEnd(new char[] { ',' });

                            if (calisti == true)
                            {
                                // One save for all cash rows without a name.
                                var belgeId = ga.BelgeKaydet();

                                string[] substrings = kpnIdList.Split(',');
                                foreach (var substring in substrings)
                                {
                                    // One record per Id, all pointing at this document.
                                    int c = InsertIntegrationData(dbName , modul, pk_key, substring, belgeId, TAHSILAT, vegaBaslik.Tarih, vegaBaslik.Tarih, 0);

                                    if (c > 0)
                                    {
                                        result.Add(String.Format("Ödemeler İşlendi"));
                                    }
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {

                        // On failure no record is written for these rows.
                        if (hataMsjVer)
                            MessageBox.Show("Ödeme Belgesi Oluşturulamadı \n" + ex, "", MessageBoxButtons.OK,
                        MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0x40000);
                        else
                            WriteToFile(DateTime.Now + ">>>Ödeme Belgesi Oluşturulamadı-13" + ex.Message);
                    }
                }

                #endregion

                #region kartFastSale

                // Rows match either "Kredi Kartı" or "Kredi Karti", so both spellings go into this
                // one document.
                var cariKartFastSaleKPn = GetPaymentList(bCon, startDate, endDate, branchItem, dbName , false )
                    .Where(x => x.FastSale == 1 && (x.PaymentMethod == "Kredi Kartı" || x.PaymentMethod == "Kredi Karti")
                      && x.TableNo != "DEBIT" && String.IsNullOrEmpty(x.CustomerName) && x.PaymentTime.Date <= endDate.Date).ToList();

                if (cariKartFastSaleKPn.Count() > 0)
                {
                    try
                    {
                        // One wrapper and header for the card rows.
                        using (VegaBelgeWrapper ga = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                        {
                            var kpnIdList = "";
                            VegaBelgeBaslik vegaBaslik = new VegaBelgeBaslik();
                            // Booked to branchItem.SefCustomer.
                            vegaBaslik.CariNo = branchItem.SefCustomer.IND;
                            vegaBaslik.Izahat = TAHSILAT;
                            vegaBaslik.Tarih = startDate;
                            vegaBaslik.AltNot = "";
                            vegaBaslik.OzelKod1 = branchItem.Branch.SUBEADI;
                            vegaBaslik.OzelKod2 = branchItem.Case.KASAADI;
                            vegaBaslik.OzelKod3 = "";
                            vegaBaslik.OzelKod4 = "";
                            vegaBaslik.OzelKod5 = "SEFIM";
                            vegaBaslik.OzelKod6 = "SEFSATIS";
                            ga.BelgeEkle(vegaBaslik);

                            calisti = false;

                            foreach (var kartKpn in cariKartFastSaleKPn)
                            {
                                // Each row adds its Id and a line.
                                kpnIdList = kpnIdList + kartKpn.Id + ",";
                                int bankAccount = 0;
                                // A usable detail is looked up with the row Id; a missing detail,
                                // "YOK", or a result of 0 or below gives branchItem.Bank.IND.
                                if (!String.IsNullOrEmpty(kartKpn.PaymentDetail) && kartKpn.PaymentDetail != "YOK")
                                {
                                    bankAccount = GetBankOrCustomerAcoount(bCon, kartKpn.PaymentDetail, kartKpn.Id);
                                    if (bankAccount <= 0)
                                    {
                                        bankAccount = branchItem.Bank.IND;
                                    }
                                }
                                else
                                {
                                    bankAccount = branchItem.Bank.IND;
                                }

                             
                                VegaBelgeHareket vegaHareket = new VegaBelgeHareket();
                                vegaHareket.Aciklama = kartKpn.PaymentDetail ?? "YOK";
                                vegaHareket.Kur = 1;
                                vegaHareket.ParaBirimi = "TL";
                                vegaHareket.Vade = 0;
                                if (startDate.TimeOfDay > kartKpn.PaymentTime.TimeOfDay)
                                    vegaHareket.Tarih = startDate;
                                else
                                    vegaHareket.Tarih = kartKpn.PaymentTime;
                                // Visa with the row's BankaId.
                                vegaHareket.Izahat = Visa;
                                vegaHareket.BankaId = bankAccount;
                                // Amount is CreditPayment; no discount line is written in this
                                // pass.
                                vegaHareket.Fiyat = kartKpn.CreditPayment;

                                ga.SatirEkle(vegaHareket);

                                calisti = true;
                            }

                            // The comma is trimmed before splitting.
                            kpnIdList = kpnIdList.TrimEnd(new char[] { ',' });

                            if (calisti == true)
                            {
                                // One document id for all these card rows.
                                var belgeId = ga.BelgeKaydet();

                                string[] substrings = kpnIdList.Split(',');
                                foreach (var substring in substrings)
                                {
                                    int c = InsertIntegrationData(dbName , modul, pk_key, substring, belgeId, TAHSILAT, vegaBaslik.Tarih, vegaBaslik.Tarih, 0);

                                    if (c > 0)
                                    {
                                        result.Add(String.Format("Ödemeler İşlendi"));
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {

                        // Same reporting as the other catches, with its own number.
                        if (hataMsjVer)
                            MessageBox.Show("Ödeme Belgesi Oluşturulamadı \n" + ex, "", MessageBoxButtons.OK,
                        MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0x40000);
                        else
                            WriteToFile(DateTime.Now + ">>>Ödeme Belgesi Oluşturulamadı-12" + ex);

                    }

                }

                #endregion

                #region yemekFastSale

                // Meal card and meal voucher rows without a customer name from FastSale 1
                // non-"DEBIT" tables, grouped into one document.
                var cariYemekFastSaleKPn = GetPaymentList(bCon, startDate, endDate, branchItem, dbName , false )
                    .Where(x => (x.FastSale == 1 && (x.PaymentMethod == "Yemek Kartı" || x.PaymentMethod == "Yemek Çeki")) &&
                                x.TableNo != "DEBIT" && String.IsNullOrEmpty(x.CustomerName)
                      && x.PaymentTime.Date <= endDate.Date).ToList();

                if (cariYemekFastSaleKPn.Count() > 0)
                {
                    try
                    {
                        // One wrapper for this pass.
                        using (VegaBelgeWrapper ga = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                        {
                            var kpnIdList = "";
                            VegaBelgeBaslik vegaBaslik = new VegaBelgeBaslik();
                            vegaBaslik.CariNo = branchItem.SefCustomer.IND;
                            vegaBaslik.Izahat = TAHSILAT;
                            vegaBaslik.Tarih = startDate;
                            vegaBaslik.AltNot = "";
                            vegaBaslik.OzelKod1 = branchItem.Branch.SUBEADI;
                            vegaBaslik.OzelKod2 = branchItem.Case.KASAADI;
                            vegaBaslik.OzelKod3 = "";
                            vegaBaslik.OzelKod4 = "";
                            vegaBaslik.OzelKod5 = "SEFIM";
                            vegaBaslik.OzelKod6 = "SEFSATIS";
                            ga.BelgeEkle(vegaBaslik);

                            calisti = false;

                            // Each row adds its Id and a YemekKarti line.
                            foreach (var yemekKpn in cariYemekFastSaleKPn)
                            {
                                kpnIdList = kpnIdList + yemekKpn.Id + ",";

                                VegaBelgeHareket vegaHareket = new VegaBelgeHareket();
                                vegaHareket.Aciklama = yemekKpn.PaymentDetail ?? "YOK";
                                vegaHareket.Kur = 1;
                                vegaHareket.ParaBirimi = "TL";
                                vegaHareket.Vade = 0;
                                if (startDate.TimeOfDay > yemekKpn.PaymentTime.TimeOfDay)
                                    vegaHareket.Tarih = startDate;
                                else
                                    vegaHareket.Tarih = yemekKpn.PaymentTime;
                                // TicketPayment is the amount, and no discount line follows.
                                vegaHareket.Izahat = YemekKarti;
                                vegaHareket.Fiyat = yemekKpn.TicketPayment;

                                ga.SatirEkle(vegaHareket);

                                calisti = true;
                            }

                            // Trimmed list of Ids for the split below.
                            kpnIdList = kpnIdList.TrimEnd(new char[] { ',' });

                            if (calisti == true)
                            {
                                var belgeId = ga.BelgeKaydet();

                                string[] substrings = kpnIdList.Split(',');
                                foreach (var substring in substrings)
                                {
                                    // Each Id gets a record pointing to this document.
                                    int c = InsertIntegrationData(dbName , modul, pk_key, substring, belgeId, TAHSILAT, vegaBaslik.Tarih, vegaBaslik.Tarih, 0);

                                    if (c > 0)
                                    {
                                        result.Add(String.Format("Ödemeler İşlendi"));
                                    }
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {

                        // On failure these meal rows stay unrecorded.
                        if (hataMsjVer)
                            MessageBox.Show("Ödeme Belgesi Oluşturulamadı \n" + ex, "", MessageBoxButtons.OK,
                        MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0x40000);
                        else
                            WriteToFile(DateTime.Now + ">>>Ödeme Belgesi Oluşturulamadı-11" + ex.Message);

                    }
                }

                #endregion

                #region cariOnlineFastSale

                // "Online" rows without a customer name from FastSale 1 non-"DEBIT" tables,
                // grouped into one SefCustomer document.
                var cariOnlineFastSaleKPn = GetPaymentList(bCon, startDate, endDate, branchItem, dbName , false )
                    .Where(x => x.FastSale == 1 && x.PaymentMethod == "Online" && x.TableNo != "DEBIT" &&
                               String.IsNullOrEmpty(x.CustomerName) && x.PaymentTime.Date <= endDate.Date).ToList();

                if (cariOnlineFastSaleKPn.Count() > 0)
                {
                    try
                    {
                        // One wrapper and header for all of them.
                        using (VegaBelgeWrapper ga = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                        {
                            var kpnIdList = "";
                            VegaBelgeBaslik vegaBaslik = new VegaBelgeBaslik();
                            vegaBaslik.CariNo = branchItem.SefCustomer.IND;
                            vegaBaslik.Izahat = TAHSILAT;
                            vegaBaslik.Tarih = startDate;
                            vegaBaslik.AltNot = "";
                            vegaBaslik.OzelKod1 = branchItem.Branch.SUBEADI;
                            vegaBaslik.OzelKod2 = branchItem.Case.KASAADI;
                            vegaBaslik.OzelKod3 = "";
                            vegaBaslik.OzelKod4 = "";
                            vegaBaslik.OzelKod5 = "SEFIM";
                            vegaBaslik.OzelKod6 = "SEFSATIS";
                            ga.BelgeEkle(vegaBaslik);

                            calisti = false;

                            // Each row adds its Id and one line.
                            foreach (var yemekKpn in cariOnlineFastSaleKPn)
                            {
                                kpnIdList = kpnIdList + yemekKpn.Id + ",";

                                VegaBelgeHareket vegaHareket = new VegaBelgeHareket();
                                vegaHareket.Aciklama = yemekKpn.PaymentDetail ?? "YOK";
                                vegaHareket.Kur = 1;
                                vegaHareket.ParaBirimi = "TL";
                                vegaHareket.Vade = 0;
                                if (startDate.TimeOfDay > yemekKpn.PaymentTime.TimeOfDay)
                                    vegaHareket.Tarih = startDate;
                                else
                                    vegaHareket.Tarih = yemekKpn.PaymentTime;
                                // Booked as YemekKarti with OnlinePayment as the amount.
                                vegaHareket.Izahat = YemekKarti;
                                vegaHareket.Fiyat = yemekKpn.OnlinePayment;

                                ga.SatirEkle(vegaHareket);

                                calisti = true;
                            }

                            // The trailing comma is dropped before the split.
                            kpnIdList = kpnIdList.TrimEnd(new char[] { ',' });

                            if (calisti == true)
                            {
                                var belgeId = ga.BelgeKaydet();

                                string[] substrings = kpnIdList.Split(',');
                                foreach (var substring in substrings)
                                {
                                    // One record per Id, sharing the saved document id.
                                    int c = InsertIntegrationData(dbName , modul, pk_key, substring, belgeId, TAHSILAT, vegaBaslik.Tarih, vegaBaslik.Tarih, 0);

                                    if (c > 0)
                                    {
                                        result.Add(String.Format("Ödemeler İşlendi"));
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {

                        // An exception drops this online document.
                        if (hataMsjVer)
                            MessageBox.Show("Ödeme Belgesi Oluşturulamadı \n" + ex, "", MessageBoxButtons.OK,
                        MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0x40000);
                        else
                            WriteToFile(DateTime.Now + ">>>Ödeme Belgesi Oluşturulamadı-10" + ex.Message);

                    }
                }
                #endregion

                #region yemekFastSale iskonto

                // "İndirim" rows without a customer name from FastSale 1 non-"DEBIT" tables get
                // their own document. Each row becomes one YemekKarti line worth its Discount, and
                // isOkcClosed is not tested in this pass.
                var cariIskontoFastSaleKPn = GetPaymentList(bCon, startDate, endDate, branchItem, dbName , false )
                    .Where(x => x.FastSale == 1 && x.PaymentMethod == "İndirim" &&
                                x.TableNo != "DEBIT" && String.IsNullOrEmpty(x.CustomerName)
                      && x.PaymentTime.Date <= endDate.Date).ToList();

                if (cariIskontoFastSaleKPn.Count() > 0)
                {
                    try
                    {
                        // One wrapper for all these discount rows.
                        using (VegaBelgeWrapper ga = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                        {
                            var kpnIdList = "";
                            VegaBelgeBaslik vegaBaslik = new VegaBelgeBaslik();
                            vegaBaslik.CariNo = branchItem.SefCustomer.IND;
                            vegaBaslik.Izahat = TAHSILAT;
                            vegaBaslik.Tarih = startDate;
                            vegaBaslik.AltNot = "";
                            vegaBaslik.OzelKod1 = branchItem.Branch.SUBEADI;
                            vegaBaslik.OzelKod2 = branchItem.Case.KASAADI;
                            vegaBaslik.OzelKod3 = "";
                            vegaBaslik.OzelKod4 = "";
                            vegaBaslik.OzelKod5 = "SEFIM";
                            vegaBaslik.OzelKod6 = "SEFSATIS";
                            ga.BelgeEkle(vegaBaslik);

                            calisti = false;

                            // Each row adds its Id and one line.
                            foreach (var yemekKpn in cariIskontoFastSaleKPn)
                            {
                                kpnIdList = kpnIdList + yemekKpn.Id + ",";

                                VegaBelgeHareket vegaHareket = new VegaBelgeHareket();
                                vegaHareket.Aciklama = yemekKpn.PaymentDetail ?? "YOK";
                                vegaHareket.Kur = 1;
                                vegaHareket.ParaBirimi = "TL";
                                vegaHareket.Vade = 0;
                                if (startDate.TimeOfDay > yemekKpn.PaymentTime.TimeOfDay)
                                    vegaHareket.Tarih = startDate;
                                else
                                    vegaHareket.Tarih = yemekKpn.PaymentTime;
                                // The amount is the row's Discount.
                                vegaHareket.Fiyat = yemekKpn.Discount;
                                vegaHareket.Izahat = YemekKarti;
                                // The description set from PaymentDetail a few lines up is
                                // replaced with "İndirim".
                                vegaHareket.Aciklama = "İndirim";
                                ga.SatirEkle(vegaHareket);

                                calisti = true;
                            }

                            // The comma is trimmed so Split gives one Id per row.
                            kpnIdList = kpnIdList.TrimEnd(new char[] { ',' });

                            if (calisti == true)
                            {
                                // One save for all these discount rows.
                                var belgeId = ga.BelgeKaydet();

                                string[] substrings = kpnIdList.Split(',');
                                foreach (var substring in substrings)
                                {
                                    int c = InsertIntegrationData(dbName , modul, pk_key, substring, belgeId, TAHSILAT, vegaBaslik.Tarih, vegaBaslik.Tarih, 0);

                                    if (c > 0)
                                    {
                                        result.Add(String.Format("Ödemeler İşlendi"));
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {

                        // On failure none of these rows is recorded.
                        if (hataMsjVer)
                        MessageBox.Show("Ödeme Belgesi Oluşturulamadı \n" + ex, "", MessageBoxButtons.OK,
                        MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0x40000);
                        else
                            WriteToFile(DateTime.Now + ">>>Ödeme Belgesi Oluşturulamadı-9" + ex.Message);

                    }
                }
                #endregion

                #region cariPaketKpn

                // checkPaketCari is read again. When set, FastSale 0 non-"DEBIT" rows are grouped
                // by method into one PaketCustomer document each. Otherwise each row gets its own
                // document and a named customer through SaveOrGetCustomer.
                if (lordetra.Data.DataService.getBoolean(lordetra.Data.DataService.get().getNamedValue("checkPaketCari")))
                {
                    #region nakitPaket

                    // There is no CustomerName test, so named and unnamed rows alike go into the
                    // PaketCustomer document.
                    var cariNakitPkKPn = GetPaymentList(bCon, startDate, endDate, branchItem, dbName, false)
                    .Where(x => x.FastSale == 0 && x.PaymentMethod == "Nakit" && x.TableNo != "DEBIT"
                     && x.PaymentTime.Date <= endDate.Date).ToList();

                    if (cariNakitPkKPn.Count() > 0)
                    {
                        try
                        {
                            // One wrapper for all cash rows in this branch.
                            using (VegaBelgeWrapper ga = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                            {
                                var kpnIdList = "";
                                VegaBelgeBaslik vegaBaslik = new VegaBelgeBaslik();
                                // All rows are booked to PaketCustomer.
                                vegaBaslik.CariNo = branchItem.PaketCustomer.IND;
                                vegaBaslik.Izahat = TAHSILAT;
                                vegaBaslik.Tarih = startDate;
                                vegaBaslik.AltNot = "";
                                vegaBaslik.OzelKod1 = branchItem.Branch.SUBEADI;
                                vegaBaslik.OzelKod2 = branchItem.Case.KASAADI;
                                vegaBaslik.OzelKod3 = "";
                                vegaBaslik.OzelKod4 = "";
                                vegaBaslik.OzelKod5 = "SEFIM";
                                vegaBaslik.OzelKod6 = "PAKETSERVIS";
                                ga.BelgeEkle(vegaBaslik);

                                calisti = false;

                                // Each row adds its Id, a cash line and possibly a discount line.
                                foreach (var nakitKpn in cariNakitPkKPn)
                                {
                                    kpnIdList = kpnIdList + nakitKpn.Id + ",";

                                    VegaBelgeHareket vegaHareket = new VegaBelgeHareket();
                                    vegaHareket.Aciklama = nakitKpn.PaymentDetail ?? "YOK";
                                    vegaHareket.Kur = 1;
                                    vegaHareket.ParaBirimi = "TL";
                                    vegaHareket.Vade = 0;
                                    if (startDate.TimeOfDay > nakitKpn.PaymentTime.TimeOfDay)
                                        vegaHareket.Tarih = startDate;
                                    else
                                        vegaHareket.Tarih = nakitKpn.PaymentTime;
                                    // CashPayment is the amount.
                                    vegaHareket.Fiyat = nakitKpn.CashPayment;
                                    vegaHareket.Izahat = Nakit;

                                    ga.SatirEkle(vegaHareket);

                                    calisti = true;

                                    // A positive Discount adds a separate line, regardless of
                                    // isOkcClosed.
                                    if (nakitKpn.Discount > 0)
                                    {
                                        VegaBelgeHareket vegaHareket1 = new VegaBelgeHareket();
                                        vegaHareket1.Aciklama = "Tahsilattan İskonto";
                                        vegaHareket1.Kur = 1;
                                        vegaHareket1.ParaBirimi = "TL";
                                        vegaHareket1.Vade = 0;
                                        if (startDate.TimeOfDay > nakitKpn.PaymentTime.TimeOfDay)
                                            vegaHareket1.Tarih = startDate;
                                        else
                                            vegaHareket1.Tarih = nakitKpn.PaymentTime;
                                        vegaHareket1.Fiyat = nakitKpn.Discount;
                                        vegaHareket1.Izahat = YemekKarti;
                                        ga.SatirEkle(vegaHareket1);
                                    }

                                }
                                // The trailing comma is trimmed for the split.
                                kpnIdList = kpnIdList.TrimEnd(new char[] { ',' });

                                if (calisti == true)
                                {
                                    // One document id shared by every row's record.
                                    var belgeId = ga.BelgeKaydet();

                                    string[] substrings = kpnIdList.Split(',');
                                    foreach (var substring in substrings)
                                    {
                                        int c = InsertIntegrationData(dbName , modul, pk_key, substring, belgeId, TAHSILAT, vegaBaslik.Tarih, vegaBaslik.Tarih, 0);

                                        if (c > 0)
                                        {
                                            result.Add(String.Format("Ödemeler İşlendi"));
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {

                            // An exception loses this grouped cash document.
                            if (hataMsjVer)
                            MessageBox.Show("Ödeme Belgesi Oluşturulamadı \n" + ex, "", MessageBoxButtons.OK,
                        MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0x40000);
                            else
                                WriteToFile(DateTime.Now + ">>>Ödeme Belgesi Oluşturulamadı-8" + ex.Message);


                        }
                    }
                    #endregion

                    #region kartPaket

                    // FastSale 0 "Kredi Kartı" non-"DEBIT" rows grouped into one PaketCustomer
                    // document.
                    var cariKartPkKPn = GetPaymentList(bCon, startDate, endDate, branchItem, dbName, false)
                   .Where(x => x.FastSale == 0 && x.PaymentMethod == "Kredi Kartı" && x.TableNo != "DEBIT"
                    && x.PaymentTime.Date <= endDate.Date).ToList();

                    if (cariKartPkKPn.Count() > 0)
                    {
                        try
                        {

                            // One wrapper for the pass.
                            using (VegaBelgeWrapper ga = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                            {
                                var kpnIdList = "";
                                VegaBelgeBaslik vegaBaslik = new VegaBelgeBaslik();
                                vegaBaslik.CariNo = branchItem.PaketCustomer.IND;
                                vegaBaslik.Izahat = TAHSILAT;
                                vegaBaslik.Tarih = startDate;
                                vegaBaslik.AltNot = "";
                                vegaBaslik.OzelKod1 = branchItem.Branch.SUBEADI;
                                vegaBaslik.OzelKod2 = branchItem.Case.KASAADI;
                                vegaBaslik.OzelKod3 = "";
                                vegaBaslik.OzelKod4 = "";
                                vegaBaslik.OzelKod5 = "SEFIM";
                                vegaBaslik.OzelKod6 = "PAKETSERVIS";
                                ga.BelgeEkle(vegaBaslik);

                                calisti = false;

                                // Each row adds its Id first, then its line.
                                foreach (var kartKpn in cariKartPkKPn)
                                {
                                    kpnIdList = kpnIdList + kartKpn.Id + ",";
                                    // The bank comes from a lookup by detail and row Id, with
                                    // branchItem.Bank.IND for a missing detail, "YOK", or a result
                                    // of 0 or below.
                                    int bankAccount = 0;
                                    if (!String.IsNullOrEmpty(kartKpn.PaymentDetail) && kartKpn.PaymentDetail != "YOK")
                                    {
                                        bankAccount =  GetBankOrCustomerAcoount(bCon, kartKpn.PaymentDetail, kartKpn.Id);
                                        if (bankAccount <= 0)
                                        {
                                            bankAccount = branchItem.Bank.IND;
                                        }
                                    }
                                    else
                                    {
                                        bankAccount = branchItem.Bank.IND;
                                    }

                                    VegaBelgeHareket vegaHareket = new VegaBelgeHareket();
                                    vegaHareket.Aciklama = kartKpn.PaymentDetail ?? "YOK";
                                    vegaHareket.Kur = 1;
                                    vegaHareket.ParaBirimi = "TL";
                                    vegaHareket.Vade = 0;
                                    if (startDate.TimeOfDay > kartKpn.PaymentTime.TimeOfDay)
                                        vegaHareket.Tarih = startDate;
                                    else
                                        vegaHareket.Tarih = kartKpn.PaymentTime;
                                    // Visa and the row's BankaId, with CreditPayment as the
                                    // amount.
                                    vegaHareket.Izahat = Visa;
                                    vegaHareket.BankaId = bankAccount;
                                    vegaHareket.Fiyat = kartKpn.CreditPayment;

                                    ga.SatirEkle(vegaHareket);

                                    calisti = true;

                                    // A positive Discount adds its own discount line.
                                    if (kartKpn.Discount > 0)
                                    {
                                        VegaBelgeHareket vegaHareket1 = new VegaBelgeHareket();
                                        vegaHareket1.Aciklama = "Tahsilattan İskonto";
                                        vegaHareket1.Kur = 1;
                                        vegaHareket1.ParaBirimi = "TL";
                                        vegaHareket1.Vade = 0;
                                        if (startDate.TimeOfDay > kartKpn.PaymentTime.TimeOfDay)
                                            vegaHareket1.Tarih = startDate;
                                        else
                                            vegaHareket1.Tarih = kartKpn.PaymentTime;
                                        vegaHareket1.Fiyat = kartKpn.Discount;
                                        vegaHareket1.Izahat = YemekKarti;
                                        ga.SatirEkle(vegaHareket1);
                                    }

                                }

                                // The comma is trimmed before the split.
                                kpnIdList = kpnIdList.TrimEnd(new char[] { ',' });

                                if (calisti == true)
                                {
                                    // One save for all card rows in this branch.
                                    var belgeId = ga.BelgeKaydet();

                                    string[] substrings = kpnIdList.Split(',');
                                    foreach (var substring in substrings)
                                    {
                                        int c = InsertIntegrationData(dbName , modul, pk_key, substring, belgeId, TAHSILAT, vegaBaslik.Tarih, vegaBaslik.Tarih, 0);

                                        if (c > 0)
                                        {
                                            result.Add(String.Format("Ödemeler İşlendi"));
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {

                            // On failure these card rows stay unrecorded.
                            if (hataMsjVer)
                            MessageBox.Show("Ödeme Belgesi Oluşturulamadı \n" + ex, "", MessageBoxButtons.OK,
                        MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0x40000);
                            else
                                WriteToFile(DateTime.Now + ">>>Ödeme Belgesi Oluşturulamadı-7" + ex.Message);

                        }

                    }
                    #endregion

                    #region yemekPaket

                    // FastSale 0 non-"DEBIT" rows paid by either meal method, grouped into one
                    // PaketCustomer document.
                    var cariYemekPkKPn = GetPaymentList(bCon, startDate, endDate, branchItem, dbName, false)
                   .Where(x => x.FastSale == 0 && (x.PaymentMethod == "Yemek Kartı" || x.PaymentMethod == "Yemek Çeki")
                    && x.TableNo != "DEBIT" && x.PaymentTime.Date <= endDate.Date).ToList();

                    if (cariYemekPkKPn.Count() > 0)
                    {
                        try
                        {
                            // One wrapper for all meal rows.
                            using (VegaBelgeWrapper ga = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                            {
                                var kpnIdList = "";
                                VegaBelgeBaslik vegaBaslik = new VegaBelgeBaslik();
                                vegaBaslik.CariNo = branchItem.PaketCustomer.IND;
                                vegaBaslik.Izahat = TAHSILAT;
                                vegaBaslik.Tarih = startDate;
                                vegaBaslik.AltNot = "";
                                vegaBaslik.OzelKod1 = branchItem.Branch.SUBEADI;
                                vegaBaslik.OzelKod2 = branchItem.Case.KASAADI;
                                vegaBaslik.OzelKod3 = "";
                                vegaBaslik.OzelKod4 = "";
                                vegaBaslik.OzelKod5 = "SEFIM";
                                vegaBaslik.OzelKod6 = "PAKETSERVIS";
                                ga.BelgeEkle(vegaBaslik);

                                calisti = false;

                                // Each row adds its Id, a line and possibly a discount line.
                                foreach (var yemekKpn in cariYemekPkKPn)
                                {
                                    kpnIdList = kpnIdList + yemekKpn.Id + ",";

                                    VegaBelgeHareket vegaHareket = new VegaBelgeHareket();
                                    vegaHareket.Aciklama = yemekKpn.PaymentDetail ?? "YOK";
                                    vegaHareket.Kur = 1;
                                    vegaHareket.ParaBirimi = "TL";
                                    vegaHareket.Vade = 0;
                                    if (startDate.TimeOfDay > yemekKpn.PaymentTime.TimeOfDay)
                                        vegaHareket.Tarih = startDate;
                                    else
                                        vegaHareket.Tarih = yemekKpn.PaymentTime;
                                    // YemekKarti with TicketPayment.
                                    vegaHareket.Izahat = YemekKarti;
                                    vegaHareket.Fiyat = yemekKpn.TicketPayment;

                                    ga.SatirEkle(vegaHareket);

                                    calisti = true;

                                    // A positive Discount adds a separate line.
                                    if (yemekKpn.Discount > 0)
                                    {
                                        VegaBelgeHareket vegaHareket1 = new VegaBelgeHareket();
                                        vegaHareket1.Aciklama = "Tahsilattan İskonto";
                                        vegaHareket1.Kur = 1;
                                        vegaHareket1.ParaBirimi = "TL";
                                        vegaHareket1.Vade = 0;
                                        if (startDate.TimeOfDay > yemekKpn.PaymentTime.TimeOfDay)
                                            vegaHareket1.Tarih = startDate;
                                        else
                                            vegaHareket1.Tarih = yemekKpn.PaymentTime;
                                        vegaHareket1.Fiyat = yemekKpn.Discount;
                                        vegaHareket1.Izahat = YemekKarti;
                                        ga.SatirEkle(vegaHareket1);
                                    }

                                }
                                // The trailing comma is dropped before splitting.
                                kpnIdList = kpnIdList.TrimEnd(new char[] { ',' });

                                if (calisti == true)
                                    {
                                    // One document id for every meal row.
                                    var belgeId = ga.BelgeKaydet();

                                    string[] substrings = kpnIdList.Split(',');
                                    foreach (var substring in substrings)
                                    {
                                        int c = InsertIntegrationData(dbName , modul, pk_key, substring, belgeId, TAHSILAT, vegaBaslik.Tarih, vegaBaslik.Tarih, 0);

                                        if (c > 0)
                                        {
                                            result.Add(String.Format("Ödemeler İşlendi"));
                                        }
                                    }
                                }

                            }
                        }
                        catch (Exception ex)
                        {

                            // An exception drops this meal document.
                            if (hataMsjVer)
                            MessageBox.Show("Ödeme Belgesi Oluşturulamadı \n" + ex, "", MessageBoxButtons.OK,
                        MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0x40000);
                            else
                                WriteToFile(DateTime.Now + ">>>Ödeme Belgesi Oluşturulamadı-6" + ex.Message);

                        }

                    }
                    #endregion

                    #region onlinePaket

                    // FastSale 0 "Online" non-"DEBIT" rows grouped into one PaketCustomer
                    // document.
                    var cariOnlinePkKPn = GetPaymentList(bCon, startDate, endDate, branchItem, dbName, false)
                   .Where(x => x.FastSale == 0 && x.PaymentMethod == "Online" && x.TableNo != "DEBIT"
                    && x.PaymentTime.Date <= endDate.Date).ToList();

                    if (cariOnlinePkKPn.Count() > 0)
                    {
                        try
                        {
                            // One wrapper and header.
                            using (VegaBelgeWrapper ga = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                            {
                                var kpnIdList = "";
                                VegaBelgeBaslik vegaBaslik = new VegaBelgeBaslik();
                                vegaBaslik.CariNo = branchItem.PaketCustomer.IND;
                                vegaBaslik.Izahat = TAHSILAT;
                                vegaBaslik.Tarih = startDate;
                                vegaBaslik.AltNot = "";
                                vegaBaslik.OzelKod1 = branchItem.Branch.SUBEADI;
                                vegaBaslik.OzelKod2 = branchItem.Case.KASAADI;
                                vegaBaslik.OzelKod3 = "";
                                vegaBaslik.OzelKod4 = "";
                                vegaBaslik.OzelKod5 = "SEFIM";
                                vegaBaslik.OzelKod6 = "PAKETSERVIS";
                                ga.BelgeEkle(vegaBaslik);

                                calisti = false;

                                // Each row adds its Id and line.
                                foreach (var yemekKpn in cariOnlinePkKPn)
                                {
                                    kpnIdList = kpnIdList + yemekKpn.Id + ",";

                                    VegaBelgeHareket vegaHareket = new VegaBelgeHareket();
                                    vegaHareket.Aciklama = yemekKpn.PaymentDetail ?? "YOK";
                                    vegaHareket.Kur = 1;
                                    vegaHareket.ParaBirimi = "TL";
                                    vegaHareket.Vade = 0;
                                    if (startDate.TimeOfDay > yemekKpn.PaymentTime.TimeOfDay)
                                        vegaHareket.Tarih = startDate;
                                    else
                                        vegaHareket.Tarih = yemekKpn.PaymentTime;
                                    // YemekKarti with OnlinePayment as the amount.
                                    vegaHareket.Izahat = YemekKarti;
                                    vegaHareket.Fiyat = yemekKpn.OnlinePayment;
                                    ga.SatirEkle(vegaHareket);

                                    calisti = true;

                                    // A positive Discount adds its own line.
                                    if (yemekKpn.Discount > 0)
                                    {
                                        VegaBelgeHareket vegaHareket1 = new VegaBelgeHareket();
                                        vegaHareket1.Aciklama = "Tahsilattan İskonto";
                                        vegaHareket1.Kur = 1;
                                        vegaHareket1.ParaBirimi = "TL";
                                        vegaHareket1.Vade = 0;
                                        if (startDate.TimeOfDay > yemekKpn.PaymentTime.TimeOfDay)
                                            vegaHareket1.Tarih = startDate;
                                        else
                                            vegaHareket1.Tarih = yemekKpn.PaymentTime;
                                        vegaHareket1.Fiyat = yemekKpn.Discount;
                                        vegaHareket1.Izahat = YemekKarti;
                                        ga.SatirEkle(vegaHareket1);
                                    }

                                }
                                // The comma is trimmed before the split.
                                kpnIdList = kpnIdList.TrimEnd(new char[] { ',' });

                                if (calisti == true)
                                {
                                    // A single save covers every online row.
                                    var belgeId = ga.BelgeKaydet();

                                    string[] substrings = kpnIdList.Split(',');
                                    foreach (var substring in substrings)
                                    {

                                        int c = InsertIntegrationData(dbName , modul, pk_key, substring, belgeId, TAHSILAT, vegaBaslik.Tarih, vegaBaslik.Tarih, 0);
                                        if (c > 0)
                                        {
                                            result.Add(String.Format("Ödemeler İşlendi"));
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {

                            // On failure no online row here is recorded.
                            if (hataMsjVer)
                            MessageBox.Show("Ödeme Belgesi Oluşturulamadı \n" + ex, "", MessageBoxButtons.OK,
                        MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0x40000);
                            else
                                WriteToFile(DateTime.Now + ">>>Ödeme Belgesi Oluşturulamadı-5" + ex.Message);

                        }

                    }
                       
                    #endregion

                }

                else
                {

                    #region nakitPaket

                    // Without checkPaketCari, FastSale 0 "Nakit" non-"DEBIT" rows get one document
                    // each, so a named customer can have its own account.
                    var cariNakitPkKPn = GetPaymentList(bCon, startDate, endDate, branchItem , dbName , false)
                    .Where(x => x.FastSale == 0 && x.PaymentMethod == "Nakit" && x.TableNo != "DEBIT"
                     && x.PaymentTime.Date <= endDate.Date).ToList();

                    // An empty list skips the pass.
                    if (cariNakitPkKPn.Count() > 0)
                    {
                        try
                        {
                           // The try wraps the whole loop, so an exception on one row abandons the
                           // rows after it.
                           foreach (var nakitKpn in cariNakitPkKPn)
                            {
                                // A new wrapper per row, disposed after that row's save.
                                using (VegaBelgeWrapper ga = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                                {
                                    // kpnIdList is declared inside the loop, so it only ever holds
                                    // this row's Id.
                                    var kpnIdList = "";
                                    VegaBelgeBaslik vegaBaslik = new VegaBelgeBaslik();
                                    // A named row uses SaveOrGetCustomer, with "Adres" when the
                                    // address is null or empty. An unnamed row uses PaketCustomer.
                                    if(!String.IsNullOrEmpty(nakitKpn.CustomerName))
                                        vegaBaslik.CariNo = SaveOrGetCustomer(nakitKpn.CustomerName, string.IsNullOrEmpty(nakitKpn.CustomerAddress)? "Adres" : nakitKpn.CustomerAddress ,branchItem) ;
                                    else
                                        vegaBaslik.CariNo = branchItem.PaketCustomer.IND;

                                    vegaBaslik.Izahat = TAHSILAT;
                                    // Although each document holds one row, the header date is
                                    // startDate; only the lines use the start-time rule.
                                    vegaBaslik.Tarih = startDate;
                                    vegaBaslik.AltNot = "";
                                    vegaBaslik.OzelKod1 = branchItem.Branch.SUBEADI;
                                    vegaBaslik.OzelKod2 = branchItem.Case.KASAADI;
                                    vegaBaslik.OzelKod3 = "";
                                    vegaBaslik.OzelKod4 = "";
                                    vegaBaslik.OzelKod5 = "SEFIM";
                                    vegaBaslik.OzelKod6 = "PAKETSERVIS";
                                    ga.BelgeEkle(vegaBaslik);

                                    // Reset for each document, and set again once the cash line is
                                    // added.
                                    calisti = false;

                                    // A single Id followed by a comma, which is trimmed below.
                                    kpnIdList = kpnIdList + nakitKpn.Id + ",";

                                    VegaBelgeHareket vegaHareket = new VegaBelgeHareket();
                                    vegaHareket.Aciklama = nakitKpn.PaymentDetail ?? "YOK";
                                    vegaHareket.Kur = 1;
                                    vegaHareket.ParaBirimi = "TL";
                                    vegaHareket.Vade = 0;
                                    if (startDate.TimeOfDay > nakitKpn.PaymentTime.TimeOfDay)
                                        vegaHareket.Tarih = startDate;
                                    else
                                        vegaHareket.Tarih = nakitKpn.PaymentTime;
                                    // CashPayment is the line amount.
                                    vegaHareket.Fiyat = nakitKpn.CashPayment;
                                    vegaHareket.Izahat = Nakit;

                                    ga.SatirEkle(vegaHareket);

                                    calisti = true;

                                    // A positive Discount adds a second line to this row's
                                    // document.
                                    if (nakitKpn.Discount > 0)
                                    {
                                        VegaBelgeHareket vegaHareket1 = new VegaBelgeHareket();
                                        vegaHareket1.Aciklama = "Tahsilattan İskonto";
                                        vegaHareket1.Kur = 1;
                                        vegaHareket1.ParaBirimi = "TL";
                                        vegaHareket1.Vade = 0;
                                        if (startDate.TimeOfDay > nakitKpn.PaymentTime.TimeOfDay)
                                            vegaHareket1.Tarih = startDate;
                                        else
                                            vegaHareket1.Tarih = nakitKpn.PaymentTime;
                                        vegaHareket1.Fiyat = nakitKpn.Discount;
                                        vegaHareket1.Izahat = YemekKarti;
                                        ga.SatirEkle(vegaHareket1);
                                    }

                                    // With one Id, TrimEnd turns "73," into "73" and Split gives
                                    // one element, so exactly one record is written.
                                    kpnIdList = kpnIdList.TrimEnd(new char[] { ',' });

                                    // Always true here, since the cash line above set it.
                                    if (calisti == true)
                                    {
                                        var belgeId = ga.BelgeKaydet();

                                        // The split yields just this row's Id.
                                        string[] substrings = kpnIdList.Split(',');
                                        foreach (var substring in substrings)
                                        {
                                            int c = InsertIntegrationData(dbName, modul, pk_key, substring, belgeId, TAHSILAT, vegaBaslik.Tarih, vegaBaslik.Tarih, 0);

                                            if (c > 0)
                                            {
                                                result.Add(String.Format("Ödemeler İşlendi"));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {

                            // An exception ends this pass, leaving the later rows unposted.
                            if (hataMsjVer)
                            MessageBox.Show("Ödeme Belgesi Oluşturulamadı \n" + ex, "", MessageBoxButtons.OK,
                        MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0x40000);
                            else
                                WriteToFile(DateTime.Now + ">>>Ödeme Belgesi Oluşturulamadı-4" + ex.Message);
                        }

                    }

                    #endregion

                    #region kartPaket

                    // Without checkPaketCari, FastSale 0 "Kredi Kartı" non-"DEBIT" rows get one
                    // document each.
                    var cariKartPkKPn = GetPaymentList(bCon, startDate, endDate, branchItem, dbName , false)
                   .Where(x => x.FastSale == 0 && x.PaymentMethod == "Kredi Kartı" && x.TableNo != "DEBIT"
                    && x.PaymentTime.Date <= endDate.Date).ToList();

                    if (cariKartPkKPn.Count() > 0)
                    {
                        try
                        {
                            // The loop runs inside one try, so a failing row stops the rest of
                            // this pass.
                            foreach (var kartKpn1 in cariKartPkKPn)
                            {
                                using (VegaBelgeWrapper ga = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                                {
                                    var kpnIdList = "";
                                    VegaBelgeBaslik vegaBaslik = new VegaBelgeBaslik();
                                    // The account comes from the row's name and address,
                                    // defaulting the address to "Adres", or PaketCustomer when
                                    // unnamed.
                                    if (!String.IsNullOrEmpty(kartKpn1.CustomerName))
                                        vegaBaslik.CariNo = SaveOrGetCustomer(kartKpn1.CustomerName, string.IsNullOrEmpty(kartKpn1.CustomerAddress) ? "Adres" :
                                            kartKpn1.CustomerAddress, branchItem);
                                    else
                                        vegaBaslik.CariNo = branchItem.PaketCustomer.IND;

                                    vegaBaslik.Izahat = TAHSILAT;
                                    // The header date is startDate even for single-row documents.
                                    vegaBaslik.Tarih = startDate;
                                    vegaBaslik.AltNot = "";
                                    vegaBaslik.OzelKod1 = branchItem.Branch.SUBEADI;
                                    vegaBaslik.OzelKod2 = branchItem.Case.KASAADI;
                                    vegaBaslik.OzelKod3 = "";
                                    vegaBaslik.OzelKod4 = "";
                                    vegaBaslik.OzelKod5 = "SEFIM";
                                    vegaBaslik.OzelKod6 = "PAKETSERVIS";
                                    ga.BelgeEkle(vegaBaslik);

                                    calisti = false;

                                    // This row's Id is the only one in kpnIdList.
                                    kpnIdList = kpnIdList + kartKpn1.Id + ",";
                                    // Bank: a lookup with the detail and row Id, falling back to
                                    // branchItem.Bank.IND for a missing detail, "YOK", or a result
                                    // of 0 or below.
                                    int bankAccount = 0;
                                    if (!String.IsNullOrEmpty(kartKpn1.PaymentDetail) && kartKpn1.PaymentDetail != "YOK")
                                    {
                                        bankAccount =  GetBankOrCustomerAcoount(bCon, kartKpn1.PaymentDetail, kartKpn1.Id);
                                        if (bankAccount <= 0)
                                        {
                                            bankAccount = branchItem.Bank.IND;
                                        }
                                    }
                                    else
                                    {
                                        bankAccount = branchItem.Bank.IND;
                                    }

                                    VegaBelgeHareket vegaHareket = new VegaBelgeHareket();
                                    vegaHareket.Aciklama = kartKpn1.PaymentDetail ?? "YOK";
                                    vegaHareket.Kur = 1;
                                    vegaHareket.ParaBirimi = "TL";
                                    vegaHareket.Vade = 0;
                                    if (startDate.TimeOfDay > kartKpn1.PaymentTime.TimeOfDay)
                                        vegaHareket.Tarih = startDate;
                                    else
                                        vegaHareket.Tarih = kartKpn1.PaymentTime;
                                    // A Visa line with BankaId and CreditPayment.
                                    vegaHareket.Izahat = Visa;
                                    vegaHareket.BankaId = bankAccount;
                                    vegaHareket.Fiyat = kartKpn1.CreditPayment;

                                    ga.SatirEkle(vegaHareket);

                                    calisti = true;

                                    // A positive Discount adds a discount line to this single-row
                                    // document.
                                    if (kartKpn1.Discount > 0)
                                    {
                                        VegaBelgeHareket vegaHareket1 = new VegaBelgeHareket();
                                        vegaHareket1.Aciklama = "Tahsilattan İskonto";
                                        vegaHareket1.Kur = 1;
                                        vegaHareket1.ParaBirimi = "TL";
                                        vegaHareket1.Vade = 0;
                                        if (startDate.TimeOfDay > kartKpn1.PaymentTime.TimeOfDay)
                                            vegaHareket1.Tarih = startDate;
                                        else
                                            vegaHareket1.Tarih = kartKpn1.PaymentTime;
                                        vegaHareket1.Fiyat = kartKpn1.Discount;
                                        vegaHareket1.Izahat = YemekKarti;
                                        ga.SatirEkle(vegaHareket1);
                                    }

                                    // The comma is trimmed so the split yields this row's Id
                                    // alone.
                                    kpnIdList = kpnIdList.TrimEnd(new char[] { ',' });

                                    if (calisti == true)
                                    {
                                        // Saved once per row, followed by one record.
                                        var belgeId = ga.BelgeKaydet();

                                        string[] substrings = kpnIdList.Split(',');
                                        foreach (var substring in substrings)
                                        {
                                            int  c = InsertIntegrationData(dbName, modul, pk_key, substring, belgeId, TAHSILAT, vegaBaslik.Tarih, vegaBaslik.Tarih, 0);

                                            if (c > 0)
                                            {
                                                result.Add(String.Format("Ödemeler İşlendi"));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {

                            // On failure the remaining card rows of this pass are skipped.
                            if (hataMsjVer)
                            MessageBox.Show("Ödeme Belgesi Oluşturulamadı \n" + ex, "", MessageBoxButtons.OK,
                        MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0x40000);
                            else
                                WriteToFile(DateTime.Now + ">>>Ödeme Belgesi Oluşturulamadı-3" + ex.Message);

                        }

                    }
                    #endregion

                    #region yemekPaket

                    // Without checkPaketCari, meal card and meal voucher rows from FastSale 0
                    // non-"DEBIT" tables get one document each.
                    var cariYemekPkKPn = GetPaymentList(bCon, startDate, endDate, branchItem, dbName , false)
                   .Where(x => x.FastSale == 0 && (x.PaymentMethod == "Yemek Kartı" || x.PaymentMethod == "Yemek Çeki")
                    && x.TableNo != "DEBIT" && x.PaymentTime.Date <= endDate.Date).ToList();

                    if (cariYemekPkKPn.Count() > 0)
                    {

                        try
                        {
                            // One try around all rows; a failure stops the rest.
                            foreach (var yemekKpn1 in cariYemekPkKPn)
                            {
                                using (VegaBelgeWrapper ga = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                                {
                                    var kpnIdList = "";
                                    VegaBelgeBaslik vegaBaslik = new VegaBelgeBaslik();
                                    // A named row uses its own account, with "Adres" as the
                                    // address fallback; an unnamed row uses PaketCustomer.
                                    if (!String.IsNullOrEmpty(yemekKpn1.CustomerName))
                                        vegaBaslik.CariNo = SaveOrGetCustomer(yemekKpn1.CustomerName, string.IsNullOrEmpty(yemekKpn1.CustomerAddress) ? "Adres"
                                            : yemekKpn1.CustomerAddress, branchItem);
                                    else
                                        vegaBaslik.CariNo = branchItem.PaketCustomer.IND;

                                    vegaBaslik.Izahat = TAHSILAT;
                                    // The header uses startDate, not the row time.
                                    vegaBaslik.Tarih = startDate;
                                    vegaBaslik.AltNot = "";
                                    vegaBaslik.OzelKod1 = branchItem.Branch.SUBEADI;
                                    vegaBaslik.OzelKod2 = branchItem.Case.KASAADI;
                                    vegaBaslik.OzelKod3 = "";
                                    vegaBaslik.OzelKod4 = "";
                                    vegaBaslik.OzelKod5 = "SEFIM";
                                    vegaBaslik.OzelKod6 = "PAKETSERVIS";
                                    ga.BelgeEkle(vegaBaslik);

                                    calisti = false;

                                    // Only this row's Id is collected.
                                    kpnIdList = kpnIdList + yemekKpn1.Id + ",";

                                    VegaBelgeHareket vegaHareket = new VegaBelgeHareket();
                                    vegaHareket.Aciklama = yemekKpn1.PaymentDetail ?? "YOK";
                                    vegaHareket.Kur = 1;
                                    vegaHareket.ParaBirimi = "TL";
                                    vegaHareket.Vade = 0;
                                    if (startDate.TimeOfDay > yemekKpn1.PaymentTime.TimeOfDay)
                                        vegaHareket.Tarih = startDate;
                                    else
                                        vegaHareket.Tarih = yemekKpn1.PaymentTime;
                                    vegaHareket.Izahat = YemekKarti;
                                    // TicketPayment is the amount of the YemekKarti line.
                                    vegaHareket.Fiyat = yemekKpn1.TicketPayment;

                                    ga.SatirEkle(vegaHareket);

                                    calisti = true;

                                    // A positive Discount adds a second line.
                                    if (yemekKpn1.Discount > 0)
                                    {
                                        VegaBelgeHareket vegaHareket1 = new VegaBelgeHareket();
                                        vegaHareket1.Aciklama = "Tahsilattan İskonto";
                                        vegaHareket1.Kur = 1;
                                        vegaHareket1.ParaBirimi = "TL";
                                        vegaHareket1.Vade = 0;
                                        if (startDate.TimeOfDay > yemekKpn1.PaymentTime.TimeOfDay)
                                            vegaHareket1.Tarih = startDate;
                                        else
                                            vegaHareket1.Tarih = yemekKpn1.PaymentTime;
                                        vegaHareket1.Fiyat = yemekKpn1.Discount;
                                        vegaHareket1.Izahat = YemekKarti;
                                        ga.SatirEkle(vegaHareket1);
                                    }
                                    // The comma is trimmed, leaving one Id.
                                    kpnIdList = kpnIdList.TrimEnd(new char[] { ',' });

                                    if (calisti == true)
                                    {
                                        // One save and one record per row.
                                        var belgeId = ga.BelgeKaydet();

                                        string[] substrings = kpnIdList.Split(',');
                                        foreach (var substring in substrings)
                                        {
                                            int  c = InsertIntegrationData(dbName, modul, pk_key, substring, belgeId, TAHSILAT, vegaBaslik.Tarih, vegaBaslik.Tarih, 0);
                                            if (c > 0)
                                            {
                                                result.Add(String.Format("Ödemeler İşlendi"));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch(Exception ex)
                        {

                            // An exception here stops the remaining meal rows.
                            if (hataMsjVer)
                            MessageBox.Show("Ödeme Belgesi Oluşturulamadı \n" + ex, "", MessageBoxButtons.OK,
                        MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0x40000);
                            else
                                WriteToFile(DateTime.Now + ">>>Ödeme Belgesi Oluşturulamadı-2" + ex.Message);

                        }

                    }
                    #endregion

                    #region onlinePaket

                    // Without checkPaketCari, "Online" rows from FastSale 0 non-"DEBIT" tables get
                    // one document each.
                    var cariOnlinePkKPn = GetPaymentList(bCon, startDate, endDate, branchItem, dbName , false )
                   .Where(x => x.FastSale == 0 && x.PaymentMethod == "Online" && x.TableNo != "DEBIT"
                    && x.PaymentTime.Date <= endDate.Date).ToList();

                    if (cariOnlinePkKPn.Count() > 0)
                    {
                        try
                        {
                            // One try wraps every row of this pass.
                            foreach (var yemekKpn1 in cariOnlinePkKPn)
                            {
                                using (VegaBelgeWrapper ga = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                                {
                                    var kpnIdList = "";
                                    VegaBelgeBaslik vegaBaslik = new VegaBelgeBaslik();
                                    // The account comes from the row's name and address when
                                    // named, otherwise PaketCustomer.
                                    if (!String.IsNullOrEmpty(yemekKpn1.CustomerName))
                                        vegaBaslik.CariNo = SaveOrGetCustomer(yemekKpn1.CustomerName, string.IsNullOrEmpty(yemekKpn1.CustomerAddress) ? "Adres" :
                                            yemekKpn1.CustomerAddress, branchItem);
                                    else
                                        vegaBaslik.CariNo = branchItem.PaketCustomer.IND;

                                    vegaBaslik.Izahat = TAHSILAT;
                                    // startDate is used as the header date.
                                    vegaBaslik.Tarih = startDate;
                                    vegaBaslik.AltNot = "";
                                    vegaBaslik.OzelKod1 = branchItem.Branch.SUBEADI;
                                    vegaBaslik.OzelKod2 = branchItem.Case.KASAADI;
                                    vegaBaslik.OzelKod3 = "";
                                    vegaBaslik.OzelKod4 = "";
                                    vegaBaslik.OzelKod5 = "SEFIM";
                                    vegaBaslik.OzelKod6 = "PAKETSERVIS";
                                    ga.BelgeEkle(vegaBaslik);

                                    calisti = false;

                                    // A single Id for this document.
                                    kpnIdList = kpnIdList + yemekKpn1.Id + ",";

                                    VegaBelgeHareket vegaHareket = new VegaBelgeHareket();
                                    vegaHareket.Aciklama = yemekKpn1.PaymentDetail ?? "YOK";
                                    vegaHareket.Kur = 1;
                                    vegaHareket.ParaBirimi = "TL";
                                    vegaHareket.Vade = 0;
                                    if (startDate.TimeOfDay > yemekKpn1.PaymentTime.TimeOfDay)
                                        vegaHareket.Tarih = startDate;
                                    else
                                        vegaHareket.Tarih = yemekKpn1.PaymentTime;
                                    vegaHareket.Izahat = YemekKarti;
                                    // OnlinePayment is the amount of the YemekKarti line.
                                    vegaHareket.Fiyat = yemekKpn1.OnlinePayment;
                                    ga.SatirEkle(vegaHareket);

                                    calisti = true;

                                    // A positive Discount adds a discount line.
                                    if (yemekKpn1.Discount > 0)
                                    {
                                        VegaBelgeHareket vegaHareket1 = new VegaBelgeHareket();
                                        vegaHareket1.Aciklama = "Tahsilattan İskonto";
                                        vegaHareket1.Kur = 1;
                                        vegaHareket1.ParaBirimi = "TL";
                                        vegaHareket1.Vade = 0;
                                        if (startDate.TimeOfDay > yemekKpn1.PaymentTime.TimeOfDay)
                                            vegaHareket1.Tarih = startDate;
                                        else
                                            vegaHareket1.Tarih = yemekKpn1.PaymentTime;
                                        vegaHareket1.Fiyat = yemekKpn1.Discount;
                                        vegaHareket1.Izahat = YemekKarti;
                                        ga.SatirEkle(vegaHareket1);
                                    }

                                    // Trimmed to one Id.
                                    kpnIdList = kpnIdList.TrimEnd(new char[] { ',' });

                                    if (calisti == true)
                                    {
                                        // Each row is saved and recorded on its own.
                                        var belgeId = ga.BelgeKaydet();

                                        string[] substrings = kpnIdList.Split(',');
                                        foreach (var substring in substrings)
                                        {
                                            int c = InsertIntegrationData(dbName, modul, pk_key, substring, belgeId, TAHSILAT, vegaBaslik.Tarih, vegaBaslik.Tarih, 0);
                                            if (c > 0)
                                            {
                                                result.Add(String.Format("Ödemeler İşlendi"));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch(Exception ex)
                        {

                            // On failure the later online rows of this pass are not posted.
                            if (hataMsjVer)
                            MessageBox.Show("Ödeme Belgesi Oluşturulamadı \n" + ex, "", MessageBoxButtons.OK,
                        MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0x40000);
                            else
                                WriteToFile(DateTime.Now + ">>>Ödeme Belgesi Oluşturulamadı-1" + ex.Message);
                        }

                    }
                    #endregion
                
                }
                

                #endregion

                // result is returned after every section has run. It holds only success entries,
                // since failures go to the message box or WriteToFile.
                return result;

            }

        }
    }
}
