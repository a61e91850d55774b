/*
 * Carries an AAF value and a Quantity for one STOKIND, plus synced and updated flags.
 */
namespace dortarel.Model.Cost
{
    public  class AafItem
    {
        public int STOKIND { get; set; }
        public decimal AAF { get; set; }
        public decimal Quantity { get; set; }
        public bool IsSynced { get; set; }
        public bool IsUpdated { get; set; }
    }
}
