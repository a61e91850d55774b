using System;
using System.Data;
using dortarel.Model;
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
            int productId = DataService.getInt(fx.Db.getSqlValue("select top 1 Id from Product order by Id"), 0);
            fx.Db.executeSql("insert into ProductTemplatePrice (TemplateId, ProductId, Choice1Id, Choice2Id, OptionsId, MenuId, Price) values (@par1, @par2, 0, 0, 0, 0, 1.5)", templateId, productId);
            fx.Db.executeSql("insert into ProductTemplateAutomation (TemplateName, DateStart, DateEnd, TimeStart, TimeEnd, DaysOfWeek) values ('Mutlu Saat', @par1, @par2, '00:00', '23:59', '0123456')",
                DateTime.Today.AddDays(-1), DateTime.Today.AddDays(1));
            try
            {
                ProductTemplateAutomation.tick();

                Assert.Equal("Mutlu Saat", fx.Db.getNamedValue("ActiveProductTemplate"));
                Assert.Equal(1.5m, ProductTemplatesModel.getPrice(null, productId, 0, 0, 0, 99m));
            }
            finally
            {
                fx.Db.executeSql("delete from ProductTemplateAutomation");
                ProductTemplatesModel.setActiveProductTemplate("");
            }
        }
    }
}
