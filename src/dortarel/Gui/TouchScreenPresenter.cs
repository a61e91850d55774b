using System.Drawing;
using lordetra.Model;

namespace dortarel.Gui
{
    /// <summary>
    /// Sizes of the touch-screen buttons, and the selection that the touch screen passes along
    /// with its events.
    /// </summary>
    public class TouchScreenPresenter
    {
        public static Font defaultButtonFontLarge = new Font("Tahoma", 14F, FontStyle.Bold);

        /// <summary>
        /// One step of the "defaultButtonSize" setting adds 20 pixels to an 80x60 button.
        /// </summary>
        public static Size getDefaultButtonSize()
        {
            int step = SettingsModel.getButtonBoyut();
            return new Size(80 + step * 20, 60 + step * 20);
        }

        public class Selected
        {
            public int selectedMenuId;
            public int selectedMenuSiraNo;
            public int selectedProductId;
            public string tagTable;
        }
    }
}
