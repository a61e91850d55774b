/*
 * Plain data holder for one kitchen order entry: integer and string identifiers, a decimal Adet
 * quantity, several free-text fields and a DateTime; it has no logic or validation.
 */
using System;

namespace dortarel.Model.Kitchen
{
    public class KitchenOrderModel
    {
        public int Id{ get;set;}

        public string OrderId { get; set; }

		public String Masa { get; set; }

        public String UrunAdi { get; set; }

        public decimal Adet { get; set; }

        public String UserName { get; set; }

        public String Choice1 { get; set; }

        public String Choice2 { get; set; }

        public String Options { get; set; }

        public String Comment { get; set; }

        public String Prepare { get; set; }

        public DateTime Date { get; set; }
    }
}
