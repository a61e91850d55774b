/*
 * Applies the font override to a DevExpress label when set, then translates its text.
 */
using System;
using DevExpress.XtraEditors;
using i18n;

namespace dortarel.i18ntranslators
{
    class LabelControlTranslator : ITranslator
    {
        public void translate(Object p)
        {
            LabelControl tb = (LabelControl)p;
            if (FontHandler.hasOverride())
                tb.Font = FontHandler.getFont(tb.Font);
            tb.Text = i18n.i18n.t(tb.Text);
        }
    }
}
