/*
 * Maps product names to ARGB colour values using rules read from product_colors.txt in the
 * application directory. The single instance is created on the first getInstance call and reads
 * the file only once. It parses each line into a ColorInfo that holds a wildcard pattern and a
 * colour. getColor tries the rules in file order and returns the colour of the first match, or 0
 * when nothing matches. A colour is either a name from a fixed table or a hex value, and a hex
 * value without an alpha byte is made fully opaque.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;

namespace lordetra.Data
{
    public class ProductsColorManager
    {

        #region internal state data

        string data;
        static ProductsColorManager instance;
        List<ColorInfo> list = new List<ColorInfo>(100);
        #endregion

        ProductsColorManager()
        {
            // Any exception while reading leaves the data empty, so the instance starts with no
            // rules and getColor returns 0 for every name.
            try
            {
                this.data = FileOperations.readStringFromFile(getFileName());
            }
            catch (Exception)
            {
                this.data = "";
            }
            parse();
        }

        private void parse()
        {
            // Each rule is one line of the form pattern, tab, colour. The text is split on CR and
            // LF as separators, so both CRLF and LF line endings work; a line without exactly two
            // tab-separated fields is skipped.
            string[] lines = data.Split(new char[] { '\r', '\n' });
            foreach (String line in lines)
            {
                ColorInfo ci = parseColorInfo(line.Trim(new char[] { '\n' }));
                
                if(ci!=null)
                    list.Add(ci);
            }
        }

        public static ColorInfo parseColorInfo(string l)
        {
            // The pattern is kept as written, without trimming, so stray spaces around it take
            // part in matching.
            String[] words = l.Split(new char[]{'\t'});
            if (words.Length != 2)
                return null;
            ColorInfo ci = new ColorInfo();
            ci.setColorString(words[1]);
            ci.pattern = words[0];
            return ci;
        }

        public static ProductsColorManager getInstance()
        {
            if (instance == null)
            {
                instance = new ProductsColorManager();
            }
            return instance;
        }

        /// <summary>
        /// Rule order matters: the first matching pattern in the file decides the colour. A rule
        /// whose colour failed to parse also gives 0.
        /// </summary>
        public int getColor(string p)
        {
            foreach (ColorInfo ci in list)
            { 
                if (ci.isMatched(p))
                {
                    return ci.getColor();
                }
            }
            return 0;
        }

        public class ColorInfo
        {

            /// <summary>
            /// Each entry is a colour name, a tab and an eight-digit hex value; parseColor matches
            /// the name exactly and case-sensitively.
            /// </summary>
            static string[] knownColors = new string[] { 
                "KIRMIZI\tFFFF0000",
                "SARI\tFFF7FE2E",
                "MAVİ\tFF0000FF",
                "YEŞİL\tFF00FF00",
                "MOR\tFF9A2EFE",
                "PEMBE\tFFFF33CC",
                "TURUNCU\tFFFF8000"

            };

            public String pattern;
            private String colorString;
            int colorValue=0;

            public int getColor()
            {
                return colorValue;
            }

            public String getColorString()
            {
                return this.colorString;
            }

            public static int parseColor(string p)
            {
                int colorv = 0;
                try
                {
                    
                    foreach (String s in knownColors)
                    {
                        String[] words = s.Split(new char[]{'\t'});
                        if (p.Equals(words[0]))
                        {
                            // Table values already carry their alpha byte, so they are returned
                            // without the OR below.
                            return Convert.ToInt32(words[1], 16);
                        }
                    }
                    // Leading and trailing '#' and spaces are stripped before parsing. Text that
                    // is not hex, or is too large for 32 bits, throws, and the catch shows an
                    // error box while the colour stays 0.
                    colorv = Convert.ToInt32(p.Trim(new char[]{'#',' '}), 16);
                    // The OR with FF000000 forces full alpha: "#00FF00" parses to 0x0000FF00 and
                    // becomes 0xFF00FF00, which is a negative int.
                    colorv = Convert.ToInt32("FF000000", 16) | colorv;
                }
                catch(Exception)
                {
                    lordetra.Model.MsgBox.ShowError(
                        String.Format(i18n.i18n.t("{0} renk ifadesi geçerli bir renk değerine dönüştürülemedi. Geçerli renk ifadeleri için http://sefim.example")
                        ,p));
                }
                return colorv;
            }

            /// <summary>
            /// Trim removes every leading and trailing '*'. Example: "Pizza.Large" is matched by
            /// "Pizza*" as a prefix, by "*Large" as a suffix and by "*za.La*" as contained text. A
            /// lone "*" trims to "" and matches any name, and a pattern with no star must equal the
            /// name.
            /// </summary>
            public static bool isMatched(String pattern, String searchString)
            {
                if (pattern.StartsWith("*"))
                {
                    if (pattern.EndsWith("*"))
                        return searchString.Contains(pattern.Trim(new char[] { '*' }));
                    else
                        return searchString.EndsWith(pattern.Trim(new char[] { '*' }));

                }
                else
                {
                    if (pattern.EndsWith("*"))
                        return searchString.StartsWith(pattern.Trim(new char[] { '*' }));
                    else
                        return searchString.Equals(pattern);
                }
            }

            internal bool isMatched(string p)
            {
                return isMatched(pattern, p);
            }

            internal void setColorString(string p)
            {
                this.colorString = p;
                this.colorValue = ColorInfo.parseColor(p);
            }


        }


        public static string getFileName()
        {
            return FileOperations.getApplicationDir() + "\\product_colors.txt";
        }

    }
}
