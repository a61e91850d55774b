/*
 * Stores each currency's rate as a named value keyed by EXCHANGE_RATE_ plus the code, and converts
 * amounts to and from the default currency, rounded to two places.
 */
using System;
using lordetra.Data;

namespace lordetra.Model
{
    public class ExchangeRatesModel
    {
        const string PREFIX = "EXCHANGE_RATE_";

        public static ExchangeRatesModel getInstance() { return instance; }
        
        static ExchangeRatesModel instance = new ExchangeRatesModel();

        public decimal getExchangeRate(string p)
        {
            var strValue = DataService.get().getNamedValue(PREFIX + p);
            return DataService.getDecimal(strValue, 1);
        }

        public void setExchangeRate(string exrate, decimal rate)
        {
            // Rates at or below 0.001, zero and negatives included, are stored as 1, so
            // FromDefaultCurrency never divides by a stored zero.
            if (rate <= (decimal)0.001) rate = 1;
            DataService.get().setNamedValue(PREFIX + exrate, rate.ToString(), false);
        }

        internal decimal ToDefaultCurrency(string p, decimal grandTotal)
        {
            // With rate 30.5 and total 10.123, the product is 308.7515, which rounds to 308.75. By
            // default Math.Round rounds midpoints to even.
            return Math.Round(getExchangeRate(p) * grandTotal,2);
        }

        internal decimal FromDefaultCurrency(string p, decimal grandTotal)
        {
            return Math.Round(grandTotal / getExchangeRate(p),2);
        }
    }
}
