using System.Windows.Forms;

namespace dortarel.Gui
{
    /// <summary>
    /// Asks a yes/no/cancel question; returns DialogResult.Yes, No or Cancel.
    /// </summary>
    public class YesNoCancelMessageBox
    {
        public static DialogResult Show(string text, string caption)
        {
            return MessageBox.Show(text, caption, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
        }
    }
}
