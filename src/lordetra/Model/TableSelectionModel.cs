/*
 * Builds the selectable table list for a table group and merges duplicate order lines.
 * TableSelectionModel reads table groups once and, per group, chooses live occupied tables,
 * reservation tables, comma-separated named tables, or numbered tables made from a prefix and
 * count. Only the last two kinds are cached by group name. OrderCompressor folds rows of an order
 * DataTable that share product, comment, options, choices and optionally price into one row with
 * the summed quantity.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;

using lordetra.Data;

namespace lordetra.Model
{
	public class TableSelectionModel : BaseModel
	{
        public static char TABLENAME_SEPERATOR = ',';

        /// <summary>
        /// Holds only named and numbered group lists, and nothing here clears it.
        /// </summary>
        private Dictionary<string, DataTable> m_tableLists = new Dictionary<string, DataTable>();
        private DataSet m_tableGroups;

        public TableSelectionModel()
        {
        }

        public DataTable getTableList(string groupName)
        {
            // A cache hit is returned first. An uncached status request returns null before any
            // group lookup.
            if (m_tableLists.ContainsKey(groupName))
                return m_tableLists[groupName];
			else if(groupName == "status"){
				return null;
			}

            var list = new DataTable("list");
            list.Columns.Add("TableNumber", typeof(string));
            list.Columns.Add("ReservationId", typeof(int));

            // The group must exist among the table groups, because getGroupRow takes the first
            // match and an unknown name throws here.
            var count = getTableCount(groupName);
            var prefix = getTablePrefix(groupName);
            // Order matters. A group with count 0 whose prefix contains a comma is named, and one
            // whose prefix contains [R] is a reservation group. Any other count-0 group is custom.
            // Custom and reservation lists are rebuilt from current data on every call.
            if (isCustomTableGroup(groupName))
                list = DataService.get().fillOccupiedTableList(list, prefix);
            else if (isReservationGroup(groupName))
            {
                list = DataService.get().fillReservationTableList(list, prefix);
            }
            else
            {
                if (isNamedTableGroup(groupName))
                    generateNamedTableList(list, prefix);
                else
                    generateTableList(list, count, prefix);
                m_tableLists.Add(groupName, list);
            }
            return list;
		}

        private void generateNamedTableList(DataTable tableList, string tablePrefix) {
            // Prefix 'A1, B2,' yields A1 and B2. Empty pieces are skipped, but a space-only piece
            // becomes an empty table name after Trim.
            var list = tablePrefix.Split(TABLENAME_SEPERATOR);
            foreach (var tableName in list)
            {
                if (!String.IsNullOrEmpty(tableName))
                {
                    DataRow ilave = tableList.NewRow();
                    ilave["TableNumber"] = tableName.Trim();
                    tableList.Rows.Add(ilave);
                }
            }
        }

        private static DataTable generateTableList(DataTable tableList, int tableSayisi, string tablePrefix)
        {
            // Prefix B with count 3 yields B1, B2 and B3; a count of 0 or less adds nothing.
            for (int i = 0; i < tableSayisi; i++)
            {
                DataRow ilave = tableList.NewRow();
                ilave["TableNumber"] = tablePrefix + (i + 1).ToString();
                tableList.Rows.Add(ilave);
            }
            return tableList;
        }

		public string getTablePrefix(string groupName)
		{
			// Quotes are doubled for the filter. An unknown or null group gives an empty prefix.
			var dataRow = getTableGroups().Tables[0].Select("Name='" + (groupName ?? "").Replace("'", "''") + "'");
			if(dataRow.Length == 0)
				return "";
			return dataRow[0]["Prefix"].ToString();
		}
        
        private int getTableCount(string groupName)
        {
            DataRow row = getGroupRow(groupName);

            return DataService.StringToInt(row["TableCount"].ToString());
        }

        private DataRow getGroupRow(string groupName)
        {
            var list = getTableGroups();
            DataRow[] dr = list.Tables[0].Select("Name='" + (groupName ?? "").Replace("'", "''") + "'");
            return dr[0];
        }

        public DataSet getTableGroups()
		{	
			if(m_tableGroups == null) {
				m_tableGroups = DataService.get().getTableGroups();
			}

			return m_tableGroups;
		}

		public String getDefaultTableGroups()
		{
			// Returns the second column of the first group row, and throws when there are no
			// groups.
			return getTableGroups().Tables[0].Rows[0][1].ToString();
		}

        public Boolean isCustomTableGroup(string grp)
		{
			// status counts as both a custom group and a reservation group.
			if(grp == "status") return true;

			return getTableCount(grp) == 0 && !isNamedTableGroup(grp) && !isReservationGroup(grp);
		}

        public Boolean isReservationGroup(string grp) {
			if(grp == "status") return true;

            return getTableCount(grp) == 0 && getTablePrefix(grp).Contains("[R]");
		}

        private bool isNamedTableGroup(string grp) {
            return getTablePrefix(grp).Contains(TABLENAME_SEPERATOR);
        }
    }

    /// <summary>
    /// Instances are created only by the static compress, which sets MatchPrices before merging.
    /// </summary>
    public class OrderCompressor
    {

        private DataTable orderData;
        private Boolean MatchPrices = false;

        private OrderCompressor(DataTable orderData)
        {
            this.orderData = orderData;
        }

        /// <summary>
        ///  matchPrice:
        ///  
        ///  tru yapilarak ayni urunun farkli fiyattaki siparisleri birlestirilmez(pos ve masa siparisi islemlerinde siparisler ODS-BP arasinda stok sorgulanarak hesaplanmaktadir bu durumda farkli fiyatli siparis olduugunda hesaba +1 ekleniyordu)
        ///  Od icin false yapildi. (ODMutemetHesaplama aski odeme almadaki ortalama fiyat zaten dikkate aliniyordu)
        ///  odThreadForSigortaResult icin false yapildi
        /// </summary>
        /// <param name="dataSet"></param>
        /// <param name="matchPrice"></param>
        /// <param name="prePaymentIds"></param>
        /// <returns></returns>
        public static DataTable compress(DataTable dataSet, Boolean matchPrice = true, string prePaymentIds="1=1")
        {
            var c = new OrderCompressor(dataSet);
            c.MatchPrices = matchPrice;
            return c.compress(prePaymentIds);
        }

        private DataTable compress(string prePaymentIds)
        {
            // A null table gives null rather than an empty table.
            if (orderData == null)
                return null;
            //locate prepayments
            var preRows = orderData.Select(prePaymentIds);

            // Clone copies the schema but no rows, so the result starts empty with the same
            // columns.
            var compressed = orderData.Clone();

            // Rows are merged in the order Select returns them, and rows the filter excludes are
            // left out. Two matching rows with quantities 2 and 3 become one row with 5.
            for (var i = 0; i < preRows.Length; i++)
            {
                var row = preRows[i];
                var suitableTargetRow = findSuitableRow(compressed, row);
                addRow(row, compressed, suitableTargetRow);
            }

            return compressed;
        }

        private DataRow findSuitableRow(DataTable ds, DataRow sourceRow)
        {
            var qty = DataService.getDecimal(sourceRow["Quantity"]);
            // Half and one-and-a-half portions are never merged, as source or as target, so each
            // keeps its own row.
            if (qty == 1.5M)
                return null;
            if (qty == 0.5M)
                return null;

            var productName = sourceRow["ProductName"].ToString();
            var options = sourceRow["Options"].ToString();
            // These are direct int casts, so DBNull in Choice1Id or Choice2Id throws.
            var choice1 = (int)sourceRow["Choice1Id"];
            var choice2 = (int)sourceRow["Choice2Id"];
            var price = DataService.getDecimal(sourceRow["Price"]);
            var sourceComment = DataService.getString(sourceRow["Comment"]);

            var count = ds.Rows.Count;
            for (var i = 0; i < count; i++)
            {
                var currentRow = ds.Rows[i];
                if (!currentRow["ProductName"].Equals(productName))
                    continue;
                var targetComment = DataService.getString(currentRow["Comment"]);
                if (!targetComment.Equals(sourceComment))
                    continue;
                if (!currentRow["Options"].Equals(options))
                    continue;
                if (!currentRow["Choice1Id"].Equals(choice1))
                    continue;
                if (!currentRow["Choice2Id"].Equals(choice2))
                    continue;
                if (DataService.getDecimal(currentRow["Quantity"]) == 1.5M)
                    continue;
                if (DataService.getDecimal(currentRow["Quantity"]) == 0.5M)
                    continue;

                /// ayni urune farkli fiyat bakilmasin
                if (MatchPrices && price != DataService.getDecimal(currentRow["Price"]))
                    continue;


                return currentRow;
            }
            return null;
        }

        /// <summary>
        /// Appends a new target when none matched. Quantity is summed, then QuantityWithProductName
        /// and Total are recomputed from the target when those columns exist. Every other column is
        /// overwritten with the incoming row's value.
        /// </summary>
        private void addRow( DataRow newRow, DataTable ds, DataRow target)
        {
            if (target == null)
            {
                target = ds.NewRow();
                ds.Rows.Add(target);
            }

            var count = ds.Columns.Count;
            for (var i = 0; i < count; i++)
            {
                if ("Quantity".Equals(ds.Columns[i].ColumnName))
                {
                    if ( target[i] != null && newRow[i] != null)
                    {
                        target[i] = DataService.getDecimal(target[i]) + DataService.getDecimal(newRow[i]);
                        if (ds.Columns.Contains("QuantityWithProductName"))
                            target["QuantityWithProductName"] = ProductNameFormatter.formatProductNameWithQty(target);
                        if (ds.Columns.Contains("Total"))
                            target["Total"] = DataService.Format(Order.calcTotal(target));
                    }
                    continue;
                }
                if ("QuantityWithProductName".Equals(ds.Columns[i].ColumnName))
                    continue;
                if ("Total".Equals(ds.Columns[i].ColumnName))
                    continue;

                target[i] = newRow[i];
            }
        }
    }
}
