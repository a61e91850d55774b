// Stand-in for DevExpress WinForms (DevExpress.XtraGrid and its Views.Base, Views.Grid,
// Views.Grid.ViewInfo, Columns namespaces): GridControl is a DataGridView that shows its
// DataSource; its GridView answers GetFocusedDataRow, GetRowCellValue, GetRow, RowCount ...
// from the rows shown, and its GridColumns become the DataGridView's columns (field, caption,
// width, format, alignment; a button editor becomes a button column whose click raises the
// editor's ButtonClick). Column sums (OptionsView.ShowFooter) are shown under the column
// captions, in the header.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.XtraGrid
{
    public class GridSummaryItem
    {
        public GridSummaryItem() { }
        public GridSummaryItem(SummaryItemType summaryType) { SummaryType = summaryType; }
        public GridSummaryItem(SummaryItemType summaryType, string fieldName, string displayFormat)
        {
            SummaryType = summaryType; FieldName = fieldName; DisplayFormat = displayFormat;
        }
        public SummaryItemType SummaryType { get; set; }
        public string FieldName { get; set; }
        public string DisplayFormat { get; set; }
    }

    public class GridColumnSummaryItem : GridSummaryItem
    {
        public GridColumnSummaryItem() { }
        public GridColumnSummaryItem(SummaryItemType summaryType) : base(summaryType) { }
        public GridColumnSummaryItem(SummaryItemType summaryType, string fieldName, string displayFormat) : base(summaryType, fieldName, displayFormat) { }
    }

    public class GridColumnSummaryItemCollection : Collection<GridSummaryItem>
    {
        public void AddRange(GridSummaryItem[] items) { foreach (var i in items) Add(i); }
    }

    public class GridLevelNode
    {
        public string RelationName { get; set; }
        public BaseView LevelTemplate { get; set; }
        public GridLevelNodeCollection Nodes { get; } = new GridLevelNodeCollection();
    }

    public class GridLevelNodeCollection : Collection<GridLevelNode>
    {
        public void AddRange(GridLevelNode[] nodes) { foreach (var n in nodes) Add(n); }
    }

    public class ViewRepositoryCollection : Collection<BaseView>
    {
        public void AddRange(BaseView[] views) { foreach (var v in views) if (!Contains(v)) Add(v); }
    }

    public class ControlNavigator
    {
        public Padding Margin { get; set; }
    }

    /// <summary>The grid: a DataGridView bound to DataSource (a DataSet shows its first table).</summary>
    public class GridControl : DataGridView, ISupportInitialize
    {
        public const int InvalidRowHandle = -2147483648;

        object dataSource;
        BaseView mainView;
        bool initializing;
        bool showSums;

        public GridControl()
        {
            // A blank new row shows at the bottom unless ApplyColumns turns it off, as it does
            // when a view with columns is not editable or forbids adding rows. A DevExpress grid
            // view shows no new-item row by default.
            AllowUserToAddRows = true;
            AllowUserToDeleteRows = false;
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            MultiSelect = true;
            BackgroundColor = SystemColors.Window;
            RowHeadersWidth = 24;
            AutoGenerateColumns = true;
            DataError += (s, e) => { e.ThrowException = false; };
            CellContentClick += OnCellContentClick;
            CurrentCellChanged += (s, e) => { var v = MainView as ColumnView; if (v != null) v.OnCurrentRowChanged(); };
            CellMouseClick += (s, e) => { var v = MainView as GridView; if (v != null && e.RowIndex >= 0) v.OnRowClick(e); };
            DataBindingComplete += (s, e) => UpdateFooter();
            CellValueChanged += (s, e) => UpdateFooter();
            RowsRemoved += (s, e) => UpdateFooter();
        }

        public new object DataSource
        {
            get { return dataSource; }
            set
            {
                dataSource = value;
                var ds = value as DataSet;
                ApplyColumns();
                base.DataSource = ds != null ? (ds.Tables.Count > 0 ? (object)ds.Tables[0] : null) : value;
                UpdateFooter();
            }
        }

        public BaseView MainView
        {
            get { return mainView; }
            set
            {
                mainView = value;
                if (value != null)
                {
                    value.GridControl = this;
                    if (!ViewCollection.Contains(value)) ViewCollection.Add(value);
                }
                ApplyColumns();
            }
        }

        public ViewRepositoryCollection ViewCollection { get; } = new ViewRepositoryCollection();
        public ViewRepositoryCollection Views { get { return ViewCollection; } }
        public GridLevelNode LevelTree { get; } = new GridLevelNode();
        public ControlNavigator EmbeddedNavigator { get; } = new ControlNavigator();
        public bool IsFocused { get { return ContainsFocus; } }

        void ISupportInitialize.BeginInit() { initializing = true; }
        void ISupportInitialize.EndInit() { initializing = false; ApplyColumns(); }

        /// <summary>Builds the DataGridView columns from the main view's GridColumns; a view
        /// without columns shows every field of the source.</summary>
        internal void ApplyColumns()
        {
            if (initializing) return;
            var view = mainView as ColumnView;
            if (view == null || view.Columns.Count == 0)
            {
                AutoGenerateColumns = true;
                return;
            }
            AutoGenerateColumns = false;
            var gv = view as GridView;
            bool editable = view.OptionsBehavior.Editable;
            ReadOnly = !editable;
            AllowUserToAddRows = editable && view.OptionsBehavior.AllowAddRows != DefaultBoolean.False;
            base.Columns.Clear();
            foreach (var col in view.Columns.OrderBy(c => c.VisibleIndex < 0 ? int.MaxValue : c.VisibleIndex))
            {
                DataGridViewColumn dc;
                var be = col.ColumnEdit as RepositoryItemButtonEdit;
                if (be != null && !(be is RepositoryItemComboBox) && !(be is RepositoryItemSpinEdit) && !(be is RepositoryItemLookUpEdit))
                {
                    var bc = new DataGridViewButtonColumn();
                    if (string.IsNullOrEmpty(col.FieldName)) { bc.Text = "..."; bc.UseColumnTextForButtonValue = true; }
                    dc = bc;
                }
                else
                {
                    dc = new DataGridViewTextBoxColumn();
                }
                dc.Name = string.IsNullOrEmpty(col.Name) ? col.FieldName : col.Name;
                dc.DataPropertyName = col.FieldName ?? "";
                dc.HeaderText = col.Caption ?? col.FieldName;
                if (col.Width > 0) dc.Width = col.Width;
                if (col.MinWidth > 2) dc.MinimumWidth = col.MinWidth;
                dc.Visible = col.Visible;
                dc.ReadOnly = !editable || col.OptionsColumn.ReadOnly || !col.OptionsColumn.AllowEdit;
                if (!string.IsNullOrEmpty(col.DisplayFormat.FormatString)) dc.DefaultCellStyle.Format = col.DisplayFormat.FormatString;
                // Only the horizontal alignment of AppearanceCell is used here. Its font and
                // colours, and the column's AppearanceHeader, have no effect, while DevExpress
                // paints cells and headers with them.
                var h = col.AppearanceCell.TextOptions.HAlignment;
                if (h == HorzAlignment.Far) dc.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                else if (h == HorzAlignment.Center) dc.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                col.gridColumn = dc;
                base.Columns.Add(dc);
            }
            if (gv != null)
            {
                showSums = gv.OptionsView.ShowFooter && view.Columns.Any(c => c.Summary.Count > 0);
                if (showSums)
                {
                    ColumnHeadersDefaultCellStyle.WrapMode = DataGridViewTriState.True;
                    ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.EnableResizing;
                    ColumnHeadersHeight = 2 * Font.Height + 10;
                }
                RowHeadersVisible = gv.OptionsView.ShowIndicator;
            }
            UpdateFooter();
        }

        void OnCellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0) return;
            var view = mainView as ColumnView;
            if (view == null) return;
            var dc = base.Columns[e.ColumnIndex];
            var col = view.Columns.FirstOrDefault(c => c.gridColumn == dc);
            var be = col != null ? col.ColumnEdit as RepositoryItemButtonEdit : null;
            if (be != null && dc is DataGridViewButtonColumn)
            {
                CurrentCell = Rows[e.RowIndex].Cells[e.ColumnIndex];
                be.PerformClick(this, null);
            }
        }

        /// <summary>Sums (or counts) of the columns that carry a summary item, shown as a second
        /// line of their captions.</summary>
        internal void UpdateFooter()
        {
            var view = mainView as ColumnView;
            if (view == null || !showSums) return;
            var table = base.DataSource as DataTable;
            foreach (var col in view.Columns)
            {
                if (col.gridColumn == null) continue;
                var parts = new List<string>();
                foreach (var s in col.Summary)
                {
                    // Min, Max, Average and custom summaries show nothing in this stub, while
                    // DevExpress computes them.
                    if (s.SummaryType != SummaryItemType.Sum && s.SummaryType != SummaryItemType.Count) continue;
                    var field = string.IsNullOrEmpty(s.FieldName) ? col.FieldName : s.FieldName;
                    decimal sum = 0; int count = 0;
                    if (table != null && table.Columns.Contains(field))
                    {
                        // Every row of the bound table that is not deleted is counted and summed,
                        // even rows hidden by the table view's RowFilter. DevExpress summaries
                        // cover only the rows that pass the view's filter.
                        foreach (DataRow r in table.Rows)
                        {
                            if (r.RowState == DataRowState.Deleted) continue;
                            count++;
                            var v = r[field];
                            if (v != DBNull.Value) { try { sum += Convert.ToDecimal(v); } catch (Exception) { } }
                        }
                    }
                    object value = s.SummaryType == SummaryItemType.Count ? (object)count : sum;
                    parts.Add(string.IsNullOrEmpty(s.DisplayFormat) ? (s.SummaryType == SummaryItemType.Count ? count.ToString() : sum.ToString("N2")) : string.Format(s.DisplayFormat, value));
                }
                col.gridColumn.HeaderText = parts.Count == 0 ? col.Caption : (col.Caption ?? col.FieldName) + "\n\u03a3 " + string.Join(" ", parts);
            }
        }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public class OptionsColumn
    {
        public bool AllowEdit { get; set; } = true;
        public bool ReadOnly { get; set; }
    }

    public class GridColumn
    {
        internal DataGridViewColumn gridColumn;
        bool visible;
        int visibleIndex = -1;
        string caption;

        public string Name { get; set; }
        public string FieldName { get; set; } = "";
        public string Caption { get { return caption; } set { caption = value; if (gridColumn != null) gridColumn.HeaderText = value; } }
        public int Width { get; set; } = 75;
        public int MinWidth { get; set; }
        public bool Visible
        {
            get { return visible; }
            set
            {
                visible = value;
                if (value && visibleIndex < 0) visibleIndex = View != null ? View.Columns.Count : 0;
                if (gridColumn != null) gridColumn.Visible = value;
            }
        }
        public int VisibleIndex
        {
            get { return visible ? visibleIndex : -1; }
            set { visibleIndex = value; visible = value >= 0; if (gridColumn != null) gridColumn.Visible = visible; }
        }
        public FormatInfo DisplayFormat { get; } = new FormatInfo();
        public AppearanceObject AppearanceCell { get; } = new AppearanceObject();
        public AppearanceObject AppearanceHeader { get; } = new AppearanceObject();
        public DevExpress.XtraGrid.GridColumnSummaryItemCollection Summary { get; } = new DevExpress.XtraGrid.GridColumnSummaryItemCollection();
        public RepositoryItem ColumnEdit { get; set; }
        public OptionsColumn OptionsColumn { get; } = new OptionsColumn();
        public ColumnView View { get; internal set; }
    }

    public class GridColumnCollection : Collection<GridColumn>
    {
        readonly ColumnView view;
        internal GridColumnCollection(ColumnView view) { this.view = view; }
        public void AddRange(GridColumn[] columns) { foreach (var c in columns) Add(c); }
        public GridColumn this[string fieldName]
        {
            get { return this.FirstOrDefault(c => c.FieldName == fieldName) ?? this.FirstOrDefault(c => c.Name == fieldName); }
        }
        public GridColumn ColumnByFieldName(string fieldName) { return this.FirstOrDefault(c => c.FieldName == fieldName); }
        protected override void InsertItem(int index, GridColumn item)
        {
            item.View = view;
            base.InsertItem(index, item);
            if (view.GridControl != null) view.GridControl.ApplyColumns();
        }
    }

    public class GridColumnReadOnlyCollection : ReadOnlyCollection<GridColumn>
    {
        internal GridColumnReadOnlyCollection(IList<GridColumn> list) : base(list) { }
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public class FocusedRowChangedEventArgs : EventArgs
    {
        public FocusedRowChangedEventArgs(int prevFocusedRowHandle, int focusedRowHandle)
        {
            PrevFocusedRowHandle = prevFocusedRowHandle; FocusedRowHandle = focusedRowHandle;
        }
        public int PrevFocusedRowHandle { get; private set; }
        public int FocusedRowHandle { get; private set; }
    }
    public delegate void FocusedRowChangedEventHandler(object sender, FocusedRowChangedEventArgs e);

    public class ColumnViewOptionsBehavior
    {
        public bool Editable { get; set; } = true;
        /// <summary>
        /// Only Editable is checked when columns are built, so setting ReadOnly alone leaves cells
        /// editable in this stub. In DevExpress, ReadOnly blocks changes to cell values.
        /// </summary>
        public bool ReadOnly { get; set; }
        public DefaultBoolean AllowAddRows { get; set; } = DefaultBoolean.Default;
    }

    /// <summary>A view of a grid; not a control itself.</summary>
    public class BaseView : Component, ISupportInitialize
    {
        GridControl grid;
        public GridControl GridControl
        {
            get { return grid; }
            set { grid = value; if (value != null && !value.ViewCollection.Contains(this)) value.ViewCollection.Add(this); }
        }
        public string Name { get; set; }
        public void BeginInit() { }
        public void EndInit() { if (grid != null) grid.ApplyColumns(); }
    }

    /// <summary>Row handles are the indexes of the rows shown, as in DevExpress.</summary>
    public class ColumnView : BaseView
    {
        int lastFocused = GridControl.InvalidRowHandle;

        public ColumnView() { Columns = new GridColumnCollection(this); }

        public GridColumnCollection Columns { get; private set; }
        public ColumnViewOptionsBehavior OptionsBehavior { get; } = new ColumnViewOptionsBehavior();
        public event FocusedRowChangedEventHandler FocusedRowChanged;

        int DataRowCount
        {
            get
            {
                var g = GridControl;
                if (g == null) return 0;
                int n = g.Rows.Count;
                if (n > 0 && g.Rows[n - 1].IsNewRow) n--;
                return n;
            }
        }

        public int RowCount { get { return DataRowCount; } }

        public int FocusedRowHandle
        {
            get
            {
                var g = GridControl;
                if (g == null || g.CurrentRow == null || g.CurrentRow.IsNewRow) return GridControl.InvalidRowHandle;
                return g.CurrentRow.Index;
            }
            set { Focus(value); }
        }

        void Focus(int handle)
        {
            var g = GridControl;
            if (g == null || handle < 0 || handle >= DataRowCount) return;
            var cell = g.Rows[handle].Cells.Cast<DataGridViewCell>().FirstOrDefault(c => c.Visible);
            if (cell != null) g.CurrentCell = cell;
            g.ClearSelection();
            g.Rows[handle].Selected = true;
        }

        internal void OnCurrentRowChanged()
        {
            int now = FocusedRowHandle;
            if (now == lastFocused) return;
            int prev = lastFocused;
            lastFocused = now;
            var h = FocusedRowChanged;
            if (h != null) h(this, new FocusedRowChangedEventArgs(prev, now));
        }

        public object GetRow(int rowHandle)
        {
            var g = GridControl;
            if (g == null || rowHandle < 0 || rowHandle >= DataRowCount) return null;
            return g.Rows[rowHandle].DataBoundItem;
        }

        public DataRow GetDataRow(int rowHandle)
        {
            var drv = GetRow(rowHandle) as DataRowView;
            return drv != null ? drv.Row : null;
        }

        public DataRow GetFocusedDataRow() { return GetDataRow(FocusedRowHandle); }
        public object GetFocusedRow() { return GetRow(FocusedRowHandle); }

        public object GetRowCellValue(int rowHandle, string fieldName)
        {
            var drv = GetRow(rowHandle) as DataRowView;
            if (drv != null)
                return drv.Row.Table.Columns.Contains(fieldName) ? drv[fieldName] : null;
            var g = GridControl;
            if (g == null || rowHandle < 0 || rowHandle >= DataRowCount) return null;
            var dc = g.Columns.Cast<DataGridViewColumn>().FirstOrDefault(c => c.DataPropertyName == fieldName || c.Name == fieldName);
            return dc != null ? g.Rows[rowHandle].Cells[dc.Index].Value : null;
        }

        public object GetRowCellValue(int rowHandle, GridColumn column) { return GetRowCellValue(rowHandle, column.FieldName); }
        public object GetFocusedRowCellValue(string fieldName) { return GetRowCellValue(FocusedRowHandle, fieldName); }

        public void SetRowCellValue(int rowHandle, string fieldName, object value)
        {
            var drv = GetRow(rowHandle) as DataRowView;
            if (drv != null) drv[fieldName] = value ?? DBNull.Value;
        }

        public int[] GetSelectedRows()
        {
            var g = GridControl;
            if (g == null) return new int[0];
            var rows = g.SelectedRows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => r.Index).ToList();
            if (rows.Count == 0 && FocusedRowHandle >= 0) rows.Add(FocusedRowHandle);
            rows.Sort();
            return rows.ToArray();
        }

        /// <summary>Deletes the selected rows from the data source (a DataRow is marked deleted).</summary>
        public void DeleteSelectedRows()
        {
            var g = GridControl;
            if (g == null) return;
            foreach (var h in GetSelectedRows().OrderByDescending(x => x))
            {
                var drv = GetRow(h) as DataRowView;
                if (drv != null) drv.Delete();
                else if (h < g.Rows.Count && !g.Rows[h].IsNewRow) g.Rows.RemoveAt(h);
            }
        }

        public void DeleteRow(int rowHandle)
        {
            var drv = GetRow(rowHandle) as DataRowView;
            if (drv != null) drv.Delete();
        }

        public void RefreshData()
        {
            var g = GridControl;
            if (g == null) return;
            g.Refresh();
            g.UpdateFooter();
        }

        public void MoveLast() { Focus(DataRowCount - 1); }
        public void MoveFirst() { Focus(0); }

        public void MoveLastVisible()
        {
            var g = GridControl;
            int last = DataRowCount - 1;
            if (g == null || last < 0) return;
            Focus(last);
            try { g.FirstDisplayedScrollingRowIndex = last; } catch (Exception) { }
        }

        public int TopRowIndex
        {
            get { var g = GridControl; return g == null ? 0 : Math.Max(0, g.FirstDisplayedScrollingRowIndex); }
            set
            {
                var g = GridControl;
                if (g == null || g.Rows.Count == 0) return;
                try { g.FirstDisplayedScrollingRowIndex = Math.Max(0, Math.Min(value, g.Rows.Count - 1)); } catch (Exception) { }
            }
        }

        public RowVisibleState IsRowVisible(int rowHandle)
        {
            var g = GridControl;
            if (g == null || rowHandle < 0 || rowHandle >= g.Rows.Count) return RowVisibleState.Hidden;
            var full = g.GetRowDisplayRectangle(rowHandle, false);
            var cut = g.GetRowDisplayRectangle(rowHandle, true);
            if (cut.Height <= 0) return RowVisibleState.Hidden;
            return cut.Height < full.Height || cut.Height < g.Rows[rowHandle].Height ? RowVisibleState.Partially : RowVisibleState.Visible;
        }

        /// <summary>The filter of the rows shown (the bound table's view filter).</summary>
        public string RowFilter
        {
            get
            {
                var g = GridControl;
                var t = g == null ? null : ((DataGridView)g).DataSource as DataTable;
                return t != null ? t.DefaultView.RowFilter : "";
            }
        }

        /// <summary>
        /// The list holds at most one column, the single column the DataGridView sorts by.
        /// DevExpress can sort by several columns and lists each of them.
        /// </summary>
        public GridColumnReadOnlyCollection SortedColumns
        {
            get
            {
                var list = new List<GridColumn>();
                var g = GridControl;
                if (g != null && g.SortedColumn != null)
                {
                    var dc = g.SortedColumn;
                    list.Add(Columns.FirstOrDefault(c => c.gridColumn == dc) ?? new GridColumn { FieldName = dc.DataPropertyName, Caption = dc.HeaderText });
                }
                return new GridColumnReadOnlyCollection(list);
            }
        }
    }
}

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
    public enum RowVisibleState { Hidden, Visible, Partially }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public class RowClickEventArgs : MouseEventArgs
    {
        public RowClickEventArgs(MouseEventArgs e, int rowHandle) : base(e.Button, e.Clicks, e.X, e.Y, e.Delta) { RowHandle = rowHandle; }
        public int RowHandle { get; private set; }
        public bool Handled { get; set; }
    }
    public delegate void RowClickEventHandler(object sender, RowClickEventArgs e);

    public class RowHeightEventArgs : EventArgs
    {
        public RowHeightEventArgs(int rowHandle, int rowHeight) { RowHandle = rowHandle; RowHeight = rowHeight; }
        public int RowHandle { get; private set; }
        public int RowHeight { get; set; }
    }
    public delegate void RowHeightEventHandler(object sender, RowHeightEventArgs e);

    public class GridOptionsView
    {
        public bool ShowFooter { get; set; }
        /// <summary>
        /// ShowGroupPanel and ColumnAutoWidth are stored but change nothing in this stub. In
        /// DevExpress they show the group panel and fit the column widths to the view.
        /// </summary>
        public bool ShowGroupPanel { get; set; } = true;
        public bool ShowIndicator { get; set; } = true;
        public bool ColumnAutoWidth { get; set; } = true;
    }

    /// <summary>Appearances of a grid view; Row's font goes to the grid's rows.</summary>
    public class GridViewAppearances : IEnumerable<AppearanceObject>
    {
        public AppearanceObject Row { get; } = new AppearanceObject();
        public AppearanceObject HeaderPanel { get; } = new AppearanceObject();
        public AppearanceObject FooterPanel { get; } = new AppearanceObject();
        public AppearanceObject FocusedRow { get; } = new AppearanceObject();
        public AppearanceObject SelectedRow { get; } = new AppearanceObject();
        public IEnumerator<AppearanceObject> GetEnumerator()
        {
            yield return Row; yield return HeaderPanel; yield return FooterPanel; yield return FocusedRow; yield return SelectedRow;
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class GridView : ColumnView
    {
        RowHeightEventHandler calcRowHeight;

        public GridView()
        {
            Appearance.Row.Changed += ApplyAppearance;
            Appearance.HeaderPanel.Changed += ApplyAppearance;
        }

        public GridOptionsView OptionsView { get; } = new GridOptionsView();
        public GridViewAppearances Appearance { get; } = new GridViewAppearances();
        public int DetailHeight { get; set; }
        public int FixedLineWidth { get; set; }
        public event RowClickEventHandler RowClick;

        /// <summary>Asked once for the row height, which then applies to every row.</summary>
        public event RowHeightEventHandler CalcRowHeight
        {
            add { calcRowHeight += value; ApplyAppearance(); }
            remove { calcRowHeight -= value; }
        }

        internal void OnRowClick(DataGridViewCellMouseEventArgs e)
        {
            var h = RowClick;
            if (h != null) h(this, new RowClickEventArgs(new MouseEventArgs(e.Button, e.Clicks, e.X, e.Y, 0), e.RowIndex));
        }

        /// <summary>
        /// Only the fonts of Row and HeaderPanel reach the grid. Colours, and the FooterPanel,
        /// FocusedRow and SelectedRow appearances, are never applied, while DevExpress paints with
        /// them.
        /// </summary>
        void ApplyAppearance()
        {
            var g = GridControl;
            if (g == null) return;
            if (Appearance.Row.Options.UseFont) g.DefaultCellStyle.Font = Appearance.Row.Font;
            if (Appearance.HeaderPanel.Options.UseFont) g.ColumnHeadersDefaultCellStyle.Font = Appearance.HeaderPanel.Font;
            var handler = calcRowHeight;
            if (handler != null)
            {
                // RowHandle is always 0 here, and the one height the handler returns goes to the
                // template and to every existing row. DevExpress raises CalcRowHeight for each row
                // with that row's own handle.
                var e = new RowHeightEventArgs(0, g.RowTemplate.Height);
                handler(this, e);
                g.RowTemplate.Height = e.RowHeight;
                foreach (DataGridViewRow r in g.Rows) r.Height = e.RowHeight;
            }
        }
    }
}
