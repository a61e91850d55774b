/*
 * Provides helpers shared by the register drivers: looking up a row's product, choosing its PLU
 * with a fallback, and fitting values into fixed-width fields.
 */
using System;
using System.Collections.Generic;
using lordetra.Data;
using lordetra.Model;
using System.Data;

namespace lordetra.Pos
{
    public class PosUtil
    {
        internal static Product getProduct(DataRow row)
        {
            // ProductId is read as text and converted, so any column type that prints as a number
            // works.
            int productId = DataService.StringToInt(row["ProductId"].ToString());
            Product p = DataService.get().getProductById(productId);
            return p;
        }
        public static string getPlu(DataRow row)
        {
            return getPlu(getProduct(row));
        }
        /// <summary>
        /// Plu var ise onu döndürür, yok ise... 
        /// Şimdilik 1 döndürür
        /// </summary>
        /// <param name="u"></param>
        /// <returns></returns>
        public static string getPlu(Product u)
        {
            // An empty PLU shows a message and falls back to "1", so the product is still sent.
            string plu = u.Plu;
            if (String.IsNullOrEmpty(plu))
            {
                MsgBox.Show(i18n.i18n.t("{0} ürününe ait PLU kodu girilmemiş, 1 nolu PLU olarak gönderilecektir.", new object[] { u.ProductName }));
                plu= "1";
            }
            return plu;
        }
        public static string put(string pattern, char markChar, string insertString)
        {
            return put(pattern, markChar, insertString, '0');
        }
        /// <summary>
        /// pattern icinde bir markChar ddizesi bulur. Uygun degerin insertString ile yerini degistirir.
        /// </summary>
        /// <param name="pattern"></param>
        /// <param name="markChar"></param>
        /// <param name="insertString"></param>
        /// <returns></returns>
        public static string put(string pattern, char markChar, string insertString, char fillChar)
        {
            // Replaces the whole span from the first to the last markChar, so the marker must
            // appear exactly once as one run; if it is absent, the start index is -1 and Remove
            // throws. Example: put("AB-XXX", 'X', "7") gives "AB-007", and put("XX", 'X', "123")
            // gives "12".
            int startIndex = pattern.IndexOf(markChar);

            int endIndex = pattern.LastIndexOf(markChar);
            int replacementSize = endIndex - startIndex + 1;
            if (insertString.Length > replacementSize)
                insertString = insertString.Substring(0, replacementSize);
            while (insertString.Length < replacementSize)
                insertString = fillChar.ToString() + insertString;
            pattern = pattern.Remove(startIndex, replacementSize);
            pattern = pattern.Insert(startIndex, insertString);
            return pattern;
        }


        /// <summary>
        /// Pads on the right or keeps the first maxSize characters: fixRight("ab", 4, ' ') gives
        /// "ab  ".
        /// </summary>
        internal static string fixRight(string str, int maxSize, char fillChar)
        {
            if (str.Length < maxSize)
            {
                while (str.Length < maxSize)
                    str = str + fillChar.ToString();
                return str;
            }
            else
                return str.Substring(0, maxSize);
        }

        /// <summary>
        /// Pads on the left or keeps the last maxSize characters: fixLeft("12345", 3, '0') gives
        /// "345".
        /// </summary>
        internal static string fixLeft(string str, int maxSize, char fillChar)
        {
            if (str.Length < maxSize)
            {
                while (str.Length < maxSize)
                    str = fillChar  + str;
                return str;
            }
            else
                return str.Substring(str.Length-maxSize, maxSize);
        }
    }
}
