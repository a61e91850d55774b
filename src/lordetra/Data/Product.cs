/*
 * Wraps one product DataRow with typed properties. It loads the product's choice, option and
 * option-category data through DataService on first use and caches each result on the instance.
 * The dataset getters write this product's Id into every live row, and for choice-2 sets also the
 * choice-1 id, so the rows point back to their owner even after the Id changes. encodeProductName
 * joins a product name, its choice-1 and choice-2 names and an optional custom name into one
 * dotted string, and getFirstPart and getLastPart split such strings back. The header row must be
 * set before any column property is used.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;

namespace lordetra.Data
{
    [Serializable]
    public class Product
    {
        /// <summary>
        /// encodeProductName, getLastPart and getFirstPart use a literal '.' instead of this
        /// constant, so changing the constant alone does not change the format.
        /// </summary>
        public const char PRODUCT_FULL_NAME_SEPERATOR = '.';

        /// <summary>
        /// These are the ProductType column values that getProductType maps to the special types;
        /// any other text means a normal product.
        /// </summary>
        public static String CUSTOM_PRODUCT_TYPE = "Joker";
        public static String FIXED_KUVER_PRODUCT_TYPE = "Kuver";
        public static String ORANSAL_KUVER_PRODUCT_TYPE = "OransalKuver";

        /// <summary>
        /// One cached choice-2 DataSet, keyed by the choice-1 id it was loaded for; getChoice2
        /// searches a list of these.
        /// </summary>
        [Serializable]
        public class Choice2Entry
        {
            public int choice1Id;
            public DataSet choice2Dataset;
            public Choice2Entry(int choice1id, DataSet choice2Dataset)
            {
                this.choice1Id = choice1id;
                this.choice2Dataset = choice2Dataset;
            }
        }

        public Product(DataRow dr)
        {
            headerRow = dr;
        }

        /// <summary>
        /// Leaves the header row null, so HeaderRow must be assigned before any column property is
        /// used, or indexing the row throws NullReferenceException.
        /// </summary>
        public Product()
        {
        }

        /// <summary>
        /// An id of -1 or below means no choice, and a choice-2 id is looked up only when a
        /// choice-1 id is given. getChoice1ById throws InvalidOperationException when the choice-1
        /// id is not among this product's rows. A null custom info, or one with an empty name, adds
        /// nothing.
        /// </summary>
        public string encodeProductName(int choice1Id, int choice2Id, CustomProductInfo ci)
        {
            string productPart;
            string ch1Part = null;
            string ch2Part = null;
            string customPrPart = null;
            productPart = this.ProductName;
            if (choice1Id > -1)
            {
                Choice1 ch1 = getChoice1ById(choice1Id);
                ch1Part = ch1.Name;
                if (choice2Id > -1)
                {
                    ch2Part = ch1.getChoice2ById(this, choice2Id).Name;
                }
            }
            if (ci != null)
                if (!String.IsNullOrEmpty(ci.m_customProductName))
                    customPrPart = ci.m_customProductName;
            return encodeProductName(productPart, ch1Part, ch2Part, customPrPart);
        }

        /// <summary>
        /// Example: ("Pizza", "Large", "Thin", "Extra") gives "Pizza.Large.Thin.Extra". ("Pizza",
        /// "", "Thin", "Extra") gives "Pizza.Extra", because choice 2 is only added after a
        /// non-empty choice 1, while the custom part is added either way.
        /// </summary>
        public static string encodeProductName(string productPart, string choice1Part, string choice2Part, string customProductPart)
        {
            string res = productPart;
            if (!String.IsNullOrEmpty(choice1Part))
            {
                res += "." + choice1Part;
                if (!String.IsNullOrEmpty(choice2Part))
                {
                    res += "." + choice2Part;
                }
            }

            if (!String.IsNullOrEmpty(customProductPart))
                res += "." + customProductPart;

            return res;
        }


        public bool FreeItem
        {
            get
            {
                return DataConverter.toBool(HeaderRow["FreeItem"]);
            }
            set { HeaderRow["FreeItem"] = value; }
        }

        /// <summary>
        /// Loads the choice-1 set from DataService on the first call and reuses it afterwards.
        /// Every call rewrites the ProductId column of the live rows to the current Id.
        /// </summary>
        public DataSet getChoice1()
        {
            if (choice1 == null)
                choice1 = DataService.get().getChoice1(Id);
            updateField(choice1.Tables[0], Id, "ProductId");
            return choice1;
        }

        public Choice1 getChoice1ById(int secim1Id)
        {
            // The id is joined into a DataTable filter expression, and only the first matching row
            // is wrapped.
            DataRow[] drs = getChoice1().Tables[0].Select("Id=" + secim1Id);
            if (drs.Length != 0)
            {
                Choice1 s1 = new Choice1(drs[0]);
                return s1;
            }
            else
                throw new InvalidOperationException(secim1Id + " id li secim1 bulunamadi.");
        }

        /// <summary>
        /// Searches the cache list in order for a set loaded for this choice-1 id; if none is
        /// found, it loads one from DataService and appends it, so each choice-1 id is fetched at
        /// most once per instance. Unlike getChoice2ByIndex, this path does not write ProductId or
        /// Choice1Id into the rows.
        /// </summary>
        public DataSet getChoice2(int secim1Id)
        {
            DataSet ds1;
            for (int i = 0; i < choice2List.Count; i++)
            {
                if (choice2List[i].choice1Id == secim1Id)
                {
                    return choice2List[i].choice2Dataset;
                }
            }

            ds1 = DataService.get().getChoice2(Id, secim1Id);
            choice2List.Add(new Choice2Entry(secim1Id, ds1));
            return ds1;
        }

        /// <summary>
        /// i indexes the cache in load order and must be below getChoice2ListCount, so only sets
        /// already loaded through getChoice2 can be reached here.
        /// </summary>
        public DataSet getChoice2ByIndex(int i)
        {
            DataSet ds1 = choice2List[i].choice2Dataset;
            updateField(ds1.Tables[0], Id, "ProductId");
            updateField(ds1.Tables[0], choice2List[i].choice1Id, "Choice1Id");
            return ds1;
        }

        public int getChoice2ListCount()
        {
            return choice2List.Count;
        }

        /// <summary>
        /// Null, DBNull and non-numeric values all read as 0, so updateField treats such cells as
        /// already equal to an id of 0 and leaves them unchanged.
        /// </summary>
        private int getInteger(object p)
        {
            if (p == null)
                return 0;
            else if (p is DBNull)
                return 0;
            else
                return DataService.int_TryParse(p.ToString(), 0);
        }

        /// <summary>
        /// Same load-once pattern as getChoice1: the set is cached after the first DataService
        /// call, and ProductId is written again on every call.
        /// </summary>
        public DataSet getOptions()
        {
            if (options == null)
                options = DataService.get().getOptions(Id);
            updateField(options.Tables[0], Id, "ProductId");

            return options;
        }

        /// <summary>
        /// Works like getOptions but caches a single DataTable instead of a DataSet.
        /// </summary>
        internal DataTable getOptionCategories()
        {
            if (optionCats == null)
                optionCats = DataService.get().getOptionCats(Id);
            updateField(optionCats, Id, "ProductId");
            return optionCats;
        }

        /// <summary>
        /// The comparison is exact and case-sensitive, so empty or unknown ProductType text gives
        /// Normal.
        /// </summary>
        public ProductTypes getProductType()
        {
            if (CUSTOM_PRODUCT_TYPE.Equals(ProductType))
                return ProductTypes.Custom;

            if (ORANSAL_KUVER_PRODUCT_TYPE.Equals(ProductType))
                return ProductTypes.OransalKuver;

            if (FIXED_KUVER_PRODUCT_TYPE.Equals(ProductType))
                return ProductTypes.SabitFiyatliKuver;

            return ProductTypes.Normal;
        }


        public System.Data.DataRow HeaderRow
        {
            get
            {
                return headerRow;
            }
            set
            {
                headerRow = value;
            }
        }

        public int Id
        {
            get
            {
                // An empty, DBNull or non-numeric Id cell reads as 0.
                return DataService.int_TryParse(HeaderRow["Id"].ToString(), 0);
            }
            set
            {
                HeaderRow["Id"] = value;
            }
        }

        public bool SkipOptionSelection
        {
            get
            {
                return DataService.getBoolean(HeaderRow["SkipOptionSelection"]);
            }
            set
            {
                HeaderRow["SkipOptionSelection"] = value;
            }
        }

        public string InvoiceName
        {
            get
            {
                return HeaderRow["InvoiceName"].ToString();
            }
            set
            {
                HeaderRow["InvoiceName"] = value;
            }
        }

        internal static bool isCustomProduct(int SelectedUrunId)
        {
            // Fetches the product through DataService by id and reports whether its type is
            // Custom.
            Product p = DataService.get().getProductById(SelectedUrunId);
            return (p.getProductType() == ProductTypes.Custom);
        }

        public string Order
        {
            get
            {
                return HeaderRow["Order"].ToString();
            }
            set
            {
                HeaderRow["Order"] = value;
            }
        }

        public string Plu
        {
            get
            {
                return HeaderRow["Plu"].ToString();
            }
            set
            {
                HeaderRow["Plu"] = value;
            }
        }

        public decimal Price
        {
            get
            {
                // Price falls back to 0 when the cell is empty or not a decimal; VatRate below
                // does the same.
                return DataService.decimal_TryParse(HeaderRow["Price"].ToString(), 0);
            }
            set
            {
                HeaderRow["Price"] = value;
            }
        }

        public string ProductCode
        {
            get
            {
                return HeaderRow["ProductCode"].ToString();
            }
            set
            {
                HeaderRow["ProductCode"] = value;
            }
        }

        public string ProductGroup
        {
            get
            {
                return HeaderRow["ProductGroup"].ToString();
            }
            set
            {
                HeaderRow["ProductGroup"] = value;
            }
        }

        public string Favorites
        {
            get
            {
                return HeaderRow["Favorites"].ToString();
            }
            set
            {
                HeaderRow["Favorites"] = value;
            }
        }

        public string ProductName
        {
            get
            {
                return HeaderRow["ProductName"].ToString();
            }
            set
            {
                HeaderRow["ProductName"] = value;
            }
        }

        public string ProductType
        {
            get
            {
                return HeaderRow["ProductType"].ToString();
            }
            set
            {
                HeaderRow["ProductType"] = value;
            }
        }

        public string IstisnaKodu
        {
            get
            {
                return HeaderRow["IstisnaKodu"].ToString();
            }
            set
            {
                HeaderRow["IstisnaKodu"] = value;
            }
        }

        public string OzelMatrahKodu
        {
            get
            {
                return HeaderRow["OzelMatrahKodu"].ToString();
            }
            set
            {
                HeaderRow["OzelMatrahKodu"] = value;
            }
        }

        /// <summary>
        /// Deleted rows are skipped because reading a deleted row's current values throws
        /// DeletedRowInaccessibleException. A cell is written only when its value differs: with val
        /// 7, a row holding 7 is left alone and one holding 3 is set to 7.
        /// </summary>
        private void updateField(System.Data.DataTable ds, int val, string field)
        {
            foreach (DataRow dr in ds.Rows)
            {
                if (dr.RowState == System.Data.DataRowState.Deleted)
                    continue;
                if (getInteger(dr[field]) != val)
                    dr[field] = val;
            }
        }

        public decimal VatRate
        {
            get
            {
                return DataService.decimal_TryParse(HeaderRow["VatRate"].ToString(), 0);
            }
            set
            {
                HeaderRow["VatRate"] = value;
            }
        }

        /// <summary>
        /// Example: "Pizza.Large.Extra" gives "Extra" here and "Pizza" from getFirstPart. A name
        /// with no dot is returned whole, and "Pizza." gives an empty last part.
        /// </summary>
        public static string getLastPart(string pname)
        {
            string[] temp = pname.Split('.');
            if (temp.Length > 1)
            {
                return temp.Last();
            }
            else
            {
                return pname;
            }
        }

        public static string getFirstPart(string pname)
        {
            string[] temp = pname.Split('.');
            if (temp.Length > 1)
            {
                return temp.First();
            }
            else
            {
                return pname;
            }
        }

        public Choice1 getChoice1ByName(string ch1Name)
        {
            // The name goes through DataService.qs before it is placed in the filter expression,
            // and the first matching row wins.
            DataRow[] drs = getChoice1().Tables[0].Select("Name=" + DataService.qs(ch1Name));
            if (drs.Length != 0)
            {
                Choice1 s1 = new Choice1(drs[0]);
                return s1;
            }
            else
                throw new InvalidOperationException(ch1Name + " isimli secim1 bulunamadi.");
        }

        public string StockCode
        {
            get
            {
                return HeaderRow["StockCode"].ToString();
            }
            set
            {
                HeaderRow["StockCode"] = value;
            }
        }

        /// <summary>
        /// The choice, option and option-category caches stay null until their getters first load
        /// them.
        /// </summary>
        System.Data.DataSet choice1;
        System.Data.DataRow headerRow;

        /// <summary>
        /// Cache for getChoice2, with one entry per choice-1 id loaded so far.
        /// </summary>
        private List<Product.Choice2Entry> choice2List = new List<lordetra.Data.Product.Choice2Entry>();

        System.Data.DataSet options;
        System.Data.DataTable optionCats;

    }


}
