/*
 * Shows information and error text in standard message boxes; the form itself is never shown.
 */
using System;
using System.Windows.Forms;
using lordetra.Model;
using lordetra.View;

namespace lordetra.Gui
{
    /// <summary>
    /// Shows messages and errors in a message box.
    /// </summary>
    public class MessageView : dortarel.Gui.BaseForm, IMessageView
    {
        public void Show(string p)
        {
            MessageBox.Show(p, i18n.i18n.t("Bilgi"), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public void ShowError(Exception e)
        {
            // Only the exception's Message is shown; its type and stack trace are not.
            ShowError(e.Message);
        }

        public void ShowError(string p)
        {
            MessageBox.Show(p, i18n.i18n.t("Hata"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public void View(bool visible)
        {
        }

        public void SetModel(BaseModel model)
        {
        }
    }
}
