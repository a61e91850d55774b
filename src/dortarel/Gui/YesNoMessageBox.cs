using System.Windows.Forms;

namespace dortarel.Gui
{
    /// <summary>
    /// Asks a yes/no question; returns DialogResult.Yes or DialogResult.No.
    /// </summary>
    public class YesNoMessageBox
    {
        public static DialogResult Show(string text, string caption)
        {
            return MessageBox.Show(text, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }
    }
}
