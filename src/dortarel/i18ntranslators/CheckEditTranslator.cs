/*
 * Replaces a CheckEdit's caption with its translation. This translator leaves the font unchanged.
 */
using DevExpress.XtraEditors;
using i18n;
using System;

namespace dortarel.i18ntranslators
{
    public class CheckEditTranslator : ITranslator
    {
        public void translate(Object p)
        {          
            CheckEdit ce = (CheckEdit)p;
            ce.Text = i18n.i18n.t(ce.Text);
        }
    }
}
