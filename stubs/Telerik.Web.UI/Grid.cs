// Stands in for Telerik.Web.UI (a plain stand-in): RadGrid, a data table with columns, optional grouping and an
// ItemDataBound event per row.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public abstract class GridColumn
    {
        public string HeaderText { get; set; }
        public string UniqueName { get; set; }
        public bool Visible { get; set; } = true;

        internal abstract void InitializeCell(TableCell cell, object dataItem);
    }

    public class GridBoundColumn : GridColumn
    {
        public string DataField { get; set; }
        public string DataFormatString { get; set; }

        internal override void InitializeCell(TableCell cell, object dataItem)
        {
            object value = string.IsNullOrEmpty(DataField) ? null : DataBinder.Eval(dataItem, DataField);
            // This stub always HTML-encodes the value. Telerik's GridBoundColumn encodes only when
            // its HtmlEncode property is set, which is off by default.
            cell.Text = System.Web.HttpUtility.HtmlEncode(string.IsNullOrEmpty(DataFormatString) ? Convert.ToString(value) : string.Format(DataFormatString, value));
        }
    }

    public class GridTemplateColumn : GridColumn
    {
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GridDataItem))]
        public ITemplate ItemTemplate { get; set; }

        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GridHeaderItem))]
        public ITemplate HeaderTemplate { get; set; }

        internal override void InitializeCell(TableCell cell, object dataItem)
        {
            if (ItemTemplate != null) ItemTemplate.InstantiateIn(cell);
        }
    }

    public class GridColumnCollection : List<GridColumn>
    {
        public GridColumn FindByUniqueName(string uniqueName)
        {
            return this.FirstOrDefault(c => c.UniqueName == uniqueName);
        }
    }

    public class GridGroupByField
    {
        public string FieldName { get; set; }
        public string FieldAlias { get; set; }
        public string HeaderText { get; set; }
        public string HeaderValueSeparator { get; set; } = ": ";
        public string FormatString { get; set; }
    }

    public class GridGroupByExpression
    {
        public List<GridGroupByField> SelectFields { get; } = new List<GridGroupByField>();
        public List<GridGroupByField> GroupByFields { get; } = new List<GridGroupByField>();
    }

    public class GridTableView
    {
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridColumnCollection Columns { get; } = new GridColumnCollection();

        public List<GridGroupByExpression> GroupByExpressions { get; } = new List<GridGroupByExpression>();
        public bool ShowHeader { get; set; } = true;
        /// <summary>
        /// This defaults to null here, so an empty grid shows no message row. Telerik's grid shows
        /// its own no-records text by default.
        /// </summary>
        public string NoMasterRecordsText { get; set; }
    }

    public abstract class GridItem : TableRow, INamingContainer, IDataItemContainer
    {
        protected GridItem(object dataItem, int itemIndex)
        {
            DataItem = dataItem;
            ItemIndex = itemIndex;
        }

        public object DataItem { get; private set; }
        public int ItemIndex { get; private set; }

        int IDataItemContainer.DataItemIndex
        {
            get { return ItemIndex; }
        }

        int IDataItemContainer.DisplayIndex
        {
            get { return ItemIndex; }
        }
    }

    public class GridHeaderItem : GridItem
    {
        public GridHeaderItem() : base(null, -1)
        {
            TableSection = TableRowSection.TableHeader;
        }
    }

    /// <summary>A data row; the indexer gives the cell of a column by its unique name.</summary>
    public class GridDataItem : GridItem
    {
        internal readonly Dictionary<string, TableCell> CellsByName = new Dictionary<string, TableCell>();

        public GridDataItem(object dataItem, int itemIndex) : base(dataItem, itemIndex)
        {
        }

        public TableCell this[string columnUniqueName]
        {
            get { TableCell cell; return CellsByName.TryGetValue(columnUniqueName, out cell) ? cell : null; }
        }
    }

    public class GridGroupHeaderItem : GridItem
    {
        /// <summary>The data item is the group's row: its select fields' values under their aliases.</summary>
        public GridGroupHeaderItem(int itemIndex, object dataItem) : base(dataItem, itemIndex)
        {
            DataCell = new TableCell();
            Cells.Add(DataCell);
        }

        public TableCell DataCell { get; private set; }
    }

    public class GridItemEventArgs : EventArgs
    {
        public GridItemEventArgs(GridItem item)
        {
            Item = item;
        }

        public GridItem Item { get; private set; }
    }

    public delegate void GridItemEventHandler(object sender, GridItemEventArgs e);

    public class RadGrid : WebControl, INamingContainer
    {
        public RadGrid() : base(HtmlTextWriterTag.Div)
        {
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridTableView MasterTableView { get; } = new GridTableView();

        public object DataSource { get; set; }
        /// <summary>
        /// This stub never reads the flag, so no columns are made from the data fields. Telerik's
        /// RadGrid generates a column per field when it is on, which is its default.
        /// </summary>
        public bool AutoGenerateColumns { get; set; }

        public event GridItemEventHandler ItemDataBound;

        public GridColumnCollection Columns
        {
            get { return MasterTableView.Columns; }
        }

        private void Raise(GridItem item)
        {
            var handler = ItemDataBound;
            if (handler != null) handler(this, new GridItemEventArgs(item));
        }

        /// <summary>Builds the table: a header row, then (grouped by the first expression's fields, when set) a group
        /// header per group and a row per data item.</summary>
        public override void DataBind()
        {
            OnDataBinding(EventArgs.Empty);
            Controls.Clear();
            var table = new Table { CssClass = "rgMasterTable" };
            Controls.Add(table);
            var columns = MasterTableView.Columns.Where(c => c.Visible).ToList();
            // A DataTable (an IListSource) binds through its default view, as data-bound controls do.
            var rows = ((DataSource is System.ComponentModel.IListSource ? ((System.ComponentModel.IListSource)DataSource).GetList() : DataSource) as IEnumerable ?? new object[0]).Cast<object>().ToList();
            if (MasterTableView.ShowHeader)
            {
                var header = new GridHeaderItem();
                foreach (var column in columns)
                {
                    var cell = new TableHeaderCell { Text = System.Web.HttpUtility.HtmlEncode(column.HeaderText ?? string.Empty) };
                    var template = column as GridTemplateColumn;
                    if (template != null && template.HeaderTemplate != null) template.HeaderTemplate.InstantiateIn(cell);
                    header.Cells.Add(cell);
                }
                table.Rows.Add(header);
                header.DataBind();
                Raise(header);
            }
            // Only the first group-by expression is used in this stub, while Telerik's grid nests
            // one group level for each expression.
            var expression = MasterTableView.GroupByExpressions.FirstOrDefault();
            var groups = expression == null || expression.GroupByFields.Count == 0
                ? new[] { rows.GroupBy(r => string.Empty).FirstOrDefault() }.Where(g => g != null)
                : rows.GroupBy(r => string.Join("\u0001", expression.GroupByFields.Select(f => Convert.ToString(DataBinder.Eval(r, f.FieldName)))));
            int index = 0;
            foreach (var group in groups)
            {
                if (expression != null && expression.GroupByFields.Count > 0)
                {
                    var fields = expression.SelectFields.Count > 0 ? expression.SelectFields : expression.GroupByFields;
                    var groupRow = new System.Data.DataTable();
                    foreach (var f in fields) groupRow.Columns.Add(f.FieldAlias ?? f.FieldName, typeof(object));
                    object[] values = fields.Select(f => DataBinder.Eval(group.First(), f.FieldName)).ToArray();
                    groupRow.Rows.Add(values);
                    var groupHeader = new GridGroupHeaderItem(index, groupRow.DefaultView[0]);
                    groupHeader.DataCell.ColumnSpan = Math.Max(columns.Count, 1);
                    groupHeader.DataCell.Text = System.Web.HttpUtility.HtmlEncode(string.Join("; ", fields.Select((f, i) =>
                        (f.HeaderText ?? f.FieldAlias ?? f.FieldName) + f.HeaderValueSeparator + (string.IsNullOrEmpty(f.FormatString) ? Convert.ToString(values[i]) : string.Format(f.FormatString, values[i])))));
                    table.Rows.Add(groupHeader);
                    Raise(groupHeader);
                }
                foreach (object row in group)
                {
                    var item = new GridDataItem(row, index++);
                    // A hidden column's cell is there for the code but not rendered, as in the grid.
                    foreach (var column in MasterTableView.Columns)
                    {
                        var cell = new TableCell { Visible = column.Visible };
                        column.InitializeCell(cell, row);
                        item.Cells.Add(cell);
                        if (!string.IsNullOrEmpty(column.UniqueName)) item.CellsByName[column.UniqueName] = cell;
                    }
                    table.Rows.Add(item);
                    item.DataBind();
                    Raise(item);
                }
            }
            if (rows.Count == 0 && !string.IsNullOrEmpty(MasterTableView.NoMasterRecordsText))
            {
                var empty = new TableRow();
                empty.Cells.Add(new TableCell { Text = System.Web.HttpUtility.HtmlEncode(MasterTableView.NoMasterRecordsText), ColumnSpan = Math.Max(columns.Count, 1) });
                table.Rows.Add(empty);
            }
        }
    }
}
