/*
 * Drives report emails from a DevExpress grid: binds the report's query result to the grid, checks
 * and counts the selected rows, and queues a control record with its recipient emails for later
 * sending. Only rows that are selected and also have AllowSelect true take part in validation and
 * counting. The grid QueueEmails overload reads company and user from the web session and clears
 * the grid selection afterwards. The other overload takes those values from a report schedule and
 * works from a list of report entities, with no grid involved.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Management;
using CYRINO.CORE.Entities;
using CYRINO.CORE.DAL;
using Newtonsoft.Json;
using DevExpress.Web;

namespace CYRINO.CORE.BLL
{
    /// <summary>
    /// All members are static and work on the grid or entities passed in; the class keeps no state
    /// of its own.
    /// </summary>
    public class EmailReportsBLL: BaseDAL
    {
        /// <summary>
        /// Returns true only if every eligible selected row has valid To, CC and BCC values.
        /// </summary>
        public static bool ValidateEmailAddresses(ASPxGridView gMain)
        {
            bool isValidEmail = true;

            try
            {
                // Only visible rows are indexed, so the loop visits rows by their visible index.
                int rowCount = gMain.VisibleRowCount;
                if (rowCount > 0)
                {
                    for (int i = 0; i < rowCount; i++)
                    {
                        if (gMain.Selection.IsRowSelected(i))
                        {
                            // A row whose AllowSelect value is false is skipped even when it is
                            // selected, so its addresses are never checked.
                            if (LTDevExpressBLL.GetGridFieldValue(gMain, i, "AllowSelect"))
                            {
                                object emailTo = gMain.GetRowValues(i, "EmailTo");
                                object emailCC = gMain.GetRowValues(i, "EmailCC");
                                object emailBCC = gMain.GetRowValues(i, "EmailBCC");

                                // A null To value is not checked and does not fail the row; a
                                // non-null To must contain only valid entries.
                                if (emailTo != null)
                                {
                                    if (EmailManagerBLL.IsEmailValid(emailTo.ToString()) == false)
                                    {
                                        isValidEmail = false;
                                    }
                                }

                                // CC and BCC may be empty, but any address they contain must
                                // parse.
                                if (EmailManagerBLL.IsEmailValidOrEmpty(emailCC) == false)
                                {
                                    isValidEmail = false;
                                }

                                if (EmailManagerBLL.IsEmailValidOrEmpty(emailBCC) == false)
                                {
                                    isValidEmail = false;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A grid error is logged and the flag is returned as it stood, so a failure
                // part-way through can still return true.
                LogMessage(ex);
            }
            return isValidEmail;
        }

        /// <summary>
        /// Counts the rows that QueueEmails would pick up, using the same selected-and-AllowSelect
        /// filter as ValidateEmailAddresses.
        /// </summary>
        public static int GetSelectedRowCount(ASPxGridView gMain)
        {
            int selectedRowCount = 0;
            try
            {
                int rowCount = gMain.VisibleRowCount;
                if (rowCount > 0)
                {
                    for (int i = 0; i < rowCount; i++)
                    {
                        if (gMain.Selection.IsRowSelected(i))
                        {
                            // E.g. five visible rows with three selected, one of them with
                            // AllowSelect false, gives a count of 2.
                            if (LTDevExpressBLL.GetGridFieldValue(gMain, i, "AllowSelect"))
                            {
                                selectedRowCount = selectedRowCount + 1;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On error, the count reached so far is returned.
                LogMessage(ex);
            }
            return selectedRowCount;
        }

        public static string QueueEmails(ReporterEntity rpt, string emailSubject, ASPxGridView gMain)
        {
            string statusMsg = string.Empty;
            try
            {

                // The control record groups every recipient email queued by this one request.
                EmailEntity emailEntity = new EmailEntity();
                // Company and user come from the current web session, so this overload needs a
                // live request context.
                emailEntity.CompanyID = LTBaseWebBLL.GetCompanyCode(true);
                emailEntity.ReportID = rpt.ID.ToString();
                emailEntity.EmailSubject = emailSubject;
                emailEntity.UserID = LTBaseWebBLL.GetUserID();

                // The control record is inserted first because its returned ID is stored on the
                // entity that ReportEmail_Insert receives next.
                emailEntity.ID = ReporterDAL.ReportEmailControl_Insert(emailEntity);

                // The recipient list is built from the grid's current selection, so it must be
                // read before the selection is cleared below.
                emailEntity.ReportEmails = ReporterBLL.GetReportEmailList(gMain, rpt);
                ReporterDAL.ReportEmail_Insert(emailEntity);

                // Clearing the selection and rebinding stops the same rows from being queued twice
                // by a repeated submit.
                gMain.Selection.UnselectAll();
                gMain.DataBind();

            }
            catch (Exception ex)
            {
                LogMessage(ex);
                throw;
            }
            finally
            {
                // A failure is logged and passed on to the caller, so the caller gets this queued
                // message only when queuing succeeded.
                statusMsg = string.Format("Email(s) have been queued for processing. Please review menu 'Email Log -> PDF Report Email Log' for progress status.");
            }

            return statusMsg;

        }




        /// <summary>
        /// Scheduled variant: every value comes from the schedule, report and parameters, and
        /// nothing is read from a web session or a grid.
        /// </summary>
        public static string QueueEmails(ReporterEntity rpt,  List<EmailReportEntity> redl, ReportScheduleEntity rsl, ReportParameterValuesEntity rpv)
        {
            string statusMsg = string.Empty;
            try
            {

                // ReportEmailSetupID and EmailSendMode are copied from the schedule; the grid
                // overload leaves them unset.
                EmailEntity emailEntity = new EmailEntity();
                emailEntity.CompanyID = rsl.CompanyID;
                emailEntity.ReportID = rpt.ID.ToString();
                emailEntity.EmailSubject = rsl.EmailSubject;
                emailEntity.UserID = rsl.UserID;
                emailEntity.ReportEmailSetupID = rsl.ReportEmailSetupID;
                emailEntity.EmailSendMode = rsl.EmailSendMode;

                // As in the grid overload, the control record is inserted first so that its ID is
                // set before the recipient emails are inserted.
                emailEntity.ID = ReporterDAL.ReportEmailControl_Insert(emailEntity);
                emailEntity.ReportEmails = ReporterBLL.GetReportEmailList(redl, rpt, rpv, rsl);
                ReporterDAL.ReportEmail_Insert(emailEntity);
                // Set only when queuing succeeded. A failure is logged and an empty message
                // returned, so the scheduler goes on with its other schedules.
                statusMsg = string.Format("Email(s) have been queued for processing. Please review the 'Report Email Log' menu for progress status.");

            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the caller sees only the empty
                // status message.
                LogMessage(ex);
            }

            return statusMsg;

        }


        /// <summary>
        /// Runs the report's email query and shows the result in the grid, building the grid's
        /// columns the first time only.
        /// </summary>
        public static void BindReportDataGrid(ReporterEntity rpt, ReportParameterValuesEntity rpv, ASPxGridView gMain)
        {

            // The current user's name is set on the report before the select script is built, so
            // the script can use it.
            rpt.UserName = LTBaseWebBLL.GetUserName();
            // The query text comes from FormatEmailSelectScript and runs as a plain command
            // string.
            DataTable dt = UtilityDAL.GetDataTableUsingStringCommand(ReporterBLL.FormatEmailSelectScript(rpt, rpv));
            gMain.DataSource = dt;


            // Columns are built only when the grid has exactly one column, its initial state; once
            // built it has more, so later calls keep the existing columns.
            if (gMain.Columns.Count == 1)
            {
                gMain.Columns.Clear();

                // The selection checkbox column is the source of the selection that
                // ValidateEmailAddresses, GetSelectedRowCount and QueueEmails read.
                GridViewCommandColumn commandColumn = new GridViewCommandColumn();
                commandColumn.Width = Unit.Pixel(20);
                commandColumn.ShowSelectCheckbox = true;
                // With AllPages, "select all" selects rows on every page, not only the one shown.
                commandColumn.SelectAllCheckboxMode = GridViewSelectAllCheckBoxMode.AllPages;
                gMain.Columns.Add(commandColumn);

                // A hidden ID column is added so that KeyFieldName below has a field, whatever the
                // query returns.
                GridViewDataTextColumn idColumn = new GridViewDataTextColumn();
                idColumn.Visible = false;
                idColumn.FieldName = "ID";
                gMain.Columns.Add(idColumn);

                // One text column is added per query column, captioned with the column name as it
                // stands.
                foreach (DataColumn thisColumn in dt.Columns)
                {
                    GridViewDataTextColumn textColumn = new GridViewDataTextColumn();
                    textColumn.FieldName = thisColumn.ColumnName;
                    string sColumnName = thisColumn.ColumnName;
                    textColumn.Caption = sColumnName;
                    // These columns stay in the grid so their values can be read per row, such as
                    // EmailBody and AllowSelect, but they are hidden from the user.
                    if ((sColumnName == "DateFrom") ||
                        (sColumnName == "DateTo") ||
                        (sColumnName == "UserID") ||
                        (sColumnName == "ID") ||
                        (sColumnName == "FLD01") ||
                        (sColumnName == "FLD02") ||
                        (sColumnName == "FLD03") ||
                        (sColumnName == "FLD04") ||
                        (sColumnName == "FLD05") ||
                        (sColumnName == "FLD06") ||
                        (sColumnName == "FLD07") ||
                        (sColumnName == "FLD08") ||
                        (sColumnName == "FLD09") ||
                        (sColumnName == "FLD10") ||
                        (sColumnName == "FLD11") ||
                        (sColumnName == "FLD12") ||
                        (sColumnName == "FLD13") ||
                        (sColumnName == "FLD14") ||
                        (sColumnName == "FLD15") ||
                        (sColumnName == "AttachmentSourcePrimaryKey") ||
                        (sColumnName == "AttachmentReference") ||
                        (sColumnName == "AttachmentDescription") ||
                        (sColumnName == "AttachmentModuleName") ||
                        (sColumnName == "AttachmentFileDescription") ||
                        (sColumnName == "EmailBody") ||
                        (sColumnName == "EmailSourceReference") ||
                        (sColumnName == "EmailRecipientReference") ||
                        (sColumnName == "AttachmentApplicationName") ||
                        (sColumnName == "AllowSelect")
                        )
                    {
                        textColumn.Visible = false;
                    }

                    gMain.Columns.Add(textColumn);


                }


                // Setting ID as the key lets the grid track the selection by row key across pages
                // and rebinds.
                gMain.KeyFieldName = "ID";
                // DataBind is called here only when the columns were just built; on later calls
                // this method sets the DataSource but does not bind.
                gMain.DataBind();

            }

        }



    }


}
