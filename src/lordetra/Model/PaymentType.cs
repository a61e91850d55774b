/*
 * Lists five payment kinds with implicit values, from cash at 0 to debit at 4.
 */
namespace lordetra.Model
{
    public enum PaymentType
    {
        cash,
        credit,
        ticket,
        online,
        debit,
    }
}
