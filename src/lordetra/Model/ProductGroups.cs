using System;
using System.Data;
using lordetra.Data;
using DevExpress.XtraEditors;
using dortarel.server;

namespace lordetra.Model
{
    /// <summary>
    /// Builds the group lists shown in menus: favorite groups first, then product groups in
    /// first-seen order, with no duplicates. Groups starting with "$" or "[R]" are left out.
    /// </summary>
    public class ProductGroups
    {

        SqlData service;
        private DataTable grupList;
        private DataTable grupListAddMenu;
        private static ProductGroups instance;

        public ProductGroups(SqlData service)
        {
            this.service = service;
        }

        /// <summary>
        /// This method shares the cached grupList with getGrupListAll, so whichever runs first
        /// decides the contents for both.
        /// </summary>
        public DataTable getGrupList()
        {
            
            if (grupList == null)
            {
                grupList = new DataTable("gruplar");
                grupList.Columns.Add("ProductGroup", typeof(string));
                DataRow newRow = null;

                DataSet favorites = service.getFavorites();
                foreach (DataRow row in favorites.Tables[0].Rows)
                {
                    String name = row["Favorites"].ToString();
                    if (name.Length > 0)
                    {

                        // Favorite names have their quotes replaced by spaces when filtered, while
                        // the names stored keep their quotes, so a favorite name containing a
                        // quote never matches and can be added twice.
                        DataRow[] dra = grupList.Select("ProductGroup='" + name.Replace("'", " ") + "'");
                        if (dra.Length == 0)
                        {
                            newRow = grupList.NewRow();
                            newRow["ProductGroup"] = name;
                            grupList.Rows.Add(newRow);
                        }
                    }

                }

                //bu kısım product gruplarını getirir
                DataSet products = service.getProducts();
                foreach (DataRow row in products.Tables[0].Rows)
                {
                    if (row["ProductGroup"].ToString().StartsWith("$") || row["ProductGroup"].ToString().StartsWith("[R]"))
                        continue;
                    // Quotes are doubled here so the filter matches names that contain a quote.
                    DataRow[] dra = grupList.Select("ProductGroup='" + row["ProductGroup"].ToString().Replace("'", "''") + "'");
                    if (dra.Length == 0)
                    {
                        newRow = grupList.NewRow();
                        newRow["ProductGroup"] = row["ProductGroup"].ToString();
                        grupList.Rows.Add(newRow);
                    }

                }

                // When no groups exist, a single empty group keeps Rows[0] valid for
                // getDefaultUrunGrup.
                if (grupList.Rows.Count == 0)
                {
                    newRow = grupList.NewRow();
                    newRow["ProductGroup"] = "";
                    grupList.Rows.Add(newRow);
                }

            }
            return grupList;
        }

        public DataTable getGrupListAll()
        {

            if (grupList == null)
            {
                grupList = new DataTable("gruplar");
                grupList.Columns.Add("ProductGroup", typeof(string));
                DataRow newRow = null;

                DataSet favorites = service.getFavorites();
                foreach (DataRow row in favorites.Tables[0].Rows)
                {
                    String name = row["Favorites"].ToString();
                    if (name.Length > 0)
                    {

                        DataRow[] dra = grupList.Select("ProductGroup='" + name.Replace("'", " ") + "'");
                        if (dra.Length == 0)
                        {
                            newRow = grupList.NewRow();
                            newRow["ProductGroup"] = name;
                            grupList.Rows.Add(newRow);
                        }
                    }

                }


                DataSet products = service.getProductsAll();
                foreach (DataRow row in products.Tables[0].Rows)
                {
                    if (row["ProductGroup"].ToString().StartsWith("$") || row["ProductGroup"].ToString().StartsWith("[R]"))
                        continue;
                    DataRow[] dra = grupList.Select("ProductGroup='" + row["ProductGroup"].ToString().Replace("'", "''") + "'");
                    if (dra.Length == 0)
                    {
                        newRow = grupList.NewRow();
                        newRow["ProductGroup"] = row["ProductGroup"].ToString();
                        grupList.Rows.Add(newRow);
                    }

                }
                if (grupList.Rows.Count == 0)
                {
                    newRow = grupList.NewRow();
                    newRow["ProductGroup"] = "";
                    grupList.Rows.Add(newRow);
                }


            }
            return grupList;
        }

        /// <summary>
        /// Same as above, but with a fixed "Menü Tanımları" entry always first; it has its own
        /// cache.
        /// </summary>
        public DataTable getGrupListAddMenu()
        {

            if (grupListAddMenu == null)
            {
                grupListAddMenu = new DataTable("gruplar");
                grupListAddMenu.Columns.Add("ProductGroup", typeof(string));

                DataRow newRow = null;
                newRow = grupListAddMenu.NewRow();
                newRow["ProductGroup"] = "Menü Tanımları";
                grupListAddMenu.Rows.Add(newRow);

                DataSet favorites = service.getFavorites();
                foreach (DataRow row in favorites.Tables[0].Rows)
                {
                    String name = row["Favorites"].ToString();
                    if (name.Length > 0)
                    {
                        

                        DataRow[] dra = grupListAddMenu.Select("ProductGroup='" + name.Replace("'"," ")+ "'");
                        if (dra.Length == 0)
                        {
                            newRow = grupListAddMenu.NewRow();
                            newRow["ProductGroup"] = name;
                            grupListAddMenu.Rows.Add(newRow);
                        }
                    }

                }

                DataSet products = service.getProductsAll();
                foreach (DataRow row in products.Tables[0].Rows)
                {
                    if (row["ProductGroup"].ToString().StartsWith("$") || row["ProductGroup"].ToString().StartsWith("[R]"))
                        continue;
                    DataRow[] dra = grupListAddMenu.Select("ProductGroup='" + row["ProductGroup"].ToString().Replace("'", "''") + "'");
                    if (dra.Length == 0)
                    {
                        newRow = grupListAddMenu.NewRow();
                        newRow["ProductGroup"] = row["ProductGroup"].ToString();
                        grupListAddMenu.Rows.Add(newRow);
                    }

                }

                // This branch can never run, because the menu entry is already in the table.
                if (grupListAddMenu.Rows.Count == 0)
                {
                    newRow = grupListAddMenu.NewRow();
                    newRow["ProductGroup"] = "";
                    grupListAddMenu.Rows.Add(newRow);
                }


            }
            return grupListAddMenu;
        }

        public static ProductGroups getInstance()
        {
            if (instance == null)
                instance = new ProductGroups (DataService.get());
            return instance;
        }

        /// <summary>
        /// The count includes the empty placeholder row, so no groups gives false.
        /// </summary>
        public bool hasMultipleUrunGroup()
        {
            return getGrupListAll().Rows.Count > 1;
        }

        public string getDefaultUrunGrup()
        {
            return getGrupListAll().Rows[0]["ProductGroup"].ToString();
        }
    }
}
