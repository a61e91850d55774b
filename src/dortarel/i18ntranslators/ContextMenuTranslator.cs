/*
 * Applies the font override to the whole strip, then translates the text of each entry in its
 * top-level Items collection. Nested drop-down entries are not walked here.
 */
using System;
using System.Windows.Forms;
using i18n;

namespace dortarel.i18ntranslators
{
    class ContextMenuTranslator : ITranslator
    {
        public void translate(Object p)
        {
            ContextMenuStrip cm = (ContextMenuStrip)p;
            if (FontHandler.hasOverride())
            {
                cm.Font = FontHandler.getFont(cm.Font);
            }
            for (int i = 0; i < cm.Items.Count; i++) {
                cm.Items[i].Text = i18n.i18n.t(cm.Items[i].Text);
            }
        }
    }
}
