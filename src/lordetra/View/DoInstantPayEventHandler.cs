/*
 * Declares a payment callback that returns a bool and takes the PaymentType by reference, so a
 * handler can change it. Every parameter after customerName is optional.
 */
using lordetra.Model;

namespace lordetra.View
{
    public delegate bool DoInstantPayEventHandler(ref PaymentType paymentType,
        decimal discountRate,
        string paymentGroup,
        string paymentMethod,
        string customerName,
        decimal discTotal = 0,
        string quickDiscountComment = "",
        string okcSeriNo = "",
        bool bKasayaGit = true,
        bool hizliSatis = false);
}
