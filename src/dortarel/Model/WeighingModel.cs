/*
 * Keeps an in-memory copy of the WeighingProducts table behind a lazily created single instance.
 * isWeighing tests a product name against that copy, and toggleWeighing adds or removes the name
 * and saves the whole DataSet back.
 */
using System.Linq;
using lordetra.Data;

namespace dortarel.Model
{
    public class WeighingModel
    {
        private static WeighingModel instance;
        private System.Data.DataTable weighingProdutcs;

        public WeighingModel()
        {
            weighingProdutcs = lordetra.Data.DataService.get().getDataSet("select * from WeighingProducts", null).Tables[0];
            weighingProdutcs.PrimaryKey = new System.Data.DataColumn[] { weighingProdutcs.Columns[0] };
        }

        public static WeighingModel getInstance()
        {
            if(instance == null)
            {
                instance = new WeighingModel();
            }

            return instance;
        }

        public bool isWeighing(string p)
        {
            // Exact, case-sensitive name match against the copy loaded at construction; rows added
            // elsewhere afterwards are not seen.
            return weighingProdutcs.Rows.Cast<System.Data.DataRow>().Where(d => d["ProductName"].ToString() == p).Any();
        }

        public void toggleWeighing(string pk)
        {
            var dataRow = weighingProdutcs.Rows.Cast<System.Data.DataRow>().Where(d => d["ProductName"].ToString() == pk).FirstOrDefault();
            if (dataRow == null)
            {
                // The new Id comes from the database, not the in-memory table: a highest Id of 7
                // gives 8, and no rows, read as 0, start at 1.
                int lastId = DataService.getInt(DataService.get().getSqlValue("select top(1) Id from WeighingProducts order by Id Desc"), 0);
                if (lastId == 0)
                    lastId = 1;
                else
                    lastId++;
                var newDataRow = weighingProdutcs.NewRow();
                newDataRow["Id"] = lastId;
                newDataRow["ProductName"] = pk;
                weighingProdutcs.Rows.Add(newDataRow);
            }
            else
            {
                // Delete only marks the row; the removal reaches the database through the
                // saveDataSet call below.
                weighingProdutcs.Rows.Cast<System.Data.DataRow>().Where(d => d["ProductName"].ToString() == pk).FirstOrDefault()?.Delete();
            }
            lordetra.Data.DataService.get().saveDataSet("WeighingProducts", weighingProdutcs.DataSet);
        }
    }
}
