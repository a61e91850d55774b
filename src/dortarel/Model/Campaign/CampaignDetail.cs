using System.Collections.Generic;

namespace dortarel.Model.Campaign
{
    /// <summary>
    /// One rule of a campaign: every SoldQuantity units of SoldProducts on a bill make up to
    /// FreeQuantity units of FreeProducts free ("buy 2, get 1 free").
    /// </summary>
    public class CampaignDetail
    {
        public int Id { get; set; }
        public int CampaignId { get; set; }
        public decimal SoldQuantity { get; set; }
        public decimal FreeQuantity { get; set; }
        public List<SelectedProduct> SoldProducts { get; set; }
        public List<SelectedProduct> FreeProducts { get; set; }
    }
}
