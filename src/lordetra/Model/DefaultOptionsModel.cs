/*
 * Holds one shared, lazily created instance whose table of per-product option strings is loaded
 * once, in the constructor. put inserts or updates a product's row and saves the whole table
 * straight away. get splits the stored string on semicolons, and when a dotted name has no
 * options, it retries with the parent name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using lordetra.Data;

namespace lordetra.Model
{
    public class DefaultOptionsModel 
    {
        static DefaultOptionsModel instance;
        public static DefaultOptionsModel getInstance()
        {
            if (instance == null)
            {
                instance = new DefaultOptionsModel();
            }
            return instance;
        }

        DataTable data;

        private DefaultOptionsModel()
        {
            data = DataService.get().getDefaultOptions();
        }

        public void put(string productName, string defaultOptions)
        {
            DataRow row = addAndGet(productName);
            row["Options"] = defaultOptions;
            DataService.get().saveDefaultOptions(data);
        }

        private DataRow addAndGet(string productName)
        {
            DataRow dataRow = getRow(productName);
            if (dataRow == null)
                return data.Rows.Add(new object[] { DBNull.Value, productName, "", false,false,false });
            else
            {
                return dataRow;
            }
        }

        private DataRow getRow(string productName)
        {
            DataRow[] rows = data.Select("ProductName=" + DataService.qs(productName));
            if (rows.Length == 0)
                return null;
            return rows[0];
        }

        public string[] get(string productName)
        {
            var list = new List<string>(0);
            var row = getRow(productName);
            if (row != null)
            {
                string s = DataService.getString(row["Options"]);
                if (!string.IsNullOrEmpty(s))
                {
                    var splits = s.Split(';');
                    foreach (string option in splits)
                    {
                        // Entries that are empty or only whitespace are skipped, but kept entries
                        // are not trimmed: "a; b;;" yields "a" and " b".
                        if (!string.IsNullOrEmpty(option.Trim()))
                            list.Add(option);
                    }
                }
            }
            if (list.Count == 0)
            {
                //if productName is department, (i.e. SERVICE.PAINT), then convert it to SERVICE
                if (productName.Contains('.'))
                {
                    // Strips the last segment and recurses, so A.B.C falls back to A.B and then to
                    // A, until options are found or no dot is left.
                    return get(productName.Substring(0, productName.LastIndexOf('.')));
                }
            }
            
            return list.ToArray();
        }
    }
}
