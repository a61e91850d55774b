/*
 * Declares a POS target with a named parameter, an order model plus a Payment, and a send call.
 */
using lordetra.Data;
using lordetra.Model;

namespace lordetra.Pos
{
    public interface IPos
    {
        string getParameterName();
        void setParameterValue(string p);
        void setModel(HasOrderData iBillModel, Payment p);
        void send();
    }
}
