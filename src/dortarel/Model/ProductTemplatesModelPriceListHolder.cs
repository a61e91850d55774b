/*
 * Resolves which product template applies and caches each template's price list DataSet by name.
 * getActiveTemplateName checks, in order: a TemplateOverrides row matching the customer's category
 * or the table group, the name from LoginModel, a cached global name, and finally the stored
 * ActiveProductTemplate value. A SqlChangeTracker callback resets the cached global name when that
 * value changes. Overrides and customer categories are loaded once per instance; overrides reload
 * only after saveTemplateOverrides.
 */
using System;
using System.Data;
using System.Collections.Generic;
using lordetra.Data;
using lordetra.Model;

namespace dortarel.Model
{
    public class ProductTemplatesModelPriceListHolder
    {
        /// <summary>
        /// Inputs for override lookup; a null or empty field simply never matches.
        /// </summary>
        public class PriceContext
        {
            public PriceContext(string tableGroup, string customerName)
            {
                this.tableGroup = tableGroup;
                this.customerName = customerName;
            }

            public string tableGroup;
            public string customerName;
        }

        /// <summary>
        /// Sentinel meaning the global name has not been read yet. It is distinct from an empty
        /// string, which is a valid stored result meaning no active template.
        /// </summary>
        const string INVALID_TEMPLATE_NAME="N/A";

        private static ProductTemplatesModelPriceListHolder instance = new ProductTemplatesModelPriceListHolder();

        private Dictionary<string, DataSet> priceListCache = new Dictionary<string, DataSet>(10);
        /// <summary>
        /// Static, unlike the caches beside it, so every instance shares it.
        /// </summary>
        private static string currentTemplateName = INVALID_TEMPLATE_NAME;

        private DataTable cashedCustomers = null;
        private DataTable templateOverrides = null;

        public ProductTemplatesModelPriceListHolder()
        {
            // Ties onActiveTemplateChange to the query on the ActiveProductTemplate value, so a
            // change there invalidates currentTemplateName.
            SqlChangeTracker.start(onActiveTemplateChange, "select value from dbo.Value where name='ActiveProductTemplate'");
        }

        public DataSet getPriceList(PriceContext px)
        {
            string templateName = getActiveTemplateName(px);
            if (String.IsNullOrEmpty(templateName))
            {
                return null;
            }
            // Entries never expire here; only ClearCache empties the dictionary, so later price
            // edits to a cached template are not seen until then.
            if (priceListCache.ContainsKey(templateName))
            {
                return priceListCache[templateName];
            }
            DataSet priceList = DataService.get().getProductTemplatePriceListALL(templateName);
            priceListCache[templateName] = priceList;
            return priceList;
        }

        private string getTemplateNameForConext(PriceContext px)
        {
            if (px != null)
            {
                DataTable overrides = this.getTemplateOverrides();
                // Rows are tried in table order and the first whose category or table group
                // matches wins. For example, a row matching only the table group beats a later row
                // matching the customer's category.
                foreach (DataRow row in overrides.Rows)
                {
                    string templateName = DataService.getString(row["TemplateName"]);
                    if (String.IsNullOrEmpty(templateName))
                    {
                        continue;
                    }
                    string customerCategoryCriteria = DataService.getString(row["CustomerCategory"]);
                    string tableGropCriteria = DataService.getString(row["TableGroup"]);
                    string customerCategory = findCustomerCategory(px.customerName);
                    if (!String.IsNullOrEmpty(customerCategory) && customerCategory.Equals(customerCategoryCriteria))
                    {
                        return templateName;
                    }
                    if (!String.IsNullOrEmpty(px.tableGroup) && px.tableGroup.Equals(tableGropCriteria))
                    {
                        return templateName;
                    }
                }
            }
            return null;
        }

        private string findCustomerCategory(string customerName)
        {
            if (String.IsNullOrEmpty(customerName))
            {
                return null;
            }
            if (this.cashedCustomers == null)
            {
                cashedCustomers = DataService.get().getDataTableDirectly("select CustomerName, Category from Customer");
            }
            foreach (DataRow row in this.cashedCustomers.Rows)
            {
                // string.Equals with an object is true only for a string of the same value, so a
                // NULL CustomerName never matches and the test is case-sensitive.
                if (customerName.Equals(row["CustomerName"]))
                {
                    return DataService.getString(row["Category"]);
                }
            }
            return null;
        }

        public DataTable getTemplateOverrides()
        {
            if (this.templateOverrides == null)
            {
                this.templateOverrides = DataService.get().getDataTableDirectly("select * from TemplateOverrides");
            }
            return this.templateOverrides;
        }
        public static ProductTemplatesModelPriceListHolder getInstance()
        {
            return instance;
        }

        internal void ClearCache()
        {
            this.priceListCache.Clear();
        }

        void onActiveTemplateChange(object sender, EventArgs e)
        {
            currentTemplateName = INVALID_TEMPLATE_NAME;
        }
        public bool isAnyTemplateEnabled()
        {
            // With a null context no override applies, so this is true when a login or global name
            // exists, or when the overrides table has any row.
            return !String.IsNullOrEmpty(getActiveTemplateName(null)) || this.getTemplateOverrides().Rows.Count > 0;
        }

        public string getActiveTemplateName(PriceContext pcx)
        {
            string templateNameForConext = this.getTemplateNameForConext(pcx);
            if (String.IsNullOrEmpty(templateNameForConext))
            {
                if (!String.IsNullOrEmpty(LoginModel.getPriceListName()))
                {
                    return LoginModel.getPriceListName();
                }
                // An empty stored value is cached too, so the database is not read again until the
                // change callback restores the sentinel.
                if (!INVALID_TEMPLATE_NAME.Equals(currentTemplateName))
                {
                    return currentTemplateName;
                }
                string templateName = DataService.get().getNamedValue("ActiveProductTemplate");
                currentTemplateName = templateName;
                return templateName;
            }
            else
            {
                return templateNameForConext;
            }
        }

        public DataTable saveTemplateOverrides(DataTable tb)
        {
            DataService.get().saveDataTable("TemplateOverrides", tb);
            // Dropping the cached table forces the reload below, so the returned table reflects
            // what was saved.
            this.templateOverrides = null;
            return this.getTemplateOverrides();
        }

        internal DataTable getPriceListNames()
        {
            return DataService.get().getDataTableDirectly("SELECT Name FROM ProductTemplate");
        }
    }
}
