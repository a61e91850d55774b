/*
 * Applies the font override to a WinForms Label when set, then translates its text.
 */
using i18n;
using System;
using System.Windows.Forms;

namespace dortarel.i18ntranslators
{
    class LabelTranslator : ITranslator
    {
        public void translate(Object p)
        {
            Label tb = (Label)p;
            if (FontHandler.hasOverride())
            {
                tb.Font = FontHandler.getFont(tb.Font);
            }
            tb.Text = i18n.i18n.t(tb.Text);
        }
    }
}
