/*
 * Declares what a cash register implementation provides: starting and stopping, sending bills,
 * advances and expense slips with a Payment, cancelling a document with a reason, and reporting
 * debit and online support.
 */
using System;
using lordetra.Data;
using lordetra.Model;

namespace dortarel.Pos.Fiscal
{
    public interface ICashReg
    {
        void cancelBelge(IBillModel bm, System.Data.DataRow row, String reason);
        void send(IBillModel bm, Payment p);
        void sendAdvance(Payment p);
        void izBirak(string tableNumber, decimal currentTotal);
        bool start();
        void stop();
        void sendGiderPusulasi(IBillModel bm, Payment p);
        string startFis(string table);
        bool hasDebitSupport();
        bool hasOnlineSupport();
        void createIniqueID();
        void createCash();
    }
}
