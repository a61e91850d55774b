/*
 * Encodes, decodes and prices option entries of the form count, "x", name. EncodeSecenekMiktar
 * builds the string, and GetSecenekMiktar and GetSecenekAdi split it back at the first "x".
 * getSecenekTutari looks the name up in an options DataSet and prices it through
 * ProductTemplatesModel.
 */
using System;
using System.Linq;
using System.Data;
using lordetra.Data;

namespace lordetra.Model
{
    public class OptionParser
    {
        const string  MIKTAR_SEPERATOR = "x";

        public static bool IsMiktarli(DataRow dataRow)
        {
            return IsMiktarli(dataRow["Quantitative"].ToString());
        }

        /// <summary>
        /// Accepts either "E" or Boolean.TrueString ("True"). Any other text, including "true" in
        /// lower case, counts as not quantitative.
        /// </summary>
        private static bool IsMiktarli(string p)
        {
            return "E".Equals(p) || Boolean.TrueString.Equals(p);
        }

        /// <summary>
        /// An entry with no "x" counts as one. Otherwise the text before the first "x" is parsed,
        /// so "3xSos" gives 3.
        /// </summary>
        public static int GetSecenekMiktar(string p)
        {
            int indexOfX = p.IndexOf(MIKTAR_SEPERATOR);
            if (indexOfX>-1)
            {
                return Data.DataService.int_TryParse(p.Substring(0, indexOfX),0);
            }
            return 1;
        }
        public static string EncodeSecenekMiktar(string secenekAdi, int miktar)
        {
            return String.Format("{0}{1}{2}",miktar,MIKTAR_SEPERATOR,secenekAdi);
        }


        /// <summary>
        /// Returns everything after the first "x", so "3xSos" gives "Sos". A name without a count
        /// that itself contains "x" is also cut at that point.
        /// </summary>
        public static string GetSecenekAdi(string p)
        {
            int indexOfX = p.IndexOf(MIKTAR_SEPERATOR);
            if (indexOfX > -1)
                return p.Substring(indexOfX+1);
            return p;
        }
        public static decimal getSecenekTutari(dortarel.Model.ProductTemplatesModelPriceListHolder.PriceContext pcx,string secenekAdi, int secenekMiktari,DataSet dataSet )
        {
            // Apostrophes are removed so the name cannot break the quoted filter expression. Only
            // the first matching row is priced, and a name with no match costs 0.
            DataRow[] dra = dataSet.Tables[0].Select("Name='" + (secenekAdi).Trim().Replace("'", "") + "'");
            if (dra.Length != 0)
            {
                decimal tutar =  DataService.getDecimal(dra[0]["Price"]);
                return ProductTemplatesModel.getPrice(pcx, int.Parse(dra[0]["ProductId"].ToString()), 0, 0, int.Parse(dra[0]["Id"].ToString()), tutar, 0) * secenekMiktari;
            }
            else return 0;
        }

		public static string getCat(string secenekAdi, DataTable options) {
			foreach (DataRow row in options.Rows){
				string rowName = DataService.getString(row["Name"]);
				if (rowName.Equals (secenekAdi)) {
					return DataService.getString(row["Category"]);

				}
			}
			return "";
		}
	}
}
