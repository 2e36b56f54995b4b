// Stand-in for DevExpress.Web (ASPxGridView, its columns, settings, selection and event args): holds
// control state only, no rendering. Rows come from DataSource (DataTable, DataView, DataSet or IList)
// at DataBind(); a detail grid's master row is given with SetMasterRow.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using DevExpress.Utils;

namespace DevExpress.Web
{
    public class ASPxWebControl : WebControl
    {
        public bool ClientEnabled { get; set; } = true;

        // Outside a request there is nothing to redirect.
        public static void RedirectOnCallback(string url)
        {
            if (HttpContext.Current != null)
            {
                HttpContext.Current.Response.Redirect(url, false);
            }
        }
    }

    internal static class DataRows
    {
        public static List<object> Of(object dataSource)
        {
            var dataSet = dataSource as DataSet;
            if (dataSet != null)
            {
                dataSource = dataSet.Tables.Count > 0 ? dataSet.Tables[0] : null;
            }
            var listSource = dataSource as IListSource;
            if (listSource != null)
            {
                dataSource = listSource.GetList();
            }
            var items = dataSource as IEnumerable;
            return items == null ? new List<object>() : items.Cast<object>().ToList();
        }

        // A database null gives null; a field the row does not have throws ArgumentException.
        public static object Field(object row, string fieldName)
        {
            if (row == null)
            {
                return null;
            }
            object value;
            var dataRow = row as DataRow;
            if (dataRow != null)
            {
                value = dataRow.Table.Columns.Contains(fieldName ?? "") ? dataRow[fieldName] : NoField(fieldName);
            }
            else
            {
                PropertyDescriptor property = TypeDescriptor.GetProperties(row).Find(fieldName ?? "", true);
                value = property == null ? NoField(fieldName) : property.GetValue(row);
            }
            return value is DBNull ? null : value;
        }

        private static object NoField(string fieldName)
        {
            throw new ArgumentException("A field or property with the name '" + fieldName + "' was not found in the data source.", "fieldName");
        }

        // One field name gives its value, several give an object[].
        public static object Values(object row, string[] fieldNames)
        {
            if (fieldNames.Length == 1)
            {
                return Field(row, fieldNames[0]);
            }
            return fieldNames.Select(f => Field(row, f)).ToArray();
        }
    }

    /// <summary>
    /// Declares no events, so row editing, command button and callback handlers are never raised,
    /// though their event-args classes exist below; DevExpress raises them during postbacks and
    /// callbacks.
    /// </summary>
    public class ASPxGridView : ASPxWebControl
    {
        private List<object> rows = new List<object>();
        private ASPxGridView masterGrid;
        private int masterVisibleIndex = -1;

        public ASPxGridView()
        {
            Columns = new GridViewColumnCollection(this);
            Selection = new GridViewSelection(this);
        }

        public GridViewColumnCollection Columns { get; private set; }
        public GridViewSelection Selection { get; private set; }
        public object DataSource { get; set; }
        public string KeyFieldName { get; set; } = "";
        /// <summary>
        /// Only stored: DataBind keeps every row, so VisibleRowCount and visible indices cover
        /// unfiltered rows, unlike DevExpress, which hides rows that fail the filter.
        /// </summary>
        public string FilterExpression { get; set; } = "";
        /// <summary>
        /// These three are plain flags that only callers set, unlike DevExpress, where they are
        /// read-only and follow the grid's edit state and the current request.
        /// </summary>
        public bool IsNewRowEditing { get; set; }
        public bool IsEditing { get; set; }
        public bool IsCallback { get; set; }
        public ASPxGridViewSettings Settings { get; } = new ASPxGridViewSettings();
        public ASPxGridViewPagerSettings SettingsPager { get; } = new ASPxGridViewPagerSettings();
        public ASPxGridViewSearchPanelSettings SettingsSearchPanel { get; } = new ASPxGridViewSearchPanelSettings();
        public ASPxGridViewPopupControlSettings SettingsPopup { get; } = new ASPxGridViewPopupControlSettings();
        public ASPxGridViewBehaviorSettings SettingsBehavior { get; } = new ASPxGridViewBehaviorSettings();
        public GridViewFormLayoutProperties EditFormLayoutProperties { get; } = new GridViewFormLayoutProperties();

        public GridViewDataColumnCollection DataColumns
        {
            get { return new GridViewDataColumnCollection(Columns.OfType<GridViewDataColumn>().ToList()); }
        }

        public List<GridViewColumn> VisibleColumns
        {
            // Kept in collection order, ignoring VisibleIndex, unlike DevExpress, which orders
            // visible columns by VisibleIndex.
            get { return Columns.Where(c => c.Visible).ToList(); }
        }

        public int VisibleRowCount
        {
            get { return rows.Count; }
        }

        public override void DataBind()
        {
            // A visible index here is just the row's position in the data source, since nothing is
            // ever sorted or grouped, unlike DevExpress, where it follows the sorted and grouped
            // order.
            rows = DataRows.Of(DataSource);
        }

        public object GetRowValues(int visibleIndex, params string[] fieldNames)
        {
            if (visibleIndex < 0 || visibleIndex >= rows.Count)
            {
                return null;
            }
            return DataRows.Values(rows[visibleIndex], fieldNames);
        }

        public object GetRowValuesByKeyValue(object keyValue, params string[] fieldNames)
        {
            for (int i = 0; i < rows.Count; i++)
            {
                object key = RowKey(i);
                if (key != null && keyValue != null && Convert.ToString(key) == Convert.ToString(keyValue))
                {
                    return GetRowValues(i, fieldNames);
                }
            }
            return null;
        }

        // Stand-in only: makes this grid the detail grid of the master grid's row.
        public void SetMasterRow(ASPxGridView master, int visibleIndex)
        {
            masterGrid = master;
            masterVisibleIndex = visibleIndex;
        }

        /// <summary>
        /// Null until SetMasterRow is called, or when the master grid has no KeyFieldName;
        /// DevExpress instead finds the master row from the detail row the grid sits in.
        /// </summary>
        public object GetMasterRowKeyValue()
        {
            return masterGrid == null ? null : masterGrid.RowKey(masterVisibleIndex);
        }

        public object GetMasterRowFieldValues(params string[] fieldNames)
        {
            return masterGrid == null ? null : masterGrid.GetRowValues(masterVisibleIndex, fieldNames);
        }

        internal object RowKey(int visibleIndex)
        {
            return string.IsNullOrEmpty(KeyFieldName) ? null : GetRowValues(visibleIndex, KeyFieldName);
        }
    }

    // Selected rows are kept by key value (KeyFieldName), or by visible index when the grid has no key.
    public class GridViewSelection
    {
        private readonly ASPxGridView grid;
        private readonly HashSet<object> keys = new HashSet<object>();

        internal GridViewSelection(ASPxGridView grid)
        {
            this.grid = grid;
        }

        public int Count
        {
            get { return keys.Count; }
        }

        public bool IsRowSelected(int visibleIndex)
        {
            return IsRow(visibleIndex) && keys.Contains(Key(visibleIndex));
        }

        public void SelectRow(int visibleIndex)
        {
            if (IsRow(visibleIndex))
            {
                keys.Add(Key(visibleIndex));
            }
        }

        public void UnselectRow(int visibleIndex)
        {
            if (IsRow(visibleIndex))
            {
                keys.Remove(Key(visibleIndex));
            }
        }

        public void UnselectAll()
        {
            keys.Clear();
        }

        private bool IsRow(int visibleIndex)
        {
            return visibleIndex >= 0 && visibleIndex < grid.VisibleRowCount;
        }

        private object Key(int visibleIndex)
        {
            return string.IsNullOrEmpty(grid.KeyFieldName) ? visibleIndex : grid.RowKey(visibleIndex);
        }
    }

    public class GridViewColumnCollection : Collection<GridViewColumn>
    {
        private readonly ASPxGridView grid;

        internal GridViewColumnCollection(ASPxGridView grid)
        {
            this.grid = grid;
        }

        protected override void InsertItem(int index, GridViewColumn item)
        {
            item.Grid = grid;
            base.InsertItem(index, item);
        }
    }

    public class GridViewDataColumnCollection : ReadOnlyCollection<GridViewDataColumn>
    {
        public GridViewDataColumnCollection(IList<GridViewDataColumn> columns) : base(columns)
        {
        }

        public GridViewDataColumn this[string fieldName]
        {
            get { return Items.FirstOrDefault(c => c.FieldName == fieldName); }
        }
    }

    public class GridViewColumn
    {
        public ASPxGridView Grid { get; internal set; }
        public string Caption { get; set; } = "";
        public bool Visible { get; set; } = true;
        public int VisibleIndex { get; set; }
        public Unit Width { get; set; }
        public TableItemStyle HeaderStyle { get; } = new TableItemStyle();
        public TableItemStyle CellStyle { get; } = new TableItemStyle();
    }

    public class GridViewCommandColumn : GridViewColumn
    {
        public bool ShowSelectCheckbox { get; set; }
        public GridViewSelectAllCheckBoxMode SelectAllCheckboxMode { get; set; }
    }

    public class GridViewDataColumn : GridViewColumn
    {
        public GridViewDataColumn() : this(new EditPropertiesBase())
        {
        }

        protected GridViewDataColumn(EditPropertiesBase properties)
        {
            PropertiesEdit = properties;
        }

        public string FieldName { get; set; } = "";
        public EditPropertiesBase PropertiesEdit { get; private set; }
        public GridViewDataColumnSettings Settings { get; } = new GridViewDataColumnSettings();
    }

    public class GridViewDataTextColumn : GridViewDataColumn
    {
        public GridViewDataTextColumn() : base(new TextBoxProperties())
        {
        }

        public TextBoxProperties PropertiesTextEdit
        {
            get { return (TextBoxProperties)PropertiesEdit; }
        }
    }

    public class GridViewDataMemoColumn : GridViewDataColumn
    {
        public GridViewDataMemoColumn() : base(new MemoProperties())
        {
        }

        public MemoProperties PropertiesMemoEdit
        {
            get { return (MemoProperties)PropertiesEdit; }
        }
    }

    /// <summary>
    /// This and the following column types keep the base EditPropertiesBase and have no
    /// editor-specific properties object such as PropertiesDateEdit, unlike DevExpress, where each
    /// column type carries its own editor properties.
    /// </summary>
    public class GridViewDataCheckColumn : GridViewDataColumn
    {
    }

    public class GridViewDataDateColumn : GridViewDataColumn
    {
    }

    public class GridViewDataSpinEditColumn : GridViewDataColumn
    {
    }

    public class GridViewDataHyperLinkColumn : GridViewDataColumn
    {
    }

    public class GridViewDataComboBoxColumn : GridViewDataColumn
    {
    }

    public class GridViewDataColumnSettings
    {
        public AutoFilterCondition AutoFilterCondition { get; set; }
        public DefaultBoolean AllowAutoFilter { get; set; } = DefaultBoolean.Default;
    }

    public class EditPropertiesBase
    {
        public bool EncodeHtml { get; set; } = true;
        public string DisplayFormatString { get; set; } = "";
    }

    public class TextEditProperties : EditPropertiesBase
    {
        public ValidationSettings ValidationSettings { get; } = new ValidationSettings();
    }

    public class TextBoxProperties : TextEditProperties
    {
    }

    public class MemoProperties : TextEditProperties
    {
    }

    public class ValidationSettings
    {
        public RegularExpressionValidationPattern RegularExpression { get; } = new RegularExpressionValidationPattern();
        public Display Display { get; set; } = Display.Static;
    }

    public class RegularExpressionValidationPattern
    {
        public string ValidationExpression { get; set; } = "";
        public string ErrorText { get; set; } = "";
    }

    public class ASPxGridViewSettings
    {
        public bool ShowHeaderFilterButton { get; set; }
        public GridViewStatusBarMode ShowFilterBar { get; set; } = GridViewStatusBarMode.Hidden;
        public bool ShowFilterRow { get; set; }
        public bool ShowFilterRowMenu { get; set; }
        public bool ShowFilterRowMenuLikeItem { get; set; }
        public bool ShowFooter { get; set; }
        public bool ShowGroupedColumns { get; set; }
        public bool ShowGroupPanel { get; set; }
    }

    public class ASPxGridViewPagerSettings
    {
        public bool Visible { get; set; } = true;
        public int PageSize { get; set; } = 10;
        public PageSizeItemSettings PageSizeItemSettings { get; } = new PageSizeItemSettings();
    }

    public class PageSizeItemSettings
    {
        public bool Visible { get; set; }
        public bool ShowAllItem { get; set; }
    }

    public class ASPxGridViewSearchPanelSettings
    {
        public bool Visible { get; set; }
    }

    public class ASPxGridViewPopupControlSettings
    {
        public PopupEditFormSettings EditForm { get; } = new PopupEditFormSettings();
    }

    public class PopupEditFormSettings
    {
        public PopupHorizontalAlign HorizontalAlign { get; set; }
        public PopupVerticalAlign VerticalAlign { get; set; }
        public bool AllowResize { get; set; }
    }

    public class ASPxGridViewBehaviorSettings
    {
        public bool ConfirmDelete { get; set; }
    }

    public class GridViewFormLayoutProperties
    {
        public LayoutItemCollection Items { get; } = new LayoutItemCollection();

        public LayoutItemBase FindItemOrGroupByName(string name)
        {
            return Items.FindByName(name);
        }
    }

    public class ASPxGridViewEditorEventArgs : EventArgs
    {
        public ASPxGridViewEditorEventArgs(GridViewDataColumn column, int visibleIndex, ASPxEditBase editor, object keyValue, object value)
        {
            Column = column;
            VisibleIndex = visibleIndex;
            Editor = editor;
            KeyValue = keyValue;
            Value = value;
        }

        public GridViewDataColumn Column { get; private set; }
        public int VisibleIndex { get; private set; }
        public ASPxEditBase Editor { get; private set; }
        public object KeyValue { get; private set; }
        public object Value { get; private set; }
    }

    public class ASPxGridViewCommandButtonEventArgs : EventArgs
    {
        public ASPxGridViewCommandButtonEventArgs(ColumnCommandButtonType buttonType, int visibleIndex)
        {
            ButtonType = buttonType;
            VisibleIndex = visibleIndex;
        }

        public ColumnCommandButtonType ButtonType { get; private set; }
        public int VisibleIndex { get; private set; }
        public bool Visible { get; set; } = true;
    }

    public class ASPxGridViewTableRowEventArgs : EventArgs
    {
        private readonly ASPxGridView grid;

        public ASPxGridViewTableRowEventArgs(ASPxGridView grid, TableRow row, GridViewRowType rowType, int visibleIndex)
        {
            this.grid = grid;
            Row = row;
            RowType = rowType;
            VisibleIndex = visibleIndex;
        }

        public TableRow Row { get; private set; }
        public GridViewRowType RowType { get; private set; }
        public int VisibleIndex { get; private set; }

        public object GetValue(string fieldName)
        {
            return grid.GetRowValues(VisibleIndex, fieldName);
        }
    }

    public class ASPxGridViewEditFormLayoutEventArgs : EventArgs
    {
        public ASPxGridViewEditFormLayoutEventArgs(ASPxFormLayout editFormLayout)
        {
            EditFormLayout = editFormLayout;
        }

        public ASPxFormLayout EditFormLayout { get; private set; }

        // The layout item bound to the column's field, or null.
        public LayoutItem FindLayoutItemByColumn(string columnName)
        {
            return EditFormLayout.Items.All().OfType<LayoutItem>().FirstOrDefault(i => i.FieldName == columnName);
        }
    }

    public class ASPxGridViewAfterPerformCallbackEventArgs : EventArgs
    {
        public ASPxGridViewAfterPerformCallbackEventArgs(string callbackName, string[] args)
        {
            CallbackName = callbackName;
            Args = args;
        }

        public string CallbackName { get; private set; }
        public string[] Args { get; private set; }
    }

    public enum ColumnCommandButtonType
    {
        Edit,
        New,
        Delete,
        Update,
        Cancel,
        SelectCheckbox
    }

    public enum GridViewRowType
    {
        Data,
        Header,
        Group,
        Footer
    }

    public enum AutoFilterCondition
    {
        Default,
        Contains,
        GreaterOrEqual,
        LessOrEqual
    }

    public enum Display
    {
        None,
        Static,
        Dynamic
    }

    public enum GridViewStatusBarMode
    {
        Hidden,
        Auto,
        Visible
    }

    public enum PopupHorizontalAlign
    {
        NotSet,
        Center
    }

    public enum PopupVerticalAlign
    {
        NotSet,
        Middle
    }

    public enum GridViewSelectAllCheckBoxMode
    {
        None,
        Page,
        AllPages
    }
}
