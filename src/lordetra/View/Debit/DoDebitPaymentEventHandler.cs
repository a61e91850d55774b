/*
 * Declares a callback carrying payment amounts per method, a discount, a description, a header id
 * and card names.
 */
namespace lordetra.View.Debit
{
    public delegate void DoDebitPaymentEventHandler(decimal cash, decimal credit, decimal ticket, decimal online, decimal discount, string description, int headerId, string krediKarti, string yemekKarti);
}
