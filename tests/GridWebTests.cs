/*
 * Drives the grid and control helpers inside a hosted web request. Each test hands a page-like
 * method to WebHost.Run with a query string, and that method returns one pipe-joined string of
 * everything it observed, so a single assertion checks it all. Pages read their company and
 * procedure names from the query string and put the company into session, so configuration rules
 * added for a fresh company ID apply only to that test. Row processing is observed through a
 * throwaway database function that logs every call into its own table, read back by Calls, and
 * try/finally blocks drop the function and rules afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYRINO.CORE.BLL;
using CYRINO.CORE.Entities;
using DevExpress.Web;
using DevExpress.Web.ASPxHtmlEditor;
using Xunit;

namespace CYRINO.CORE.Tests
{
    /// <summary>
    /// J12 in a request of the hosted ASP.NET runtime: the helpers that read configuration, session or
    /// the user, or reach the database. Each test has its own company (set in session) and procedure.
    /// </summary>
    public class GridWebTests
    {
        /// <summary>
        /// Yields a ten-character ID, "G" plus nine hex digits of a new GUID, so rules added under
        /// it cannot meet another test's rows.
        /// </summary>
        private static string NewCompany()
        {
            return "G" + Guid.NewGuid().ToString("N").Substring(0, 9);
        }

        /// <summary>
        /// Adds a configuration rule under module "LinkWeb" for the given company; every test pairs
        /// its calls with DropRules in a finally block.
        /// </summary>
        private static void AddRule(string company, string ruleCode, string value)
        {
            Core.AddRule("LinkWeb", company, ruleCode, value, "GRID");
        }

        /// <summary>
        /// Removes every configuration row of each company, whatever rule codes were added; an
        /// empty array deletes nothing.
        /// </summary>
        private static void DropRules(params string[] companies)
        {
            foreach (string company in companies)
                TestDb.Execute("DELETE FROM dbo.LT_SYS_ConfigurationMaster WHERE CompanyID = @p0", company);
        }

        // A procedure of the caller's: records each call in <name>_done.
        private static string CreateProc()
        {
            // The random ten-hex-digit suffix keeps concurrent tests apart; the name is
            // concatenated into SQL, so it must stay plain letters, digits and underscores.
            string name = "grid_proc_" + Guid.NewGuid().ToString("N").Substring(0, 10);
            TestDb.Execute("CREATE TABLE dbo." + name + "_done (id text, userid text, companyid text, command text, batchnumber text)");
            // The last three parameters default to NULL, so the function accepts two to five
            // arguments, and any column a helper leaves out stays NULL in the log table.
            TestDb.Execute("CREATE FUNCTION dbo." + name + "(id text, userid text, companyid text DEFAULT NULL, command text DEFAULT NULL, batchnumber text DEFAULT NULL) " +
                "RETURNS integer LANGUAGE sql AS $$ INSERT INTO dbo." + name + "_done VALUES (id, userid, companyid, command, batchnumber) RETURNING 1 $$");
            return name;
        }

        private static string Calls(string proc)
        {
            // concat_ws skips NULLs, so a call made without company, command or batch shows only
            // the values given, for example "r5,u4". Calls are ordered by user, then id, and
            // separated by semicolons.
            return Convert.ToString(TestDb.Scalar("SELECT string_agg(concat_ws(',', id, userid, companyid, command, batchnumber), ';' ORDER BY userid, id) FROM dbo." + proc + "_done"));
        }

        private static void DropProc(string proc)
        {
            // IF EXISTS lets cleanup run even when creation failed part-way.
            TestDb.Execute("DROP FUNCTION IF EXISTS dbo." + proc + "; DROP TABLE IF EXISTS dbo." + proc + "_done");
        }

        /// <summary>
        /// One Assert.Equal can then compare every observed value; bools print as True/False and
        /// enums by name.
        /// </summary>
        private static string Join(params object[] values)
        {
            return string.Join("|", values);
        }

        // Page_Load of a page listing rows to approve, then the approve button's click.
        private static string ApprovalPage()
        {
            // Session CompanyID selects which configuration rules the helpers read, here the
            // test's own company.
            LTBaseWebBLL.SessionAdd("CompanyID", LTBaseWebBLL.GetQueryString("co"));
            var grid = new ASPxGridView { ID = "gMain", KeyFieldName = "ID" };
            grid.Columns.Add(new GridViewCommandColumn { ShowSelectCheckbox = true });
            grid.Columns.Add(new GridViewDataTextColumn { FieldName = "Code" });
            grid.Columns.Add(new GridViewDataTextColumn { FieldName = "EmailTo" });
            grid.Columns.Add(new GridViewDataDateColumn { FieldName = "DateTo" });
            // AllowSelect, AllowEdit and RowColor are data fields without grid columns; a2 is the
            // row that may be neither selected nor edited and is painted Gray.
            grid.DataSource = GridTests.Table("ID,Code,EmailTo,DateTo,AllowSelect,AllowEdit,RowColor",
                new object[] { "a1", "A", "a@x.test", DateTime.Today, true, true, null },
                new object[] { "a2", "B", "b@x.test", null, false, false, "Gray" },
                new object[] { "a3", "C", "c@x.test", null, true, true, null });
            // The calls follow the page order: Load before binding, DataBound after it; the pager
            // and filter settings returned below are read only after all three.
            LTBaseWebBLL.GridView_Load(grid, EventArgs.Empty);
            grid.DataBind();
            LTBaseWebBLL.GridView_DataBound(grid, EventArgs.Empty);
            // Visible index 1 is row a2, whose AllowEdit is false, so the test expects this button
            // hidden.
            var edit = new ASPxGridViewCommandButtonEventArgs(ColumnCommandButtonType.Edit, 1);
            LTBaseWebBLL.GridView_CommandButtonInitialize(grid, edit);
            var row = new System.Web.UI.WebControls.TableRow();
            // Row 1 is again a2; its RowColor "Gray" is expected as the row's fore colour.
            LTBaseWebBLL.GridView_HtmlRowPrepared(grid, new ASPxGridViewTableRowEventArgs(grid, row, GridViewRowType.Data, 1));

            // Selects a1 and a3, both with AllowSelect true and well-formed addresses, so
            // validation passes and the count is 2.
            grid.Selection.SelectRow(0);
            grid.Selection.SelectRow(2);
            bool valid = EmailReportsBLL.ValidateEmailAddresses(grid);
            int count = EmailReportsBLL.GetSelectedRowCount(grid);
            // Runs the procedure named in the query string once per selected row with the session
            // user and company, then clears the selection, which is why the returned selection
            // count is 0.
            LTDevExpressBLL.ProcessSelectedRows(grid, LTBaseWebBLL.GetUserID(), LTBaseWebBLL.GetUserCompany(), LTBaseWebBLL.GetQueryString("proc"));
            var email = (GridViewDataTextColumn)grid.DataColumns["EmailTo"];
            return Join(email.PropertiesTextEdit.ValidationSettings.RegularExpression.ValidationExpression, grid.DataColumns["DateTo"].Settings.AutoFilterCondition,
                grid.SettingsPager.Visible, grid.SettingsPager.PageSize, edit.Visible, row.ForeColor.Name, valid, count, grid.Selection.Count);
        }

        [Fact]
        public void PageShowsRowsByTheirRightsAndApprovesTheSelectedOnes()
        {
            string company = NewCompany();
            string proc = CreateProc();
            Guid user = Guid.NewGuid();
            AddRule(company, "EmailValidationRegEx", "^[^@ ]+@[^@ ]+$");
            try
            {
                var web = new WebHost("approver", user);
                // Expected in order: the company's e-mail pattern on EmailTo, LessOrEqual on the
                // date filter, a hidden pager of 25 rows, a hidden edit button and Gray colour for
                // a2, valid addresses, 2 rows counted and none left selected.
                Assert.Equal("^[^@ ]+@[^@ ]+$|LessOrEqual|False|25|False|Gray|True|2|0", web.Run(ApprovalPage, "co=" + company + "&proc=" + proc));
                // Only a1 and a3 reached the procedure, each with the user's GUID and the company
                // ID.
                Assert.Equal(string.Format("a1,{0},{1};a3,{0},{1}", user, company), Calls(proc));
            }
            finally
            {
                DropProc(proc);
                DropRules(company);
            }
        }

        // The report page's grid, filled by its e-mail script as SQL Server users write it: unquoted aliases, bits by CAST.
        private static string ReportEmailPage()
        {
            // The report is looked up by module, company "1001", the current user name and the
            // report ID passed in the query string.
            ReporterEntity rpt = CYRINO.CORE.DAL.ReporterDAL.GetReportEntity("LinkWeb", "1001", LTBaseWebBLL.GetUserName(), LTBaseWebBLL.GetQueryString("report"));
            var grid = new ASPxGridView();
            grid.Columns.Add(new GridViewDataTextColumn());
            EmailReportsBLL.BindReportDataGrid(rpt, new ReportParameterValuesEntity { CompanyID = "1001" }, grid);
            string captions = string.Join(",", grid.Columns.OfType<GridViewDataColumn>().Where(c => c.Visible).Select(c => c.Caption));
            // One Edit button per row d1 to d3; "e" below marks a visible button and "-" a hidden
            // one.
            var buttons = Enumerable.Range(0, 3).Select(i => new ASPxGridViewCommandButtonEventArgs(ColumnCommandButtonType.Edit, i)).ToList();
            buttons.ForEach(b => LTBaseWebBLL.GridView_CommandButtonInitialize(grid, b));
            foreach (int i in new[] { 0, 1, 2 })
                grid.Selection.SelectRow(i);
            return Join(captions, string.Concat(buttons.Select(b => b.Visible ? "e" : "-")), EmailReportsBLL.ValidateEmailAddresses(grid), EmailReportsBLL.GetSelectedRowCount(grid));
        }

        [Fact]
        public void ReportGridFromTheDatabaseShowsItsColumnsAndTakesBitRights()
        {
            // Rights arrive as integers turned into bits, once by CAST and once by CONVERT, and
            // UserID comes from a token in the script rather than a table column.
            string script = "SELECT t.id AS ID, t.mail AS EmailTo, '' AS EmailCC, NULL AS EmailBCC, '{@UserName}' AS UserID, CAST(t.sel AS BIT) AS AllowSelect, CONVERT(BIT, t.edit) AS AllowEdit "
                + "FROM (VALUES ('d1', 'a@x.test', 1, 1), ('d2', 'bad@@x', 1, 0), ('d3', 'c@x.test', 0, 1)) AS t(id, mail, sel, edit)";
            // The report row's ID comes back as text and is passed to the page in the query
            // string.
            string report = (string)TestDb.Scalar("INSERT INTO LT_SYS_Reports (ReportName, ReportDescription, MODULE) VALUES ('Grid.rpt', 'Grid report', 'LinkWeb') RETURNING ID");
            TestDb.Execute("INSERT INTO LT_SYS_ReportEmailSetup (ReportID, Description, DataScript, IsDefault) VALUES (@p0, 'Grid', @p1, 1)", report, script);
            try
            {
                // ID, UserID and AllowSelect stay hidden. d2's edit right is 0, so only its button
                // is hidden; d2 is selectable but 'bad@@x' fails, making validation False; d3's
                // AllowSelect is 0, so only d1 and d2 are counted.
                Assert.Equal("EmailTo,EmailCC,EmailBCC,AllowEdit|e-e|False|2", new WebHost("jdoe", Guid.NewGuid()).Run(ReportEmailPage, "report=" + report));
            }
            finally
            {
                TestDb.Execute("DELETE FROM LT_SYS_Reports WHERE ID = @p0", report);
            }
        }

        // A grid whose rows are ID, AllowSelect: r1 yes, r2 no, (no ID) yes, r4 yes, r5 yes.
        private static string ProcessRows()
        {
            string proc = LTBaseWebBLL.GetQueryString("proc");
            ASPxGridView grid = GridTests.Grid(GridTests.Table("ID,AllowSelect",
                new object[] { "r1", true }, new object[] { "r2", false }, new object[] { null, true }, new object[] { "r4", true }, new object[] { "r5", true }));
            // Renders the selection of the five rows as x for selected and - otherwise, so "-xx--"
            // means only r2 and the ID-less row are still selected.
            Func<string> selected = () => string.Concat(Enumerable.Range(0, 5).Select(i => grid.Selection.IsRowSelected(i) ? "x" : "-"));
            foreach (int i in new[] { 0, 1, 2, 4 })
                grid.Selection.SelectRow(i);
            // Of rows 0, 1, 2 and 4 only r1 and r5 are processed: r2 has AllowSelect false and the
            // third row has no ID. Processed rows are unselected and the skipped ones stay
            // selected.
            LTDevExpressBLL.ProcessSelectedRows(grid, "u1", "C1", proc);
            string after = selected();

            // Each later call selects one more processable row; r2 and the ID-less row stay
            // selected from before and are skipped every time, so each overload runs the procedure
            // exactly once.
            grid.Selection.SelectRow(0);
            LTDevExpressBLL.ProcessSelectedRowsWithCommand(grid, "u2", proc, "APPROVE");
            grid.Selection.SelectRow(3);
            LTDevExpressBLL.ProcessSelectedRowsByBatch(grid, "u3", proc, "B7");
            grid.Selection.SelectRow(4);
            // This overload passes no company, so its logged call shows only id and user.
            LTDevExpressBLL.ProcessSelectedRows(grid, "u4", proc);
            return Join(after, selected());
        }

        [Fact]
        public void OnlySelectedRowsWithAllowSelectAreProcessedAndUnselected()
        {
            string proc = CreateProc();
            try
            {
                // The host has no user, since each call here passes its own. The selection map is
                // the same after the first call and after all four.
                Assert.Equal("-xx--|-xx--", new WebHost().Run(ProcessRows, "proc=" + proc));
                // One entry per processed row, sorted by user: two from u1's call, then one each
                // for the command, the batch and the company-less overload.
                Assert.Equal("r1,u1,C1;r5,u1,C1;r1,u2,APPROVE;r4,u3,B7;r5,u4", Calls(proc));
            }
            finally
            {
                DropProc(proc);
            }
        }

        private static string ConfiguredControls()
        {
            LTBaseWebBLL.SessionAdd("CompanyID", LTBaseWebBLL.GetQueryString("co"));
            // The access list is stored under a key built from the current user ID; its single
            // entry has AllowAdd false, and the test expects the upload control hidden.
            LTBaseWebBLL.SessionAdd("UserAccessEntity-" + LTBaseWebBLL.GetUserID(),
                new List<UserAccessEntity> { new UserAccessEntity { MenuCode = "FR002", Active = true, AllowAdd = false } });
            var upload = new ASPxUploadControl();
            LTDevExpressBLL.ConfigureUploadControl(upload);
            var html = new ASPxHtmlEditor();
            LTDevExpressBLL.ConfigureASPxHtmlEditorImageUploadLimit(html);
            UploadControlValidationSettings image = html.SettingsDialogs.InsertImageDialog.SettingsImageUpload.ValidationSettings;

            var grid = new ASPxGridView();
            var to = new GridViewDataTextColumn { FieldName = "EmailTo" };
            var cc = new GridViewDataMemoColumn { FieldName = "EmailCC" };
            // An EmailTo text column and an EmailCC memo column go through the same editor
            // handler, each keeping its validation in its own properties class.
            foreach (GridViewDataColumn c in new GridViewDataColumn[] { to, cc })
            {
                grid.Columns.Add(c);
                LTDevExpressBLL.GridView_CellEditorInitialize_EmailValidation(new ASPxGridViewEditorEventArgs(c, 0, new ASPxTextBox(), 1, null));
            }
            var box = new ASPxTextBox();
            LTDevExpressBLL.ApplyEmailValidation(box);
            // Switches the session company to the second company, so the next text box is set up
            // under that company's rule; the difference shows in its Display.
            LTBaseWebBLL.SessionAdd("CompanyID", LTBaseWebBLL.GetQueryString("empty"));
            var plain = new ASPxTextBox();
            LTDevExpressBLL.ApplyEmailValidation(plain);

            var detail = new ASPxGridView();
            // The master grid's only row has ID 42, which the handler is expected to store in
            // session as MasterID.
            detail.SetMasterRow(GridTests.Grid(GridTests.Table("ID", new object[] { 42 })), 0);
            LTBaseWebBLL.GridView_BeforePerformDataSelect(detail, EventArgs.Empty);

            // Sizes come out in bytes: AttachmentSize 2048 gives 2048 × 1024 = 2097152 with the
            // message in kB, and HTMLDocument.MaxSize 100 gives 100 × 1024 = 102400 for inserted
            // images.
            return Join(upload.ValidationSettings.MaxFileSize, upload.ValidationSettings.MaxFileSizeErrorText, upload.Visible, image.MaxFileSize,
                to.PropertiesTextEdit.ValidationSettings.RegularExpression.ValidationExpression, to.PropertiesTextEdit.ValidationSettings.Display,
                cc.PropertiesMemoEdit.ValidationSettings.RegularExpression.ErrorText,
                box.ValidationSettings.RegularExpression.ValidationExpression, plain.ValidationSettings.Display, LTBaseWebBLL.SessionGet("MasterID"));
        }

        [Fact]
        public void ControlsTakeLimitsAndEmailRulesFromTheCompanysConfiguration()
        {
            string company = NewCompany();
            // A second company whose EmailValidationRegEx rule exists but holds no pattern, used
            // only for the last text box.
            string empty = NewCompany();
            AddRule(company, "AttachmentSize", "2048");
            AddRule(company, "HTMLDocument.MaxSize", "100");
            AddRule(company, "EmailValidationRegEx", @"^\S+@\S+$");
            AddRule(empty, "EmailValidationRegEx", "");
            try
            {
                var web = new WebHost("editor", Guid.NewGuid());
                // Expected: upload limit and message, hidden upload, image limit, the pattern and
                // Dynamic display on EmailTo, the memo error text "Invalid", the same pattern on
                // the first box, Static display under the second company, and MasterID 42.
                Assert.Equal(@"2097152|The maximum file size to upload is 2048 kB|False|102400|^\S+@\S+$|Dynamic|Invalid|^\S+@\S+$|Static|42",
                    web.Run(ConfiguredControls, "co=" + company + "&empty=" + empty));
            }
            finally
            {
                // Removes the rules of both companies even when the assertion fails.
                DropRules(company, empty);
            }
        }
    }
}
