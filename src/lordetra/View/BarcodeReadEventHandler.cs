/*
 * Declares a callback that receives one barcode string per read.
 */
namespace lordetra.View
{

#pragma warning disable CS1970 // Delegate type is not CLSCompliant
    public delegate void BarcodeReadEventHandler(string barcode);
#pragma warning restore CS1970 // Delegate type is not CLSCompliant
}
