/*
 * Produces sequential order numbers made of letters and digits. createNext holds the given mutex
 * while it reads the last number from the database, increments it with increase, and stores the
 * result in local settings under LastOrderNo. getNext alone takes no lock, so only createNext
 * keeps concurrent callers from computing the same number.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using lordetra.Data;

namespace lordetra.Model.PhoneOrder
{
    public class OrderNoGenerator
    {
        public static string MUTEX_NAME = "OrderNoGenerator";

        public static string getNext()
        {
            var retval = getLastOrderNo_();
            retval = increase(retval);
            return retval;
        }

        private static void setLastOrderNo(string retval)
        {
            DataService.getLocalSettings().setValue("LastOrderNo", retval);
        }

        /// <summary>
        /// Digits and other characters are collected separately, each in its original order. The
        /// numeric part is incremented by one and left-padded to its old width. For example,
        /// A000009 gives A000010, A1B2 gives AB13, and A999999 grows to A1000000.
        /// </summary>
        public static string increase(string retval)
        {
            var length = retval.Length;
            var number = "";
            var word = "";
            for (var i = 0; i < length; i++)
            {
                if (Char.IsNumber(retval[i]))
                    number += retval[i].ToString();
                else
                    word += retval[i].ToString();
            }

            number = (DataService.StringToDecimal(number) + 1).ToString();
            number = number.PadLeft(length - word.Length, '0');

            return word + number;
        }

        /// <summary>
        /// Bunu kullanma yerine ilgili start yerinde add yapiliyor.
        /// olasilik olarak eski veri silinmis kaydin arkasindan siparis girilmis olsun,
        /// sonra masa aciliyor ve siparis olusuyor, artik silinen kaydin arkasindan 1 artirirken mevcut kayitlarin arasina sokarsak
        /// ayni siparis numarasi yine olsutur
        /// </summary>
        /// <returns></returns>
        public static string getLastOrderNo() {
            // Falls back to A000000 when no LastOrderNo setting is stored.
            return DataService.getLocalSettings().getValue("LastOrderNo", "A000000");
        }

        public static string getLastOrderNo_() {
            // Builds a new SqlData and connection object on every call.
            var sqldata = new dortarel.server.SqlData();
            var connInfo = new dortarel.Data.BaseConnection();
            sqldata.setConnection(connInfo.connection);
            return sqldata.get_LastOrderNo_();  
        }

        public static string createNext(Mutex lockMutex)
        {

            lockMutex.WaitOne();
            try
            {
                var returnVal = OrderNoGenerator.getNext();
                setLastOrderNo(returnVal);
                return returnVal;
            }
            finally
            {
                // The release sits in finally, so an exception during the lookup or save still
                // frees other waiters.
                lockMutex.ReleaseMutex();
            }
        }
    }
}
