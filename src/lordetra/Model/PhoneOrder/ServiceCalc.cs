using System.Data;
using System.Linq;
using lordetra.Data;
using lordetra.Model.Kuver;

namespace lordetra.Model.PhoneOrder
{
    /// <summary>
    /// Service charge of a phone order: an "OransalKuver" product line, priced at its rate of the
    /// other lines, as the percentage cover of a table bill. With Feature.AutoAddService on, an
    /// order with lines gets the first such product added by itself, and loses it again when no
    /// other line is left.
    /// </summary>
    public class ServiceCalc
    {
        public static void applyTo(PhoneOrderModel model)
        {
            DataTable table = model.Items.getData().Tables[0];

            if (FeatureManager.getInstance().isAutoAddServiceEnabled())
            {
                Product service = KuverManager.getInstance().getKuverProducts()
                    .FirstOrDefault(p => p.getProductType() == ProductTypes.OransalKuver);
                if (service != null)
                {
                    DataRow[] live = table.Select();
                    DataRow[] serviceRows = live.Where(r => DataService.getInt(r["ProductId"], 0) == service.Id).ToArray();
                    if (live.Length > serviceRows.Length)
                    {
                        if (serviceRows.Length == 0)
                        {
                            decimal addingQuantity = model.Items.addingQuantity;
                            model.Items.setAddingQuantity(1);
                            model.Items.add(0, 0, service, -1, -1, new string[] { }, 0);
                            model.Items.setAddingQuantity(addingQuantity);
                        }
                    }
                    else
                    {
                        foreach (DataRow row in serviceRows)
                            row.Delete();
                    }
                }
            }

            KuverManager.getInstance().applyRates(table);
        }
    }
}
