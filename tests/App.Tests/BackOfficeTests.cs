/*
 * Runs back-office flows against the shared database fixture and checks their results through the
 * same model classes the program uses. The flows are a scheduled price template switched on by the
 * automation tick, a stock count's lifecycle, a recipe costed from a closed count, production rows
 * rebuilt from sales and recipes, and FIFO production pricing. The count and recipe tests first
 * call UseErpStock, which builds a separate accounting database and points the named values at it;
 * ForgetErpStock removes those values again. Tests that read bills use fixed past dates of their
 * own, so that bills left by other tests fall outside the queried range.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using dortarel.Model;
using dortarel.Model.BomBom;
using dortarel.Model.Cost;
using dortarel.Model.Count;
using lordetra.Production;
using lordetra.Data;
using lordetra.Model;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// The back-office parts that the running program or the back-office calls use: the price
    /// template schedule, recipes and cost, stock counts, production.
    /// </summary>
    [Collection("database")]
    public class BackOfficeTests
    {
        /// <summary>
        /// Shared by every test in the "database" collection; xUnit runs the tests of one
        /// collection one after another, so they don't write to the database at the same time.
        /// </summary>
        private readonly DatabaseFixture fx;

        public BackOfficeTests(DatabaseFixture fx)
        {
            this.fx = fx;
        }

        [Fact]
        public void ScheduledTemplateBecomesActiveAndItsPriceIsUsed()
        {
            ProductTemplatesModel.createNew("Mutlu Saat");
            int templateId = DataService.getInt(fx.Db.getSqlValue("select Id from ProductTemplate where Name='Mutlu Saat'"), 0);
            // The product with the lowest Id receives the template price.
            int productId = DataService.getInt(fx.Db.getSqlValue("select top 1 Id from Product order by Id"), 0);
            // All choice, option and menu ids are 0, matching the zeros passed to getPrice below,
            // so this row is the one the lookup should hit.
            fx.Db.executeSql("insert into ProductTemplatePrice (TemplateId, ProductId, Choice1Id, Choice2Id, OptionsId, MenuId, Price) values (@par1, @par2, 0, 0, 0, 0, 1.5)", templateId, productId);
            // The window runs from yesterday to tomorrow over the whole day, with all seven digits
            // in DaysOfWeek, so the automation row is current whenever the test runs.
            fx.Db.executeSql("insert into ProductTemplateAutomation (TemplateName, DateStart, DateEnd, TimeStart, TimeEnd, DaysOfWeek) values ('Mutlu Saat', @par1, @par2, '00:00', '23:59', '0123456')",
                DateTime.Today.AddDays(-1), DateTime.Today.AddDays(1));
            try
            {
                ProductTemplateAutomation.tick();

                // tick() is expected to record the template it activated in the named value
                // ActiveProductTemplate.
                Assert.Equal("Mutlu Saat", fx.Db.getNamedValue("ActiveProductTemplate"));
                // The 99 passed as the last argument does not come back; the active template's 1.5
                // does.
                Assert.Equal(1.5m, ProductTemplatesModel.getPrice(null, productId, 0, 0, 0, 99m));
            }
            finally
            {
                // Removing the automation rows and clearing the active template leaves later tests
                // pricing without "Mutlu Saat". The template and its price row stay in the
                // database.
                fx.Db.executeSql("delete from ProductTemplateAutomation");
                ProductTemplatesModel.setActiveProductTemplate("");
            }
        }

        [Fact]
        public void StockCountIsCreatedItsLinesCountedAndClosed()
        {
            // Count lines take their names and units from the accounting database, so it has to be
            // set up before the model is used.
            UseErpStock();
            try
            {
                var model = new SayimModel();
                model.CreateCount(new SayimBaslik { SayimTarihi = DateTime.Now, FirmaId = 1, DonemId = 1, DepoId = 1, SubeId = 1, KasaId = 1 });
                // GetCount finds the count just created by the same five ids (firm, period, store,
                // branch, till).
                SayimBaslik open = model.GetCount(1, 1, 1, 1, 1);
                model.AddCountProduct(new List<SayimDetay> {
                    new SayimDetay { STOKID = 101, BIRIMID = 201, SAYIM = "4", ENVANTER_ORG = "5", ZAYI = "0", ALISFIYATI = "10", KAYNAK = 0 },
                    new SayimDetay { STOKID = 102, BIRIMID = 202, SAYIM = "2", ENVANTER_ORG = "2", ZAYI = "0", ALISFIYATI = "50", KAYNAK = 0 } }, 1, 1, 1, 1, 1);
                // Stock 101 is recounted from 4 to 3 with 1 wasted. It is matched by STOKID within
                // the open count, so no BIRIMID is given.
                model.UpdateCountProduct(new SayimDetay { STOKID = 101, SAYIM = "3", ENVANTER_ORG = "5", ZAYI = "1", ALISFIYATI = "10" }, open.Id);

                List<SayimDetay> lines = model.GetCountProduct(open.Id);
                SayimDetay flour = lines.Single(l => l.STOKID == 101);
                Assert.Equal(2, lines.Count);
                Assert.Equal(3m, decimal.Parse(flour.SAYIM));
                // "Un" and "KG" are not in the lines that were added. They come from
                // F001TBLSTOKLAR row 101 and its unit row 201 in F001TBLBIRIMLEREX.
                Assert.Equal("Un", flour.MALINCINSI);
                Assert.Equal("KG", flour.BIRIMADI);
                Assert.Equal(2m, model.GetInventoryAndCountStatus(open.Id));

                open.SayimSonlandi = true;
                // Saving the count with SayimSonlandi set closes it.
                model.UpdateCount(open);
                // GetCount then gives null because it returns only an open count, while
                // GetCountClosed returns the same Id.
                Assert.Null(model.GetCount(1, 1, 1, 1, 1));
                Assert.Equal(open.Id, model.GetCountClosed(1, 1, 1, 1, 1).Id);
            }
            finally
            {
                // Detail rows are deleted before their headers. The accounting database stays on
                // the server; only the named values that point to it are removed.
                fx.Db.executeSql("delete from SayimDetay");
                fx.Db.executeSql("delete from SayimBaslik");
                ForgetErpStock();
            }
        }

        [Fact]
        public void RecipeIsSavedReadBackAndCostedFromTheClosedCount()
        {
            UseErpStock();
            string productName = "Kasarli Pide";
            // The product's Id is read back by name because the insert does not return it.
            fx.Db.executeSql("insert into Product (ProductName, ProductGroup, Price) values (@par1, 'Pide', 60)", productName);
            int productId = DataService.getInt(fx.Db.getSqlValue("select Id from Product where ProductName=@par1", productName), 0);
            try
            {
                var bomModel = new BomBomModel();
                // Quantities are passed as comma-decimal strings ("0,2"), the form the recipe
                // screen sends.
                bomModel.CreateBom(new List<BomBom> {
                    new BomBom { MALINCINSI = "Un", Quantity = "0,2", BIRIMADI = "KG", STOKID = 101 },
                    new BomBom { MALINCINSI = "Peynir", Quantity = "0,1", BIRIMADI = "KG", STOKID = 102 } }, productId, productName);
                List<BomBom> recipe = bomModel.GetBom(productId, productName);
                Assert.Equal(new[] { "Peynir", "Un" }, recipe.Select(r => r.MALINCINSI).OrderBy(n => n).ToArray());
                Assert.Equal(0.2m, decimal.Parse(recipe.Single(r => r.STOKID == 101).Quantity));
                // The purchase price 9 is not in the recipe that was saved. It is the MALIYET
                // column of stock 101 in the accounting database.
                Assert.Equal(9m, decimal.Parse(recipe.Single(r => r.STOKID == 101).ALISFIYATI));

                var count = new SayimModel();
                count.CreateCount(new SayimBaslik { SayimTarihi = DateTime.Now, FirmaId = 1, DonemId = 1, DepoId = 1, SubeId = 1, KasaId = 1 });
                // The count's own prices differ from the accounting database's (Un 10 and 12 here,
                // against 9 there), which shows which source the costing below reads.
                count.AddCountProduct(new List<SayimDetay> {
                    new SayimDetay { STOKID = 101, BIRIMID = 201, SAYIM = "4", ENVANTER_ORG = "4", ZAYI = "0", ALISFIYATI = "10", MALIYET = 12, KAYNAK = 0 },
                    new SayimDetay { STOKID = 102, BIRIMID = 202, SAYIM = "2", ENVANTER_ORG = "2", ZAYI = "0", ALISFIYATI = "50", MALIYET = 60, KAYNAK = 0 } }, 1, 1, 1, 1, 1);
                // The count has to be closed before costing, because CalculateMadeOfProductCost is
                // given the result of GetCountClosed.
                SayimBaslik closed = count.GetCount(1, 1, 1, 1, 1);
                closed.SayimSonlandi = true;
                count.UpdateCount(closed);

                // Sold on a day of its own, so that the other tests' bills stay outside it.
                DateTime day = new DateTime(2005, 5, 5);
                // Each bill line needs a BillHeader. The header is inserted and its identity read
                // back in one batch.
                int headerId = DataService.getInt(fx.Db.getSqlValue("insert into BillHeader (BillType, TableNumber) values (0, 'U2'); select @@IDENTITY"), 0);
                // 2 pides at 60 are sold at noon, inside the range [day, day + 1) queried below.
                fx.Db.executeSql("insert into Bill ([Date], UserName, ProductName, ProductId, Price, Quantity, HeaderId, OriginalPrice) values (@par1, 'Admin', @par2, @par3, 60, 2, @par4, 60)", day.AddHours(12), productName, productId, headerId);

                var costModel = new CostModel(null);
                List<SoldProduct> sold = costModel.GetSoldProductBom(day, day.AddDays(1));
                Assert.Equal(2m, sold.Single().Quantity);
                // Writes Cost rows for the sold products, which GetCostList then reads back by
                // product name.
                costModel.CalculateMadeOfProductCost(count.GetCountClosed(1, 1, 1, 1, 1), sold, day);

                CostItem cost = costModel.GetCostList(productName).Single();
                // 12 and 60 are the MALIYET values of the closed count's lines, while 10 and 50 on
                // the next line are their ALISFIYATI.
                Assert.Equal(8.4m, cost.Cost);      // 0.2 x 12 + 0.1 x 60
                Assert.Equal(7m, cost.BomCost);     // 0.2 x 10 + 0.1 x 50
            }
            finally
            {
                // Cost and Bom rows are cleared before the product row they refer to by name and
                // Id.
                fx.Db.executeSql("delete from Cost");
                fx.Db.executeSql("delete from Bom");
                fx.Db.executeSql("delete from Product where Id=@par1", productId);
                fx.Db.executeSql("delete from SayimDetay");
                fx.Db.executeSql("delete from SayimBaslik");
                ForgetErpStock();
            }
        }

        [Fact]
        public void DaysProductionRowsAreRebuiltFromTheSalesAndRecipes()
        {
            // A day of its own, so that the other tests' bills stay outside it.
            DateTime day = new DateTime(2002, 6, 6);
            string line = "insert into Bill ([Date], UserName, ProductName, Price, Quantity, HeaderId, OriginalPrice) values (@par1, 'Admin', 'Kiymali Pide', 60, @par2, @par3, 60)";
            for (int i = 1; i <= 2; i++)
            {
                int headerId = DataService.getInt(fx.Db.getSqlValue("insert into BillHeader (BillType, TableNumber) values (0, 'U1'); select @@IDENTITY"), 0);
                // With i = 1 the line is at 12:00 with quantity 1, and with i = 2 at 13:00 with
                // quantity 2, each under its own header, so the day's sales total 3.
                fx.Db.executeSql(line, day.AddHours(11 + i), (decimal)i, headerId);
            }
            fx.Db.executeSql("insert into Bom (ProductName, MaterialName, Quantity, Unit, StokID) values ('Kiymali Pide', 'Un', 0.2, 'KG', 101), ('Kiymali Pide', 'Kiyma', 0.1, 'KG', 103)");
            // Purchases at 09:00 of the sale day supply each material's unit price: Un 10 and
            // Kiyma 50.
            string used = "insert into MaterialTransaction (TransactionType, Branch, Department, MaterialName, Quantity, Price, [Date]) values (0, '', '', @par1, 1, @par2, @par3)";
            fx.Db.executeSql(used, "Un", 10m, day.AddHours(9));
            fx.Db.executeSql(used, "Kiyma", 50m, day.AddHours(9));
            try
            {
                DataTable sold = new SalesBasedProductionList().getSummarySalesBetween(day, day.AddDays(1), false).Tables[0];
                // Sales are summed by product over the day: 1 + 2 = 3.
                Assert.Equal(3m, DataService.getDecimal(sold.Select("ProductName='Kiymali Pide'")[0]["Quantity"]));

                ProductionManager.insertProductionResults(day);
                // The second call has to replace the day's rows, not add to them, which
                // Assert.Single checks.
                ProductionManager.insertProductionResults(day);

                DataTable rows = (DataTable)ProductionManager.getProductionResult(day);
                Assert.Single(rows.Rows);
                Assert.Equal("Kiymali Pide", rows.Rows[0]["ProductName"]);
                Assert.Equal(3m, DataService.getDecimal(rows.Rows[0]["Quantity"]));
                // The price is worked out from one piece, not from the 3 sold.
                Assert.Equal(7m, DataService.getDecimal(rows.Rows[0]["Price"]));   // (0.2 x 10 + 0.1 x 50) a piece
            }
            finally
            {
                fx.Db.executeSql("delete from Production");
                fx.Db.executeSql("delete from MaterialTransaction");
                fx.Db.executeSql("delete from Bom");
            }
        }

        [Theory]
        [InlineData(-1)]
        [InlineData(0)]
        public void ProductionPriceIsTheFifoCostOfTheMaterialUsed(int secondLotDay)
        {
            // Kiyma bought 4 at 10, then 10 at 13 the day before or on the day itself; the day's
            // 3 Kofte of 2 Kiyma each use 6. Each case sells on a day of its own.
            DateTime day = new DateTime(2003, 3, 4 + secondLotDay);
            foreach (var lot in new[] { new { Date = day.AddDays(-2), Qty = 4m, Price = 10m }, new { Date = day.AddDays(secondLotDay), Qty = 10m, Price = 13m } })
            {
                // Each lot is a Procurements set for its own date. Its single row gets its price
                // set before it is saved.
                var bought = new Procurements(lot.Date);
                bought.add("Kiyma", lot.Qty);
                bought.Tables[0].Rows[0]["Price"] = lot.Price;
                bought.save(lot.Date);
            }
            int headerId = DataService.getInt(fx.Db.getSqlValue("insert into BillHeader (BillType, TableNumber) values (0, 'U3'); select @@IDENTITY"), 0);
            fx.Db.executeSql("insert into Bill ([Date], UserName, ProductName, Price, Quantity, HeaderId, OriginalPrice) values (@par1, 'Admin', 'Kofte', 40, 3, @par2, 40)", day.AddHours(12), headerId);
            fx.Db.executeSql("insert into Bom (ProductName, MaterialName, Quantity, Unit, StokID) values ('Kofte', 'Kiyma', 2, 'KG', 103)");
            try
            {
                // The order matters: the day's material use is recorded first, FIFO costs are then
                // priced over it, and the production rows read those costs.
                ProductionManager.insertIntoFinalMaterialUse(day);
                ProductionManager.updateFifoCostsForMaterialUsage();
                ProductionManager.insertProductionResults(day);

                DataRow row = ((DataTable)ProductionManager.getProductionResult(day)).Rows[0];
                Assert.Equal(3m, DataService.getDecimal(row["Quantity"]));
                // Both cases expect 22, so a lot bought on the sale day itself counts as available
                // for that day's use. The 6 Kiyma take all 4 at 10 and 2 at 13: 66 / 6 = 11 each,
                // and 2 per Kofte gives 22.
                Assert.Equal(22m, DataService.getDecimal(row["Price"]));   // 2 x (4 x 10 + 2 x 13) / 6 a piece
            }
            finally
            {
                fx.Db.executeSql("delete from Production");
                fx.Db.executeSql("delete from MaterialTransaction");
                fx.Db.executeSql("delete from Bom");
            }
        }

        /// <summary>
        /// These are the named values set by UseErpStock and removed by ForgetErpStock. They pair
        /// by index with the values array built there.
        /// </summary>
        private static readonly string[] ErpValues = { "FirmaPrefix", "DonemPrefix", "FirmaId", "DonemId", "DepoId", "SubeId", "KasaId", "VEGADB" };

        /// <summary>
        /// The accounting (ERP) database the count and recipe parts look stock up in: a database of
        /// its own on the stand-in, named by the VEGADB value as the settings screen stores it.
        /// </summary>
        private void UseErpStock()
        {
            // Using the clock ticks in the name gives each run a new database, so CREATE DATABASE
            // does not hit one left by an earlier run.
            string erp = "erp" + DateTime.Now.Ticks;
            fx.Db.executeSql("CREATE DATABASE " + erp);
            // This is the same server as the fixture, with only the catalog switched to the new
            // database.
            var builder = new System.Data.SqlClient.SqlConnectionStringBuilder(fx.ConnectionString) { InitialCatalog = erp };
            using (var con = new System.Data.SqlClient.SqlConnection(builder.ConnectionString))
            {
                con.Open();
                // The table names carry only the firm prefix "F001" stored below as FirmaPrefix.
                foreach (string sql in new[] {
                    "CREATE TABLE F001TBLSTOKLAR (IND int, STOKKODU nvarchar(50), MALINCINSI nvarchar(100), MALIYET decimal(18,2), STATUS int)",
                    "CREATE TABLE F001TBLBIRIMLEREX (IND int, STOKNO int, BARCODE nvarchar(50), BIRIMADI nvarchar(20))",
                    "INSERT INTO F001TBLSTOKLAR VALUES (101, 'UN01', 'Un', 9, 0), (102, 'PY01', 'Peynir', 48, 0)",
                    "INSERT INTO F001TBLBIRIMLEREX VALUES (201, 101, '8690001', 'KG'), (202, 102, '8690002', 'KG')" })
                    new System.Data.SqlClient.SqlCommand(sql, con).ExecuteNonQuery();
            }
            var values = new[] { "F001", "D01", "1", "1", "1", "1", "1",
                Convert.ToBase64String(Encoding.UTF8.GetBytes("Data Source=" + builder.DataSource + ";Initial Catalog=" + erp + ";User ID=sa;Password=x")) };
            for (int i = 0; i < ErpValues.Length; i++)
                fx.Db.setNamedValue(ErpValues[i], values[i]);
        }

        private void ForgetErpStock()
        {
            // This deletes the rows that setNamedValue wrote to the [Value] table, one per name in
            // ErpValues.
            foreach (string name in ErpValues)
                fx.Db.executeSql("delete from [Value] where [name]=@par1", name);
        }
    }
}
