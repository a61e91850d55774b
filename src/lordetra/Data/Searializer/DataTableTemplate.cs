/*
 * Flattens a DataTable into plain arrays that BinarySerializer can write as an ordinary class, and
 * rebuilds a table with matching row states from them. Each row is stored with its original values
 * where it has any, plus its state as an int. For modified rows, a list of cells holds the current
 * values to replay on rebuild. Rows and DataSets pass through the same fromTable and toDataTable,
 * wrapped as a one-row copy or a single-table set.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace lordetra.Data.Searializer
{
    public class DataTableTemplate
    {
        public static DataTableTemplate fromRow(DataRow dataRow)
        {
            // Clone copies only the schema; adding the row's current values to it gives a one-row
            // table whose row is in the Added state.
            DataTable copy = dataRow.Table.Clone();
            copy.Rows.Add(dataRow.ItemArray);
            return fromTable(copy);
        }

        public static DataTableTemplate fromTable(DataTable dtInput)
        {
            DataTableTemplate result = new DataTableTemplate();
            result.TableName = dtInput.TableName;
            object[] rowStates = new object[dtInput.Rows.Count];
            object[] currentData = new object[dtInput.Rows.Count];
            List<ModifedValue> _modifiedValues = new List<ModifedValue>();

            for (int i = 0; i < dtInput.Rows.Count; i++)
            {
                // Stored as a boxed int so it travels as a known primitive; toDataTable casts it
                // back to DataRowState.
                rowStates[i] = Convert.ToInt32(dtInput.Rows[i].RowState);

                if (dtInput.Rows[i].RowState == DataRowState.Deleted)
                {
                    object[] oldValues = new object[dtInput.Columns.Count];
                    for (int j = 0; j < dtInput.Columns.Count; j++)
                    {
                        // A deleted row keeps only its Original version, so its values are read
                        // from that version rather than through ItemArray.
                        oldValues[j] = dtInput.Rows[i][dtInput.Columns[j], DataRowVersion.Original];
                    }

                    currentData[i] = oldValues;
                }
                else if (dtInput.Rows[i].RowState == DataRowState.Modified)
                {
                    object[] oldValues = new object[dtInput.Columns.Count];
                    object[] newValues = new object[dtInput.Columns.Count];
                    for (int j = 0; j < dtInput.Columns.Count; j++)
                    {
                        oldValues[j] = dtInput.Rows[i][dtInput.Columns[j], DataRowVersion.Original];

                        object newValue = dtInput.Rows[i][dtInput.Columns[j], DataRowVersion.Current];
                        // Cells recorded here are written back after the row is rebuilt from its
                        // original values, which restores both its Original and its Current
                        // version.
                        if (oldValues[j] != newValue)
                        {
                            ModifedValue _thisModificationValue = new ModifedValue();
                            _thisModificationValue.Column = j;
                            _thisModificationValue.Row = i;
                            _thisModificationValue.NewValue = newValue;
                            _modifiedValues.Add(_thisModificationValue);
                        }
                    }
                    currentData[i] = oldValues;
                }
                else
                    currentData[i] = dtInput.Rows[i].ItemArray;
            }

            int cols = dtInput.Columns.Count;

            string[] columns = new string[cols];
            string[] types = new string[cols];

            int j1 = 0;
            foreach (DataColumn col in dtInput.Columns)
            {
                columns[j1] = col.ColumnName;
                types[j1] = col.DataType.FullName;
                j1++;
            }
            result._columns = columns;
            result._types = types;
            result._rowStates = rowStates;
            result._data = currentData;
            result._modifiedValues = _modifiedValues.ToArray();
            return result;
        }

        public DataTable toDataTable()
        {
            DataTable result = new DataTable(tableName);
            for (int i = 0; i < _columns.Length; i++)
            {
                // Column types resolve with Type.GetType from the stored full names, which finds
                // core library types such as System.String from the name alone.
                result.Columns.Add((string)_columns[i], Type.GetType((string)_types[i]));
            }
            for (int i = 0; i < this.Data.Length; i++)
            {
                DataRow dr = result.Rows.Add((object[])this.Data[i]);
                // Accepting at once makes the stored values the row's Original version and leaves
                // the row Unchanged. SetAdded, SetModified and Delete then start from that state.
                dr.AcceptChanges();
                switch ((DataRowState)this.RowStates[i])
                {

                    case DataRowState.Added:
                        dr.SetAdded();
                        break;
                    case DataRowState.Deleted:
                        dr.Delete();
                        break;
                    case DataRowState.Detached:

                        break;
                    case DataRowState.Modified:
                        dr.SetModified();
                        break;
                    case DataRowState.Unchanged:
                        dr.AcceptChanges();
                        break;
                }
            }
            // Runs after all states are set. Rows still lists deleted rows, so the stored row and
            // column indexes line up. Writing to a row already marked Modified changes only its
            // Current version.
            for (int i = 0; i < _modifiedValues.Length; i++)
            {
                ModifedValue mv = (ModifedValue)_modifiedValues[i];
                result.Rows[mv.Row][mv.Column] = mv.NewValue;
            }
            return result;
        }

        public DataRow toDataRow()
        {
            DataTable table = toDataTable();
            // The template is expected to hold one row, as fromRow builds it; any other rows of
            // the rebuilt table are ignored.
            return table.Rows[0];
        }

        public static DataTableTemplate fromDataSet(DataSet ds)
        {
            DataTableTemplate result = fromTable(ds.Tables[0]);
            return result;
        }

        public DataSet toDataSet()
        {
            DataSet ds = new DataSet();
            ds.Tables.Add(toDataTable());
            return ds;
        }

        /// <summary>
        /// Holds column names as strings; Types holds the matching full type names at the same
        /// indexes.
        /// </summary>
        private object[] _columns;

        public object[] Columns
        {
            get { return _columns; }
            set { _columns = value; }
        }
        /// <summary>
        /// One object[] per row, in row order, aligned with RowStates by index.
        /// </summary>
        private object[] _data;

        public object[] Data
        {
            get { return _data; }
            set { _data = value; }
        }
        private object[] _modifiedValues;

        public object[] ModifiedValues
        {
            get { return _modifiedValues; }
            set { _modifiedValues = value; }
        }



        private object[] _rowStates;


        private object[] _types;

        public object[] Types
        {
            get { return _types; }
            set { _types = value; }
        }

        private string tableName;

        public object[] RowStates
        {
            get { return _rowStates; }
            set { _rowStates = value; }
        }

        public string TableName
        {
            get { return tableName; }
            set { tableName = value; }
        }
    }
}
