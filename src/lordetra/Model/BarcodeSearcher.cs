/*
 * Resolves scanned barcodes against the product table and splits weighed or counted barcodes into
 * their parts. One shared instance, created by getInstance, loads one pattern per settings line.
 * getBarcodeInfo picks the first pattern whose digit positions fit the barcode and copies the
 * characters under the letters B, G, A and C into a BarcodeInfo. findProduct then scans the whole
 * product table for an exact ProductCode match. When no pattern fits, the whole barcode is taken
 * as the product code with a count of one.
 */
using System;
using System.Runtime.CompilerServices;
using lordetra.Data;
using System.Collections.Generic;
using System.Data;

namespace lordetra.Model
{
    public class BarcodeSearcher
    {
        /// <summary>
        /// Shared instance, created on the first getInstance call and kept for the rest of the
        /// process.
        /// </summary>
        private static BarcodeSearcher instance_;
        /// <summary>
        /// Patterns are kept in the order they were loaded or added; getBarcodeInfo returns on the
        /// first fit, so this order decides which pattern wins when several match.
        /// </summary>
        private List<string> quantityPatterns = new List<string>();
        
        /// <summary>
        /// Walks Tables[0] of the full product set and returns the product at the same index
        /// through getProductByIndex, so it depends on that call using the same row order; returns
        /// null when no row matches.
        /// </summary>
        public Product findProduct(string barcode)
        {
            var productsAll = DataService.get().getProductsAll();
            for (int i = 0; i < productsAll.Tables[0].Rows.Count; i++)
            {
                bool found = isMatch(productsAll.Tables[0].Rows[i], barcode);
                if (found)
                    return DataService.get().getProductByIndex(i);
            }
            return null;
        }

        private bool isMatch(DataRow dataRow, string barcode)
        {
            // string.Equals is an ordinal, case-sensitive comparison; a DBNull code becomes an
            // empty string through ToString, and a null barcode matches no row.
            bool match = string.Equals(barcode, dataRow["ProductCode"].ToString());
            return match;
        }

        /// <summary>
        /// Protected so that callers obtain the object through getInstance, which also loads the
        /// patterns.
        /// </summary>
        protected BarcodeSearcher()
        {
        }

        /// <summary>
        /// Example: pattern "27BBBBBGGGGGC" and barcode "2712345012503" fit, because only the
        /// digits 2 and 7 are compared; B gives "12345", G gives "01250", A gives "" and C gives
        /// "3".
        /// </summary>
        public BarcodeInfo getBarcodeInfo(string barcode)
        {
            foreach (string quantityPattern in quantityPatterns)
                if (isValidPattern(quantityPattern, barcode))
                    return getBarcodeInfo(quantityPattern, barcode);

            // Fallback when no pattern fits: the barcode is kept whole with an ordinal of "1",
            // while gramString and checkdigit stay null.
            var barcodeInfo = new BarcodeInfo();
            barcodeInfo.barcode = barcode;
            barcodeInfo.ordinalString = "1";
            return barcodeInfo;
        }

        /// <summary>
        /// Each part collects the barcode characters at the positions of its letter, in order; a
        /// letter missing from the pattern yields an empty string rather than null.
        /// </summary>
        private BarcodeInfo getBarcodeInfo(string quantityPattern, string barcode)
        {
            var barcodeInfo = new BarcodeInfo(); 
            barcodeInfo.barcode = extractPart(quantityPattern, barcode, 'B');
            barcodeInfo.gramString = extractPart(quantityPattern, barcode, 'G');
            barcodeInfo.ordinalString = extractPart(quantityPattern, barcode, 'A');
            barcodeInfo.checkdigit = extractPart(quantityPattern, barcode, 'C');
            return barcodeInfo;
        }

        private string extractPart(string quantityPattern, string barcode,char p)
        {
            // The public getBarcodeInfo calls this only after isValidPattern has compared the
            // lengths, so this throw is reached only if that order of checks changes.
            if(quantityPattern.Length!=barcode.Length)
                throw new InvalidOperationException(quantityPattern +" deseni "+barcode +" barkoduna göre degil.");
            string r="";
            for(int i=0;i<quantityPattern.Length;i++)
                if (quantityPattern[i] == p)
                    r += barcode[i];
            return r;
        }

        /// <summary>
        /// Only the pattern's digit characters are compared, each against the barcode character at
        /// the same position; letters act as wildcards. Null or empty input and unequal lengths
        /// return false.
        /// </summary>
        public bool isValidPattern(string pattern, string barcode)
        {
            if (string.IsNullOrEmpty(barcode)) return false;
            if (string.IsNullOrEmpty(pattern)) return false;
            if (pattern.Length != barcode.Length)
                return false;
            for (int i = 0; i < pattern.Length; i++)
            {
                char letter = pattern[i];
                if (char.IsNumber(letter))
                {
                    if(letter!=barcode[i])
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Added patterns go after the ones loaded from the settings, so they are tried last;
        /// duplicates are kept.
        /// </summary>
        public void addQuantityPattern(string p)
        {
            quantityPatterns.Add(p);
        }

        /// <summary>
        /// Only the extracted B part is used for the lookup; gram, count and check digit are
        /// ignored here.
        /// </summary>
        internal Product findProduct(BarcodeInfo bi)
        {
            return findProduct(bi.barcode);
        }

        /// <summary>
        /// The settings text is split on '\n' and each '\r' is removed, so CRLF and LF lists give
        /// the same patterns; an empty line becomes an empty pattern, which isValidPattern always
        /// rejects.
        /// </summary>
        public static BarcodeSearcher getInstance()
        {
            if(instance_==null)
            {
                instance_ = new BarcodeSearcher();
                String quantityPatternAll = new SettingsModel().getBarcodePatterns();
                var patterns = quantityPatternAll.Split('\n');
                foreach (var pattern in patterns)
                    instance_.quantityPatterns.Add(pattern.Replace("\r", ""));
            }
            return instance_;
        }

        /// <summary>
        /// Holds the pieces of one barcode as raw text; the numeric values are parsed only when the
        /// getters ask for them.
        /// </summary>
        public class BarcodeInfo
        {
            public string barcode;
            public string gramString;
            public string ordinalString;
            public string checkdigit;

            //Kg ya da adetini de döndürür.
            public decimal getQuantityKiloGram()
            {
                decimal quantity = getQuantityGram();
                // A value above 1 is taken as grams and divided by 1000, so "01250" gives 1.25; a
                // value of 1 or less is returned unchanged.
                if (quantity>1)
                    quantity /= 1000;
                return quantity;
            }

            public decimal getQuantityGram()
            {
                // Null or empty text returns 0 without parsing.
                if (string.IsNullOrEmpty(gramString)) return 0;
                return DataService.decimal_TryParse(gramString, 0);
            }

            public decimal getOrdinalQuantity()
            {
                // Null or empty text returns 0 without parsing.
                if (string.IsNullOrEmpty(ordinalString)) return 0;
                return DataService.decimal_TryParse(ordinalString, 0);
            }

            internal bool hasAnyQuantityInfo()
            {
                // True when either part is non-empty; the fallback info has an ordinal of "1", so
                // it counts as having quantity info.
                return !string.IsNullOrEmpty(ordinalString) ||! string.IsNullOrEmpty(gramString);
            }
        }
    }
}
