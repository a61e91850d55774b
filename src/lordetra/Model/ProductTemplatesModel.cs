/*
 * Keeps the product price templates in one static DataSet that is loaded from DataService on first
 * use, and writes every change to it straight back. Template rows (Id, Name) live in table 0.
 * Per-product prices come as separate price-list DataSets, which getPrices pads with one row for
 * each template that is missing, so every template can be edited. getPrice does not read this set:
 * it reads the price list the holder returns for a context, and falls back to the caller's default
 * when templates are off or no priced row matches.
 */
using System.Data;
using lordetra.Data;
using dortarel.Model;

namespace lordetra.Model {
    public class ProductTemplatesModel {
        /// <summary>
        /// Shared by all callers and loaded only once, on the first getData call; nothing here
        /// reloads it afterwards.
        /// </summary>
        private static DataSet data;

        public static void Delete(string s) {
            // If the deleted template is the active one, the active name is reset to empty first;
            // the empty branch of setActiveProductTemplate skips the Exists check.
            if(s.Equals(getHolder().getActiveTemplateName(null))) {
                setActiveProductTemplate("");
            }
            // Single quotes are doubled so a name such as Chef's still matches in the filter
            // expression. Only the first match is deleted along with its price list, and saveData
            // runs even when nothing matched.
            DataRow[] sel = getData().Tables[0].Select("Name='"+s.Replace("'", "''")+"'");
            if(sel.Length>0) {
                sel[0].Delete();
                DataService.get().deletePriceList(s);
            }
            saveData();
        }

        private static void saveData() {
            DataService.get().saveProductTemplates(getData());
        }
        public static DataSet getData() {
            if(data == null) {
                data = DataService.get().getProductTemplates();
            }
            return data;
        }

        public static void createNew(string name) {
            // Duplicate names are rejected with a SefException before any row is added.
            if(Exists(name))
                throw new SefException("Bu şablon zaten var.");
            DataRow newRow = getData().Tables[0].NewRow();
            newRow["Name"] = name;
            getData().Tables[0].Rows.Add(newRow);
            saveData();
        }

        public static bool Exists(string name) {
            // A null name is treated as an empty string, so it only matches a template with an
            // empty Name.
            DataRow[] rows = getData().Tables[0].Select("Name='" + (name ?? "").Replace("'", "''") + "'");
            if(rows.Length == 0)
                return false;
            return true;
        }

        public static void setActiveProductTemplate(string s) {
            if(string.IsNullOrEmpty(s)) {
                DataService.get().setNamedValue("ActiveProductTemplate","");
            }
            else if(Exists(s)) {
                DataService.get().setNamedValue("ActiveProductTemplate", s);
            }
            else throw new SefException(s + " isminde fiyat şablonu yok.");

        }

        private static ProductTemplatesModelPriceListHolder getHolder() {
            return ProductTemplatesModelPriceListHolder.getInstance();
        }

        /// <summary>
        /// Sets the requested ids as column defaults, so rows that createPrices appends later get
        /// ProductId, Choice1Id, Choice2Id, OptionsId and MenuId filled in without setting each
        /// column.
        /// </summary>
        public static DataSet getPrices(int productId, int choice1Id, int choice2Id, int optionsId,int menuId = 0) {
            DataSet data = DataService.get().getProductTemplatePriceList(productId, choice1Id, choice2Id, optionsId,menuId);
            data.Tables[0].Columns["ProductId"].DefaultValue = productId;
            data.Tables[0].Columns["Choice1Id"].DefaultValue = choice1Id;
            data.Tables[0].Columns["Choice2Id"].DefaultValue = choice2Id;
            data.Tables[0].Columns["OptionsId"].DefaultValue = optionsId;
            data.Tables[0].Columns["MenuId"].DefaultValue = menuId;
            createPrices(data);
            return data;
        }

        private static void createPrices(DataSet ds) {
            foreach(DataRow r in getData().Tables[0].Rows) {
                // Matching is by TemplateId. For each template with no row in the list, a row
                // carrying the template's Id and Name is appended and its Price stays unset.
                DataRow[] f = ds.Tables[0].Select("TemplateId=" + r["Id"]);
                if(f.Length==0) {
                    DataRow row = ds.Tables[0].NewRow();
                    row["TemplateId"] = r["Id"];
                    row["Name"] = r["Name"];
                    ds.Tables[0].Rows.Add(row);
                }
            }
        }

        public static DataSet getPrices(int p) {
            // Uses the product only, with every other id 0. createTemplates then matches by Name
            // instead of TemplateId, so after getPrices has padded the list it adds rows only for
            // templates whose name is still absent.
            return createTemplates(getPrices(p, 0, 0, 0,0), p, 0, 0, 0);
        }
        private static DataSet createTemplates(DataSet dataSet, int productId, int choice1Id, int choice2Id, int optionsId,int menuId = 0) {
            DataSet data = getData();
            foreach(DataRow row in data.Tables[0].Rows) {
                DataRow[] f = dataSet.Tables[0].Select("Name='" + row["Name"].ToString().Replace("'", "''") + "'");
                if(f.Length == 0) {
                    DataRow newRow = dataSet.Tables[0].NewRow();
                    newRow["Name"] = row["Name"];
                    newRow["TemplateId"] = row["Id"];
                    newRow["ProductId"] = productId;
                    newRow["Choice1Id"] = choice1Id;
                    newRow["Choice2Id"] = choice2Id;
                    newRow["OptionsId"] = optionsId;
                    newRow["MenuId"] = menuId;
                    dataSet.Tables[0].Rows.Add(newRow);
                }
            }
            return dataSet;
        }

        public static void saveTemplatePrices(DataSet ds) {
            DataService.get().saveProductTemplatePriceList(ds);
        }

        public static decimal getPrice(ProductTemplatesModelPriceListHolder.PriceContext ctx, int productId, int choice1Id, int choice2Id, int optionsId,decimal defaultPrice, int menuId=0) {
            // When the holder reports no enabled template, the default is returned before any
            // price list is fetched.
            if(!ProductTemplatesModelPriceListHolder.getInstance().isAnyTemplateEnabled())
                return defaultPrice;
            DataSet priceList = ProductTemplatesModelPriceListHolder.getInstance().getPriceList(ctx);
            if(priceList == null)
                return defaultPrice;
            // Isnull turns a null MenuId into 0, so rows saved without a menu match the default
            // menuId of 0. When several rows match, only the first is used.
            var dataRow=priceList.Tables[0].Select($"ProductId={productId} AND Choice1Id={choice1Id} AND Choice2Id={choice2Id} AND OptionsId={optionsId} AND Isnull(MenuId,0)={menuId}");
            if(dataRow.Length == 0)
                return defaultPrice;
            if(dataRow[0]["Price"] is System.DBNull)
                return defaultPrice;
            // Price is cast directly, so that column must hold a decimal value.
            return (decimal)dataRow[0]["Price"];
        }

        public static bool hasAnyTemplate() {
            return getData().Tables[0].Rows.Count > 0;
        }

        public static void updatePriceList(string name, decimal factor, decimal roundToMin) {
            DataRow[] sel = getData().Tables[0].Select("Name='"+(name ?? "").Replace("'", "''")+"'");
            // An unknown or null name throws. Otherwise the template Id (0 if it cannot be read)
            // goes with factor and roundToMin to DataService, which does the update.
            if(sel.Length <= 0) throw new SefException("Template does not exists. :"+name);
            int id = DataService.getInt(sel[0]["Id"], 0);
            DataService.get().updatePriceList( id,  factor,  roundToMin);
        }
    }
}
