/*
 * Lists three source kinds, with implicit values 0, 1 and 2 in declaration order.
 */
namespace dortarel.Model.Count
{
    public enum KAYNAK
    {
        SAYIM,
        FATURA,
        IRSALIYE,
    }
}
