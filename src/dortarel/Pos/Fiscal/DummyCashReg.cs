/*
 * Simulates a cash register by writing each operation to the log between fixed marker lines
 * instead of driving a device. send waits ten seconds before logging the bill total, and startFis
 * keeps an increasing receipt counter in local settings. Other operations only log or do nothing,
 * and sendBaslik throws NotSupportedException.
 */
using System;
using lordetra.Model;
using System.Data;
using lordetra.Data;
using lordetra.Log;
using dortarel.Model;
using System.Threading;

namespace dortarel.Pos.Fiscal
{
    public class DummyCashReg : ICashReg
    {
        public void cancelBelge(IBillModel bm, DataRow row,string reason)
        {
            printOpen("cancel-belge");
        }
        private void printOpen(string v)
        {
            LogManager.log("\n**********DUMMY-CASHREG-OUTPUT-BEGIN\n" + v + "\n**********DUMMY-CASHREG-OUTPUT-END");
        }

        public void send(IBillModel bm,Payment p)
        {
            // Blocks the calling thread for 10000 ms before the total is logged.
            Thread.Sleep(10000);
            printOpen("send belge total:"+bm.getTotal());
        }
        public void sendAdvance(Payment p)
        {
        }

        public void izBirak(string p1, decimal p2)
        {
            printOpen("izbirak table:" + p1 + " total:" + p2);
        }

        public bool start()
        {
            printOpen("dummy cashreg start!");
            return true;
        }

        public void stop()
        {
        }

        public void sendGiderPusulasi(IBillModel bm, Payment p)
        {
            printOpen("sendGiderPusulasi total:" + bm.getTotal());
        }

        public string startFis(string table)
        {
            // The counter is read with default "1" (and 1 if unparseable), incremented, and saved
            // before returning. For example, a stored "7" yields "8" and stores "8", and a first
            // call with no setting yields "2".
            int lastNo=DataService.getInt(DataService.getLocalSettings().getValue("DummyCashReg_lastno","1"), 1);
            lastNo++;
            DataService.getLocalSettings().setValue("DummyCashReg_lastno", "" + lastNo);
            LogManager.log("startFis for table:" + table+" fisno:"+lastNo);
            return ""+lastNo;
        }

        public VegaIngenicoWrapper.jsonobjects.SatisSonuc sendBaslik(VegaIngenicoWrapper.jsonobjects.Baslik baslikj, string tableNo)
        {
            throw new NotSupportedException();
        }

        public bool hasDebitSupport()
        {
            return true;
        }

        public bool hasOnlineSupport()
        {
            return true;
        }

        public void createIniqueID()
        {
        }

        public void createCash()
        {
        }
    }
}
