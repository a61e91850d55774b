/*
 * Application exception for fiscal register failures; the Vera register throws it when a sale
 * fails.
 */
using System;

namespace dortarel.Pos.Fiscal
{
    public class FiscalError:ApplicationException 
    {
        public FiscalError():base()
        {

        }
        public FiscalError(string message) : base(message)
        {

        }
    }
}
