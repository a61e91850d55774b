/*
 * Declares a callback that receives one discount value as a decimal.
 */
namespace lordetra.View
{
    public delegate void DoDiscountEventHandler(decimal discount);
}
