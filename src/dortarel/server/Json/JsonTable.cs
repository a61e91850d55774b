/*
 * Carries a DataTable as a JSON-serializable snapshot: column names, JsonDataTypeMap type ids,
 * every cell as a string, each row's DataRowState as an int, and a list of changed cells.
 * fromTable flattens a table, and toDataTable rebuilds one with the same row states. For modified
 * rows, Data holds the original values and ModifiedValues the current ones, so the rebuilt table
 * again has both versions. Newtonsoft serializes and restores the public properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Newtonsoft.Json;

namespace dortarel.server.Json
{
    public class JsonTable
    {
        string[] _columns;
        string[][] _data;
        ModifedCell[] _modifiedValues;
        int[] _rowStates;
        /// <summary>
        /// These are JsonDataTypeMap type ids, parallel to _columns by index.
        /// </summary>
        int[] _types;
        String tableName;

        public ModifedCell[] ModifiedValues
        {
            get { return _modifiedValues; }
            set { _modifiedValues = value; }
        }
        public string[] Columns
        {
            get { return _columns; }
            set { _columns = value; }
        }
        public string[][] Data
        {
            get { return _data; }
            set { _data = value; }
        }

        /// <summary>
        /// The row is copied into a clone of its table's schema. Rows.Add marks the copy as Added,
        /// so the source row's state is not carried over.
        /// </summary>
        public static JsonTable fromRow(DataRow dataRow)
        {
            DataTable dt = dataRow.Table.Clone();
            dt.Rows.Add(dataRow.ItemArray);
            return fromTable(dt);
        }

        public static JsonTable fromTable(DataTable dtInput)
        {
            JsonTable instance = new JsonTable();
            instance.TableName = dtInput.TableName;
            // Row states are stored as DataRowState's int values: Detached 1, Unchanged 2, Added
            // 4, Deleted 8, Modified 16.
            int[] _rowStates = new int[dtInput.Rows.Count];
            string[][] _data = new string[dtInput.Rows.Count][];
            List<ModifedCell> _changes = new List<ModifedCell>();

            for (int rowIndex = 0; rowIndex < dtInput.Rows.Count; rowIndex++)
            {
                _data[rowIndex] = new string[dtInput.Columns.Count];
                _rowStates[rowIndex] = Convert.ToInt32(dtInput.Rows[rowIndex].RowState);

                if (dtInput.Rows[rowIndex].RowState == DataRowState.Modified)
                {
                    for (int colIndex = 0; colIndex < dtInput.Columns.Count; colIndex++)
                    {
                        // For a modified row, Data keeps the Original version, and a change is
                        // recorded only where the Current string differs. If row 2, column 1 went
                        // from "5" to "7", Data[2][1] is "5" and the change is (column 1, row 2,
                        // "7").
                        _data[rowIndex][colIndex] = JsonDataTypeMap.convertToString(dtInput.Rows[rowIndex][dtInput.Columns[colIndex], DataRowVersion.Original]);
                        String _newVal = JsonDataTypeMap.convertToString(dtInput.Rows[rowIndex][dtInput.Columns[colIndex], DataRowVersion.Current]);

                        if (_data[rowIndex][colIndex] != _newVal)
                            _changes.Add(new ModifedCell(colIndex, rowIndex, _newVal));
                    }
                }
                else if (dtInput.Rows[rowIndex].RowState == DataRowState.Deleted)
                {
                    for (int colIndex = 0; colIndex < dtInput.Columns.Count; colIndex++)
                    {
                        // Only the Original version of a deleted row can be read, so that is what
                        // is stored.
                        _data[rowIndex][colIndex] = JsonDataTypeMap.convertToString(dtInput.Rows[rowIndex][dtInput.Columns[colIndex], DataRowVersion.Original]);
                    }
                }
                else
                {
                    for (int colIndex = 0; colIndex < dtInput.Columns.Count; colIndex++)
                    {
                        // Added and unchanged rows have no separate original, so their default
                        // version is stored.
                        _data[rowIndex][colIndex] = JsonDataTypeMap.convertToString(dtInput.Rows[rowIndex][dtInput.Columns[colIndex]]);
                    }
                }
                

            }

            int columnCount = dtInput.Columns.Count;

            string[] _columns = new string[columnCount];
            int[] _types = new int[columnCount];

            // This counter is the column index, kept in step with the foreach.
            int epocCheck = 0;
            foreach (DataColumn column in dtInput.Columns)
            {
                _columns[epocCheck] = column.ColumnName;
                _types[epocCheck] = JsonDataTypeMap.getTypeId(column.DataType);

                epocCheck++;
            }

            instance._columns = _columns;
            instance._types = _types;
            instance._rowStates = _rowStates;
            instance._data = _data;
            instance._modifiedValues = _changes.ToArray();
           
 

            return instance;
        }

        public int[] RowStates
        {
            get { return _rowStates; }
            set { _rowStates = value; }
        }
        



        public string TableName
        {
            get { return tableName; }
            set { tableName = value; }
        }

        /// <summary>
        /// Each row is added with the stored values, accepted to become Unchanged, and then given
        /// back its recorded state. Accepting first is required: SetAdded and SetModified only work
        /// on Unchanged rows, and Delete on an accepted row marks it Deleted instead of removing
        /// it. Rows are never removed, so dt.Rows indexes match the row indexes in ModifiedValues.
        /// </summary>
        public System.Data.DataTable toDataTable()
        {
            DataTable dt = new DataTable(tableName);
            for (int i = 0; i < _columns.Length; i++)
            {
                dt.Columns.Add(_columns[i].ToString(), JsonDataTypeMap.getTypeOf(_types[i]));
            }

            for (int i = 0; i < Data.Length; i++)
            {
                Object[] objRow = JsonDataTypeMap.convertToObjectArray(Data[i], Types);
                                
                DataRow row = dt.Rows.Add(objRow);
                
                row.AcceptChanges();
                switch ((DataRowState)RowStates[i])
                {
                    
                    case DataRowState.Added:
                        row.SetAdded();
                        break;
                    case DataRowState.Deleted:
                        row.Delete();
                        break;
                    case DataRowState.Detached:
                        break;
                    case DataRowState.Modified:
                        row.SetModified();
                        break;
                    case DataRowState.Unchanged:
                        row.AcceptChanges();
                        break;
                    default:
                        break;
                }
                


            }

            // Assigning the new values after the states are restored leaves the stored value as
            // Original and sets Current. In the earlier example, row 2, column 1 ends with
            // Original "5" and Current "7".
            for (int i = 0; i < _modifiedValues.Length; i++)
            {
                ModifedCell cell = _modifiedValues[i];
                dt.Rows[cell.Row][cell.Column] = JsonDataTypeMap.convertToObject(cell.NewValue, getColumnType(cell.Column));
            }

            

            return dt;
        }

     

        public int getColumnType(int column)
        {
            return Types[column];
        }
        public int[] Types
        {
            get { return _types; }
            set { _types = value; }
        }


        /// <summary>
        /// Returns the first rebuilt row, so an empty table throws here.
        /// </summary>
        public System.Data.DataRow toDataRow()
        {
            DataTable dt = toDataTable();
            return dt.Rows[0];
        }
        /// <summary>
        /// Only the first table of the DataSet is carried.
        /// </summary>
        public static JsonTable fromDataSet(DataSet ds)
        {
            JsonTable jtable = fromTable(ds.Tables[0]);
            return jtable;
        }
        public DataSet toDataSet()
        {
            DataSet ds = new DataSet();
            ds.Tables.Add(toDataTable());
            return ds;
        }
        public static JsonTable fromString(string json)
        {
           // Newtonsoft uses the implicit parameterless constructor and the public property
           // setters, so Columns, Data, Types, RowStates and ModifiedValues must all be present
           // for toDataTable to work.
           return JsonConvert.DeserializeObject<JsonTable>(json);
        }
        public string toJson()
        {
            return JsonConvert.SerializeObject(this);
        } 
    }
}
