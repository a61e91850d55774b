/*
 * Translates a ribbon top-down: each page's text, then each group's text within that page, then
 * the caption of every item link in that group. Captions are set on the links rather than on the
 * items themselves. No font override is applied here.
 */
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using i18n;
using System;
using System.Windows.Forms;
using dortarel.Gui;

namespace dortarel.i18ntranslators
{
    public class RibbonControllerTranslator : ITranslator
    {
        public void translate(Object p)
        {
            RibbonControl ribbonCtrl = (RibbonControl)p;
            foreach (RibbonPage page in ribbonCtrl.Pages)
            {
                page.Text = i18n.i18n.t(page.Text);
                foreach (RibbonPageGroup group in page.Groups)
                {
                    group.Text = i18n.i18n.t(group.Text);
                    foreach (BarItemLink bl in group.ItemLinks)
                    {
                        bl.Caption = i18n.i18n.t(bl.Caption);
                    }
                }
            }
        }
    }
}
