using System.Windows.Forms;

namespace dortarel.Gui
{
    /// <summary>
    /// Base of the program's views.
    /// </summary>
    public class BaseForm : Form
    {
    }
}
