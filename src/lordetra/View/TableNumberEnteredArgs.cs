/*
 * Holds a table number plus a customer name, table group and reservation id. The shorter
 * constructors chain to the full one and fill in defaults.
 */
using System;

namespace lordetra.View
{
    public class TableNumberEnteredArgs
    {
        public string tableNo;
        public String seciliMasaGroup;
        public string customerName;
        public int reservationId;

        /// <summary>
        /// Example: new TableNumberEnteredArgs("5") chains through the two-argument form and ends
        /// with an empty customer name and group and a reservationId of 0.
        /// </summary>
        public TableNumberEnteredArgs(string tableNo) : this(tableNo, "")
        {
        }

        public TableNumberEnteredArgs(string tableNo, string customerName) : this(tableNo, customerName, "", 0)
        {
        }

        public TableNumberEnteredArgs(string tableNo, string customerName, string seciliMasaGroup, int reservationId)
        {
            this.tableNo = tableNo;
            this.customerName = customerName;
            this.seciliMasaGroup = seciliMasaGroup;
            this.reservationId = reservationId;
        }
    }
}
