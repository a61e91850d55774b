/*
 * Carries one product cost record: ProductName and Options, Cost and BomCost, a CostStart and
 * CostEnd window, a DateRange string, a CountId link, and synced and updated flags.
 */
using System;

namespace dortarel.Model.Cost
{
    public  class CostItem
    {
        public int Id { get; set; }
        public int CountId { get; set; }
        public string ProductName { get; set; }
        public string Options { get; set; }
        public decimal Cost { get; set; }
        public decimal BomCost { get; set; }
        public DateTime CostStart { get; set; }
        public DateTime CostEnd { get; set; }
        public string DateRange { get; set; }
        public bool IsSynced { get; set; }
        public bool IsUpdated { get; set; }
    }
}
