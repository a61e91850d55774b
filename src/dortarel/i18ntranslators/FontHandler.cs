/*
 * Holds the optional font-family override, read once from the local "FontOverride" setting and
 * cached in a static field. An empty setting means no override, and every other translator checks
 * hasOverride before touching fonts. On the first read of a non-empty value, it also sets the
 * DevExpress default appearance font to that family at 8.5 points.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace dortarel.i18ntranslators
{
    public class FontHandler
    {
        /// <summary>
        /// Null until the first getOverrideFont call loads it, and never reloaded after that.
        /// </summary>
        static String fontName = null;
        public static Font getFont(Font baseFont)
        {
            if (!hasOverride())
            {
                return baseFont;
            }
            else
            {
                // Only Tahoma fonts are swapped. For example, Tahoma 9pt Bold becomes the override
                // family at 9pt Bold, while an Arial font is returned unchanged.
                if (!"Tahoma".Equals(baseFont.FontFamily.Name)) {
                    return baseFont;
                }
                return new Font(getOverrideFont(), baseFont.Size, baseFont.Style);
            }
        }
        public static Boolean hasOverride()
        {
            return !("".Equals(getOverrideFont()));
        }
        public static String getOverrideFont()
        {
    
            if (fontName == null)
            {
                
                fontName = lordetra.Data.DataService.getLocalSettings().getValue("FontOverride", "");
                if (!"".Equals(fontName)){
                    
                    DevExpress.Utils.AppearanceObject.DefaultFont = new Font(fontName, 8.5f);
     
                } 
            }
            return fontName;
        }
    }
}
