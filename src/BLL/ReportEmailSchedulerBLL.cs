/*
 * Runs as a Quartz job that turns report queues and schedules into PDF files and emails. Execute
 * copies the job data into the path and source properties. It then calls four steps in a fixed
 * order: export queued attachment reports without mailing them, queue emails for each scheduled
 * report, export and mail each pending report email, and send the pending email log entries. Every
 * step reads the static _processSource, so Execute must set it before any step runs. Each step
 * catches and logs its own exceptions, so a failing step does not stop the later ones.
 */
using System;
using System.Collections.Generic;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using CYRINO.CORE.DAL;
using CYRINO.CORE.Entities;
using Quartz;
using System.Threading.Tasks;

namespace CYRINO.CORE.BLL
{
    #region Report_Email_Scheduler
    /// <summary>
    /// Quartz will not start a second run of this job detail while one is still executing. This
    /// keeps another run of the same job detail from overwriting the static fields below mid-run.
    /// </summary>
    [DisallowConcurrentExecution]
    public class ReportEmailSchedulerBLL : IJob
    {
        /// <summary>
        /// The three static properties are shared by every instance and read by the static helpers.
        /// Execute overwrites them on each run.
        /// </summary>
        public static string _processSource { get; set; }
        public static string _reportPath { get; set; }
        public static string _attachmentPath { get; set; }
        /// <summary>
        /// Unlike the properties above, this is an instance property; Execute passes it on to the
        /// steps as an argument.
        /// </summary>
        public string _applicationName { get; set; }

        /// <summary>
        /// Reads the job settings, then creates the queued reports, queues the scheduled report emails
        /// and sends the pending emails.
        /// </summary>
        /// <param name="context">The context.</param>
        public Task Execute(IJobExecutionContext context)
        {
            try
            {
                // The JobDataMap holds the keys set when the job was scheduled, and GetString
                // reads each one as a string.
                var dataMap = context.JobDetail.JobDataMap;

                _reportPath = dataMap.GetString("ReportPath");
                _attachmentPath = dataMap.GetString("AttachmentPath");
                _applicationName = dataMap.GetString("ApplicationName");
                _processSource = dataMap.GetString("ProcessSource");

                // CreateReports exports with emailing switched off and PrepareEmailQueue only
                // queues; the two send steps that follow do the mailing.
                CreateReports(_applicationName, _processSource);
                PrepareEmailQueue(_applicationName);
                SendReportEmails();
                SendEmailNotifications(_applicationName, _attachmentPath);
            }
            catch (Exception ex)
            {
                // Only errors outside the four steps, such as reading the data map, reach here,
                // because each step catches its own. The job still completes normally for Quartz.
                BaseDAL.LogMessage(ex);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// This function build and export a report as PDF file to disk.
        /// Supports multiple reports in the queue with reports being attached by value.
        /// </summary>
        public static void CreateReports(string applicationName, string processSource)
        {
            try
            {
                // Each returned row is a queued request to build a report file. It carries the
                // company, user and report IDs used to load the report definition.
                List<ReportEmail> reportEmailList = ReporterDAL.GetAttachmentFromReportsList(applicationName, processSource);
                foreach (ReportEmail rel in reportEmailList)
                {
                    // Loading the report and its parameters sits outside the inner try. An
                    // exception here goes to the outer catch, ends the loop for the remaining rows
                    // and skips Finalise for this row.
                    ReporterEntity rpt = ReporterDAL.GetReportEntity(applicationName, rel.CompanyID, rel.UserName, rel.ReportID, null);
                    ReportParameterValuesEntity rpv = ReporterBLL.TransformReportEmailsToRPV(rel);
                    try
                    {
                        // The false argument exports the PDF without emailing it; the save step
                        // still runs when rpv.SaveAttachments is set.
                        CreatePDFExporToDisk(rpt, rpv, false);
                    }
                    catch (Exception ex)
                    {
                        BaseDAL.LogMessage(ex.Message + ". " + Environment.NewLine + " ReportEmailSchedulerBLL.CreateAttachmentFromReports. _reportPath=" + _reportPath + ", _attachmentPath=" + _attachmentPath, System.Reflection.MethodBase.GetCurrentMethod().Name, "Error", ex, rel, rpt, rpv, "LogData: ex, T1=queuedEmail, T2=rpt, T3=rpv");
                    }
                    finally
                    {
                        // Runs whether the export succeeded or threw, so every row that reaches
                        // the inner try is finalised by its ID in this pass.
                        ReporterDAL.AttachmentFromReports_Finalise(rel.ID);
                    }
                }
            }
            catch (Exception ex)
            {
                BaseDAL.LogMessage(ex);
            }
        }

        /// <summary>
        /// Queues the report emails for every scheduled report.
        /// </summary>
        public static void PrepareEmailQueue(string applicationName)
        {
            try
            {
                // Schedules are filtered by the static _processSource set in Execute, not by a
                // parameter.
                List<ReportScheduleEntity> rl = ReporterDAL.GetReportScheduleList(applicationName, _processSource);

                // The try wraps the whole loop, so one schedule that throws stops queueing for
                // every schedule after it in the list.
                foreach (ReportScheduleEntity rsl in rl)
                {
                    QueueEmails(rsl);
                }
            }
            catch (Exception ex)
            {
                BaseDAL.LogMessage(ex);
            }
        }

        private static void QueueEmails(ReportScheduleEntity rsl)
        {
            ReporterEntity rpt = ReporterDAL.GetReportEntity(rsl.ApplicationName, rsl.CompanyID, rsl.UserName, rsl.ReportID, null);
            ReportParameterValuesEntity rpv = ReporterBLL.TransformReportScheduleProcessListToRPV(rsl);
            string emailSelectScript = ReporterBLL.FormatEmailSelectScript(rpt, rpv, rsl.DataScript);
            // An empty or whitespace-only script means there is nothing to query. No emails are
            // queued for this schedule, and an error is logged instead.
            if (emailSelectScript.Trim().Length > 0)
            {
                List<EmailReportEntity> erl = ReporterDAL.GetReportEmailDataList(emailSelectScript);
                EmailReportsBLL.QueueEmails(rpt, erl, rsl, rpv);
            }
            else
            {
                BaseDAL.LogMessage("Email Select Script is invalid for this report", "ReportEmailSchedulerBLL.QueueEmails", "Error");
            }
        }

        public static void SendReportEmails()
        {
            try
            {
                string applicationName = LTBaseWebBLL.GetApplicationName();
                // The application name here comes from LTBaseWebBLL, not from the job data, and
                // the list is further filtered by the static _processSource.
                List<ReportEmail> reportEmailList = ReporterDAL.GetReportEmailListByStatus(applicationName, _processSource);

                foreach (ReportEmail rel in reportEmailList)
                {
                    ReporterEntity rpt = ReporterDAL.GetReportEntity(applicationName, rel.CompanyID, rel.UserName, rel.ReportID, null);
                    ReportParameterValuesEntity rpv = ReporterBLL.TransformReportEmailsToRPV(rel);
                    EmailSetupEntity res = rpt.EmailSetupValues.Find(x => x.IsDefault);
                    try
                    {
                        // Only packages that pass validation are exported and mailed. An invalid
                        // one is skipped here without a log entry or status change.
                        bool isValidPackage = EmailManagerBLL.IsValidateEmailPackage(rpt, rpv);
                        if (isValidPackage)
                        {
                            CreatePDFExporToDisk(rpt, rpv);
                        }
                    }
                    catch (Exception ex)
                    {
                        BaseDAL.LogMessage(ex.Message + ". " + Environment.NewLine + " ReportEmailSchedulerBLL.SendQueuedEmails. _reportPath=" + _reportPath + ", _attachmentPath=" + _attachmentPath, System.Reflection.MethodBase.GetCurrentMethod().Name, "Error", ex, rel, rpt, rpv, "LogData: ex, T1=queuedEmail, T2=rpt, T3=rpv");
                    }
                }
            }
            catch (Exception ex)
            {
                BaseDAL.LogMessage(ex);
            }
        }

        private static void CreatePDFExporToDisk(ReporterEntity rpt, ReportParameterValuesEntity rpv, bool emailReport = true)
        {
            ReportDocument myReportDocument = new ReportDocument();
            try
            {
                string fileName = LTBaseWebBLL.GetPDFFileName(rpt, rpv);
                // Paths are joined with a backslash: an _attachmentPath of D:\Att and a file name
                // of R.pdf give D:\Att\R.pdf. The report template is found the same way under
                // _reportPath.
                string filePath = string.Format(@"{0}\{1}", _attachmentPath, fileName);

                // These are stored on rpv before export, so EmailPDFReport and
                // SaveReportAsAttachment, which receive rpv, can read the written file's path and
                // name.
                rpv.AttachmentValues.AttachmentFilePath = filePath;
                rpv.AttachmentValues.AttachmentFileName = fileName;

                // Create PDF file.
                myReportDocument.FileName = string.Format(@"{0}\{1}", _reportPath, rpt.Reportname);

                //Set Crystal Report Parameter Values
                if (rpt.DateFrom) { myReportDocument.SetParameterValue("@DateFrom", rpv.DateFrom); }
                if (rpt.DateTo) { myReportDocument.SetParameterValue("@DateTo", rpv.DateTo); }
                if (rpt.UserID) { myReportDocument.SetParameterValue("@USERID", rpv.UserName); }
                if (rpt.CompanyID_Active) { myReportDocument.SetParameterValue("@CompanyID", rpv.CompanyID); }
                // Each flag on the report definition decides whether the matching parameter is
                // sent; a parameter whose flag is off is left unset on the document.
                if (rpt.FieldActiveValues.FLD01Active) { myReportDocument.SetParameterValue("@FLD01", rpv.FieldValues.FLD01); }
                if (rpt.FieldActiveValues.FLD02Active) { myReportDocument.SetParameterValue("@FLD02", rpv.FieldValues.FLD02); }
                if (rpt.FieldActiveValues.FLD03Active) { myReportDocument.SetParameterValue("@FLD03", rpv.FieldValues.FLD03); }
                if (rpt.FieldActiveValues.FLD04Active) { myReportDocument.SetParameterValue("@FLD04", rpv.FieldValues.FLD04); }
                if (rpt.FieldActiveValues.FLD05Active) { myReportDocument.SetParameterValue("@FLD05", rpv.FieldValues.FLD05); }
                if (rpt.FieldActiveValues.FLD06Active) { myReportDocument.SetParameterValue("@FLD06", rpv.FieldValues.FLD06); }
                if (rpt.FieldActiveValues.FLD07Active) { myReportDocument.SetParameterValue("@FLD07", rpv.FieldValues.FLD07); }
                if (rpt.FieldActiveValues.FLD08Active) { myReportDocument.SetParameterValue("@FLD08", rpv.FieldValues.FLD08); }
                if (rpt.FieldActiveValues.FLD09Active) { myReportDocument.SetParameterValue("@FLD09", rpv.FieldValues.FLD09); }
                if (rpt.FieldActiveValues.FLD10Active) { myReportDocument.SetParameterValue("@FLD10", rpv.FieldValues.FLD10); }
                if (rpt.FieldActiveValues.FLD11Active) { myReportDocument.SetParameterValue("@FLD11", rpv.FieldValues.FLD11); }
                if (rpt.FieldActiveValues.FLD12Active) { myReportDocument.SetParameterValue("@FLD12", rpv.FieldValues.FLD12); }
                if (rpt.FieldActiveValues.FLD13Active) { myReportDocument.SetParameterValue("@FLD13", rpv.FieldValues.FLD13); }
                if (rpt.FieldActiveValues.FLD14Active) { myReportDocument.SetParameterValue("@FLD14", rpv.FieldValues.FLD14); }
                if (rpt.FieldActiveValues.FLD15Active) { myReportDocument.SetParameterValue("@FLD15", rpv.FieldValues.FLD15); }

                // Set on every report, whatever the flags above say.
                myReportDocument.SetParameterValue("@FooterNotes", AssemblyVersion.GetReportFooterNotes());

                //Set CR Database Connection
                ReporterBLL.SetReportConnection(myReportDocument);

                // Export happens only after all parameters and the database connection are set,
                // and it writes to the path stored on rpv above.
                myReportDocument.ExportToDisk(ExportFormatType.PortableDocFormat, rpv.AttachmentValues.AttachmentFilePath);
                myReportDocument.Dispose();

                //Email PDF as attachment
                if (emailReport)
                {
                    EmailManagerBLL.EmailPDFReport(rpt, rpv);
                }

                // Save the report as attachment if required
                if (rpv.SaveAttachments)
                {
                    ReporterBLL.SaveReportAsAttachment(rpv);
                }
            }
            catch (Exception ex)
            {
                // Any exception from path building, parameter setting, export, emailing or saving
                // lands here and is logged with both paths and the report name.
                BaseDAL.LogMessage(ex.Message, System.Reflection.MethodBase.GetCurrentMethod().Name, "Error", ex, "reportPath: " + _reportPath + ", attachmentPath: " + _attachmentPath + ", reportName: " + rpt.Reportname, rpt, rpv, "LogData: ex, T1=queuedEmail, T2=rpt, T3=rpv");
                EmailDAL.ReportEmail_UpdateStatus(rpv.ReportEmailID, "Error", ex.Message);//If there is any error, set as error, otherwise it will need to be sent again.
            }
            finally
            {
                // Runs on success and on failure, so the report document is closed and released
                // either way.
                myReportDocument.Close();
                myReportDocument.Dispose();
            }
        }

        /// <summary>
        /// Send pending Queued Emails.
        /// </summary>
        public static void SendEmailNotifications(string applicationName, string _attachmentPath)
        {
            try
            {
                // Only email log entries from this source, for the given application and the
                // static _processSource, are fetched.
                const string emailSource = "BusinessIntelligence.EmailLog";

                List<LinkEmailEntity> leel = EmailDAL.GetEmailToSend(applicationName, emailSource, _processSource);

                foreach (LinkEmailEntity lee in leel)
                {
                    // The parameter _attachmentPath hides the static field of the same name.
                    // Execute passes the static value, so in a normal run both hold the same path.
                    lee.AttachmentPath = _attachmentPath;
                    EmailManagerBLL.SendEmail(lee);
                }
            }
            catch (Exception ex)
            {
                BaseDAL.LogMessage(ex);
            }
        }
    }
    #endregion
}
