/*
 * Drives the grid, editor, form-layout and tab helpers of LTBaseWebBLL, LTDevExpressBLL,
 * EmailReportsBLL and LTHelper on DevExpress controls built in memory, with no HTTP request. Table
 * and Grid build a grid bound to a DataTable keyed on ID. The tests build event arguments directly
 * and pass them to the handlers as the grid would raise them. Setting IsNewRowEditing switches the
 * helpers between editing an existing row and adding a new one, so within a test the steps before
 * and after that switch test different branches.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Web.UI.WebControls;
using CYRINO.CORE.BLL;
using CYRINO.CORE.Utilities;
using DevExpress.Web;
using Xunit;

namespace CYRINO.CORE.Tests
{
    /// <summary>
    /// J12 without an HTTP context: the grid, editor, layout and tab helpers on the DevExpress stand-in
    /// (a combo's SqlDataSource reads the test database through the provider tests/App.config names).
    /// </summary>
    public class GridTests
    {
        /// <summary>
        /// Every column is typed object. A null cell becomes DBNull.Value, so the helpers see
        /// database nulls as a query would give them.
        /// </summary>
        internal static DataTable Table(string columns, params object[][] rows)
        {
            var table = new DataTable();
            foreach (string c in columns.Split(','))
                table.Columns.Add(c, typeof(object));
            foreach (object[] r in rows)
                table.Rows.Add(r.Select(v => v ?? DBNull.Value).ToArray());
            return table;
        }

        internal static ASPxGridView Grid(DataTable table, params GridViewColumn[] columns)
        {
            // KeyFieldName is ID, so every table passed here needs an ID column. DataBind makes
            // the rows readable by visible index and by key.
            var grid = new ASPxGridView { KeyFieldName = "ID", DataSource = table };
            foreach (GridViewColumn c in columns)
                grid.Columns.Add(c);
            grid.DataBind();
            return grid;
        }

        private static bool ButtonVisible(ASPxGridView grid, ColumnCommandButtonType type, int visibleIndex)
        {
            // Runs the handler on fresh arguments and returns the Visible value it leaves, which
            // tells whether the button would be shown.
            var e = new ASPxGridViewCommandButtonEventArgs(type, visibleIndex);
            LTBaseWebBLL.GridView_CommandButtonInitialize(grid, e);
            return e.Visible;
        }

        private static ASPxGridViewEditorEventArgs Editor(GridViewDataColumn column, ASPxEditBase editor, object key = null)
        {
            // The editor sits at visible index 0. The key defaults to 1, the first test row's ID,
            // and the value is the editor's own.
            return new ASPxGridViewEditorEventArgs(column, 0, editor, key ?? 1, editor.Value);
        }

        [Fact]
        public void CommandButtonsFollowTheRowsAllowColumns()
        {
            // The row allows Edit, refuses Delete, has null for AllowAdd, and has the integer 1,
            // not a boolean, for AllowSelect.
            ASPxGridView grid = Grid(Table("ID,AllowEdit,AllowDelete,AllowAdd,AllowSelect", new object[] { 1, true, false, null, 1 }));
            Assert.True(ButtonVisible(grid, ColumnCommandButtonType.Edit, 0));
            Assert.False(ButtonVisible(grid, ColumnCommandButtonType.Delete, 0));
            Assert.False(ButtonVisible(grid, ColumnCommandButtonType.New, 0));
            // With an integer 1 in AllowSelect the checkbox stays hidden.
            Assert.False(ButtonVisible(grid, ColumnCommandButtonType.SelectCheckbox, 0));
            // Update has no Allow column, so it stays visible.
            Assert.True(ButtonVisible(grid, ColumnCommandButtonType.Update, 0));
            // Visible index -1 is not a data row, so the row's AllowDelete false does not hide
            // Delete there.
            Assert.True(ButtonVisible(grid, ColumnCommandButtonType.Delete, -1));

            ASPxGridView bare = Grid(Table("ID,Code", new object[] { 1, "A" }));
            foreach (ColumnCommandButtonType type in new[] { ColumnCommandButtonType.Edit, ColumnCommandButtonType.Delete, ColumnCommandButtonType.New, ColumnCommandButtonType.SelectCheckbox })
                Assert.False(ButtonVisible(bare, type, 0));
        }

        [Fact]
        public void EditorsAreReadOnlyOnlyWhileEditing()
        {
            var code = new GridViewDataTextColumn { FieldName = "Code" };
            var name = new GridViewDataTextColumn { FieldName = "Name" };
            var active = new GridViewDataCheckColumn { FieldName = "Active" };
            ASPxGridView grid = Grid(Table("ID,Code,Name,CanEditName", new object[] { 1, "A", "x", false }, new object[] { 2, "B", "y", true }), code, name, active);

            var e = Editor(code, new ASPxTextBox());
            LTBaseWebBLL.GridView_CellEditorInitialize(grid, e);
            // While an existing row is edited, Code is locked and shaded beige.
            Assert.True(e.Editor.ReadOnly);
            Assert.Equal(Color.Beige, e.Editor.BackColor);
            // Runs the CanEdit helper for the row with the given key. Row 1 has CanEditName false
            // and row 2 true, so the lock follows that row's flag.
            Func<object, bool> canEditLocks = key =>
            {
                var n = Editor(name, new ASPxTextBox(), key);
                LTDevExpressBLL.Gridview_CellEditorInitialize_ColumnReadOnlyUsingCanEdit(grid, n, "Name");
                return n.Editor.ReadOnly;
            };
            Assert.True(canEditLocks(1));
            Assert.False(canEditLocks(2));
            var onNewOnly = Editor(name, new ASPxTextBox());
            LTDevExpressBLL.GridView_CellEditorInitialize_ColummProperties(grid, onNewOnly, "Name", "dflt", true);
            LTDevExpressBLL.Gridview_CellEditorInitialize_ColumnSetValueOnNew(grid, onNewOnly, "Name", "N1");
            // The properties helper called with true leaves the editor of an existing row
            // untouched, and so does SetValueOnNew: it stays editable and empty.
            Assert.False(onNewOnly.Editor.ReadOnly);
            Assert.Null(onNewOnly.Editor.Value);

            grid.IsNewRowEditing = true;
            // The new row's editor is at index -1 with no key and starts read-only, so the next
            // call must clear that.
            var added = new ASPxGridViewEditorEventArgs(code, -1, new ASPxTextBox { ReadOnly = true }, null, null);
            LTDevExpressBLL.GridView_CellEditorInitialize_ColumnReadOnlyOnEdit(grid, added, "Code");
            Assert.False(added.Editor.ReadOnly);
            // While a row is being added, CanEditName is no longer consulted and the name stays
            // editable even for key 1.
            Assert.False(canEditLocks(1));
            var preset = Editor(name, new ASPxTextBox());
            LTDevExpressBLL.GridView_CellEditorInitialize_ColummProperties(grid, preset, "Name", "dflt", true);
            Assert.Equal("dflt", preset.Editor.Value);
            // On a new row the properties helper sets the default value and locks the editor.
            Assert.True(preset.Editor.ReadOnly);
            LTDevExpressBLL.Gridview_CellEditorInitialize_ColumnSetValueOnNew(grid, preset, "Name", "N1");
            // SetValueOnNew runs after it and replaces the default.
            Assert.Equal("N1", preset.Editor.Value);
            var box = Editor(active, new ASPxCheckBox());
            LTDevExpressBLL.GridView_CellEditorInitialize_ColummProperties(grid, box, "Active", "YES", true);
            // For a checkbox the default "YES" checks the box, and ClientEnabled is turned off
            // instead of ReadOnly being set.
            Assert.True(((ASPxCheckBox)box.Editor).Checked);
            Assert.False(box.Editor.ClientEnabled);
        }

        [Fact]
        public void FiltersAndAddFormItemsApplyOnlyWhenAdding()
        {
            var status = new GridViewDataComboBoxColumn { FieldName = "StatusID" };
            ASPxGridView grid = Grid(Table("ID,StatusID", new object[] { 1, 5 }), status);
            var newOnly = new LayoutItem { Name = "grpNew" };
            grid.EditFormLayoutProperties.Items.Add(newOnly);
            var source = new SqlDataSource();
            var e = Editor(status, new ASPxComboBox());

            LTDevExpressBLL.DataSourceFilter_FilterActiveOnAdd(e, source, "StatusID");
            LTDevExpressBLL.DataSourceFilter_OnAdd(e, source, "StatusID", "Type = 2");
            LTDevExpressBLL.GridView_EditFormLayoutProperies_OnAdd(grid, "grpNew", false);
            // Before adding, the two on-add filters set nothing and the layout item stays visible.
            Assert.Equal("", source.FilterExpression);
            Assert.True(newOnly.ClientVisible);
            LTDevExpressBLL.DataSourceFilter_FilterVoid(e, source, "StatusID");
            // The void filter does not depend on adding, so it applies on an existing row as well.
            Assert.Equal("ISNULL(Void,1) = 0", source.FilterExpression);

            grid.IsNewRowEditing = true;
            // The field name OtherID does not match the editor's StatusID column, so the filter is
            // left as it was.
            LTDevExpressBLL.DataSourceFilter_OnAdd(e, source, "OtherID", "Type = 2");
            Assert.Equal("ISNULL(Void,1) = 0", source.FilterExpression);
            LTDevExpressBLL.DataSourceFilter_FilterActiveOnAdd(e, source, "StatusID");
            // The active filter replaces the void filter rather than being combined with it.
            Assert.Equal("ISNULL(Active,0) = 1", source.FilterExpression);
            LTDevExpressBLL.GridView_EditFormLayoutProperies_OnAdd(grid, "grpNew", false);
            Assert.False(newOnly.ClientVisible);

            source.SelectParameters.Add("RowsToReturn", "100");
            LTDevExpressBLL.DataSourceSelectRowsToReturn(source, e, "StatusID");
            // Single proves the RowsToReturn parameter was updated in place, its default raised to
            // 9999999, rather than a second parameter being added.
            Assert.Equal("9999999", source.SelectParameters.Cast<Parameter>().Single().DefaultValue);
        }

        [Fact]
        public void ComboBoxShowsTheRowsItsDataSourceFilterLeaves()
        {
            var page = new System.Web.UI.Page();
            // Npgsql, with the test database's connection string, runs the select. Adding both
            // controls to one page lets the combo find its source by DataSourceID.
            var source = new SqlDataSource { ID = "dsStatus", ProviderName = "Npgsql", ConnectionString = TestDb.ConnectionString,
                SelectCommand = "SELECT 'A' AS ID, 'Open' AS Description, 1 AS Active UNION ALL SELECT 'B', 'Void', 0" };
            var combo = new ASPxComboBox { DataSourceID = "dsStatus", TextField = "Description", ValueField = "ID" };
            page.Controls.Add(source);
            page.Controls.Add(combo);
            LTDevExpressBLL.FilterComboBox(combo, source);
            // Only the row whose Active is 1 is left as an item.
            Assert.Equal("A:Open", string.Join(",", combo.Items.Select(i => i.Value + ":" + i.Text)));
        }

        [Fact]
        public void AnInvalidAddressInASelectedRowFailsValidation()
        {
            // Row 1 has two addresses split by ";" with null and empty CC and BCC. Row 3 has a bad
            // address but AllowSelect false. Row 4 has a bad CC, and row 5 a bad TO.
            ASPxGridView grid = Grid(Table("ID,AllowSelect,EmailTo,EmailCC,EmailBCC",
                new object[] { 1, true, "a@x.test;b@x.test", null, "" },
                new object[] { 2, true, null, "c@x.test", null },
                new object[] { 3, false, "not an address", null, null },
                new object[] { 4, true, "d@x.test", "bad@@x", null },
                new object[] { 5, true, "e@", null, null }));
            grid.Selection.SelectRow(0);
            grid.Selection.SelectRow(1);
            grid.Selection.SelectRow(2);
            Assert.True(EmailReportsBLL.ValidateEmailAddresses(grid));
            // Three rows are selected but only two counted, so row 3, with AllowSelect false, is
            // skipped by both the count and the validation.
            Assert.Equal(2, EmailReportsBLL.GetSelectedRowCount(grid));

            grid.Selection.SelectRow(3);
            // One bad CC in a selected row fails the whole grid.
            Assert.False(EmailReportsBLL.ValidateEmailAddresses(grid));
            grid.Selection.UnselectRow(3);
            grid.Selection.SelectRow(4);
            Assert.False(EmailReportsBLL.ValidateEmailAddresses(grid));
            // Rows 1, 2 and 5 are counted, and row 5's TO fails validation.
            Assert.Equal(3, EmailReportsBLL.GetSelectedRowCount(grid));
        }

        [Fact]
        public void UnknownNamesAreSkippedByLookupsAndThrowInDirectReads()
        {
            var code = new GridViewDataTextColumn { FieldName = "Code" };
            ASPxGridView grid = Grid(Table("ID,Code", new object[] { 1, "A" }), code);
            LTDevExpressBLL.gridview_Init_ColumnTitle(grid, "Nope", "X");
            // The title and show/hide helpers skip a field name they cannot find and leave the
            // column unchanged.
            LTDevExpressBLL.GridView_Load_ColumnShowHide(grid, "Nope", false);
            Assert.Equal("", code.Caption);
            Assert.True(code.Visible);
            Assert.False(LTDevExpressBLL.GetGridFieldValue(grid, 0, "Nope"));
            // The overload taking the grid as object reads the field directly and throws for an
            // unknown name, while the typed overload above returns false.
            Assert.Throws<ArgumentException>(() => LTDevExpressBLL.GetGridFieldValue((object)grid, 0, "Nope"));
            var row = new TableRow();
            // The table has no RowColor column, so the row's fore color is left unset.
            LTBaseWebBLL.GridView_HtmlRowPrepared(grid, new ASPxGridViewTableRowEventArgs(grid, row, GridViewRowType.Data, 0));
            Assert.Equal(Color.Empty, row.ForeColor);

            ASPxFormLayout layout = LTDevExpressBLL.CreateLayoutForm();
            layout.Items.Add(LTDevExpressBLL.CreateLayoutItem("Code", "Code", "text", "A", false, false, Color.White));
            LTDevExpressBLL.LayoutItemSetCaption(layout, "Code", "Kode");
            Assert.Equal("Kode", layout.Items[0].Caption);
            grid.IsNewRowEditing = true;
            // The edit-form visibility helper skips an unknown name, while the four calls below
            // throw NullReferenceException for it.
            LTDevExpressBLL.gridview_EditFormLayoutCreated_ColumnVisible(grid, new ASPxGridViewEditFormLayoutEventArgs(layout), "Nope", false);
            Assert.Throws<NullReferenceException>(() => LTDevExpressBLL.GridView_EditFormLayoutProperies_OnAdd(grid, "Nope", false));
            Assert.Throws<NullReferenceException>(() => LTDevExpressBLL.LayoutItemSetCaption(layout, "Nope", "X"));
            Assert.Throws<NullReferenceException>(() => LTDevExpressBLL.GetRowUpdatingParameters(layout, "Nope"));
            Assert.Throws<NullReferenceException>(() => LTDevExpressBLL.TabPageVisible(new ASPxPageControl(), "Nope", false));

            var detail = new ASPxGridView();
            // A detail grid with no master row gives an empty key.
            Assert.Equal("", LTDevExpressBLL.GetMasterRowKeyValue(detail));
            detail.SetMasterRow(grid, 0);
            Assert.Equal("1", LTDevExpressBLL.GetMasterRowKeyValue(detail));
            Assert.Equal("A", LTDevExpressBLL.GetGridMasterFieldValue(detail, "Code"));
            Assert.Equal("A", LTBaseWebBLL.GetMasterRowKeyValue(detail, "Code"));
            // The LTBaseWebBLL version returns empty for an unknown master field instead of
            // throwing.
            Assert.Equal("", LTBaseWebBLL.GetMasterRowKeyValue(detail, "Nope"));
        }

        [Theory]
        [InlineData("numeric", "12.5", "12.5")]
        [InlineData("html", "<b>x</b>", "<b>x</b>")]
        [InlineData("yesno", "Maybe", "No")]
        [InlineData("yn", null, null)] // a new row: nothing picked yet
        [InlineData("date", "2024-03-01", "2024-03-01 00:00:00")]
        [InlineData("datetime", "", null)]
        [InlineData("checkbox", "True", "true")]
        [InlineData("other", "abc", "abc")]
        public void LayoutEditorsGiveBackTheirValue(string controlType, string value, string expected)
        {
            ASPxFormLayout layout = LTDevExpressBLL.CreateLayoutForm();
            LayoutGroup group = LTDevExpressBLL.CreateLayoutGroup("Main");
            layout.Items.Add(group);
            // A null value marks a new row that has nothing picked yet.
            group.Items.Add(LTDevExpressBLL.CreateLayoutItem("F", "Field", controlType, value, value == null, true, Color.Beige));
            group.Items.Add(LTDevExpressBLL.CreateLayoutCommands());
            // From the cases, "Maybe" reads back as "No" for yesno, a date gains a midnight time,
            // an empty datetime gives null, and a checked checkbox gives lower-case "true".
            Assert.Equal(expected, LTDevExpressBLL.GetRowUpdatingParameters(layout, "F"));
            // The boolean reader is true only where the text reader gives "true".
            Assert.Equal(expected == "true", LTDevExpressBLL.GetRowUpdatingParametersBoolean(layout, "F"));
        }

        [Fact]
        public void ColumnsAreFormattedByTypeAndName()
        {
            var grid = new ASPxGridView();
            foreach (GridViewDataColumn c in new GridViewDataColumn[] { new GridViewDataMemoColumn { FieldName = "Notes" }, new GridViewDataDateColumn { FieldName = "DateFromTo" },
                new GridViewDataDateColumn { FieldName = "CustomDate" }, new GridViewDataDateColumn { FieldName = "Created" },
                new GridViewDataSpinEditColumn { FieldName = "Qty" }, new GridViewDataDateColumn { FieldName = "CompanyID" } })
                grid.Columns.Add(c);
            // GridView_Load runs before the formatting, as the page events would.
            LTBaseWebBLL.GridView_Load(grid, EventArgs.Empty, false);
            LTBaseWebBLL.GridView_FormatAutoGenerateColumns(grid, EventArgs.Empty);

            GridViewDataColumnCollection cols = grid.DataColumns;
            Assert.Equal(AutoFilterCondition.Contains, cols["Notes"].Settings.AutoFilterCondition);
            Assert.False(cols["Notes"].PropertiesEdit.EncodeHtml);
            Assert.Equal(AutoFilterCondition.GreaterOrEqual, cols["DateFromTo"].Settings.AutoFilterCondition);
            // DateFromTo and CustomDate are both date columns but get opposite filter conditions,
            // so the condition follows the field name.
            Assert.Equal(AutoFilterCondition.LessOrEqual, cols["CustomDate"].Settings.AutoFilterCondition);
            Assert.Equal(AutoFilterCondition.Default, cols["Created"].Settings.AutoFilterCondition);
            Assert.Equal("g", cols["Created"].PropertiesEdit.DisplayFormatString);
            Assert.Equal(HorizontalAlign.Right, cols["Qty"].CellStyle.HorizontalAlign);
            // CompanyID is hidden even though it is a date column, so the column's name decides
            // here.
            Assert.Equal(new[] { "Notes", "DateFromTo", "CustomDate", "Created", "Qty" }, grid.VisibleColumns.OfType<GridViewDataColumn>().Select(c => c.FieldName));

            DataTable table = Table("ID,CompanyID,Code,RowColor,AllowEdit", new object[] { 7, "C", "A", null, true });
            var built = new ASPxGridView { DataSource = table };
            LTDevExpressBLL.CreateColumnsUsingDataTable(built, table);
            // ID, CompanyID, RowColor and AllowEdit are hidden, and only Code is shown.
            Assert.Equal(new[] { "Code" }, built.VisibleColumns.OfType<GridViewDataColumn>().Select(c => c.FieldName));
            // The row can be found by its ID value, so the built grid uses ID as its key.
            Assert.Equal(7, built.GetRowValuesByKeyValue(7, "ID"));
        }

        [Fact]
        public void PagerAndFilterRowShowFromTenRowsOrAFilter()
        {
            ASPxGridView grid = Grid(Table("ID", Enumerable.Range(1, 9).Select(i => new object[] { i }).ToArray()));
            LTBaseWebBLL.GridView_DataBound(grid, EventArgs.Empty);
            // With 9 rows, neither the pager nor the filter row is shown.
            Assert.False(grid.SettingsPager.Visible);
            Assert.False(grid.Settings.ShowFilterRow);

            grid.FilterExpression = "[ID] > 1";
            grid.SettingsPager.PageSize = 50;
            grid.IsCallback = true;
            LTBaseWebBLL.GridView_AfterPerformCallback(grid, new ASPxGridViewAfterPerformCallbackEventArgs("", new string[0]));
            // A filter expression during a callback shows the pager and keeps the page size of 50
            // that was set.
            Assert.True(grid.SettingsPager.Visible);
            Assert.Equal(50, grid.SettingsPager.PageSize);

            ASPxGridView ten = Grid(Table("ID", Enumerable.Range(1, 10).Select(i => new object[] { i }).ToArray()));
            LTDevExpressBLL.ApplyGridviewFormatting(ten);
            // Ten rows are enough to show the filter row.
            Assert.True(ten.Settings.ShowFilterRow);
        }

        [Fact]
        public void ControlReadersGiveTextValueOrEmpty()
        {
            var combo = new ASPxComboBox();
            combo.Items.Add("Active", "A");
            // A combo with no value selected gives empty text.
            Assert.Equal("", LTHelper.GetObjectText(combo));
            combo.Value = "A";
            Assert.Equal("Active", LTHelper.GetObjectText(combo));
            Assert.Equal("A", LTHelper.GetObjectValue(combo));
            Assert.Equal("A", LTHelper.GetValue(combo));
            // The two null readers differ: GetObjectValue gives "Not Selected" while GetValue
            // gives empty.
            Assert.Equal("Not Selected", LTHelper.GetObjectValue(null));
            Assert.Equal("", LTHelper.GetValue(null));
            Assert.Equal("4.5", LTHelper.GetValue(new ASPxSpinEdit { Text = "4.5" }));
            // A plain TextBox gives its text, but an ASPxTextBox gives empty text from
            // GetObjectText.
            Assert.Equal("t|", LTHelper.GetObjectText(new TextBox { Text = "t" }) + "|" + LTHelper.GetObjectText(new ASPxTextBox { Text = "t" }));

            // An empty date edit yields the fixed default date shown in the assertion, not an
            // error.
            Assert.Equal(new DateTime(1900, 1, 1), LTDevExpressBLL.GetDateFromASXPDateEdit(new ASPxDateEdit()));
        }
    }
}
