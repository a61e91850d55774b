/*
 * A plain data record for a campaign. The start date is required, while the end date, time strings
 * and day list default to null when no limit is set. Its detail rows are kept in a BindingList.
 */
using System;
using System.ComponentModel;

namespace dortarel.Model.Campaign
{
    public class Campaign
    {
        public int Id { get; set; }
        public string CampaignName { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; } = null;
        public string StartTime { get; set; } = null;
        public string EndTime { get; set; } = null;
        public string DaysOfWeek { get; set; } = null;
        /// <summary>
        /// BindingList raises change events as rows are added or removed, so any control bound to
        /// it sees edits to the detail rows.
        /// </summary>
        public BindingList<CampaignDetail> Satirlar { get; set; }
        public bool IsSynced { get; set; }
        public bool IsUpdated { get; set; }
    }
}
