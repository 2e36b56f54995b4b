/*
 * Static helpers, called from ASP.NET page event handlers, that set up DevExpress grid views,
 * editors, form layouts and page controls. The grid helpers follow conventions in the bound data:
 * hidden Allow* columns decide which command buttons show and which selected rows get processed,
 * RowColor sets the row text colour, and CanEdit<Field> locks a cell. The CellEditorInitialize
 * helpers each check the field name and IsNewRowEditing, so a page can call several of them for
 * every editor. CreateLayoutItem gives each editor the field name as its ID, and
 * GetRowUpdatingParameters finds the editor again by that ID, so both must be given the same
 * names. The filter helpers write FilterExpression onto the SqlDataSource they are given and
 * rebind the combo, so the filter stays on that data source for every control bound to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Web;
using System.Data;
using CYRINO.CORE.Utilities;
using System.Web.UI.WebControls;
using CYRINO.CORE.DAL;
using DevExpress.Web.ASPxHtmlEditor;
using System.Drawing;
using DevExpress.Data.Extensions;

namespace CYRINO.CORE.BLL
{
    /// <summary>
    /// All members are static. LogMessage, called from many catch blocks here, is not declared in
    /// this class and comes from BaseDAL.
    /// </summary>
    public class LTDevExpressBLL : BaseDAL
    {

        #region CONFIGURATIONS
        
        /// <summary>
        /// An empty editor gives the fixed date parsed from the literal instead of a null.
        /// GetRowUpdatingParameters returns null in that case instead.
        /// </summary>
        public static DateTime GetDateFromASXPDateEdit(ASPxDateEdit dateEdit)
        {
            if (dateEdit.Value == null)
            {
                return Convert.ToDateTime("1900/01/01");
            }
            else
            {
                return (DateTime)dateEdit.Value;
            }
        }

        #region AUTO FORMATTING AND VALIDATION

        /// <summary>
        /// Sets the size limit from configuration and shows the control only to users whose access
        /// entry allows adding. Any failure, such as a sender that is not an ASPxUploadControl, is
        /// logged and leaves the control as it was set up so far.
        /// </summary>
        public static void ConfigureUploadControl(object sender)
        {
            try
            {
                ASPxUploadControl uploadControl = (ASPxUploadControl)sender;
                // The configuration value is in kilobytes and is shown as is in the error text.
                int uploadSize = LTConversions.ToInt32(LTBaseWebBLL.GetDBConfigurationValue("AttachmentSize"));
                // Converts kilobytes to bytes: a setting of 500 gives 512,000 bytes. The product
                // is computed as an int before the cast to long.
                uploadControl.ValidationSettings.MaxFileSize = (long)(uploadSize*1024);
                uploadControl.ValidationSettings.MaxFileSizeErrorText = String.Format("The maximum file size to upload is {0} kB",uploadSize);

                // Looks up the access entry by the code passed, the same way other access checks
                // in the program do, and uses only its AllowAdd flag.
                uploadControl.Visible = LTBaseWebBLL.GetUserAccessEntity("FR002", true).AllowAdd;
            }
            catch (Exception ex)
            {
                LogMessage(ex);
            }
        }

        /// <summary>
        /// Same pattern as ConfigureUploadControl, but it limits images uploaded through the HTML
        /// editor's insert-image dialog and reads its own configuration key. Visibility is not
        /// changed.
        /// </summary>
        public static void ConfigureASPxHtmlEditorImageUploadLimit(object sender)
        {
            try
            {
                ASPxHtmlEditor htmlEditor = (ASPxHtmlEditor)sender;
                int uploadSize = LTConversions.ToInt32(LTBaseWebBLL.GetDBConfigurationValue("HTMLDocument.MaxSize"));

                htmlEditor.SettingsDialogs.InsertImageDialog.SettingsImageUpload.ValidationSettings.MaxFileSize = (long)(uploadSize * 1024);
                htmlEditor.SettingsDialogs.InsertImageDialog.SettingsImageUpload.ValidationSettings.MaxFileSizeErrorText = String.Format("The maximum file size to upload is {0} kB", uploadSize);
            }
            catch (Exception ex)
            {
                LogMessage(ex);
            }
        }

        /// <summary>
        /// Event-handler signature wrapper so that FormatAutoGenerateColumns can be wired straight
        /// to a grid event. The event arguments are not used.
        /// </summary>
        public static void GridView_FormatAutoGenerateColumns(object sender, EventArgs e)
        {
            FormatAutoGenerateColumns(sender);
        }

        /// <summary>
        /// Sets the caption of the data column bound to fieldName. The field name must match
        /// exactly, and if no column matches nothing happens.
        /// </summary>
        public static void gridview_Init_ColumnTitle(object gridView, string fieldName, string fieldtitle)
        {
            var gView = (ASPxGridView)gridView;
            int idx = gView.DataColumns.FindIndex(x => x.FieldName == fieldName);
            if (idx >= 0)
            {
                gView.DataColumns[idx].Caption = fieldtitle;
            }
        }

        /// <summary>
        /// Null grids are ignored. encodeHTML is passed through, and only false changes anything
        /// (see FormatGridviewColumns).
        /// </summary>
        public static void GridView_Load(ASPxGridView grid, bool encodeHTML = true)
        {
            if (grid == null)
                return;
            FormatGridviewColumns(grid, encodeHTML);
        }

        /// <summary>
        /// Only hides columns and never shows them: with show true it returns at once, so a column
        /// hidden earlier stays hidden.
        /// </summary>
        public static void GridView_Load_ColumnShowHide(object sender, string columnName, bool show = true)
        {
            var gridView = (ASPxGridView)sender;
            if (show)
                return;

            // Every data column with a matching field name is hidden, not just the first.
            foreach (GridViewDataColumn col in gridView.DataColumns)
            {
                if (col.FieldName == columnName)
                {
                    col.Visible = false;
                }
            }
        }

        /// <summary>
        /// Shows or hides each row's command buttons from that row's Allow* fields. A missing
        /// field, or one that is not a bool, reads as false and hides the button.
        /// </summary>
        public static void GridView_CommandButtonInitialize(object sender, ASPxGridViewCommandButtonEventArgs e)
        {
            try
            {
                ASPxGridView grid = sender as ASPxGridView;
                // A negative visible index means the button is not on a data row, for example the
                // New button in the header. Such buttons keep their default visibility.
                if (grid == null || e.VisibleIndex < 0)
                    return;

                // The first three types are compared by enum name, the select checkbox by enum
                // value. Button types not listed keep their visibility.
                if (e.ButtonType.ToString() == "Delete")
                {
                    e.Visible = GetGridFieldValue(grid, e.VisibleIndex, "AllowDelete");
                }
                else if (e.ButtonType.ToString() == "Edit")
                {
                    e.Visible = GetGridFieldValue(grid, e.VisibleIndex, "AllowEdit");
                }
                else if (e.ButtonType.ToString() == "New")
                {
                    e.Visible = GetGridFieldValue(grid, e.VisibleIndex, "AllowAdd");
                }
                else if (e.ButtonType == ColumnCommandButtonType.SelectCheckbox)
                {
                    e.Visible = GetGridFieldValue(grid, e.VisibleIndex, "AllowSelect");
                }
            }
            catch (Exception ex)
            {
                LogMessage(ex);
            }
        }

        /// <summary>
        /// Sets the text colour of data rows from the row's RowColor field, parsed as an HTML
        /// colour such as "#FF0000" or "Red".
        /// </summary>
        public static void GridView_HtmlRowPrepared(object sender, ASPxGridViewTableRowEventArgs e)
        {
            try
            {
                if (e.RowType != GridViewRowType.Data)
                    return;

                // The inner catch drops parse failures on purpose, so a bad colour value leaves
                // the row in its default colour instead of being logged for every row.
                try
                {
                    var rowColor = e.GetValue("RowColor"); // row color
                    if (rowColor != null)
                    {
                        e.Row.ForeColor = ColorTranslator.FromHtml(rowColor.ToString());
                    }
                }
                catch (Exception)
                {
                }
            }
            catch (Exception ex)
            {
                LogMessage(ex);
            }
        }

        /// <summary>
        /// Default editor hook: the Code column can be typed into when adding a row but is
        /// read-only when an existing row is edited.
        /// </summary>
        public static void GridView_CellEditorInitialize(object sender, ASPxGridViewEditorEventArgs e)
        {
            if (!(sender is ASPxGridView) || e.VisibleIndex < 0)
                return;

            GridView_CellEditorInitialize_ColumnReadOnlyOnEdit(sender, e, "Code");
        }

        /// <summary>
        /// Adds the configured e-mail regex to editors whose field is one of the known e-mail
        /// names. The match is on the lower-cased field name, so emailFieldName must be passed in
        /// lower case.
        /// </summary>
        public static void GridView_CellEditorInitialize_EmailValidation(ASPxGridViewEditorEventArgs e,string emailFieldName="")
        {
            string fieldName = e.Column.FieldName.ToLower();
            if (fieldName == "email" || 
                fieldName == "additionalemail" ||
                fieldName == "emailaddress" ||
                fieldName == "contactemail" || 
                fieldName == "emailto" || fieldName == "emailcc" || fieldName == "emailbcc"
                || fieldName == emailFieldName)
            {
                // The exact runtime type name is compared, so a subclass of these column types
                // gets no validation. Only text and memo columns are handled.
                if (e.Column.GetType().Name.Equals("GridViewDataTextColumn"))
                {
                    GridViewDataTextColumn dataColumn = (GridViewDataTextColumn)e.Column;
                    dataColumn.PropertiesTextEdit.ValidationSettings.RegularExpression.ValidationExpression = ConfigurationBLL.GetConfigurationValue("EmailValidationRegEx", true);
                    dataColumn.PropertiesTextEdit.ValidationSettings.RegularExpression.ErrorText = "Invalid";
                    dataColumn.PropertiesTextEdit.ValidationSettings.Display = Display.Dynamic;
                }
                else if (e.Column.GetType().Name.Equals("GridViewDataMemoColumn"))
                {
                    GridViewDataMemoColumn dataColumn = (GridViewDataMemoColumn)e.Column;
                    dataColumn.PropertiesMemoEdit.ValidationSettings.RegularExpression.ValidationExpression = ConfigurationBLL.GetConfigurationValue("EmailValidationRegEx", true);
                    dataColumn.PropertiesMemoEdit.ValidationSettings.RegularExpression.ErrorText = "Invalid";
                    dataColumn.PropertiesMemoEdit.ValidationSettings.Display = Display.Dynamic;
                }
            }
            
        }

        /// <summary>
        /// Puts Value into the editor of columnName, but only while a new row is being added.
        /// Existing rows are left alone.
        /// </summary>
        public static void Gridview_CellEditorInitialize_ColumnSetValueOnNew(object sender, ASPxGridViewEditorEventArgs e,
            string columnName, object Value)
        {
            var grid = (ASPxGridView)sender;

            if (grid == null)
                return;

            // Editing an existing row keeps the stored value.
            if (!grid.IsNewRowEditing)
                return;

            if (e.Column.FieldName == columnName)
            {
                e.Editor.Value = Value;
            }
        }

        /// <summary>
        /// Makes fieldName read-only on existing rows whose "CanEdit" + fieldName value is false.
        /// For example, "Price" is looked up as "CanEditPrice".
        /// </summary>
        public static void Gridview_CellEditorInitialize_ColumnReadOnlyUsingCanEdit(object gridView, ASPxGridViewEditorEventArgs e,
            string fieldName)
        {
            
            if (e.Column.FieldName == fieldName)
            {
                var grid = (ASPxGridView)gridView;

                // New rows are always left editable by this helper.
                if (grid.IsNewRowEditing)
                    return;

                try
                {
                    // Errors here, such as a missing CanEdit column or a value that is not a bool,
                    // are caught below and leave the editor as it was.
                    var gridValue = grid.GetRowValuesByKeyValue(e.KeyValue, "CanEdit" + fieldName);
                    if (gridValue != null)
                    {
                        // A null value counts as "may edit".
                        if (!(bool)gridValue)
                        {
                            GridView_CellEditorInitialize_ColumnReadOnlyOnEdit(gridView, e, fieldName);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            
        }

        /// <summary>
        /// Applies the defaults only in the mode chosen by isNewRow: true for adding, false for
        /// editing. The second overload takes its arguments in a different order, so value and
        /// readOnly are swapped here on purpose.
        /// </summary>
        public static void GridView_CellEditorInitialize_ColummProperties(object gridView, ASPxGridViewEditorEventArgs e, string fieldName, string value, bool readOnly, bool isNewRow = true )
        {
            if (((ASPxGridView)gridView).IsNewRowEditing == isNewRow)
            {
                GridView_CellEditorInitialize_ColummProperties(e, fieldName, readOnly, value);
            }
        }

        /// <summary>
        /// Sets a default value and read-only state for one editor. A check column's Checked is
        /// always replaced, while other editors get defaultValue only when they are empty.
        /// </summary>
        public static void GridView_CellEditorInitialize_ColummProperties(ASPxGridViewEditorEventArgs e,
            string fieldName, bool columnIsReadOnly = true, string defaultValue = "")
        {
            if (e.Column.FieldName == fieldName)
            {
                if (e.Column.GetType().Name.Equals("GridViewDataCheckColumn"))
                {
                    var chkBox = (ASPxCheckBox)e.Editor;
                    // Case-insensitive: "Yes", "TRUE" and similar tick the box. Any other text,
                    // including the default "", clears it.
                    if (defaultValue.ToLower() == "yes" || defaultValue.ToLower() == "true")
                    {
                        chkBox.Checked = true;
                    }
                    else
                    {
                        chkBox.Checked = false;
                    }
                    // Check boxes are locked by disabling them on the client, not through
                    // ReadOnly.
                    e.Editor.ClientEnabled = !columnIsReadOnly;
                }
                else
                {
                    // An empty default never overwrites anything, and a non-empty one fills only
                    // an editor whose current value is null or "".
                    if (defaultValue != "")
                    {
                        if ((e.Editor.Value == null) || (e.Editor.Value.ToString() == ""))
                        {
                            e.Editor.Value = defaultValue;
                        }
                    } 
                    e.Editor.ReadOnly = columnIsReadOnly;
                }

                // Beige is the read-only marker used by all the helpers here. It is set but never
                // cleared, so an editable call does not undo an earlier read-only one.
                if (columnIsReadOnly)
                {
                    e.Editor.BackColor = Color.Beige;
                }
            }
        }

        /// <summary>
        /// Locks or unlocks one editor in both add and edit modes. Unlike the read-only helpers, it
        /// does unlock check boxes again when allowEdit is true.
        /// </summary>
        public static void GridView_CellEditorInitialize_EditorColumn(object gridView, ASPxGridViewEditorEventArgs e,
            string fieldName, bool allowEdit = true)
        {
            if (e.Column.FieldName == fieldName)
            {
                if (e.Column.GetType().Name.Equals("GridViewDataCheckColumn"))
                {
                    e.Editor.ClientEnabled = allowEdit;
                }
                else
                {
                    e.Editor.ReadOnly = !allowEdit;
                    if (!allowEdit)
                    {
                        e.Editor.BackColor = Color.Beige;
                    }
                }
            }
        }

        /// <summary>
        /// Read-only while editing an existing row, editable while adding: onAdd false flips the
        /// test in ColumnReadOnlyOnAdd.
        /// </summary>
        public static void GridView_CellEditorInitialize_ColumnReadOnlyOnEdit(object gridView, ASPxGridViewEditorEventArgs e,
            string fieldName)
        {
            GridView_CellEditorInitialize_ColumnReadOnlyOnAdd(gridView, e, fieldName, false);
        }

        /// <summary>
        /// When the grid's mode matches onAdd, the editor becomes read-only. Otherwise ReadOnly is
        /// set back to false. The background colour and client-enabled state are not reset in that
        /// case.
        /// </summary>
        public static void GridView_CellEditorInitialize_ColumnReadOnlyOnAdd(object gridView, ASPxGridViewEditorEventArgs e,
            string fieldName, bool onAdd = true)
        {
            if (e.Column.FieldName == fieldName)
            {
                // Example: onAdd true on a new row gives true == true, so the editor is read-only.
                // The same call on an existing row goes to the else branch and stays editable.
                if (((ASPxGridView)gridView).IsNewRowEditing == onAdd)
                {
                    if (e.Column.GetType().Name.Equals("GridViewDataCheckColumn"))
                    {
                        e.Editor.ClientEnabled = false;
                    }
                    else
                    {
                        e.Editor.BackColor = Color.Beige;
                    }
                    e.Editor.ReadOnly = true;
                    
                }
                else
                {
                    e.Editor.ReadOnly = false;
                }
            }
        }

        /// <summary>
        /// Read-only in every mode. Check boxes are also disabled on the client, and other editors
        /// are painted beige.
        /// </summary>
        public static void GridView_CellEditorInitialize_ColumnReadOnly(object gridView, ASPxGridViewEditorEventArgs e,
            string fieldName)
        {
            if (e.Column.FieldName == fieldName)
            {
                if (e.Column.GetType().Name.Equals("GridViewDataCheckColumn"))
                {
                    e.Editor.ClientEnabled = false;
                }
                else
                {
                    e.Editor.BackColor = Color.Beige;
                }
                e.Editor.ReadOnly = true;

            }
            
        }
        
        /// <summary>
        /// Shows or hides a named edit-form layout item or group while a new row is added. The name
        /// must exist in the grid's layout, since the lookup result is used without a check.
        /// </summary>
        public static void GridView_EditFormLayoutProperies_OnAdd(object sender,string itemOrGroupByName, bool visible = true)
        {
            var grid = (ASPxGridView)sender;

            // Add
            if (grid.IsNewRowEditing)
            {
                grid.EditFormLayoutProperties.FindItemOrGroupByName(itemOrGroupByName).ClientVisible = visible;
            }
        }

        /// <summary>
        /// Shows or hides the layout item for a column in the chosen mode. The column must exist,
        /// which is checked first, so a field missing from the grid is skipped.
        /// </summary>
        public static void gridview_EditFormLayoutCreated_ColumnVisible(object gridView, 
            ASPxGridViewEditFormLayoutEventArgs e, string fieldName, bool visible, bool isNewRow = true)
        {
            var grid = (ASPxGridView)gridView;
            // Add or Edit
            if (grid.IsNewRowEditing == isNewRow)
            {
                if (grid.DataColumns[fieldName] != null)
                {
                    e.FindLayoutItemByColumn(fieldName).ClientVisible = visible;
                }
                
            }
        }

        #endregion

        /// <summary>
        /// Rebuilds the grid's columns from the DataTable's schema and then binds it. Only the
        /// column names of dt are used, so the grid's data source must already be set somewhere
        /// else.
        /// </summary>
        public static void CreateColumnsUsingDataTable(object sender, DataTable dt)
        {
            var grid = sender as ASPxGridView;

            // Clearing first lets the method be called on every rebuild without doubling the
            // columns.
            grid.Columns.Clear();
            // A hidden ID column is always added first, because KeyFieldName below is set to "ID".
            GridViewDataTextColumn colId = new GridViewDataTextColumn();
            colId.Visible = false;
            colId.FieldName = "ID";
            grid.Columns.Add(colId);

            foreach (DataColumn col in dt.Columns)
            {
                GridViewDataColumn datCol = new GridViewDataColumn();
                datCol.FieldName = col.ColumnName;
                grid.Columns.Add(datCol);
            }

            // Hides the helper columns that come from the table (Allow*, RowColor and others) and
            // formats date columns.
            FormatAutoGenerateColumns(sender);

            // The key field has to be set before DataBind so that row lookups by key work.
            grid.KeyFieldName = "ID";
            grid.DataBind();

        }

        /// <summary>
        /// Applies the common filter, alignment and width settings by the exact runtime type name
        /// of each column, then narrows the command columns.
        /// </summary>
        private static void FormatGridviewColumns(ASPxGridView grid, bool encodeHTML = true)
        {
            foreach (GridViewDataColumn col in grid.DataColumns)
            {
                var columnType = col.GetType().Name;

                if (columnType == "GridViewDataTextColumn" || columnType == "GridViewDataMemoColumn" || columnType == "GridViewDataComboBoxColumn")
                {
                    col.Settings.AutoFilterCondition = AutoFilterCondition.Contains;
                    // Only false is ever written, so passing true leaves the column's own
                    // EncodeHtml setting as it is.
                    if (!encodeHTML)
                    {
                        col.PropertiesEdit.EncodeHtml = encodeHTML;
                    }
 
                    FormatGridviewColumns_EmailValidation(col);
                }
                else if (columnType == "GridViewDataDateColumn")
                {
                    // Substring test on the lower-cased name, so "DateFrom" and "StartDate" filter
                    // as "on or after", and "DateTo" and "EndDate" as "on or before". The
                    // "from"/"start" test runs first, so a name containing both kinds of word gets
                    // ≥.
                    if (col.FieldName.ToLower().Contains("from") || col.FieldName.ToLower().Contains("start"))
                    {
                        col.Settings.AutoFilterCondition = AutoFilterCondition.GreaterOrEqual;
                    }
                    else if (col.FieldName.ToLower().Contains("to") || col.FieldName.ToLower().Contains("end"))
                    {
                        col.Settings.AutoFilterCondition = AutoFilterCondition.LessOrEqual;
                    }
                }
                else if (columnType == "GridViewDataSpinEditColumn")
                {
                    col.HeaderStyle.HorizontalAlign = HorizontalAlign.Right;
                    col.CellStyle.HorizontalAlign = HorizontalAlign.Right;
                    col.Width = Unit.Pixel(40);
                }
                else if (columnType == "GridViewDataCheckColumn")
                {
                    col.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
                    col.Width = Unit.Pixel(10);
                }
                else if (columnType == "GridViewDataHyperLinkColumn")
                {
                    col.Settings.AllowAutoFilter = DevExpress.Utils.DefaultBoolean.False;
                    col.Width = Unit.Pixel(10);
                }

                // Runs for every data column, whatever its type.
                col.CellStyle.VerticalAlign = VerticalAlign.Top;
            }

            // Only visible columns are looked at, and only command columns are narrowed.
            foreach (GridViewColumn col in grid.VisibleColumns)
            {
                if (col.GetType().Name == "GridViewCommandColumn")
                {
                    col.Width = Unit.Pixel(10);
                }
            }
        }

        /// <summary>
        /// Column-level version of the e-mail check, called by FormatGridviewColumns for text, memo
        /// and combo columns. Its name list also includes "emailfrom", and emailFieldName must be
        /// lower case, as with the cell-editor version.
        /// </summary>
        public static void FormatGridviewColumns_EmailValidation(GridViewDataColumn gvColumn, string emailFieldName="")
        {
            string fieldName = gvColumn.FieldName.ToLower();
            if (fieldName == "email" || 
                fieldName == "additionalemail" ||
                fieldName == "emailaddress" ||
                fieldName == "contactemail" || 
                fieldName == "emailfrom" || fieldName == "emailto" || fieldName == "emailcc" || fieldName == "emailbcc"
                || fieldName == emailFieldName)
            {
                if (gvColumn.GetType().Name.Equals("GridViewDataTextColumn"))
                {
                    GridViewDataTextColumn dataColumn = (GridViewDataTextColumn)gvColumn;
                    dataColumn.PropertiesTextEdit.ValidationSettings.RegularExpression.ValidationExpression = ConfigurationBLL.GetConfigurationValue("EmailValidationRegEx", true);
                    dataColumn.PropertiesTextEdit.ValidationSettings.RegularExpression.ErrorText = "Invalid";
                    dataColumn.PropertiesTextEdit.ValidationSettings.Display = DevExpress.Web.Display.Dynamic;
                }
                else if (gvColumn.GetType().Name.Equals("GridViewDataMemoColumn"))
                {
                    GridViewDataMemoColumn dataColumn = (GridViewDataMemoColumn)gvColumn;
                    dataColumn.PropertiesMemoEdit.ValidationSettings.RegularExpression.ValidationExpression = ConfigurationBLL.GetConfigurationValue("EmailValidationRegEx", true);
                    dataColumn.PropertiesMemoEdit.ValidationSettings.RegularExpression.ErrorText = "Invalid";
                    dataColumn.PropertiesMemoEdit.ValidationSettings.Display = DevExpress.Web.Display.Dynamic;
                }
            }
            
        }

        /// <summary>
        /// Hides the helper columns that the grid conventions depend on, so they stay in the data
        /// but not on screen. Date columns are shown with the "g" (general short date and time)
        /// format.
        /// </summary>
        public static void FormatAutoGenerateColumns(object sender)
        {
            foreach (GridViewDataColumn col in ((ASPxGridView)sender).DataColumns)
            {
                // The names are compared case-sensitively, so "id" or "rowcolor" would stay
                // visible.
                if (col.FieldName == "ID" ||
                    col.FieldName == "CompanyID" || 
                    col.FieldName == "DisplayOrder" || 
                    col.FieldName == "RowColor" || 
                    col.FieldName == "AllowSelect" || 
                    col.FieldName == "AllowAdd" ||
                    col.FieldName == "AllowEdit" ||
                    col.FieldName == "AllowDelete"
                    )
                {
                    col.Visible = false;
                }

                if ((col.GetType().Name == "GridViewDataDateColumn"))
                {
                    col.PropertiesEdit.DisplayFormatString = "g";
                }
            }
        }

        #region SELECT RECORDS

        /// <summary>
        /// Runs procedureName once for each selected row whose AllowSelect is true, passing that
        /// row's ID and the caller's IDs, then unselects the row and finally rebinds the grid.
        /// </summary>
        public static void ProcessSelectedRows(object sender, string userID, string companyID,string procedureName)
        {
            try
            {
                var grid = (ASPxGridView)sender;
                if (grid.VisibleRowCount > 0)
                {
                    for (int i = 0; i < grid.VisibleRowCount; i++)
                    {
                        // GetGridFieldValue resolves to the bool overload here because grid is
                        // typed ASPxGridView, so a missing AllowSelect column means no row is
                        // processed.
                        if (grid.Selection.IsRowSelected(i) && GetGridFieldValue(grid, i, "AllowSelect"))
                        {
                            try
                            {         
                                // ID is read as a string. A null ID makes ToString throw, which is
                                // caught for that row only.
                                UtilityDAL.ExecuteProcedure(
                                    grid.GetRowValues(i, "ID").ToString(),
                                    userID, companyID, procedureName);

                                // Unselected only after the procedure succeeds, so rows that
                                // failed stay selected for another try.
                                grid.Selection.UnselectRow(i);
                            }
                            catch (Exception exRow)
                            {
                                // One failing row is logged and the loop goes on with the next
                                // row.
                                LogMessage(exRow);
                            }
                        }
                    }
                    // Rebinds once after the loop so the grid shows the changes made by the
                    // procedures.
                    grid.DataBind();
                }
            }
            catch (Exception ex)
            {
                LogMessage(ex);
            }
        }

        /// <summary>
        /// Same flow as the overload above, without a company ID.
        /// </summary>
        public static void ProcessSelectedRows(object sender, string userID, string procedureName)
        {
            try
            {
                var grid = (ASPxGridView)sender;
                if (grid.VisibleRowCount > 0)
                {
                    for (int i = 0; i < grid.VisibleRowCount; i++)
                    {
                        if (grid.Selection.IsRowSelected(i) && GetGridFieldValue(grid, i, "AllowSelect"))
                        {
                            try
                            {
                                UtilityDAL.ExecuteProcedure(
                                    grid.GetRowValues(i, "ID").ToString(),
                                    userID, procedureName);

                                grid.Selection.UnselectRow(i);
                            }
                            catch (Exception exRow)
                            {
                                LogMessage(exRow);
                            }
                        }
                    }
                    grid.DataBind();
                }
            }
            catch (Exception ex)
            {
                LogMessage(ex);
            }
        }

        
        /// <summary>
        /// Same flow, but each row goes through ExecuteProcedure_ReturnID with an extra command
        /// string. The returned ID is not used.
        /// </summary>
        public static void ProcessSelectedRowsWithCommand(object sender, string userID, string procedureName, string command)
        {
            try
            {
                var grid = (ASPxGridView)sender;
                if (grid.VisibleRowCount > 0)
                {
                    for (int i = 0; i < grid.VisibleRowCount; i++)
                    {
                        if (grid.Selection.IsRowSelected(i) && GetGridFieldValue(grid, i, "AllowSelect"))
                        {
                            try
                            {
                                UtilityDAL.ExecuteProcedure_ReturnID(
                                    grid.GetRowValues(i, "ID").ToString(),
                                    userID, procedureName,command);

                                grid.Selection.UnselectRow(i);
                            }
                            catch (Exception exRow)
                            {
                                LogMessage(exRow);
                            }
                        }
                    }
                    grid.DataBind();
                }
            }
            catch (Exception ex)
            {
                LogMessage(ex);
            }
        }

        /// <summary>
        /// Same flow, passing sBatchNo to every row's call, so all selected rows are stamped with
        /// the same batch number.
        /// </summary>
        public static void ProcessSelectedRowsByBatch(object sender, string userID, string procedureName, string sBatchNo)
        {
            try
            {
                var grid = (ASPxGridView)sender;
                if (grid.VisibleRowCount > 0)
                {
                    for (int i = 0; i < grid.VisibleRowCount; i++)
                    {
                        if (grid.Selection.IsRowSelected(i) && GetGridFieldValue(grid, i, "AllowSelect"))
                        {
                            try
                            {
                                UtilityDAL.ExecuteProcedureByBatchNumber_ReturnID(
                                    grid.GetRowValues(i, "ID").ToString(),
                                    userID, procedureName, sBatchNo);

                                grid.Selection.UnselectRow(i);
                            }
                            catch (Exception exRow)
                            {
                                LogMessage(exRow);
                            }
                        }
                    }
                    grid.DataBind();
                }
            }
            catch (Exception ex)
            {
                LogMessage(ex);
            }
        }

        /// <summary>
        /// Applies the standard grid look on each call. The pager and filter row are hidden for
        /// short, unfiltered lists.
        /// </summary>
        public static void ApplyGridviewFormatting(object sender)
        {
            var grid = sender as ASPxGridView;
            if (grid != null)
            {

                // Example: 5 rows and no filter give false. 5 rows with an active filter give
                // true, so the user can still change the filter. 25 rows give true.
                bool showPagerAndFilter = (grid.VisibleRowCount < 10 && grid.FilterExpression.Length == 0) ? false: true;

                grid.SettingsPager.Visible = showPagerAndFilter;
                grid.SettingsSearchPanel.Visible = true;
                grid.Settings.ShowHeaderFilterButton = true;
                grid.Settings.ShowFilterBar = GridViewStatusBarMode.Auto;
                grid.Settings.ShowFilterRow = showPagerAndFilter;
                grid.Settings.ShowFilterRowMenu = showPagerAndFilter;
                grid.Settings.ShowFilterRowMenuLikeItem = true;
                grid.Settings.ShowFooter = true;
                grid.Settings.ShowGroupedColumns = true;
                grid.SettingsPopup.EditForm.HorizontalAlign = PopupHorizontalAlign.Center;
                grid.SettingsPopup.EditForm.VerticalAlign = PopupVerticalAlign.Middle;
                grid.SettingsPopup.EditForm.AllowResize = true;
                grid.Settings.ShowGroupPanel = true;
                grid.SettingsPager.PageSizeItemSettings.Visible = true;
                grid.SettingsPager.PageSizeItemSettings.ShowAllItem = true;
                grid.SettingsBehavior.ConfirmDelete = true;

                // The page size is set only on full page requests, so a page size picked in the
                // pager during callbacks is not overwritten.
                if (!grid.IsCallback)
                {
                    int defaultPageSize = LTConversions.ToInt32(LTBaseWebBLL.GetAppConfig("DefaultGridviewPageSize"));

                    // A value of zero or less leaves the grid's page size unchanged.
                    if (defaultPageSize > 0)
                    {
                        grid.SettingsPager.PageSize = defaultPageSize;
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the column helpers, this one sets nothing when the configured regex is empty.
        /// </summary>
        public static void ApplyEmailValidation(ASPxTextBox txtBox)
        {
            string emailRegex = ConfigurationBLL.GetConfigurationValue("EmailValidationRegEx", true);

            if (emailRegex != "")
            {
                txtBox.ValidationSettings.RegularExpression.ValidationExpression = emailRegex;
                txtBox.ValidationSettings.RegularExpression.ErrorText = "Invalid";
                txtBox.ValidationSettings.Display = DevExpress.Web.Display.Dynamic;

            }
        }

        /// <summary>
        /// String overload: the value as text, or "" when null. Calls with an ASPxGridView variable
        /// and an int pick the bool overload below.
        /// </summary>
        public static string GetGridFieldValue(object sender, int rowIndex, string fieldName)
        {
            var grid = (ASPxGridView)sender;

            string retVal = "";
            object objRowValues = grid.GetRowValues(rowIndex, fieldName);
            if (objRowValues != null)
            {
                retVal = objRowValues.ToString();
            }
            return retVal;
        }
        /// <summary>
        /// Bool overload: any failure, such as a missing field or a value that is not a bool, is
        /// caught and gives false. The Allow* visibility and selection checks rely on this.
        /// </summary>
        public static bool GetGridFieldValue(ASPxGridView grid, int visibleIndex, string fieldName)
        {
            bool retVal = false;
            try
            {

                var objRowValues = grid.GetRowValues(visibleIndex, fieldName);
                if (objRowValues != null)
                {
                    retVal = (bool)objRowValues;
                }
            }
            catch (Exception)
            {
            }
            return retVal;
        }

        /// <summary>
        /// Gives the key of the master row for a grid shown as a detail grid, or "" when there is
        /// none.
        /// </summary>
        public static string GetMasterRowKeyValue(object sender)
        {
            string retVal = "";
            var grid = (sender as ASPxGridView);
            object objRowValues = grid.GetMasterRowKeyValue();
            if (objRowValues != null)
            {
                retVal = objRowValues.ToString();
            }
            return retVal;
        }

        /// <summary>
        /// Reads one field of the master row as text, with "" for null.
        /// </summary>
        public static string GetGridMasterFieldValue(object sender, string fieldName)
        {
            var grid = (ASPxGridView)sender;

            string retVal = "";
            object objRowValues = grid.GetMasterRowFieldValues(fieldName);
            if (objRowValues != null)
            {
                retVal = objRowValues.ToString();
            }
            return retVal;
        }

        #endregion

        /// <summary>
        /// Limits the combo in fieldName to active items, but only while a new row is added, so
        /// existing rows can still show an item that is now inactive.
        /// </summary>
        public static void DataSourceFilter_FilterActiveOnAdd(ASPxGridViewEditorEventArgs e, SqlDataSource dataSource, string fieldName)
        {
            if (e.Column.Grid.IsNewRowEditing)
            {
                if (e.Column.FieldName == fieldName)
                {
                    string filterExpression = "ISNULL(Active,0) = 1";
                    DataSourceFilter(e, dataSource, fieldName, filterExpression);
                }
            }
        }

        /// <summary>
        /// A null Void counts as void (ISNULL gives 1) and is excluded, while null Active elsewhere
        /// counts as inactive.
        /// </summary>
        public static void DataSourceFilter_FilterVoid(ASPxGridViewEditorEventArgs e, SqlDataSource dataSource, string fieldName)
        {
            if (e.Column.FieldName == fieldName)
            {
                string filterExpression = "ISNULL(Void,1) = 0";
                DataSourceFilter(e, dataSource, fieldName, filterExpression);
            }
        }

        /// <summary>
        /// Like DataSourceFilter_FilterActiveOnAdd, but in both add and edit modes.
        /// </summary>
        public static void DataSourceFilter_FilterActive(ASPxGridViewEditorEventArgs e, SqlDataSource dataSource, string fieldName)
        {
            if (e.Column.FieldName == fieldName)
            {
                string filterExpression = "ISNULL(Active,0) = 1";
                DataSourceFilter(e, dataSource, fieldName, filterExpression);
            }
        }
        /// <summary>
        /// The editor must be an ASPxComboBox bound to dataDource. The filter is written onto the
        /// data source before the rebind, so every other control bound to it sees the same filter.
        /// </summary>
        public static void DataSourceFilter(ASPxGridViewEditorEventArgs e, SqlDataSource dataDource, string fieldName, string filterExpression)
        {

            if (e.Column.FieldName == fieldName)
            {
                ASPxComboBox comboBox = (ASPxComboBox)e.Editor;
                dataDource.FilterExpression = filterExpression;
                comboBox.DataBind();
            }

        }

        /// <summary>
        /// Takes any filter expression, applied only while a new row is added.
        /// </summary>
        public static void DataSourceFilter_OnAdd(ASPxGridViewEditorEventArgs e, SqlDataSource dataSource, string fieldName, string filterExpression)
        {
            if (e.Column.Grid.IsNewRowEditing)
            {
                if (e.Column.FieldName == fieldName)
                {
                    DataSourceFilter(e, dataSource, fieldName, filterExpression);
                }

            }
        }

        /// <summary>
        /// Overloads for a combo outside a grid. The default expression keeps only rows whose
        /// Active is 1.
        /// </summary>
        public static void FilterComboBox(ASPxComboBox comboBox, SqlDataSource dataDource, string filterExpression = "ISNULL(Active,0) = 1")
        {

            dataDource.FilterExpression = filterExpression;
            comboBox.DataBind();

        }
        public static void FilterComboBox(object comboBox, SqlDataSource dataDource, string filterExpression = "ISNULL(Active,0) = 1")
        {
            ASPxComboBox combo = (ASPxComboBox)comboBox;
            dataDource.FilterExpression = filterExpression;
            combo.DataBind();

        }

        /// <summary>
        /// Rebinds the combo with RowsToReturn set to the value below, replacing any existing
        /// parameter so it is not added twice.
        /// </summary>
        public static void DataSourceSelectRowsToReturn(SqlDataSource dataSource, ASPxGridViewEditorEventArgs e,string fieldName)
        {
            if (e.Column.FieldName == fieldName)
            {
                ASPxComboBox comboBox = (ASPxComboBox)e.Editor;
                dataSource.SelectParameters.Remove(dataSource.SelectParameters["RowsToReturn"]);
                dataSource.SelectParameters.Add("RowsToReturn", System.TypeCode.Int32, "9999999");
                comboBox.DataBind();
            }
        }

        #region LAYOUT

        /// <summary>
        /// The ID is fixed, so code that looks the layout up by ID finds it as "formLayout".
        /// </summary>
        public static ASPxFormLayout CreateLayoutForm()
        {
            ASPxFormLayout layout = new ASPxFormLayout();
            layout.ID = "formLayout";
            layout.Width = Unit.Percentage(100);
            return layout;
        }

        /// <summary>
        /// Every group gets the same Name, so its caption is what tells groups apart.
        /// </summary>
        public static LayoutGroup CreateLayoutGroup(string caption)
        {
            LayoutGroup gr = new LayoutGroup();
            gr.Name = "layoutGroup";
            gr.Caption = caption;
            gr.GroupBoxStyle.Caption.ForeColor = Color.Blue;
            return gr;
        }

        /// <summary>
        /// Builds a caption-less item that holds the grid's own Update and Cancel buttons, placed
        /// by template replacement, for a custom edit form.
        /// </summary>
        public static LayoutItem CreateLayoutCommands()
        {
            LayoutItem lyCommands = new LayoutItem();
            lyCommands.CaptionSettings.Location = LayoutItemCaptionLocation.Left;
            lyCommands.CaptionStyle.ForeColor = Color.DarkRed;
            lyCommands.ShowCaption = DevExpress.Utils.DefaultBoolean.False;

            ASPxGridViewTemplateReplacement replacementUpdateButton = new ASPxGridViewTemplateReplacement();
            replacementUpdateButton.ReplacementType = GridViewTemplateReplacementType.EditFormUpdateButton;
            replacementUpdateButton.ID = "Update";

            ASPxGridViewTemplateReplacement replacementCancelButton = new ASPxGridViewTemplateReplacement();
            replacementCancelButton.ReplacementType = GridViewTemplateReplacementType.EditFormCancelButton;
            replacementCancelButton.ID = "Cancel";

            lyCommands.Controls.Add(replacementUpdateButton);
            lyCommands.Controls.Add(replacementCancelButton);
            return lyCommands;
        }

        /// <summary>
        /// Builds one captioned layout item with an editor picked by controlType, which is compared
        /// in lower case. The editor's ID is fieldName, so GetRowUpdatingParameters can find it.
        /// fieldValue is read only when isNewRow is false, and unknown types fall back to a plain
        /// text box.
        /// </summary>
        public static LayoutItem CreateLayoutItem(string fieldName, string fieldCaption, string controlType, object fieldValue, bool isNewRow, bool readOnly, Color backColor)
        {
            LayoutItem lyItem = new LayoutItem();
            lyItem.CaptionStyle.ForeColor = Color.DarkRed;
            lyItem.Name = fieldName;
            lyItem.Caption = fieldCaption;

            // Editors receive backColor as given. The read-only helpers' beige is not applied
            // here.
            if (controlType.ToLower() == "numeric")
            {
                ASPxSpinEdit ctrlSpinEdit = new ASPxSpinEdit()
                {
                    Width = Unit.Percentage(100),
                    ID = fieldName,
                    ReadOnly = readOnly,
                    BackColor = backColor
                };

                if (!isNewRow)
                {
                    ctrlSpinEdit.Text = fieldValue.ToString();
                }
                lyItem.FieldName = fieldName;
                lyItem.CaptionSettings.Location = LayoutItemCaptionLocation.Left;
                lyItem.Controls.Add(ctrlSpinEdit);
            }
            else if (controlType.ToLower() == "html")
            {
                // The HTML editor is not given readOnly, so it stays editable either way.
                ASPxHtmlEditor htmlEditor = new ASPxHtmlEditor()
                {
                    Width = Unit.Percentage(100),
                    Height = Unit.Pixel(400),
                    ID = fieldName,
                    BackColor = backColor,
                };

                htmlEditor.SettingsResize.AllowResize = true;

                if (!isNewRow)
                {
                    htmlEditor.Html = fieldValue.ToString();
                }

                // Images uploaded through the editor are saved under this application-relative
                // folder.
                htmlEditor.SettingsDialogs.InsertImageDialog.SettingsImageUpload.FileSystemSettings.UploadFolder = "~/Content/Images/";

                lyItem.FieldName = fieldName;
                lyItem.CaptionSettings.Location = LayoutItemCaptionLocation.Top;
                lyItem.Controls.Add(htmlEditor);
            }
            else if (controlType.ToLower() == "memo")
            {
                ASPxMemo ctrlTxt = new ASPxMemo()
                {
                    Width = Unit.Percentage(100),
                    Height = Unit.Pixel(100),
                    ID = fieldName,
                    ReadOnly = readOnly,
                    BackColor = backColor
                };

                if (!isNewRow)
                {
                    ctrlTxt.Text = fieldValue.ToString();
                }

                lyItem.FieldName = fieldName;
                lyItem.CaptionSettings.Location = LayoutItemCaptionLocation.Left;
                lyItem.Controls.Add(ctrlTxt);
            }
            else if (controlType.ToLower() == "yesno")
            {

                ASPxRadioButtonList ctrlRadioButton = new ASPxRadioButtonList();
                ctrlRadioButton.Items.Add("Yes", "Yes");
                ctrlRadioButton.Items.Add("No", "No");
                ctrlRadioButton.RepeatDirection = System.Web.UI.WebControls.RepeatDirection.Horizontal;
                ctrlRadioButton.ID = fieldName;
                ctrlRadioButton.Width = Unit.Pixel(200);
                ctrlRadioButton.ReadOnly = readOnly;
                ctrlRadioButton.BackColor = backColor;
                if (!isNewRow)
                {
                    // Case-sensitive: only exactly "Yes" selects the first item, and anything
                    // else, "yes" or empty included, selects "No".
                    if (fieldValue.ToString() == "Yes")
                    {
                        ctrlRadioButton.SelectedIndex = 0;
                    }
                    else
                    {
                        ctrlRadioButton.SelectedIndex = 1;
                    }
                }
                lyItem.FieldName = fieldName;
                lyItem.CaptionSettings.Location = LayoutItemCaptionLocation.Left;
                lyItem.Controls.Add(ctrlRadioButton);
            }
            else if (controlType.ToLower() == "yn")
            {

                // Same as "yesno" but stores "Y" and "N", so the value read back is one letter.
                ASPxRadioButtonList ctrlRadioButton = new ASPxRadioButtonList();
                ctrlRadioButton.Items.Add("Yes", "Y");
                ctrlRadioButton.Items.Add("No", "N");
                ctrlRadioButton.RepeatDirection = System.Web.UI.WebControls.RepeatDirection.Horizontal;
                ctrlRadioButton.ID = fieldName;
                ctrlRadioButton.Width = Unit.Pixel(200);
                ctrlRadioButton.ReadOnly = readOnly;
                ctrlRadioButton.BackColor = backColor;
                if (!isNewRow)
                {
                    if (fieldValue.ToString() == "Y")
                    {
                        ctrlRadioButton.SelectedIndex = 0;
                    }
                    else
                    {
                        ctrlRadioButton.SelectedIndex = 1;
                    }
                }
                lyItem.FieldName = fieldName;
                lyItem.CaptionSettings.Location = LayoutItemCaptionLocation.Left;
                lyItem.Controls.Add(ctrlRadioButton);
            }
            else if (controlType.ToLower() == "datetime")
            {

                ASPxDateEdit ctrlDateTime = new ASPxDateEdit();
                ctrlDateTime.ID = fieldName;
                ctrlDateTime.Width = Unit.Pixel(200);
                ctrlDateTime.ReadOnly = readOnly;
                ctrlDateTime.BackColor = backColor;
                ctrlDateTime.DisplayFormatString = "g";
                ctrlDateTime.EditFormatString = "g";

                if (!isNewRow)
                {
                    if (fieldValue != null)
                    {
                        // An empty string becomes null because Convert.ToDateTime(null) gives
                        // DateTime.MinValue, while Convert.ToDateTime("") would throw.
                        if (fieldValue.ToString() == "")
                        {
                            fieldValue = null;
                        }
                    }
                    // So an empty stored value shows as DateTime.MinValue, not a blank editor.
                    ctrlDateTime.Date = Convert.ToDateTime(fieldValue);
                }

                lyItem.FieldName = fieldName;
                lyItem.CaptionSettings.Location = LayoutItemCaptionLocation.Left;
                lyItem.Controls.Add(ctrlDateTime);
            }
            else if (controlType.ToLower() == "date")
            {

                ASPxDateEdit ctrlDate = new ASPxDateEdit();
                ctrlDate.ID = fieldName;
                ctrlDate.Width = Unit.Pixel(200);
                ctrlDate.ReadOnly = readOnly;
                ctrlDate.BackColor = backColor;
                if (!isNewRow)
                {
                    if (fieldValue != null)
                    {
                        if (fieldValue.ToString() == "")
                        {
                            fieldValue = null;
                        }
                    }
                    ctrlDate.Date = Convert.ToDateTime(fieldValue);
                }

                lyItem.FieldName = fieldName;
                lyItem.CaptionSettings.Location = LayoutItemCaptionLocation.Left;
                lyItem.Controls.Add(ctrlDate);
            }
            else if (controlType.ToLower() == "time")
            {

                ASPxTimeEdit ctrlTime = new ASPxTimeEdit();
                ctrlTime.ID = fieldName;
                ctrlTime.Width = Unit.Pixel(200);
                ctrlTime.ReadOnly = readOnly;
                ctrlTime.BackColor = backColor;
                // "t" shows the short time only, in the current culture's format.
                ctrlTime.DisplayFormatString = "t";
                if (!isNewRow)
                {
                    if (fieldValue != null)
                    {
                        if (fieldValue.ToString() == "")
                        {
                            fieldValue = null;
                        }
                    }
                    ctrlTime.DateTime = Convert.ToDateTime(fieldValue);
                }

                lyItem.FieldName = fieldName;
                lyItem.CaptionSettings.Location = LayoutItemCaptionLocation.Left;
                lyItem.Controls.Add(ctrlTime);
            }
            else if (controlType.ToLower() == "checkbox")
            {

                ASPxCheckBox ctrlCheckBox = new ASPxCheckBox();
                ctrlCheckBox.ID = fieldName;
                ctrlCheckBox.Width = Unit.Pixel(200);
                ctrlCheckBox.ReadOnly = readOnly;
                ctrlCheckBox.BackColor = backColor;
                if (!isNewRow)
                {
                    // The stored value is turned into a bool by LTConversions.ToBoolean rather
                    // than by a cast.
                    ctrlCheckBox.Checked = LTConversions.ToBoolean(fieldValue);
                }

                lyItem.FieldName = fieldName;
                lyItem.CaptionSettings.Location = LayoutItemCaptionLocation.Left;
                lyItem.Controls.Add(ctrlCheckBox);
            }
            else if (controlType.ToLower() == "password")
            {
                ASPxTextBox ctrlTxt = new ASPxTextBox()
                {
                    Width = Unit.Percentage(100),
                    ID = fieldName
                };

                if (!isNewRow)
                {
                    ctrlTxt.Text = fieldValue.ToString();
                }

                lyItem.FieldName = fieldName;
                lyItem.CaptionSettings.Location = LayoutItemCaptionLocation.Left;
                ctrlTxt.ReadOnly = readOnly;
                ctrlTxt.BackColor = backColor;
                // Masks the typed characters. The stored value is still placed in Text when
                // editing.
                ctrlTxt.Password = true;
                lyItem.Controls.Add(ctrlTxt);
            }
            else if (controlType.ToLower() == "email")
            {
                ASPxTextBox ctrlTxt = new ASPxTextBox()
                {
                    Width = Unit.Percentage(100),
                    ID = fieldName
                };

                if (!isNewRow)
                {
                    ctrlTxt.Text = fieldValue.ToString();
                }

                lyItem.FieldName = fieldName;
                lyItem.CaptionSettings.Location = LayoutItemCaptionLocation.Left;
                ctrlTxt.ReadOnly = readOnly;
                ctrlTxt.BackColor = backColor;

                // Gets the same configured regex as the e-mail columns.
                ctrlTxt.ValidationSettings.RegularExpression.ValidationExpression = ConfigurationBLL.GetConfigurationValue("EmailValidationRegEx", true);
                ctrlTxt.ValidationSettings.RegularExpression.ErrorText = "Invalid";
                ctrlTxt.ValidationSettings.Display = DevExpress.Web.Display.Dynamic;

                lyItem.Controls.Add(ctrlTxt);
            }
            else
            {
                ASPxTextBox ctrlTxt = new ASPxTextBox()
                {
                    Width = Unit.Percentage(100),
                    ID = fieldName
                };

                if (!isNewRow)
                {
                    ctrlTxt.Text = fieldValue.ToString();
                }

                lyItem.FieldName = fieldName;
                lyItem.CaptionSettings.Location = LayoutItemCaptionLocation.Left;
                ctrlTxt.ReadOnly = readOnly;
                ctrlTxt.BackColor = backColor;
                lyItem.Controls.Add(ctrlTxt);
            }

            return lyItem;
        }

        /// <summary>
        /// Reads the value back from the editor built by CreateLayoutItem. Dates come back as
        /// "yyyy-MM-dd HH:mm:ss", check boxes as "true" or "false", and empty date or time editors
        /// and radio lists with nothing picked as null. An unknown field name throws, and an
        /// unrecognised control gives "".
        /// </summary>
        public static string GetRowUpdatingParameters(ASPxFormLayout formLayout, string fieldName)
        {
            string retVal = "";
            // The lookup uses the editor ID that CreateLayoutItem set from fieldName.
            System.Web.UI.Control ctrlValue = formLayout.FindControl(fieldName);


            // The exact runtime type name is compared, in the same order as the editors
            // CreateLayoutItem builds.
            if (ctrlValue.GetType().Name == "ASPxTextBox")
            {
                retVal = ((ASPxTextBox)ctrlValue).Text;
            }
            else if (ctrlValue.GetType().Name == "ASPxSpinEdit")
            {
                retVal = ((ASPxSpinEdit)ctrlValue).Text;
            }
            else if (ctrlValue.GetType().Name == "ASPxMemo")
            {
                retVal = ((ASPxMemo)ctrlValue).Text;
            }
            else if (ctrlValue.GetType().Name == "ASPxHtmlEditor")
            {
                retVal = ((ASPxHtmlEditor)ctrlValue).Html;
            }
            else if (ctrlValue.GetType().Name == "ASPxRadioButtonList")
            {
                // Gives the item's value ("Yes"/"No" or "Y"/"N"), or null through ?. when nothing
                // is selected.
                retVal = ((ASPxRadioButtonList)ctrlValue).SelectedItem?.Value.ToString();
            }
            else if (ctrlValue.GetType().Name == "ASPxDateEdit")
            {
                ASPxDateEdit txt = (ASPxDateEdit)ctrlValue;
                if (txt.Value == null)
                {
                    retVal = null;
                }
                else
                {
                    // A culture-neutral pattern that a database can read back.
                    retVal = txt.Date.ToString("yyyy-MM-dd HH:mm:ss");
                }
            }
            else if (ctrlValue.GetType().Name == "ASPxTimeEdit")
            {
                ASPxTimeEdit txt = (ASPxTimeEdit)ctrlValue;
                if (txt.Value == null)
                {
                    retVal = null;
                }
                else
                {
                    // Unlike dates, the time uses the culture's short time format, so its text
                    // depends on the server culture.
                    retVal = txt.DateTime.ToString("t"); // 10:00 AM
                }
            }
            else if (ctrlValue.GetType().Name == "ASPxCheckBox")
            {
                if (((ASPxCheckBox)ctrlValue).Checked)
                {
                    retVal = "true";
                }
                else
                {
                    retVal = "false";
                }
            }

            return retVal;
        }

        /// <summary>
        /// The name must match an item or group in the layout, since the result is used without a
        /// check.
        /// </summary>
        public static void LayoutItemSetClientVisible(ASPxFormLayout formLayout, string layoutItemname, bool visible)
        {
            LayoutItemBase layout = formLayout.FindItemOrGroupByName(layoutItemname);
            layout.ClientVisible = visible;
        }

        public static void LayoutItemSetCaption(ASPxFormLayout formLayout, string layoutItemname, string caption)
        {
            LayoutItemBase layout = formLayout.FindItemOrGroupByName(layoutItemname);
            layout.Caption = caption;
        }


        /// <summary>
        /// True only for a ticked ASPxCheckBox. Any other control type gives false, and an unknown
        /// field name throws.
        /// </summary>
        public static bool GetRowUpdatingParametersBoolean(ASPxFormLayout formLayout, string fieldName)
        {
            bool retVal = false;
            System.Web.UI.Control ctrlValue = formLayout.FindControl(fieldName);
            if (ctrlValue.GetType().Name == "ASPxCheckBox")
            {
                retVal = ((ASPxCheckBox)ctrlValue).Checked;
            }
            else
            {
                retVal = false;
            }
            return retVal;
        }

        #endregion

        #region PAGECONTROL

        /// <summary>
        /// Changes a tab's caption, found by name. The sender must be an ASPxPageControl with that
        /// tab, since neither lookup is checked. The two methods below follow the same rule.
        /// </summary>
        public static void TabPageCaption(object sender, string tabPageName, string caption)
        {
            var page = sender as ASPxPageControl;
            page.TabPages.FindByName(tabPageName).Text = caption;
        }

        public static void TabPageEnabled(object sender, string tabPageName, bool enabled)
        {
            var page = sender as ASPxPageControl;
            page.TabPages.FindByName(tabPageName).ClientEnabled = enabled;
        }

        public static void TabPageVisible(object sender, string tabPageName, bool visible)
        {
            var page = sender as ASPxPageControl;
            page.TabPages.FindByName(tabPageName).ClientVisible = visible;
        }

        #endregion

        #endregion
    }
}
