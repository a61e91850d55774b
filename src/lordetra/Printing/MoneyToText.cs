/*
 * Spells a money amount out in upper-case Turkish words for printed documents.
 * RepresentMoneyAsText splits the amount into whole units and hundredths and spells each part
 * through RepresentDoubleAsText. That method walks three-digit groups from the largest down and
 * joins words from the three lookup tables without spaces.
 */
using System;

namespace lordetra.Printing
{
    public class MoneyToText
    {
        /// <summary>
        /// These are public and not readonly, so a change at run time affects every later call.
        /// </summary>
        public static string CURRENY_SYMBOL = "TL";
        public static string CURRENY_SYMBOL_FRACTIONAL = "Krş";

        public static string RepresentMoneyAsText(decimal d)
        {
            // Both parts pass through double and Int32, so amounts beyond Int32 range make
            // Convert.ToInt32 throw OverflowException. Digits below a hundredth are dropped; for
            // example, 12.509 gives 12 and 50.
            int money = Convert.ToInt32(Math.Floor(Convert.ToDouble(d)));
            int kurus = Convert.ToInt32(Math.Floor(Convert.ToDouble((d - (decimal)money) * 100)));
            string liraText;
            // liraText ends up holding the hundredths in words and kurusText the whole units, and
            // the return line orders them correctly. A zero part prints as birler[0]. For example,
            // 12.50 gives "ONİKİ TL ELLİ Krş".
            if (kurus < 1)
            {
                liraText = birler[0];
            }
            else
            {
                liraText = RepresentDoubleAsText((decimal)kurus);
            }

            string kurusText;
            if (money < 1)
            {
                kurusText = birler[0];
            }
            else
            {
                kurusText = RepresentDoubleAsText((decimal)money);
            }

            return kurusText + " " + CURRENY_SYMBOL + " " + liraText + " " + CURRENY_SYMBOL_FRACTIONAL;
        }

        /// <summary>
        /// Each table is indexed by a digit. katlar[1] is the hundreds word, and katlar[2..6] name
        /// the group worth 1000^(i-1). Index 0 of onlar and katlar is never read.
        /// </summary>
        private static string[] birler = { "SIFIR","BİR", "İKİ", "ÜÇ", "DÖRT", "BEŞ", "ALTI", "YEDİ", "SEKİZ", "DOKUZ" };
        private static string[] onlar = { "N/A","ON", "YİRMİ", "OTUZ", "KIRK", "ELLİ", "ALTMIŞ", "YETMİŞ", "SEKSEN", "DOKSAN" };
        private static string[] katlar = { "N/A","YÜZ", "BİN", "MİLYON", "MİLYAR", "TRİLYON", "KATRİLYON" };

        public static string RepresentDoubleAsText(decimal inputDbl)
        {
            String retval = "";
            decimal curval, rem, prevVal;

            // i selects the group worth 1000^(i-1), from 10^15 down to units. After a group is
            // spelled, its value is subtracted from inputDbl. Example: for 2345, i=2 yields
            // "İKİ"+"BİN", then i=1 yields "ÜÇYÜZKIRKBEŞ".
            for (int i = 6; i >= 1; i--)
            {
                curval = Convert.ToInt32(Math.Floor(Convert.ToDouble(inputDbl) / Math.Pow(1000d, (i - 1d))));
                prevVal = curval;
                if (curval == 0) continue;


                // For 200–999 the result is digit word plus hundreds word; for 100–199 it is the
                // hundreds word alone, as in "YÜZON" for 110.
                if (curval > 199)
                {
                    rem = Convert.ToInt32(Math.Floor(Convert.ToDouble(curval / 100)));
                    retval += birler[Convert.ToInt32(Math.Floor(Convert.ToDouble(rem)))];
                    curval -= rem * 100;
                    retval += katlar[1];
                }

                if (curval > 99 && curval <= 199)
                {
                    retval += katlar[1];
                    curval -= 100;
                }
                if (curval > 9 && curval <= 99)
                {
                    rem = Convert.ToInt32(Math.Floor(Convert.ToDouble(curval / 10)));
                    retval += onlar[Convert.ToInt32(Math.Floor(Convert.ToDouble(rem)))];
                    curval = Convert.ToInt32(Math.Floor(Convert.ToDouble(curval - rem * 10)));
                }

                if (curval > 0 && curval <= 9)
                {
                    // Leaves out the ones word before the thousands word when the remaining value
                    // is 1000–1999. For example, 1500 gives "BİNBEŞYÜZ".
                    if (inputDbl > 1999 || inputDbl < 1000)
                    {
                        retval += birler[Convert.ToInt32(Math.Floor(Convert.ToDouble(curval)))];
                    }
                }

                if (i != 1)
                {
                    retval += katlar[i];
                }
                //for next loops
                inputDbl -= prevVal * Convert.ToDecimal(Math.Pow(1000d, (i - 1d)));
            }

            return retval;
        }
    }
}
