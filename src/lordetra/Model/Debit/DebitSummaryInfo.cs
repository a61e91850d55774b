/*
 * Balance is debit minus payments; openTables is kept apart and not included.
 */
using System;

namespace lordetra.Model.Debit
{
    public class DebitSummaryInfo
    {
        public Decimal debit;
        public Decimal payments;

        public Decimal openTables;

        public Decimal getBalance()
        {
            return debit - payments;
        }
    }
}
