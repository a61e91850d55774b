/*
 * Produces and advances invoice numbers. newNumber builds the next number from a serial prefix, an
 * optional year and a counter stored as a named value. consume stores a used number back as the
 * counter, and isEfaturaMukellefi decides from a tax number which series applies.
 */
using lordetra.Data;
using System;

namespace lordetra.Model {
    public class InvoiceNumbers {

        /// <summary>
        /// Tax numbers of any length other than 10 or 11 get a fixed invalid-number text instead of
        /// a number.
        /// </summary>
        public static string newNumber(string vergino) {
            if (vergino != null && (vergino.Length == 10 || vergino.Length == 11)) {
                return newNumber(isEfaturaMukellefi(vergino));
            } else {
                return ("GECERSIZ VERGI NO");
            }
        }

        public static string newNumber(bool forEfatura) {
            bool useEarchive = DataService.get().getNamedValueDef("EArchiveActive", "1") == "1";

            string prefix = (forEfatura) ? DataService.get().getNamedValueDef("InvoiceSerial_Efatura", "B") :
                ((useEarchive) ? DataService.get().getNamedValueDef("InvoiceSerial", "A") : "A"); // A is the default prefix for bills

            // With prefix "A" and stored counter 41, a 16-character number is "A", the year, nine
            // zeros and "42". Without e-archive the 8-character result is "A0000042".
            if (useEarchive || forEfatura)
                prefix += DateTime.Now.Year;

            string suffix = (forEfatura) ? (1 + DataService.getInt(DataService.get().getNamedValueDef("InvoiceNo_Efatura", "0"), 0)).ToString() :
                (1 + DataService.getInt(DataService.get().getNamedValueDef("InvoiceNo", "0"), 0)).ToString();

            // This static property reflects only the most recent call and is true just for the
            // plain paper series.
            PrintBill = !forEfatura && !useEarchive;
            int totalLength = (forEfatura) ? 16 : (useEarchive) ? 16 : 8;

            string zeroes = "";

            string completeNumber = prefix + zeroes + suffix;
            // Zeros are only added; a prefix and suffix already longer than the target are
            // returned unchanged.
            while (completeNumber.Length < totalLength) {
                zeroes += "0";
                completeNumber = prefix + zeroes + suffix;
            }

            return completeNumber;
        }
        public static bool PrintBill { get; private set; }

        public static bool isEfaturaMukellefi(string vergino) {
            string vegaDB = DataService.getLocalSettings().getValue("VEGADB", "");
            if ("".Equals(vegaDB)) {
                return false;
            }
            
            // Counts rows in the configured database's table whose VNO matches and whose
            // GECISTARIHI is earlier than now.
            int count = DataService.getInt(
                    DataService.get().getSqlValue(@"SELECT count(1) EF FROM "+vegaDB+@".dbo.TBLEFATURAUSERS 
                WHERE VNO = @par1 AND GECISTARIHI < GETDATE() ", vergino),
                 0
                );
            return count >= 1;
        }

        public static void consume(string s) {
            bool usedEFatura = s.StartsWith(DataService.get().getNamedValueDef("InvoiceSerial_Efatura", "B"));
            string nextNumber = InvoiceNumbers.newNumber(usedEFatura);
            // Only a number that does not sort below the next one is stored, so consuming an older
            // number never moves the counter back.
            if (!(s.CompareTo(nextNumber) < 0)) {
                // The counter is read from the last six characters, so the string must be at least
                // six characters long.
                int no = DataService.getInt(s.Substring(s.Length - 6, 6), -1);
                if (no == -1) {
                    throw new SefException("Gecersiz fatura no:" + s);
                }
                DataService.get().setNamedValue(usedEFatura ? "InvoiceNo_Efatura" : "InvoiceNo", "" + no);
            }            
        }


    }
}
