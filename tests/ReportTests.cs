/*
 * Tests the report e-mail path: filling a report's e-mail select script with the schedule's
 * values, queuing one e-mail per recipient row, and the scheduler job that exports queued reports
 * as PDF, sends them and saves attachments. Each test makes its own key and creates its report,
 * setup rows, folders and queue rows under it. The job runs once in its own Quartz scheduler
 * through RunOnce, which MaintenanceTests also uses, and the tests then check database rows, PDFs
 * on disk and the sent mail. Clean in a finally block removes the report, attachments and mail
 * rows for the key.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CYRINO.CORE.BLL;
using CYRINO.CORE.DAL;
using CYRINO.CORE.Entities;
using DevExpress.Web;
using MimeKit;
using Quartz;
using Quartz.Impl;
using Xunit;

namespace CYRINO.CORE.Tests
{
    /// <summary>
    /// J14 reports and their e-mail queue; J15 the report e-mail scheduler job in a real Quartz
    /// scheduler. Each test keeps to its key: company, process source, report "Sales key".
    /// </summary>
    public class ReportTests
    {
        // An e-mail select script of two recipients with every column the readers ask for.
        private static string Script()
        {
            // Range(4, 12) gives FLD04 to FLD15, so with FLD01 to FLD03 below every field column
            // from FLD01 to FLD15 is present.
            var blank = new[] { "EmailCC", "EmailBCC", "Status", "AttachmentSourcePrimaryKey", "AttachmentReference", "AttachmentDescription",
                "AttachmentModuleName", "AttachmentApplicationName", "AttachmentFileDescription" }.Concat(Enumerable.Range(4, 12).Select(i => "FLD" + i.ToString("00")));
            // The {@...} placeholders are what FormatEmailSelectScript fills; the two VALUES rows
            // are the two recipients, with ids 1 and 2.
            return "SELECT t.id AS \"ID\", t.mail AS \"EmailTo\", '<p>Dear {@FLD02}</p>' AS \"EmailBody\", '{@CompanyID}' AS \"EmailSourceReference\", "
                + "t.id AS \"EmailRecipientReference\", '{@UserName}' AS \"UserID\", true AS \"AllowSelect\", CAST('{@DateFrom}' AS timestamp) AS \"DateFrom\", "
                + "NULL AS \"DateTo\", '{@FLD01}' AS \"FLD01\", '{@FLD02}' AS \"FLD02\", '{@FLD03}' AS \"FLD03\", "
                + string.Join(", ", blank.Select(c => "'' AS \"" + c + "\"")) + " FROM (VALUES ('1', 'ann@cyrino.test'), ('2', 'bob@cyrino.test')) AS t(id, mail)";
        }

        // A LinkWeb report "name.rpt" with FLD01 and FLD02 active (FLD03 not), and its default e-mail setup.
        private static string Report(string key, string name, string dataScript)
        {
            // Only FLD01 and FLD02 are marked active; the description "Sales " plus key is what
            // Clean deletes by.
            string id = (string)TestDb.Scalar(@"INSERT INTO LT_SYS_Reports (ReportName, ReportDescription, MODULE, DateFrom, UserID, CompanyID_Active,
                FLD01_Active, FLD01_TAG, FLD02_Active, FLD02_TAG) VALUES (@p0, @p1, 'LinkWeb', 1, 1, 1, 1, 'Region', 1, 'Rep') RETURNING ID", name + ".rpt", "Sales " + key);
            // The default e-mail setup of the report carries the script the recipients are
            // selected with.
            TestDb.Execute("INSERT INTO LT_SYS_ReportEmailSetup (ReportID, Description, DataScript, IsDefault) VALUES (@p0, 'Customers', @p1, 1)", id, dataScript);
            return id;
        }

        private static string QueueEmail(string key, string controlId, string reportId)
        {
            // ProcessSource is the key, so a scheduler run with the key as its process source
            // picks up this control row.
            TestDb.Execute("INSERT INTO LT_SYS_ReportEmailControl (ID, CompanyID, ReportID, EmailSubject, ProcessSource) VALUES (@p0, @p1, @p2, @p3, @p1)",
                controlId, key, reportId, "Sales " + key);
            return (string)TestDb.Scalar(@"INSERT INTO LT_SYS_ReportEmail (ReportEmailControlID, UserName, EmailTo, EmailCC, EmailBCC, EmailBody, FLD01, FLD02, DateFrom)
                VALUES (@p0, 'jdoe', 'ann@cyrino.test', '', '', '<p>Sales</p>', 'North', 'Smith', '2026-01-01') RETURNING ID", controlId);
        }

        private static string Folder(string key, string name, string file = null)
        {
            // The optional empty file stands for the report file the scheduler loads by name.
            string folder = Directory.CreateDirectory(Path.Combine("/tmp/cyrino-tests", name + "-" + key)).FullName;
            if (file != null)
                File.WriteAllText(Path.Combine(folder, file), "");
            return folder;
        }

        private static Task RunScheduler(string key, string reportPath, string attachmentPath)
        {
            return RunOnce(JobBuilder.Create<ReportEmailSchedulerBLL>().UsingJobData("ReportPath", reportPath).UsingJobData("AttachmentPath", attachmentPath)
                .UsingJobData("ApplicationName", "LinkWeb").UsingJobData("ProcessSource", key).Build());
        }

        // Runs the job once in a real Quartz scheduler of its own and waits until it has finished.
        internal static async Task RunOnce(IJobDetail job)
        {
            // A unique instance name gives a new scheduler each time instead of one shared by
            // name; one thread runs the single job.
            IScheduler scheduler = await new StdSchedulerFactory(new NameValueCollection { { "quartz.scheduler.instanceName", "Run" + Guid.NewGuid().ToString("N") }, { "quartz.threadPool.threadCount", "1" } }).GetScheduler();
            await scheduler.ScheduleJob(job, TriggerBuilder.Create().StartNow().Build());
            await scheduler.Start();
            // After its only trigger fires, the job is removed once it has run, so polling until
            // it no longer exists waits for it, giving up after 600 tries of 100 ms, that is 60
            // seconds.
            for (int i = 0; i < 600 && await scheduler.CheckExists(job.Key); i++)
                await Task.Delay(100);
            // Shutdown(true) waits for running jobs before returning.
            await scheduler.Shutdown(true);
        }

        private static void Clean(string key)
        {
            TestDb.Execute("DELETE FROM LT_SYS_Reports WHERE ReportDescription = 'Sales ' || @p0; DELETE FROM LT_SYS_Attachments WHERE SourcePrimaryKey = @p0", key);
            Mail.Clean(key);
        }

        private static string Queued(string reportId)
        {
            // One pipe-joined entry per queued e-mail, separated by ";" in EmailTo order, with "-"
            // for a NULL FLD03; with nothing queued string_agg gives NULL and the "as string" cast
            // returns null.
            return TestDb.Scalar(@"SELECT string_agg(concat_ws('|', c.EmailSubject, e.EmailTo, e.FLD01, e.FLD02, COALESCE(e.FLD03, '-'), e.EmailBody, e.UserName,
                e.DateFrom::date, e.Status), ';' ORDER BY e.EmailTo) FROM LT_SYS_ReportEmail e JOIN LT_SYS_ReportEmailControl c ON c.ID = e.ReportEmailControlID WHERE c.ReportID = @p0", reportId) as string;
        }

        [Fact]
        public void ReportWithTwoActiveFieldsFillsItsSelectScriptAndQueuesItsEmails()
        {
            string key = Mail.NewKey();
            // Sets up the key's mail rules in "Live" mode, which the report entity reports back in
            // lower case.
            Mail.Rules(key, "Live", "tester@cyrino.test");
            string reportId = Report(key, "Sales-" + key, Script());
            try
            {
                var schedule = new ReportScheduleEntity { CompanyID = key, UserID = "u1", UserName = "jdoe", EmailSubject = "Sales " + key, DateFrom = new DateTime(2026, 1, 1),
                    FieldValues = new FieldValueEntity { FLD01 = "North", FLD02 = "Smith", FLD03 = "Central" } };
                ReporterEntity rpt = ReporterDAL.GetReportEntity("LinkWeb", key, "jdoe", reportId);
                ReportParameterValuesEntity rpv = ReporterBLL.TransformReportScheduleProcessListToRPV(schedule);
                // The script with the report's placeholders replaced by the schedule's user, date
                // and active field values.
                string script = ReporterBLL.FormatEmailSelectScript(rpt, rpv);
                Assert.Equal("live", rpt.EmailMode);
                // The date is written as a full timestamp inside the CAST.
                Assert.Contains("'jdoe' AS \"UserID\", true AS \"AllowSelect\", CAST('2026-01-01 00:00:00' AS timestamp)", script);
                // FLD03 is not active: its placeholder stays in the script and its value is not queued.
                Assert.Contains("'North' AS \"FLD01\", 'Smith' AS \"FLD02\", '{@FLD03}' AS \"FLD03\"", script);

                // Queues one e-mail per row the script returns, under a new control row.
                EmailReportsBLL.QueueEmails(rpt, ReporterDAL.GetReportEmailDataList(script), schedule, rpv);
                // Both rows share everything after the address: FLD03 is empty, and the body's
                // {@FLD02} was replaced by FLD02's value.
                string row = "|North|Smith|-|<p>Dear Smith</p>|jdoe|2026-01-01|Queued";
                Assert.Equal("Sales " + key + "|ann@cyrino.test" + row + ";Sales " + key + "|bob@cyrino.test" + row, Queued(reportId));
                // Without a control row (its insert gave no ID) the e-mails cannot be queued, and the caller is told.
                var orphans = new EmailEntity { ID = "", UserID = "u1", ReportEmails = ReporterBLL.GetReportEmailList(ReporterDAL.GetReportEmailDataList(script), rpt, rpv, schedule) };
                Assert.ThrowsAny<Exception>(() => ReporterDAL.ReportEmail_Insert(orphans));

                // A typed value with a quote stays one value in the script.
                rpv.FieldValues.FLD02 = "O'Neil";
                // The quote is escaped in the script, so the apostrophe comes back as part of the
                // single value.
                Assert.Equal("O'Neil", ReporterDAL.GetReportEmailDataList(ReporterBLL.FormatEmailSelectScript(rpt, rpv))[0].FieldValues.FLD02);
            }
            finally
            {
                Clean(key);
            }
        }

        [Fact]
        public async Task SchedulerSendsQueuedReportEmailWithItsPdfAndPendingNotifications()
        {
            string key = Mail.NewKey();
            // The report folder holds the empty .rpt file the job loads; the PDF folder receives
            // the exported file.
            string reports = Folder(key, "reports", "Sales-" + key + ".rpt"), attachments = Folder(key, "pdf");
            Mail.Rules(key, "Live", "tester@cyrino.test");
            string emailId = QueueEmail(key, key + "-1", Report(key, "Sales-" + key, Script()));
            // A pending notification with no link to the report must go out in the same run.
            string notificationId = Mail.Notification(key, "carl@cyrino.test", "", "", null, "Reminder " + key, "<p>r</p>");
            try
            {
                await RunScheduler(key, reports, attachments);

                Assert.StartsWith("Sent|", Mail.Status("LT_SYS_ReportEmail", emailId));
                MimeMessage m = Mail.Sent("Sales " + key).Single();
                MimePart pdf = m.Attachments.OfType<MimePart>().Single();
                // The attachment's name is that of the only file in the PDF folder.
                Assert.Equal("ann@cyrino.test|" + Path.GetFileName(Directory.GetFiles(attachments).Single()), m.To + "|" + pdf.FileName);
                string text = Mail.Text(pdf);
                // Tj and T* are PDF text operators, so the exported PDF holds the report file name
                // and each parameter as a line of text.
                Assert.Contains("Sales-" + key + ".rpt) Tj T*", text);
                Assert.Contains("(@USERID=jdoe) Tj T*\n(@CompanyID=" + key + ") Tj T*\n(@FLD01=North) Tj T*\n(@FLD02=Smith)", text);
                Assert.StartsWith("Sent|", Mail.Status("LT_SYS_MSG_Notifications", notificationId));
                Assert.Single(Mail.Sent("Reminder " + key));
            }
            finally
            {
                Clean(key);
            }
        }

        [Fact]
        public async Task FailedExportSetsErrorAndTheNextItemIsStillSent()
        {
            string key = Mail.NewKey();
            // Only the "-2" report file exists, so loading report "-1" fails.
            string reports = Folder(key, "reports", "Sales-" + key + "-2.rpt");
            Mail.Rules(key, "Live", "tester@cyrino.test");
            string missing = QueueEmail(key, key + "-1", Report(key, "Sales-" + key + "-1", Script()));
            string present = QueueEmail(key, key + "-2", Report(key, "Sales-" + key + "-2", Script()));
            try
            {
                await RunScheduler(key, reports, Folder(key, "pdf"));

                Assert.StartsWith("Error|Load report failed", Mail.Status("LT_SYS_ReportEmail", missing));
                // The failed item does not stop the run: the next queued e-mail is still sent.
                Assert.StartsWith("Sent|", Mail.Status("LT_SYS_ReportEmail", present));
                Assert.Single(Mail.Sent("Sales " + key));
            }
            finally
            {
                Clean(key);
            }
        }

        [Fact]
        public async Task DueScheduleWithBlankEmailSelectScriptIsLoggedAndNothingQueued()
        {
            string key = Mail.NewKey();
            // The database clock is used here, since LogDate is compared against it.
            DateTime start = (DateTime)TestDb.Scalar("SELECT localtimestamp");
            // A script of one space counts as invalid.
            string reportId = Report(key, "Sales-" + key, " ");
            // A daily schedule due a minute ago, with its start one month back.
            var schedule = new ReportScheduleEntity { ID = Guid.NewGuid().ToString(), CompanyID = key, ReportID = reportId, FrequencyID = "Daily", Active = true,
                EmailSubject = "Sales " + key, DateFromType = "month", DateFromOffset = -1, NextRunDate = DateTime.Now.AddMinutes(-1) };
            try
            {
                ReporterDAL.ReportSchedule_Update(new ReportParameterValuesEntity { FieldValues = new FieldValueEntity { FLD01 = "North" } }, schedule);
                // The scheduler run below only takes schedules whose ProcessSource is the key.
                TestDb.Execute("UPDATE LT_SYS_ReportSchedule SET ProcessSource = @p0 WHERE CompanyID = @p0", key);
                ReportScheduleEntity saved = ReporterDAL.GetReportScheduleEntity(schedule.ID);
                Assert.Equal(reportId + "|Daily|-1|North|True", string.Join("|", saved.ReportID, saved.FrequencyID, saved.DateFromOffset, saved.FieldValues.FLD01, saved.Active));

                await RunScheduler(key, Folder(key, "reports"), Folder(key, "pdf"));

                Assert.Null(Queued(reportId));
                Assert.Equal(1L, TestDb.Scalar("SELECT count(*) FROM LT_SYS_Log WHERE Message = 'Email Select Script is invalid for this report' AND LogDate >= @p0", start));
                // The schedule still moves on to its next daily run even though nothing was
                // queued.
                Assert.True(ReporterDAL.GetReportScheduleEntity(schedule.ID).NextRunDate > DateTime.Now.AddHours(23));
            }
            finally
            {
                Clean(key);
            }
        }

        [Fact]
        public async Task ScheduleReadAndSavedAgainKeepsItsUserAndOpenEndAndIsQueued()
        {
            string key = Mail.NewKey();
            Mail.Rules(key, "Live", "tester@cyrino.test");
            string reportId = Report(key, "Sales-" + key, Script());
            var rpv = new ReportParameterValuesEntity { FieldValues = new FieldValueEntity { FLD01 = "North" } };
            // No DateToType is set, so the report's date range is left open at the end.
            var schedule = new ReportScheduleEntity { ID = Guid.NewGuid().ToString(), CompanyID = key, ReportID = reportId, FrequencyID = "Daily", Active = true, UserID = "u1",
                ReportUserName = "jdoe", EmailSubject = "Sales " + key, DateFromType = "month", DateFromOffset = -1, NextRunDate = DateTime.Now.AddMinutes(-1) };
            try
            {
                // What "run now" does: save, read back, save again. No DateToType: the report runs up to now.
                ReporterDAL.ReportSchedule_Update(rpv, schedule);
                // Saving the read-back entity must keep the user and the open end.
                ReporterDAL.ReportSchedule_Update(rpv, ReporterDAL.GetReportScheduleEntity(schedule.ID));
                TestDb.Execute("UPDATE LT_SYS_ReportSchedule SET ProcessSource = @p0 WHERE CompanyID = @p0", key);

                await RunScheduler(key, Folder(key, "reports"), Folder(key, "pdf"));

                // Both recipients are queued under a control row that kept the schedule's user.
                Assert.Equal("u1|2", TestDb.Scalar("SELECT concat_ws('|', min(c.UserID), count(*)) FROM LT_SYS_ReportEmailControl c "
                    + "JOIN LT_SYS_ReportEmail e ON e.ReportEmailControlID = c.ID WHERE c.ReportID = @p0", reportId));
            }
            finally
            {
                Clean(key);
            }
        }

        [Fact]
        public async Task QueuedReportsAreExportedAndSavedAsAttachmentsOnlyOnRequest()
        {
            string key = Mail.NewKey();
            string reports = Folder(key, "reports", "Sales-" + key + ".rpt"), attachments = Folder(key, "pdf");
            // Two requests for the same report: one with a source key and module, one with
            // neither.
            TestDb.Execute(@"INSERT INTO LT_SYS_AttachmentFromReports (ReportID, CompanyID, UserName, FLD01, ProcessSource, AttachmentSourcePrimaryKey, AttachmentModuleName)
                VALUES (@p0, @p1, 'jdoe', 'North', @p1, @p1, 'Invoices'), (@p0, @p1, 'jdoe', 'South', @p1, NULL, NULL)", Report(key, "Sales-" + key, Script()), key);
            try
            {
                await RunScheduler(key, reports, attachments);

                // Both requests are marked processed and both produce a PDF file.
                Assert.Equal(2L, TestDb.Scalar("SELECT count(*) FROM LT_SYS_AttachmentFromReports WHERE CompanyID = @p0 AND Status = 'Processed'", key));
                Assert.Equal(2, Directory.GetFiles(attachments, "*.pdf").Length);
                // Only the request with a source key becomes an attachment row; its content starts
                // with the PDF header "%PDF-".
                Assert.Equal("Invoices|application/pdf|%PDF-", TestDb.Scalar(@"SELECT string_agg(concat_ws('|', a.ModuleName, d.ContentType, convert_from(substring(d.FileData for 5), 'LATIN1')), ';')
                    FROM LT_SYS_Attachments a JOIN LT_SYS_AttachmentDetails d ON d.AttachmentID = a.ID WHERE a.SourcePrimaryKey = @p0", key));
                // Attachment requests send no e-mail.
                Assert.Empty(Mail.Sent("Sales " + key));
            }
            finally
            {
                Clean(key);
            }
        }

        [Fact]
        public void ReportPageQueuesTheSelectedRecipientAndSavesThePdf()
        {
            string key = Mail.NewKey();
            string reportId = Report(key, "Sales-" + key, Script());
            try
            {
                // Splits into at most three parts, so the PDF text in the last part keeps its own
                // line breaks.
                string[] page = new WebHost("jdoe", Guid.NewGuid()).Run(ReportPage, "report=" + reportId).Split(new[] { '\n' }, 3);
                // Two rows bound, the four visible e-mail columns, and an empty selection once the
                // e-mails are queued.
                Assert.Equal("2|EmailTo,EmailCC,EmailBCC,Status|0", page[0]);
                // Only the second recipient, the selected row, is queued with the subject passed
                // by the page.
                Assert.Equal("Sales|bob@cyrino.test|North|Smith|-|<p>Dear Smith</p>|jdoe|2026-01-01|Queued", Queued(reportId));
                // The PDF name is the report name, the user and 17 digits.
                Assert.Matches("^Sales-" + key + @"-jdoe-\d{17}\.pdf$", page[1]);
                Assert.Contains("(@USERID=jdoe) Tj T*\n(@CompanyID=1001) Tj T*\n(@FLD01=North) Tj T*\n(@FLD02=Smith)", page[2]);

                // A script without the active FLD02 column: queuing fails, and the page is told so.
                string broken = Report(key, "Sales-" + key + "-2", Script().Replace("'{@FLD02}' AS \"FLD02\", ", ""));
                Assert.Contains("'FLD02' was not found", Assert.Throws<Exception>(() => new WebHost("jdoe", Guid.NewGuid()).Run(ReportPage, "report=" + broken)).Message);
                // The failed queuing leaves no e-mail behind.
                Assert.Null(Queued(broken));
            }
            finally
            {
                Clean(key);
            }
        }

        // The report page: binds the recipient grid, queues the second row, then saves the report as PDF.
        private static string ReportPage()
        {
            string user = LTBaseWebBLL.GetUserName();
            // The company "1001" is fixed here and turns up in the PDF text checked by the test.
            ReporterEntity rpt = ReporterDAL.GetReportEntity(LTBaseWebBLL.GetApplicationName(), "1001", user, LTBaseWebBLL.GetQueryString("report"));
            var rpv = new ReportParameterValuesEntity { CompanyID = "1001", UserName = user, DateFrom = new DateTime(2026, 1, 1), FieldValues = new FieldValueEntity { FLD01 = "North", FLD02 = "Smith" } };
            var grid = new ASPxGridView();
            // The grid starts with one unbound text column before the report binds it.
            grid.Columns.Add(new GridViewDataTextColumn());
            EmailReportsBLL.BindReportDataGrid(rpt, rpv, grid);
            // Index 1 selects the second bound row.
            grid.Selection.SelectRow(1);
            EmailReportsBLL.QueueEmails(rpt, "Sales", grid);
            // Row count, data column field names and selection count, joined as the first part of
            // the page result.
            string bound = grid.VisibleRowCount + "|" + string.Join(",", grid.VisibleColumns.OfType<GridViewDataColumn>().Select(c => c.FieldName)) + "|" + grid.Selection.Count;

            // The report and temp folders may not exist yet, and an empty report file must exist
            // before SaveReportAsPDF can load it.
            Directory.CreateDirectory(LTBaseWebBLL.GetReportPath());
            Directory.CreateDirectory(LTBaseWebBLL.GetTempFilePath());
            File.WriteAllText(LTBaseWebBLL.GetReportNameWithPath(rpt), "");
            ReporterBLL.SaveReportAsPDF(rpt, rpv, user);
            // SaveReportAsPDF leaves the PDF file name in the session, and the file itself is read
            // from the temp path.
            string pdf = LTBaseWebBLL.SessionGetString("PDFViewerFileName");
            return string.Join("\n", bound, pdf, File.ReadAllText(LTBaseWebBLL.GetPDFFileNameWithTempPath(pdf)));
        }
    }
}
