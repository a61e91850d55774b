/*
 * Sends phone order tickets to PrintQueue: whole orders, single cancelled lines, and cancelled
 * whole orders under the "PAKET" tag. It also keeps the rows added during product selection, so
 * cancelling such a row prints nothing. That list lives as long as the instance, which the entry
 * form shares with its selection screens.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using lordetra;
using lordetra.Data;
using lordetra.Model.PhoneOrder;
using lordetra.Printing;
using dortarel.server;

namespace lordetra.Controller.PhoneOrder
{
    public class PhoneOrderPrinting
    {
        /// <summary>
        /// DataRow does not override equality, so only the same row object that was added is
        /// skipped.
        /// </summary>
        List<DataRow> newlyAddedRows = new List<DataRow>();

        public void print( PhoneOrderModel m_model )
        {
            PrintQueue.addPhoneOrder(m_model);
        }

        public void printCancelItem(DataRow row)
        {
            //Row Ekleme Print i iptal yapma
            if (newlyAddedRows.Contains(row))
                return;

            // The row is copied into a one-row table with the same columns, so the queued ticket
            // does not hold the live order table.
            DataTable dt = row.Table.Clone();
            dt.Rows.Add(row.ItemArray);

            PrintQueue.addCancelOrder(dt, "PAKET");
        }

        public void printCancelOrder(DataRow row)
        {
            string HeaderId = row["HeaderId"].ToString();

            SqlData data = DataService.get();
            // Loads all lines of the order named by the row's HeaderId and copies them into a new
            // table with the same columns before queueing.
            DataTable dt2 = data.getOrderLines(Convert.ToInt32(HeaderId));

            DataTable dt = dt2.Clone();

            foreach (DataRow r in dt2.Rows)
            {
                dt.Rows.Add(r.ItemArray);
            }

            PrintQueue.addCancelOrderMultiple(dt, "PAKET");
        }

        public void printCancelOrder(DataTable dt)
        {
            PrintQueue.addCancelOrderMultiple(dt, "PAKET");
        }


        /// <summary>
        /// Same as the row overload, but takes the header id directly.
        /// </summary>
        public void printHeaderIdCancelOrder(int headerId)
        {
            SqlData data = DataService.get();
            DataTable dt2 = data.getOrderLines(Convert.ToInt32(headerId));

            DataTable dt = dt2.Clone();

            foreach (DataRow r in dt2.Rows)
            {
                dt.Rows.Add(r.ItemArray);
            }
            PrintQueue.addCancelOrderMultiple(dt, "PAKET");
        }


        public void AddNewlyAddedRow(DataRow row)
        {
            newlyAddedRows.Add(row);
        }

    }
}
