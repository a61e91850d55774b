/*
 * Turns one production row (ProductName, ProductId, Quantity) into the materials needed for that
 * quantity by loading the product's stored bill of materials and scaling each line.
 */
using System;
using System.Data;
using lordetra.Data;

namespace lordetra.Production
{
    public class Producer
    {
        private DataRow sourceRow;

        public Producer(DataRow sourceRow)
        {
            this.sourceRow = sourceRow;
        }

        public DataTable getRequirementList()
        {
            Bom bom = new Bom();
            bom.setProduct(getProductName(), getProductId());
            bom.read();

            // null rather than an empty table means the product has no stored bill.
            if( bom.getCount() == 0)
                return null;

            DataSet dataSet = bom.getData();

            foreach (DataRow row in dataSet.Tables[0].Rows)
            {
                // Per-unit amount times produced quantity: a bill line of 0.25 for 40 produced
                // units becomes 10.
                row["Quantity"] = DataService.getDecimal(row["Quantity"]) * getQuantity();  
            }

            return dataSet.Tables[0];
        }

        private decimal getQuantity()
        {
            return DataService.getDecimal(sourceRow["Quantity"]);
        }

        private string getProductName()
        {
            return sourceRow["ProductName"].ToString();
        }

        private int getProductId()
        {
            return Convert.ToInt32( sourceRow["ProductId"].ToString() );
        }
    }
}
