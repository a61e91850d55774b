/*
 * Applies the font override to a button when one is set, then translates the button's text only if
 * the button has a Name. Unnamed buttons keep their text as is.
 */
using DevExpress.XtraBars;
using System;
using System.Windows.Forms;
using i18n;
using DevExpress.XtraEditors;
using dortarel.Gui;

namespace dortarel.i18ntranslators
{
    class ButtonTranslator : ITranslator
    {
        public void translate(Object p)
        {
            SimpleButton b = (SimpleButton)p;
            if (FontHandler.hasOverride())
                b.Font = FontHandler.getFont(b.Font);

            if (!String.IsNullOrEmpty(b.Name))
                b.Text = i18n.i18n.t(b.Text);
        }
    }
}
