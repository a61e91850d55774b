/*
 * Applies the font override to a group box's caption appearance, then translates its caption text.
 */
using System;
using i18n;
using DevExpress.XtraEditors;
using dortarel.Gui;
using System.Windows.Forms;

namespace dortarel.i18ntranslators
{
    class GroupControlTranslator : ITranslator
    {
        public void translate(Object p)
        {
            GroupControl groupControl = (GroupControl)p;
            if (FontHandler.hasOverride())
                groupControl.AppearanceCaption.Font = FontHandler.getFont(groupControl.AppearanceCaption.Font);
            groupControl.Text = i18n.i18n.t(groupControl.Text);
        }
    }
}
