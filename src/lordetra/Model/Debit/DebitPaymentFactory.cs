/*
 * Records a payment against a customer's open account: one payment header of type "DEBIT" holding
 * all amounts, then one detail line for each non-zero cash, credit card, meal card or discount
 * amount.
 */
using System;
using lordetra.Data;

namespace lordetra.Model.Debit
{
    public class DebitPaymentFactory
    {

        /// <summary>
        /// Veritabanına Odeme olarak ekleniyor. Nakit, KrediKartı, YemekKartı ve İndirim
        /// </summary>
        /// <param name="c"></param>
        /// <param name="cashPayment"></param>
        /// <param name="creditPayment"></param>
        /// <param name="ticketPayment"></param>
        /// <param name="onlinePayment"></param>
        /// <param name="discount"></param>
        /// <param name="description"></param>
        /// <param name="headerId"></param>
        /// <param name="krediKarti"></param>
        /// <param name="yemekKarti"></param>
        /// <returns></returns>
        public static DebitPayment updatePayDebit(Customer c,decimal cashPayment,decimal creditPayment,decimal ticketPayment,decimal onlinePayment,decimal discount,String description,int headerId
                                                    ,String krediKarti,String yemekKarti)
        {
            // The returned DebitPayment object is built without the online amount.
            DebitPayment p = new DebitPayment(c, cashPayment, creditPayment, ticketPayment, discount, description, headerId);
            
            // The returned header id links the detail lines below to this payment.
            int billHeaderId =DataService.get().savePayment("DEBIT", cashPayment, creditPayment, ticketPayment,onlinePayment,discount,0, c.CustomerName, headerId, "", LoginModel.getUserName(), "", "", "",krediKarti,yemekKarti,"","",true,description, false);
                       
            // Zero amounts get no detail line; e.g. cash 100 and discount -10 save two lines,
            // "Nakit" 100 and "İndirim" -10. The online amount gets no detail line, only its place
            // in the header.
            if (cashPayment != 0)
            {
                DataService.get().savePaymentDetail(billHeaderId, "Nakit", "Nakit", cashPayment, LoginModel.getUserName(), "");
            }            
            if (creditPayment != 0)
            {
                // A null card name is saved as "YOK".
                DataService.get().savePaymentDetail(billHeaderId, "Kredi Kartı", (null == krediKarti) ? "YOK":krediKarti, creditPayment, LoginModel.getUserName(), "");
            }
            if (ticketPayment != 0)
            {
                DataService.get().savePaymentDetail(billHeaderId, "Yemek Kartı", (null == yemekKarti) ? "YOK":yemekKarti, ticketPayment, LoginModel.getUserName(), "");
            }
            if (discount != 0)
            {
                DataService.get().savePaymentDetail(billHeaderId, "İndirim", "İndirim", discount, LoginModel.getUserName(), "");
            }

            return p;
        }

        
    }
}
