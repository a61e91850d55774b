/*
 * Applies the font override to the tab headers of the control. It then translates the text of
 * every tab page in order.
 */
using DevExpress.XtraBars;
using DevExpress.XtraTab;
using i18n;
using System;

namespace dortarel.i18ntranslators
{
    class XtraTabControlTranslator : ITranslator
    {
        public void translate(Object p)
        {
            XtraTabControl tabControol = (XtraTabControl)p;
            if (FontHandler.hasOverride())
                tabControol.AppearancePage.Header.Font = FontHandler.getFont(tabControol.AppearancePage.Header.Font);

            for (int i = 0; i < tabControol.TabPages.Count; i++) {
                tabControol.TabPages[i].Text = i18n.i18n.t(tabControol.TabPages[i].Text);
            }
        }
    }
}
