/*
 * Goes through every layout item, applying the font override to its caption appearance. It
 * translates the caption text only for items whose caption is visible.
 */
using System;
using i18n;
using DevExpress.XtraLayout;
using DevExpress.XtraLayout.Utils;
using DevExpress.Utils;

namespace dortarel.i18ntranslators
{
    public class LayoutControlTranslator : ITranslator
    {
        public void translate(Object p)
        {
            LayoutControl lc = (LayoutControl)p;

            for (int i = 0; i < lc.Items.Count; i++)
            {
                BaseLayoutItem li = lc.Items[i];
                if (FontHandler.hasOverride())
                    li.AppearanceItemCaption.Font = FontHandler.getFont(li.AppearanceItemCaption.Font);
                // Items with hidden captions keep their original text.
                if (li.TextVisible)
                {
                    li.Text = i18n.i18n.t(li.Text);
                }
            }
        }
    }
}
