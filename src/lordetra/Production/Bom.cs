/*
 * Holds one product's bill of materials as an in-memory list of requirements and converts it to
 * and from a single-table DataSet stored through DataService. A caller sets the product with
 * setProduct, then either fills the list and calls save, or calls read to load the stored bill.
 * getData stamps the product name and id on every row, so setProduct must come before getData or
 * save. Rows loaded by read carry only material name, quantity and unit, with stock id set to 0.
 */
using System;
using System.Collections.Generic;
using lordetra.Data;
using System.Data;

namespace lordetra.Production
{
    public class Bom
    {
        private List<Requirement> listOfMats = new List<Requirement>();
        private string productName;
        private int productID;

        /// <summary>
        /// One line of the bill: the amount of one material needed, its unit and the stock id
        /// stored with it.
        /// </summary>
        public class Requirement
        {
            public decimal quantity;
            public Material material;
            public string unit;
            public int stokId;

            public Requirement(decimal quantity, Material material, string punit, int stokId)
            {
                this.quantity = quantity; this.material = material;
                this.unit = punit;
                this.stokId = stokId;
            }
        }

        /// <summary>
        /// Entries with zero quantity or a material with an empty name never reach the list or the
        /// saved table; negative quantities are still added.
        /// </summary>
        public void addMaterial(Material material, decimal p, string unit, int stokId)
        {
            if (p == 0) return;
            if ("".Equals(material.getName())) return;
            listOfMats.Add(new Requirement(p, material, unit, stokId));
        }

        public void setProduct(string productName, int productID)
        {
            this.productName = productName;
            this.productID = productID;
        }

        /// <summary>
        /// The table is rebuilt from the current list on every save and stored under the product
        /// name before the unit cache refresh is called.
        /// </summary>
        public void save()
        {
            DataService.get().saveBom(productName, getData() );
            dortarel.Production.UnitCache.refresh();
        }

        public DataSet getData()
        {
            DataTable table = createEmptyBomTable();

            // Id, IsSynced and IsUpdated are left unset (DBNull) on every row, and Aktarildi is
            // always written as false.
            foreach (Requirement requirement in listOfMats)
            {
                DataRow row = table.NewRow();

                row["ProductName"] = productName;
                row["MaterialName"] = requirement.material.getName();
                row["Quantity"] = requirement.quantity;
                row["Unit"] = requirement.unit;
                row["StokID"] = requirement.stokId;
                row["Aktarildi"] = false;
                row["ProductId"] = productID;
                table.Rows.Add(row);
            }

            DataSet dataSet = new DataSet();
            dataSet.Tables.Add(table);
            return dataSet;

        }

        /// <summary>
        /// Defines the column layout getData fills; being public static, other code can build a
        /// table of the same shape without a Bom.
        /// </summary>
        public static DataTable createEmptyBomTable()
        {
            DataTable table = new DataTable("list");
            table.Columns.Add(new DataColumn("Id", typeof(int)));
            table.Columns.Add(new DataColumn("ProductName", typeof(string)));
            table.Columns.Add(new DataColumn("MaterialName", typeof(string)));
            table.Columns.Add(new DataColumn("Quantity", typeof(decimal)));
            table.Columns.Add(new DataColumn("Unit", typeof(string)));
            table.Columns.Add(new DataColumn("StokID", typeof(int)));
            table.Columns.Add(new DataColumn("ProductId", typeof(int)));
            table.Columns.Add(new DataColumn("Aktarildi", typeof(bool)));
            table.Columns.Add(new DataColumn("IsSynced", typeof(bool)));
            table.Columns.Add(new DataColumn("IsUpdated", typeof(bool)));

            return table;
        }

        public void read()
        {
            // When no bill is stored for the product the list is just emptied, so earlier unsaved
            // edits are discarded.
            if (DataService.get().hasBom(productName) )
                setData( DataService.get().getBom( productName ) );
            else
                setData(null);
        }

        public void setData(DataSet dataSet)
        {
            listOfMats.Clear();
            if (dataSet == null) return;

            // Rows go through addMaterial, so stored rows with zero quantity or an empty name are
            // dropped on load.
            foreach (DataRow row in dataSet.Tables[0].Rows) {
                addMaterial( new Material( row["MaterialName"].ToString() ), DataService.getDecimal( row["Quantity"]), DataService.getString(row["Unit"]),0);
            }
        }

        public int getCount()
        {
            return listOfMats.Count;
        }

        public bool materialIsUsed(string p)
        {
            foreach (Requirement requirement in listOfMats)
            {
                if (p.Equals(requirement.material.getName()))
                    return true;
            }
            return false;
        }

        public Requirement getRequirement(int i)
        {
            return listOfMats[i];
        }

        public void addRequirement(Requirement requirement)
        {
            listOfMats.Add(requirement);
        }

        public void clear()
        {
            listOfMats.Clear();
        }
    }
}
