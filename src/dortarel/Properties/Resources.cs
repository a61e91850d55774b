using System.Drawing;

namespace dortarel.Properties
{
    /// <summary>
    /// Images the forms use. The barcode picture is a blank placeholder of the picture's size.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap Code_128_Barcode_Graphic
        {
            get { return new Bitmap(300, 100); }
        }
    }
}
