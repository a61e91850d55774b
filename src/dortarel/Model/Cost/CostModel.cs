/*
 * Works out costs for stock items and for the products made from them, using finished inventory
 * counts (SayimBaslik/SayimDetay), recipe tables (Bom for products, BomOptions for options) and
 * sales bills. CalculateRawProductCost takes the two newest finished counts in a date range, finds
 * how much of each stock item was used between them, and compares that with what the recipes
 * predict from sales. It writes the result into SayimDetay.MALIYET. CalculateMadeOfProductCost and
 * CalculateMadeOfProductCostAllProducts later read those MALIYET values for one count, add them up
 * per product through its recipe, and replace that count's Cost rows. The remaining public readers
 * feed lists and reports from Cost and Bom. Every query shares one connection; the write methods
 * open it when needed and close it when they finish.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Linq;
using dortarel.Model.Count;
using dortarel.server;
using lordetra.Data;
using lordetra.Model;

namespace dortarel.Model.Cost
{
    using dortarel.Model.BomBom;

    /// <summary>
    /// Holds only a connection and two intermediate lists, so each instance is tied to whichever
    /// connection the constructor chose.
    /// </summary>
    public class CostModel
    {
        /// <summary>
        /// Used by every adapter and command in this class. The adapters open and close it
        /// themselves, while UpdateCountProductCost, SaveCost and DeleteCostByCountId open it if
        /// needed and close it when they finish.
        /// </summary>
        private SqlConnection connection;
        /// <summary>
        /// Set only when a connection is passed in, and it keeps the connection DataService handed
        /// out before the swap; otherwise it stays null.
        /// </summary>
        private SqlConnection tempConnection;

        /// <summary>
        /// Filled by CalculateRawProductCost with up to two count lists, newest first, as returned
        /// by GetCountProduct.
        /// </summary>
        private List<List<SayimDetay>> getCountLists;
        /// <summary>
        /// Sales in the date range for products that have a Bom entry, loaded once per
        /// CalculateRawProductCost run.
        /// </summary>
        private List<SoldProduct> getSoldProductListFromBom;

        /// <summary>
        /// With no argument, the connection comes from DataService. With bCon, the shared
        /// DataService is replaced by one created from bCon, so calls in this class that go through
        /// DataService.get() (GetSoldProductBom, getAllProducts, GetHasBomProduct) also use bCon
        /// from then on, along with any other code that calls DataService.get().
        /// </summary>
        public CostModel(SqlConnection bCon=null) {
            if (bCon==null)
                this.connection = DataService.get().getConnection();
            else
            {
                // Read before DataService.set so the earlier connection can still be reached
                // through GetTempConnection.
                tempConnection = DataService.get().getConnection();
                this.connection = bCon;
                DataService.set(SqlDataFactory.createSqlData(connection));
            }
           
            
        }
        /// <summary>
        /// Returns null when the constructor was called without a connection.
        /// </summary>
        public SqlConnection GetTempConnection() {
            return tempConnection;
        }
      

       

        /// <summary>
        /// Needs at least two finished counts between start and end; with zero or one it returns
        /// without writing anything. For each stock item in the newest count it works out the used
        /// quantity (previous count minus newest), takes away the quantity the recipes predict from
        /// sales, and spreads the leftover value over the predicted use. Example: previous 10,
        /// newest 4 gives 6 used; recipes predict 5; leftover 1 at average price 20 gives 1*20/5 =
        /// 4, so MALIYET becomes ALISFIYATI + 4.
        /// </summary>
        public void CalculateRawProductCost(DateTime start,DateTime end) {

            // Index 0 is the newest count and index 1 the one before it, because GetCountBaslik
            // sorts by date in descending order.
            getCountLists = GetCountProduct(start, end);
            if (getCountLists.Count > 0)
            {
                var lastCountList = getCountLists[0];
                if (getCountLists.Count>1)
                {
                    var previousCountList = getCountLists[1];
                    // Sales are read only once two counts exist, since without them the method has
                    // nothing to compare against.
                    getSoldProductListFromBom = GetSoldProductBom(start, end);
                    List<AafItem> gelenUrunler = new List<AafItem>();
                    // Only items in the newest count are costed; an item found only in the
                    // previous count gets no row here.
                    foreach (var lastItem in lastCountList) {
                        // An item missing from the previous count is taken as 0 there.
                        // SAYIM and ALISFIYATI are strings here; ALISFIYATI already holds
                        // the weighted average price from GetCountProduct.
                        var quantity =Convert.ToDecimal( previousCountList.Find(x=>x.STOKID==lastItem.STOKID)?.SAYIM)-Convert.ToDecimal( lastItem.SAYIM);
                        // Quantity here holds the used amount, not a stock level; it is positive
                        // when stock fell between the counts.
                        gelenUrunler.Add(new AafItem { STOKIND=lastItem.STOKID,Quantity= quantity,AAF= Convert.ToDecimal( lastItem.ALISFIYATI) });
                    }
                    foreach (var incomeProduct in gelenUrunler)
                    {
                        // Reset for each stock item, so it adds up predicted use of this item
                        // only, from plain recipes and option recipes.
                        decimal countProductSoldInBom = 0;
                        var madeOfItems = GetBomDetailByStokID(incomeProduct.STOKIND);
                        foreach (var bomItem in madeOfItems)
                        {
                            // Matches the recipe's product name exactly. Each sold row adds recipe
                            // quantity times sold quantity; for example 0.2 per unit with 30 sold
                            // adds 6.
                            var getSoldProductListFromBomWithProductName =
                                getSoldProductListFromBom.Where(x => x.ProductName == bomItem.ProductName);
                            foreach (var item in getSoldProductListFromBomWithProductName)
                            {
                                countProductSoldInBom =
                                    countProductSoldInBom + (Convert.ToDecimal(bomItem.Quantity) * item.Quantity);
                            }
                        }
                        var optionsItems = GetOptionsDetailByStokID(incomeProduct.STOKIND);
                        foreach (var optionItem in optionsItems)
                        {
                            // A sold row counts only when its product name matches and its
                            // comma-separated Options list holds an entry that equals the option
                            // name once trimmed. The whole trimmed entry is compared.
                            var getSoldProductListFromBomWithOptions = getSoldProductListFromBom.Where(x =>
                                x.ProductName == optionItem.ProductName && x.Options.Split(',').Select(o => o.Trim()).Contains(optionItem.OptionsName));
                            foreach (var item in getSoldProductListFromBomWithOptions)
                            {
                                countProductSoldInBom = countProductSoldInBom +
                                                        (Convert.ToDecimal(optionItem.Quantity) * item.Quantity);
                            }
                        }
                        // Positive when more stock was used than the recipes explain, and negative
                        // when less was used.
                        var itemCount = incomeProduct.Quantity - countProductSoldInBom;
                        // Dividing by countProductSoldInBom needs it to be non-zero. When it is
                        // zero, or nothing is left over, the else branch stores zero extra cost.
                        if (itemCount != 0 && countProductSoldInBom != 0)
                        {
                            // Leftover units valued at the weighted average price, then spread
                            // over each predicted unit used.
                            var cost = (itemCount * incomeProduct.AAF) / countProductSoldInBom;
                            // All rows in lastCountList share one SayimId, because GetCountProduct
                            // loads each list for a single count, so the first row's id names the
                            // count to update.
                            UpdateCountProductCost(
                                new SayimDetay { STOKID = incomeProduct.STOKIND, MALIYET = cost }, lastCountList.First().SAYIMID);
                        }
                        else {
                            // MALIYET is left unset here, and Convert.ToDecimal turns it into 0,
                            // so the update sets MALIYET equal to ALISFIYATI.
                            UpdateCountProductCost(
                                new SayimDetay { STOKID = incomeProduct.STOKIND},
                                lastCountList.First().SAYIMID);
                        }
                      

                    }
                }
               
            }        
        }

        /// <summary>
        /// For each sold product it adds, over the count's KAYNAK=0 items, MALIYET times recipe
        /// quantity (Cost) and average purchase price times recipe quantity (BomCost), including
        /// option recipes. It then deletes the count's Cost rows and saves one row per product name
        /// averaged over all of that name's option variants. Example: two variants costing 10 and
        /// 14 are saved as one row costing 12.
        /// </summary>
        public void CalculateMadeOfProductCost(SayimBaslik countListLast, List<SoldProduct> soldList, DateTime previousCountDate, bool isButton = false)
        {
            var costList = new List<CostItem>();
           
            foreach (var soldProduct in soldList)
            {
                // The count items are read again for every sold product, and each read returns the
                // same list.
                var countId =countListLast.Id;
                var countItems =GetCountProductByCountId(countId);
                decimal cost = 0;
                decimal bomCost = 0;
                // These starting objects are replaced by the first lookup, and each lookup may
                // return null.
                BomBom bomItem = new BomBom();
                BomBom optionsItem = new BomBom();
                foreach (var countItem in countItems)
                {
                    // Returns the first Bom row for this stock item and product name, or null when
                    // the product's recipe does not use the item.
                    bomItem = GetBomDetailFromBom(countItem.STOKID,soldProduct.ProductName);
                    if (bomItem!=null)
                    {
                        if (bomItem.Quantity!=null)
                        {
                            cost = cost+(countItem.MALIYET * Convert.ToDecimal(bomItem.Quantity));
                            bomCost = bomCost + (Convert.ToDecimal(countItem.ALISFIYATI) * Convert.ToDecimal(bomItem.Quantity));
                        }
                    }
                    if (!string.IsNullOrEmpty(soldProduct.Options))
                    {
                        // Every space is removed, including spaces inside an option name, before
                        // each entry is matched exactly against OptionsName.
                        var productOptions = soldProduct.Options.Replace(" ", "").Split(',');
                        foreach (var option in productOptions)
                        {
                            optionsItem = GetBomDetailFromOptions(countItem.STOKID, soldProduct.ProductName, option);
                            if (optionsItem!=null)
                            {
                                if (optionsItem.Quantity!=null)
                                {
                                    cost = cost + (countItem.MALIYET * Convert.ToDecimal(optionsItem.Quantity));
                                    bomCost = bomCost + (Convert.ToDecimal(countItem.ALISFIYATI) * Convert.ToDecimal(optionsItem.Quantity));
                                }
                            }
                        }
                    }
                }
                var costItem = new CostItem();
                costItem.CountId = countId;
                costItem.Cost = cost;
                costItem.Options = soldProduct.Options;
                costItem.BomCost = bomCost;
                costItem.ProductName = soldProduct.ProductName;
                // A button-started run stamps both ends of the period with the current time;
                // otherwise the period runs from the previous count to this count's date.
                costItem.CostStart = isButton ? DateTime.Now : previousCountDate;
                costItem.CostEnd = isButton ? DateTime.Now : countListLast.SayimTarihi;
                costList.Add(costItem);
            }
            // Deleting first makes a rerun for the same count replace its rows instead of adding
            // more.
            DeleteCostByCountId(countListLast.Id);
            // Grouping by name alone merges option variants, and the new items leave Options
            // unset, so SaveCost stores an empty string for it.
            var costListAVG = costList.GroupBy(cost => cost.ProductName).Select(costGroup =>
           new CostItem {
               ProductName= costGroup.Key,
               Cost = costGroup.Average(x => x.Cost),
               BomCost = costGroup.Average(x => x.BomCost),
               CostStart= costGroup.FirstOrDefault().CostStart,
               CostEnd = costGroup.FirstOrDefault().CostEnd,
               CountId=costGroup.FirstOrDefault().CountId
           }
            );
            // The deferred query runs here, after the delete.
            SaveCost(costListAVG.ToList());
        }

        /// <summary>
        /// The same sum as CalculateMadeOfProductCost, but it runs over the catalogue rows from
        /// getAllProducts that have HasBom = 1 instead of over sales. It does not average, so each
        /// product and option combination gets its own Cost row with its Options kept.
        /// </summary>
        public void CalculateMadeOfProductCostAllProducts(SayimBaslik countListLast, DataSet products, DateTime previousCountDate, bool isButton = false)
        {
            var costList = new List<CostItem>();
            foreach (DataRow row in products.Tables[0].Rows)
            {
                // HasBom comes back from the query as '1' or '0', and Convert.ToInt32 parses it.
                if (Convert.ToInt32(row["HasBom"]) == 1)
                {
                    var countId = countListLast.Id;
                    var countItems = GetCountProductByCountId(countId);
                    decimal cost = 0;
                    decimal bomCost = 0;
                    BomBom bomItem = new BomBom();
                    BomBom optionsItem = new BomBom();
                    foreach (var countItem in countItems)
                    {
                        bomItem = GetBomDetailFromBom(countItem.STOKID, row["ProductName"].ToString());
                        if (bomItem != null)
                        {
                            if (bomItem.Quantity != null)
                            {
                                cost = cost + (countItem.MALIYET * Convert.ToDecimal(bomItem.Quantity));
                                bomCost = bomCost + (Convert.ToDecimal(countItem.ALISFIYATI) * Convert.ToDecimal(bomItem.Quantity));
                            }
                        }
                        // A NULL Options cell turns into an empty string through ToString, so
                        // option recipes are skipped for that row.
                        if (!string.IsNullOrEmpty(row["Options"].ToString()))
                        {
                            var productOptions = row["Options"].ToString().Replace(" ", "").Split(',');
                            foreach (var option in productOptions)
                            {
                                optionsItem = GetBomDetailFromOptions(countItem.STOKID, row["ProductName"].ToString(), option);
                                if (optionsItem != null)
                                {
                                    if (optionsItem.Quantity != null)
                                    {
                                        cost = cost + (countItem.MALIYET * Convert.ToDecimal(optionsItem.Quantity));
                                        bomCost = bomCost + (Convert.ToDecimal(countItem.ALISFIYATI) * Convert.ToDecimal(optionsItem.Quantity));
                                    }
                                }
                            }
                        }
                    }
                    var costItem = new CostItem();
                    costItem.CountId = countId;
                    costItem.Cost = cost;
                    costItem.Options = row["Options"].ToString();
                    costItem.BomCost = bomCost;
                    costItem.ProductName = row["ProductName"].ToString();
                    costItem.CostStart = isButton ? DateTime.Now : previousCountDate;
                    costItem.CostEnd = isButton ? DateTime.Now : countListLast.SayimTarihi;
                    costList.Add(costItem);
                }              
            }
            // Existing rows for this count are removed first, so only this run's rows remain for
            // it.
            DeleteCostByCountId(countListLast.Id);
            SaveCost(costList);
        }

        /// <summary>
        /// The product name is passed as a parameter, with null becoming an empty string, and the
        /// integer stock id is placed in the SQL text. Returns the first matching row, or null.
        /// </summary>
        private BomBom GetBomDetailFromBom(int stokId,string pAdi) {
            var dataAdapter = new SqlDataAdapter($@"select * from Bom where ProductName=@pAdi and StokID={stokId}",
                connection);
            dataAdapter.SelectCommand.Parameters.AddWithValue("@pAdi", pAdi ?? "");
            var countBaslikTable = new DataTable();
            dataAdapter.Fill(countBaslikTable);
            return countBaslikTable.Rows.Cast<DataRow>().Select(f => new BomBom
            {
                Id = Convert.ToInt32(f["Id"]),
                Quantity = f["Quantity"].ToString(),
                ProductName = f["ProductName"].ToString()
            }).FirstOrDefault();
        }

        /// <summary>
        /// The same as GetBomDetailFromBom, with the option name also matched exactly against
        /// BomOptions.
        /// </summary>
        private BomBom GetBomDetailFromOptions(int stokId, string pAdi,string options)
        {
            var dataAdapter = new SqlDataAdapter($@"select * from BomOptions where ProductName=@pAdi and OptionsName=@options and StokID={stokId}",
                connection);
            dataAdapter.SelectCommand.Parameters.AddWithValue("@pAdi", pAdi ?? "");
            dataAdapter.SelectCommand.Parameters.AddWithValue("@options", options ?? "");
            var countBaslikTable = new DataTable();
            dataAdapter.Fill(countBaslikTable);
            return countBaslikTable.Rows.Cast<DataRow>().Select(f => new BomBom
            {
                Id = Convert.ToInt32(f["Id"]),
                Quantity = f["Quantity"].ToString(),
                ProductName = f["ProductName"].ToString(),
                OptionsName= f["OptionsName"].ToString()
            }).FirstOrDefault();
        }

        /// <summary>
        /// LIKE with '%' appended is a prefix match, so "Tea" also finds "Tea.Large". Only the
        /// first row returned is mapped.
        /// </summary>
        public BomBom GetBomBom(string pAdi)
        {
            var dataAdapter = new SqlDataAdapter(@"select * from Bom where ProductName like @pAdi + '%'",
                connection);
            dataAdapter.SelectCommand.Parameters.AddWithValue("@pAdi", pAdi ?? "");
            var countBaslikTable = new DataTable();
            dataAdapter.Fill(countBaslikTable);
            return countBaslikTable.Rows.Cast<DataRow>().Select(f => new BomBom
            {
                Id = Convert.ToInt32(f["Id"]),
                Quantity = f["Quantity"].ToString(),
                ProductName = f["ProductName"].ToString()
            }).FirstOrDefault();
        }

        /// <summary>
        /// Every product recipe that uses this stock item, across all products, with MaterialName
        /// placed in MALINCINSI.
        /// </summary>
        private List<BomBom> GetBomDetailByStokID(int stokId)
        {
            var dataAdapter = new SqlDataAdapter(@"select * from Bom where StokID=" + stokId,
                connection);
            var countBaslikTable = new DataTable();
            dataAdapter.Fill(countBaslikTable);
            return countBaslikTable.Rows.Cast<DataRow>().Select(f => new BomBom
            {
                Id = Convert.ToInt32(f["Id"]),
                Quantity = f["Quantity"].ToString(),
                ProductName = f["ProductName"].ToString(),
                MALINCINSI=f["MaterialName"].ToString()
            }).ToList();
        }
        /// <summary>
        /// Every option recipe that uses this stock item, carrying OptionsId so the option can be
        /// identified.
        /// </summary>
        private List<BomBom> GetOptionsDetailByStokID(int stokId)
        {
            var dataAdapter = new SqlDataAdapter(@"select * from BomOptions  where StokID=" + stokId,
                connection);
            var countBaslikTable = new DataTable();
            dataAdapter.Fill(countBaslikTable);
            return countBaslikTable.Rows.Cast<DataRow>().Select(f => new BomBom
            {
                Id = Convert.ToInt32(f["Id"]),
                Quantity = f["Quantity"].ToString(),
                ProductName = f["ProductName"].ToString(),
                OptionsName=f["OptionsName"].ToString(),
                OptionsId=Convert.ToInt32(f["OptionsId"])
            }).ToList();
        }
        /// <summary>
        /// Every option recipe row for one option name on one product; both names must match
        /// exactly.
        /// </summary>
        private List<BomBom> GetOptionsDetailByName(string optionsName,string productName)
        {
            var dataAdapter = new SqlDataAdapter(@"select * from BomOptions  where OptionsName=@optionsName and ProductName=@productName ",
                connection);
            dataAdapter.SelectCommand.Parameters.AddWithValue("@optionsName", optionsName ?? "");
            dataAdapter.SelectCommand.Parameters.AddWithValue("@productName", productName ?? "");
            var countBaslikTable = new DataTable();
            dataAdapter.Fill(countBaslikTable);
            return countBaslikTable.Rows.Cast<DataRow>().Select(f => new BomBom
            {
                Id = Convert.ToInt32(f["Id"]),
                Quantity = f["Quantity"].ToString(),
                ProductName = f["ProductName"].ToString(),
                OptionsName = f["OptionsName"].ToString(),
                OptionsId = Convert.ToInt32(f["OptionsId"]),
                MALINCINSI= f["MaterialName"].ToString()
            }).ToList();
        }

        /// <summary>
        /// For each count from GetCountBaslik (at most two), this first computes a weighted average
        /// purchase price per stock item as SUM(SAYIM*ALISFIYATI)/SUM(SAYIM), or 0 when the counted
        /// total is 0. Example: 2 at 10 and 3 at 15 give (20+45)/5 = 13. It then loads the count's
        /// rows with ALISFIYATI replaced by that average as a string. The lists keep the
        /// newest-first header order.
        /// </summary>
        private List<List<SayimDetay>> GetCountProduct(DateTime start,DateTime end) {
            var countBaslikList = GetCountBaslik(start,end);
            var countList = new List<List<SayimDetay>>();
            foreach (var item in countBaslikList) {
                var countAVGDataAdapter = new SqlDataAdapter($@"select V1.STOKIND, 
                case 
                when sum(V1.SAYIM)=0
                then 0
                else (SUM(V1.TAF)/SUM(V1.SAYIM)) end as AAF from 
                                    (SELECT 
                                        (SAYIM*ALISFIYATI) as TAF
                                        ,[Id]
                                        ,[SayimId]
                                        ,[STOKIND]
                                        ,[SAYIM]
                                        ,[ALISFIYATI]
                                        ,[KAYNAK]
                                    FROM [SayimDetay] where SayimId = {item.Id}) as V1 group by V1.STOKIND" ,
                 connection);
                var countBaslikAVGTable = new DataTable();
                countAVGDataAdapter.Fill(countBaslikAVGTable);
                var aafList = countBaslikAVGTable.Rows.Cast<DataRow>().Select(t => new AafItem {
                    STOKIND= Convert.ToInt32(t["STOKIND"]),
                    AAF= Convert.ToDecimal(t["AAF"])
                }).ToList();
                // Unlike GetCountProductByCountId, this loads rows of every KAYNAK value and does
                // not read MALIYET.
                var countBaslikDetailAdapter = new SqlDataAdapter(@"select * from SayimDetay where SayimId=" + item.Id,
                 connection);
                var countBaslikDetailTable = new DataTable();
                countBaslikDetailAdapter.Fill(countBaslikDetailTable);
                // A stock item can show up in several rows, once per source row, and each of them
                // carries the same average price.
                countList.Add(countBaslikDetailTable.Rows.Cast<DataRow>().Select(f => new SayimDetay
                {
                    SAYIMID = Convert.ToInt32(f["SayimId"]),                    
                    STOKID = Convert.ToInt32(f["STOKIND"]),
                    ALISFIYATI = (aafList.FirstOrDefault(x => x.STOKIND == Convert.ToInt32(f["STOKIND"]))?.AAF ?? 0).ToString(),
                    SAYIM = f["SAYIM"].ToString(),
                    ENVANTER_ORG = f["ENVANTER_ORG"].ToString(),
                    ZAYI = f["ZAYI"].ToString(),
                    KAYNAK = Convert.ToInt32(f["KAYNAK"]),
                }).ToList());
            }
            return countList;
        }
        /// <summary>
        /// The same average-price lookup as GetCountProduct, but only KAYNAK=0 rows are returned.
        /// The average still covers every row of the count, and a NULL MALIYET is read as 0.
        /// </summary>
        private List<SayimDetay> GetCountProductByCountId(int sayimId) {
            var countAVGDataAdapter = new SqlDataAdapter($@"select V1.STOKIND, 
            case 
            when sum(V1.SAYIM)=0
            then 0
            else (SUM(V1.TAF)/SUM(V1.SAYIM)) end as AAF from 
                                (SELECT 
                                    (SAYIM*ALISFIYATI) as TAF
                                    ,[Id]
                                    ,[SayimId]
                                    ,[STOKIND]
                                    ,[SAYIM]
                                    ,[ALISFIYATI]
                                    ,[KAYNAK]
                                FROM [SayimDetay] where  SayimId = {sayimId}) as V1 group by V1.STOKIND",
             connection);
            var countBaslikAVGTable = new DataTable();
            countAVGDataAdapter.Fill(countBaslikAVGTable);
            var aafList = countBaslikAVGTable.Rows.Cast<DataRow>().Select(t => new AafItem
            {
                STOKIND = Convert.ToInt32(t["STOKIND"]),
                AAF = Convert.ToDecimal(t["AAF"])
            }).ToList();
            var dataAdapter = new SqlDataAdapter(@"select * from SayimDetay where KAYNAK=0 and SayimId="+sayimId,
                 connection);
            var countBaslikTable = new DataTable();
            dataAdapter.Fill(countBaslikTable);        
            return countBaslikTable.Rows.Cast<DataRow>().Select(f => new SayimDetay {
                SAYIMID = Convert.ToInt32(f["SayimId"]),
                STOKID = Convert.ToInt32(f["STOKIND"]),
                ALISFIYATI = (aafList.FirstOrDefault(x => x.STOKIND == Convert.ToInt32(f["STOKIND"]))?.AAF ?? 0).ToString(),
                SAYIM = f["SAYIM"].ToString(),
                ENVANTER_ORG = f["ENVANTER_ORG"].ToString(),
                ZAYI = f["ZAYI"].ToString(),
                KAYNAK = Convert.ToInt32(f["KAYNAK"] ?? 0),
                MALIYET = f["MALIYET"] is DBNull? 0: Convert.ToDecimal( f["MALIYET"])
            }).ToList();

        }


        /// <summary>
        /// Returns at most the two newest counts marked finished whose date falls within start and
        /// end, including both ends, newest first.
        /// </summary>
        private List<SayimBaslik> GetCountBaslik(DateTime start, DateTime end) {
            var dataAdapter = new SqlDataAdapter(@"select top(2) * from SayimBaslik where SayimSonlandi=1 and SayimTarihi>=@par1 AND SayimTarihi <= @par2 order by SayimTarihi desc",
                connection);
            dataAdapter.SelectCommand.Parameters.AddWithValue("@par1", start);
            dataAdapter.SelectCommand.Parameters.AddWithValue("@par2", end);
            var countBaslikTable = new DataTable();
            dataAdapter.Fill(countBaslikTable);
            return countBaslikTable.Rows.Cast<DataRow>().Select(f => new SayimBaslik
            {
                     Id=Convert.ToInt32(f["Id"]),
                     SayimTarihi=Convert.ToDateTime(f["SayimTarihi"]),
                     SayimSonlandi=Convert.ToBoolean(f["SayimSonlandi"])
            }).ToList();
        }

        /// <summary>
        /// Sets MALIYET to each row's own stored ALISFIYATI column plus the given amount, for every
        /// row of that stock item in the count. The stored column is used, not the average computed
        /// in GetCountProduct.
        /// </summary>
        private void UpdateCountProductCost(SayimDetay sayimDetay,int sayimId) {
            if (connection.State != System.Data.ConnectionState.Open)
            {
                connection.Open();
            }
            string sql = $@"update SayimDetay set MALIYET=(ALISFIYATI+@p1) where STOKIND={sayimDetay.STOKID} and sayimId={sayimId}";
            SqlCommand command = new SqlCommand(sql, connection);
            command.Parameters.AddWithValue("@p1", Convert.ToDecimal(sayimDetay.MALIYET));
            command.ExecuteNonQuery();
            // Closed even if the connection was already open when the method began.
            connection.Close();
        }

        /// <summary>
        /// Sums sales quantities in the date range per product name, product id and options string,
        /// and keeps only names that have a Bom row, ordered by product group with ungrouped
        /// products last. When the options-as-product feature is on, each option entry of the form
        /// "NxName" also becomes a sale of Name with quantity N times the bill quantity; for
        /// example "2xCheese" on a bill of 3 gives Cheese 6. Entries without a numeric prefix count
        /// once.
        /// </summary>
        public List<SoldProduct> GetSoldProductBom(DateTime start,DateTime end) {

            string sql = $@"{BranchManager.getFullCTEs()},pb as (select * from BillWithHeaderx bwh where bwh.Date>=@par1 AND bwh.Date <= @par2),
base as (SELECT	PaidBill.Date,PaidBill.Quantity,LTRIM(RTRIM(split.s)) AS Opt,PaidBill.ProductId,PaidBill.Options FROM pb PaidBill CROSS APPLY dbo.SplitString(',',PaidBill.Options)  as split WHERE ISNULL(PaidBill.Options,'')<>''),
base_with_optqty as (SELECT	base.Date,base.Quantity,base.ProductId as OptId,base.Options as bOpt,CASE WHEN CHARINDEX('x',base.Opt) > 0 AND ISNUMERIC(SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1)) = 1 THEN SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1) ELSE	'1'	END AS OptQty,CASE	WHEN CHARINDEX('x',base.Opt) > 0 AND ISNUMERIC(SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1)) = 1 THEN SUBSTRING(base.Opt,CHARINDEX('x',base.Opt)+1,100)	ELSE base.Opt END AS Opt FROM base),
satislar as (SELECT Date,Quantity * (CASE WHEN ISNUMERIC(OptQty) = 1 THEN CAST(OptQty AS INT) ELSE 1 END ) AS Quantity,	Opt as ProductName, OptId as ProductId, bOpt as Options from base_with_optqty where 1=@par3 UNION ALL SELECT	Date,Quantity,ProductName,ProductId,Options FROM pb PaidBill),
birlitkestislar as (SELECT	satislar.ProductName,satislar.ProductId,satislar.Options,SUM(satislar.Quantity) AS Quantity FROM satislar GROUP BY satislar.ProductName,satislar.ProductId,satislar.Options)


SELECT
	satislar.ProductName,
	satislar.Quantity,
    satislar.ProductId,
	satislar.Options
FROM
	birlitkestislar satislar
LEFT JOIN Product ON
	Product.ProductName = satislar.ProductName
	where ISNULL((SELECT TOP 1  '1' FROM Bom WHERE Bom.ProductName=satislar.ProductName),'0')= 1
ORDER BY ISNULL(Product.ProductGroup,'z')";
            // start, end and the feature flag (1 or 0) supply the query's three parameters; a flag
            // of 0 makes the option-split part of the union return no rows.
            var ds = DataService.get().getDataSet(sql, null, start, end, FeatureManager.getInstance().isOptionsAsProduct()?1:0);
            return ds.Tables[0].Rows.Cast<DataRow>().Select(m => new SoldProduct {
                ProductId = Convert.ToInt32(m["ProductId"]),
                Quantity = Convert.ToDecimal(m["Quantity"]),
                ProductName = m["ProductName"].ToString(),
                Options = m["Options"].ToString()
            }).ToList();
        }

        /// <summary>
        /// Inserts one Cost row per item through the shared connection, storing a null Options as
        /// an empty string. Nothing is done when the list is empty apart from opening and closing
        /// the connection.
        /// </summary>
        public void SaveCost(List<CostItem> costList) {
            if (connection.State != System.Data.ConnectionState.Open)
            {
                connection.Open();
            }
            foreach (var cost in costList)
            {
                string sql = @"insert into Cost (CountId,ProductName,Options,Cost,BomCost,CostStart,CostEnd) values(@p0,@p1,@p2,@p3,@p4,@p5,@p6)";
                SqlCommand command = new SqlCommand(sql, connection);
                command.Parameters.AddWithValue("@p0", cost.CountId);
                command.Parameters.AddWithValue("@p1", cost.ProductName);
                command.Parameters.AddWithValue("@p2", cost.Options??"");
                command.Parameters.AddWithValue("@p3", cost.Cost);
                command.Parameters.AddWithValue("@p4", cost.BomCost);
                command.Parameters.AddWithValue("@p5", cost.CostStart);
                command.Parameters.AddWithValue("@p6", cost.CostEnd);
                command.ExecuteNonQuery();
            }
            connection.Close();
        }
        /// <summary>
        /// Removes every Cost row saved for this count, whichever method created it.
        /// </summary>
        private void DeleteCostByCountId(int countId) {
            if (connection.State != System.Data.ConnectionState.Open)
            {
                connection.Open();
            }
            string sql = $@"DELETE  FROM Cost WHERE CountId={countId}";
            SqlCommand command = new SqlCommand(sql, connection);
            command.ExecuteNonQuery();
            connection.Close();

        }

        /// <summary>
        /// Prefix-matches the product name and averages Cost and BomCost per product, period and
        /// count. CountId is read in the query but not mapped into the returned items. DateRange is
        /// written as dd.MM.yyyy on both ends.
        /// </summary>
        public List<CostItem> GetCostListAVG(string pName)
        {
            var dataAdapter = new SqlDataAdapter(@"SELECT CountId,CostStart,CostEnd, AVG(Cost) as Cost, AVG(BomCost) as BomCost,ProductName FROM Cost where ProductName like @pName + '%' group by ProductName,CostStart,CostEnd,CountId ",
                 connection);
            dataAdapter.SelectCommand.Parameters.AddWithValue("@pName", pName ?? "");
            var countBaslikTable = new DataTable();
            dataAdapter.Fill(countBaslikTable);           
            return countBaslikTable.Rows.Cast<DataRow>().Select(f => new CostItem
            {
                ProductName=f["ProductName"].ToString(),
                Cost = Convert.ToDecimal(f["Cost"]),
                BomCost = Convert.ToDecimal(f["Bomcost"]),
                CostStart= Convert.ToDateTime(f["CostStart"]),
                CostEnd = Convert.ToDateTime(f["CostEnd"]),
                DateRange= Convert.ToDateTime(f["CostStart"]).ToString("dd.MM.yyyy")+" - "+ Convert.ToDateTime(f["CostEnd"]).ToString("dd.MM.yyyy")
            }).ToList();
        }

        /// <summary>
        /// A raw table for reports: the same averages as GetCostListAVG, limited to periods that
        /// start on or after start and end on or before end.
        /// </summary>
        public DataTable GetCostListByProductNameForAVGReport(string pName,DateTime start,DateTime end)
        {
            var dataAdapter = new SqlDataAdapter(@"SELECT CountId,CostStart,CostEnd, AVG(Cost) as Cost, AVG(BomCost) as BomCost,ProductName FROM Cost where ProductName like @pName + '%' and CostStart>=@p1 and CostEnd<=@p2 group by ProductName,CostStart,CostEnd,CountId ",
                 connection);
            dataAdapter.SelectCommand.Parameters.AddWithValue("@pName", pName ?? "");
            dataAdapter.SelectCommand.Parameters.AddWithValue("@p1", start);
            dataAdapter.SelectCommand.Parameters.AddWithValue("@p2", end);
            var countBaslikTable = new DataTable();
            dataAdapter.Fill(countBaslikTable);
            return countBaslikTable;
        }
        /// <summary>
        /// The same averages and period limits as GetCostListByProductNameForAVGReport, covering
        /// every product.
        /// </summary>
        public DataTable GetCostListAVGForReport(DateTime start,DateTime end)
        {
            var dataAdapter = new SqlDataAdapter(@"SELECT CountId,CostStart,CostEnd, AVG(Cost) as Cost, AVG(BomCost) as BomCost,ProductName FROM Cost where  CostStart>=@p1 and CostEnd<=@p2 group by ProductName,CostStart,CostEnd,CountId ",
                 connection);
            dataAdapter.SelectCommand.Parameters.AddWithValue("@p1", start);
            dataAdapter.SelectCommand.Parameters.AddWithValue("@p2", end);
            var countBaslikTable = new DataTable();
            dataAdapter.Fill(countBaslikTable);
            return countBaslikTable;
        }

        /// <summary>
        /// Raw Bom rows whose product name begins with pAdi, for reports.
        /// </summary>
        public DataTable GetBomBomForReport(string pAdi)
        {
            var dataAdapter = new SqlDataAdapter(@"select * from Bom where ProductName like @pAdi + '%'",
                connection);
            dataAdapter.SelectCommand.Parameters.AddWithValue("@pAdi", pAdi ?? "");
            var countBaslikTable = new DataTable();
            dataAdapter.Fill(countBaslikTable);
            return countBaslikTable;
        }

        /// <summary>
        /// Every Cost row for names beginning with pName, without averaging; Id, CountId and
        /// Options are not mapped.
        /// </summary>
        public List<CostItem> GetCostList(string pName)
        {
            var dataAdapter = new SqlDataAdapter(@"select * from Cost where ProductName like @pName + '%'",
                connection);
            dataAdapter.SelectCommand.Parameters.AddWithValue("@pName", pName ?? "");
            var countBaslikTable = new DataTable();
            dataAdapter.Fill(countBaslikTable);
            return countBaslikTable.Rows.Cast<DataRow>().Select(f => new CostItem
            {
                ProductName = f["ProductName"].ToString(),
                Cost = Convert.ToDecimal(f["Cost"]),                
                BomCost = Convert.ToDecimal(f["Bomcost"]),
                CostStart = Convert.ToDateTime(f["CostStart"]),
                CostEnd = Convert.ToDateTime(f["CostEnd"]),
                DateRange = Convert.ToDateTime(f["CostStart"]).ToString("dd.MM.yyyy") + " - " + Convert.ToDateTime(f["CostEnd"]).ToString("dd.MM.yyyy")
            }).ToList();
        }

        /// <summary>
        /// Only the first Cost row of the count is returned, or null when there is none; an empty
        /// Options is shown as the literal "YOK".
        /// </summary>
        private CostItem GetCost(int countId)
        {
            var dataAdapter = new SqlDataAdapter(@"select * from Cost where CountId=" + countId,
                connection);
            var countBaslikTable = new DataTable();
            dataAdapter.Fill(countBaslikTable);
            return countBaslikTable.Rows.Cast<DataRow>().Select(f => new CostItem {
                Id = Convert.ToInt32(f["Id"]),
                ProductName = f["ProductName"].ToString(),
                Options = f["Options"].ToString()!=""? f["Options"].ToString():"YOK",
                Cost= Convert.ToDecimal(f["Cost"]),
                BomCost= Convert.ToDecimal(f["Bomcost"]),
                CostStart= Convert.ToDateTime(f["CostStart"]),
                CostEnd= Convert.ToDateTime(f["CostEnd"]),
                DateRange= Convert.ToDateTime(f["CostStart"]).ToString("dd.MM.yyyy") +" - "+ Convert.ToDateTime(f["CostEnd"]).ToString("dd.MM.yyyy")

            }).FirstOrDefault();
        }

        /// <summary>
        /// Lists catalogue items as product name with choice names joined by dots, for example
        /// product "Tea" with choice "Large" becomes "Tea.Large". HasBom is '1' when a Bom row has
        /// exactly that name. The default query returns one row per option plus, through the second
        /// half of the UNION, a NULL-option row per product and choice combination. The options
        /// query lists products without options and each option as its own row.
        /// </summary>
        public DataSet getAllProducts()
        {
            string sql = @"SELECT
	ProductName+COALESCE('.'+Choice1.Name,'') + COALESCE('.'+Choice2.Name,'') ProductName,Product.Id as ProductId,
	CAST(0.0 as decimal(28,2)) as Quantity,
	Options.Name as Options,
	ISNULL(
	(SELECT TOP 1  '1' FROM Bom WHERE Bom.ProductName=
		Product.ProductName+COALESCE('.'+Choice1.Name,'') + COALESCE('.'+Choice2.Name,'')),'0') as HasBom
FROM Product
LEFT JOIN Choice1 ON
	Choice1.ProductId = Product.Id
LEFT JOIN Choice2 ON
	Choice2.ProductId = Product.Id AND
	Choice2.Choice1Id=Choice1.Id
LEFT JOIN Options ON
Options.ProductId=Product.Id
WHERE ProductName NOT LIKE '$%' AND ProductName NOT LIKE '%\[R]%' ESCAPE '\'
UNION
SELECT 
ProductName+COALESCE('.'+Choice1.Name,'') + COALESCE('.'+Choice2.Name,'') ProductName,Product.Id as ProductId,
	CAST(0.0 as decimal(28,2)) as Quantity,
	NULL,
	ISNULL(
	(SELECT TOP 1  '1' FROM Bom WHERE Bom.ProductName=
		Product.ProductName+COALESCE('.'+Choice1.Name,'') + COALESCE('.'+Choice2.Name,'')),'0') as HasBom
FROM Product
LEFT JOIN Choice1 ON
	Choice1.ProductId = Product.Id
LEFT JOIN Choice2 ON
	Choice2.ProductId = Product.Id AND
	Choice2.Choice1Id=Choice1.Id
ORDER BY ProductName + COALESCE('.'+Choice1.Name,'') + COALESCE('.'+Choice2.Name,'')";

            string sqlOptions = @"
SELECT
	ProductName+COALESCE('.'+Choice1.Name,'') + COALESCE('.'+Choice2.Name,'') ProductName,Product.Id as ProductId,
	CAST(0.0 as decimal(28,2)) as Quantity,
	NULL as Options,
	ISNULL(
	(SELECT TOP 1  '1' FROM Bom WHERE Bom.ProductName=
		Product.ProductName+COALESCE('.'+Choice1.Name,'') + COALESCE('.'+Choice2.Name,'')),'0') as HasBom
FROM Product
LEFT JOIN Choice1 ON
	Choice1.ProductId = Product.Id
LEFT JOIN Choice2 ON
	Choice2.ProductId = Product.Id AND
	Choice2.Choice1Id=Choice1.Id
WHERE ProductName NOT LIKE '$%' AND ProductName NOT LIKE '%\[R]%' ESCAPE '\'

UNION

SELECT

Name ProductName,ProductId,
	CAST(0.0 as decimal(28,2)) as Quantity,
	Name Options,
	ISNULL(
	(SELECT TOP 1  '1' FROM Bom WHERE Bom.ProductName=Name),'0') as HasBom
FROM Options

ORDER BY ProductName
";
            SqlData dataService = DataService.get();
            // The options-as-product feature decides which query runs, so it must match the
            // setting used when the Bom names were entered.
            return dataService.getDataSet(FeatureManager.getInstance().isOptionsAsProduct()? sqlOptions : sql, null);
        }
        /// <summary>
        /// Returns each product name that has at least one row in Cost, once per name.
        /// </summary>
        public List<SoldProduct> GetHasBomProduct()
        {
            string sql = "SELECT ProductName  FROM Cost group by ProductName";
            var ds = DataService.get().getDataSet(sql, null);
            return ds.Tables[0].Rows.Cast<DataRow>().Select(m => new SoldProduct
            {
                ProductName = m["ProductName"].ToString()
            }).ToList();
        }

    }
}
