using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using lordetra.Data;

namespace dortarel.Model.Campaign
{
    /// <summary>
    /// Applies the campaigns that are running now to the lines of a bill or order and keeps the
    /// campaign product links in step with the products and their choices.
    /// Tables: Campaign, CampaignDetail, CampaignProduct (IsFree 0 = a product to buy, 1 = a
    /// product given free; a null Choice1Id/Choice2Id matches any choice).
    /// </summary>
    public class CampaignModel
    {
        /// <summary>
        /// Marks the lines of orderTable anew: lines a campaign made free get their OriginalPrice
        /// back and every campaign mark is cleared, then each running campaign rule, as many times
        /// as the lines allow, marks the bought lines CampaignSold and makes the cheapest free
        /// lines (whole lines only) CampaignFree with Price 0; CampaignDetailId names the rule.
        /// addedRow (when not already in the table) counts as one more line; removedRow (which is
        /// leaving the table, so it is cleared too) and lines
        /// being cancelled (Canceling), given free (Ikram), wasted (Zayi) or returned (quantity
        /// 0 or less) count for nothing.
        /// </summary>
        public void ProcessCampaign(DataTable orderTable, DataRow addedRow, DataRow removedRow)
        {
            List<DataRow> rows = orderTable.Select().ToList();
            if (addedRow != null && addedRow.RowState != DataRowState.Deleted && !rows.Contains(addedRow))
                rows.Add(addedRow);

            foreach (DataRow row in rows)
            {
                if (DataService.getBoolean(row["CampaignFree"]) && !(row["OriginalPrice"] is DBNull))
                    row["Price"] = row["OriginalPrice"];
                row["CampaignFree"] = false;
                row["CampaignSold"] = false;
                row["CampaignDetailId"] = 0;
            }

            // Units of each line not yet used by a rule.
            Dictionary<DataRow, decimal> available = new Dictionary<DataRow, decimal>();
            foreach (DataRow row in rows)
            {
                if (row == removedRow || flag(row, "Canceling") || flag(row, "Ikram") || flag(row, "Zayi"))
                    continue;
                decimal qty = DataService.getDecimal(row["Quantity"]);
                if (qty > 0)
                    available[row] = qty;
            }
            if (available.Count == 0)
                return;

            foreach (Campaign campaign in getActiveCampaigns(DateTime.Now))
            {
                foreach (CampaignDetail detail in campaign.Satirlar)
                {
                    if (detail.SoldQuantity <= 0 || detail.FreeQuantity <= 0)
                        continue;
                    while (applyOnce(detail, available)) { }
                }
            }
        }

        /// <summary>
        /// One application of the rule; nothing is marked or used up when it does not fit.
        /// </summary>
        private bool applyOnce(CampaignDetail detail, Dictionary<DataRow, decimal> available)
        {
            Dictionary<DataRow, decimal> taken = new Dictionary<DataRow, decimal>();
            decimal need = detail.SoldQuantity;
            foreach (DataRow row in available.Keys.Where(r => available[r] > 0 && matches(r, detail.SoldProducts))
                .OrderByDescending(r => DataService.getDecimal(r["OriginalPrice"])).ToList())
            {
                decimal take = Math.Min(available[row], need);
                taken[row] = take;
                need -= take;
                if (need <= 0)
                    break;
            }
            if (need > 0)
                return false;

            List<DataRow> free = new List<DataRow>();
            decimal freeLeft = detail.FreeQuantity;
            foreach (DataRow row in available.Keys.Where(r => !taken.ContainsKey(r) && matches(r, detail.FreeProducts)
                && available[r] == DataService.getDecimal(r["Quantity"]))
                .OrderBy(r => DataService.getDecimal(r["OriginalPrice"])).ToList())
            {
                decimal qty = available[row];
                if (qty <= freeLeft)
                {
                    free.Add(row);
                    freeLeft -= qty;
                }
            }
            if (free.Count == 0)
                return false;

            foreach (KeyValuePair<DataRow, decimal> t in taken)
            {
                available[t.Key] -= t.Value;
                t.Key["CampaignSold"] = true;
                t.Key["CampaignDetailId"] = detail.Id;
            }
            foreach (DataRow row in free)
            {
                available[row] = 0;
                row["CampaignFree"] = true;
                row["Price"] = 0m;
                row["CampaignDetailId"] = detail.Id;
            }
            return true;
        }

        private static bool matches(DataRow row, List<SelectedProduct> products)
        {
            int productId = DataService.getInt(row["ProductId"], 0);
            int choice1Id = DataService.getInt(row["Choice1Id"], -1);
            int choice2Id = DataService.getInt(row["Choice2Id"], -1);
            return products.Any(p => p.ProductId == productId
                && (p.Choice1Id == null || p.Choice1Id == choice1Id)
                && (p.Choice2Id == null || p.Choice2Id == choice2Id));
        }

        private static bool flag(DataRow row, string column)
        {
            return row.Table.Columns.Contains(column) && DataService.getBoolean(row[column]);
        }

        /// <summary>
        /// Campaigns whose dates hold now; StartTime/EndTime ("HH:mm", an end before the start
        /// runs past midnight) and DaysOfWeek ("1,2,...", 1 = Monday ... 7 = Sunday) limit them
        /// further when set.
        /// </summary>
        private List<Campaign> getActiveCampaigns(DateTime now)
        {
            List<Campaign> list = new List<Campaign>();
            DataSet ds = DataService.get().getDataSet("select * from Campaign where StartDate<=@par1 and (EndDate is null or EndDate>=@par2) order by Id",
                null, now, now.Date);
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                Campaign campaign = new Campaign();
                campaign.Id = DataService.getInt(row["Id"], 0);
                campaign.CampaignName = DataService.getString(row["CampaignName"]);
                campaign.StartDate = DataService.getDateTime(row["StartDate"], now);
                campaign.EndDate = row["EndDate"] is DBNull ? (DateTime?)null : DataService.getDateTime(row["EndDate"], now);
                campaign.StartTime = nullableString(row["StartTime"]);
                campaign.EndTime = nullableString(row["EndTime"]);
                campaign.DaysOfWeek = nullableString(row["DaysOfWeek"]);
                if (!isInTime(campaign, now) || !isOnDay(campaign, now))
                    continue;
                campaign.Satirlar = new BindingList<CampaignDetail>(getDetails(campaign.Id));
                list.Add(campaign);
            }
            return list;
        }

        private List<CampaignDetail> getDetails(int campaignId)
        {
            List<CampaignDetail> details = new List<CampaignDetail>();
            DataSet ds = DataService.get().getDataSet("select * from CampaignDetail where CampaignId=@par1 order by Id", null, campaignId);
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                CampaignDetail detail = new CampaignDetail();
                detail.Id = DataService.getInt(row["Id"], 0);
                detail.CampaignId = campaignId;
                detail.SoldQuantity = DataService.getDecimal(row["SoldQuantity"]);
                detail.FreeQuantity = DataService.getDecimal(row["FreeQuantity"]);
                detail.SoldProducts = new List<SelectedProduct>();
                detail.FreeProducts = new List<SelectedProduct>();
                DataSet products = DataService.get().getDataSet("select * from CampaignProduct where CampaignDetailId=@par1", null, detail.Id);
                foreach (DataRow p in products.Tables[0].Rows)
                {
                    SelectedProduct sp = new SelectedProduct();
                    sp.ProductId = DataService.getInt(p["ProductId"], 0);
                    sp.Choice1Id = p["Choice1Id"] is DBNull ? (int?)null : DataService.getInt(p["Choice1Id"], 0);
                    sp.Choice2Id = p["Choice2Id"] is DBNull ? (int?)null : DataService.getInt(p["Choice2Id"], 0);
                    sp.ProductName = DataService.getString(p["ProductName"]);
                    if (DataService.getBoolean(p["IsFree"]))
                        detail.FreeProducts.Add(sp);
                    else
                        detail.SoldProducts.Add(sp);
                }
                details.Add(detail);
            }
            return details;
        }

        private static string nullableString(object o)
        {
            string s = DataService.getString(o);
            return s.Trim().Length == 0 ? null : s.Trim();
        }

        private static bool isInTime(Campaign campaign, DateTime now)
        {
            TimeSpan start, end;
            if (campaign.StartTime == null || campaign.EndTime == null
                || !TimeSpan.TryParse(campaign.StartTime, out start) || !TimeSpan.TryParse(campaign.EndTime, out end))
                return true;
            TimeSpan t = now.TimeOfDay;
            if (start <= end)
                return t >= start && t <= end;
            return t >= start || t <= end;
        }

        private static bool isOnDay(Campaign campaign, DateTime now)
        {
            if (campaign.DaysOfWeek == null)
                return true;
            int day = now.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)now.DayOfWeek;
            return campaign.DaysOfWeek.Split(',').Any(d => d.Trim() == day.ToString());
        }

        /// <summary>
        /// Drops the product's links from every campaign (the product is being deleted).
        /// </summary>
        public void DeleteCampaignProduct(int productId)
        {
            DataService.get().executeSql("delete from CampaignProduct where ProductId=@par1", productId);
        }

        /// <summary>
        /// Drops the campaign links whose first choice no longer exists.
        /// </summary>
        public void DeleteCampaignProductChoice1()
        {
            DataService.get().executeSql("delete from CampaignProduct where Choice1Id is not null and Choice1Id not in (select Id from Choice1)");
        }

        /// <summary>
        /// Drops the campaign links whose second choice no longer exists.
        /// </summary>
        public void DeleteCampaignProductChoice2()
        {
            DataService.get().executeSql("delete from CampaignProduct where Choice2Id is not null and Choice2Id not in (select Id from Choice2)");
        }
    }
}
