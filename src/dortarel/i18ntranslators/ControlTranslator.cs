/*
 * The translator for whole forms. For a Form it applies the font override and translates the title
 * bar text. It then hands the control's context menu to i18n.i18n.p and walks every child control
 * depth-first. Each child is passed to i18n.i18n.p before its own children are visited, so parents
 * are always handled ahead of what they contain.
 */
using System;
using System.Windows.Forms;

namespace dortarel.i18ntranslators
{
    public class ControlTranslator : i18n.ITranslator
    {
        public void translate(Object p)
        {
            Control c = (Control)p;

            if (c is Form)
            {
                Form f = (Form)c;
                if (FontHandler.hasOverride())
                {

                    f.Font = FontHandler.getFont(f.Font);
                }
                f.Text = i18n.i18n.t(f.Text);
            }
            if (c.ContextMenuStrip != null)
            {
                i18n.i18n.p(c.ContextMenuStrip);
            }

            foreach (Control st in c.Controls)
            {
                translateInternal(st);
            }
        }

        /// <summary>
        /// Recursive step: first the child's context menu, then the child itself, then all of its
        /// descendants in order.
        /// </summary>
        private void translateInternal(Control control)
        {

            if (control.ContextMenuStrip != null)
            {
                i18n.i18n.p(control.ContextMenuStrip);
            }
            
            i18n.i18n.p(control);
            foreach (Control st in control.Controls)
            {
                translateInternal(st);
            }
        }
    }
}
