using System.Drawing;

namespace dortarel.Gui
{
    /// <summary>
    /// Sizes and fonts of the touch screen buttons, and the item picked on the touch screen.
    /// </summary>
    public class TouchScreenPresenter
    {
        public static Font defaultButtonFontLarge = new Font("Tahoma", 12F, FontStyle.Bold);

        public static Size getDefaultButtonSize()
        {
            return new Size(110, 60);
        }

        /// <summary>
        /// The menu, its row and the product picked; tagTable names the list it was picked from
        /// ("Choice1", "Choice2", "Options").
        /// </summary>
        public class Selected
        {
            public int selectedMenuId;
            public int selectedMenuSiraNo;
            public int selectedProductId;
            public string tagTable;
        }
    }
}
