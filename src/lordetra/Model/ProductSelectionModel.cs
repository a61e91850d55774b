/*
 * Hands out the full product list from DataService's getProductsAll as the data source for
 * selection.
 */
using System.Data;
using dortarel.Model;
using lordetra.View;
using DevExpress.XtraEditors;

namespace lordetra.Model
{
    public class ProductSelectionModel:BaseModel
    {
        public DataSet GetDataSource()
        {
            
            return lordetra.Data.DataService.get().getProductsAll();
        }
    }
}
