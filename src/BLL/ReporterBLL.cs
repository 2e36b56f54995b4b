/*
 * Drives the parameter-driven report flow for a web front end. It sets up the parameter input
 * controls on a page and reads their values back. It builds ReportEmail entries from a grid
 * selection or a stored list, and maps those entries or schedule rows into a
 * ReportParameterValuesEntity. That entity then fills placeholders in SQL scripts and Crystal
 * report parameters. A Crystal report is loaded, given parameters, pointed at the database taken
 * from the connection string, and exported to a PDF whose name goes into session state; the PDF
 * can then be stored as an attachment. The ReporterEntity flags (DateFrom, DateTo, FLDnnActive)
 * decide which values are copied or substituted at every step, so these methods must all use the
 * same report definition.
 */
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using DevExpress.Spreadsheet;
using DevExpress.Utils;
using DevExpress.Web;
using CYRINO.CORE.DAL;
using CYRINO.CORE.Entities;
using CYRINO.CORE.Utilities;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Web.UI.WebControls;

namespace CYRINO.CORE.BLL
{
    public class ReporterBLL
    {
        /// <summary>
        /// Same as the full overload but with an empty starting value, so text boxes start blank
        /// and no combo item is preselected by value.
        /// </summary>
        public static void ConfigureReportParameter(bool fldActive,
                                            int fieldType,
                                            String fieldScript,
                                            String fieldDefault,
                                            ASPxComboBox combo,
                                            TextBox txt,
                                            ASPxButton btn)
        {
            ConfigureReportParameter(fldActive, fieldType, fieldScript, fieldDefault, combo, txt, btn, String.Empty);
        }
        /// <summary>
        /// Shows one of the three input controls for a report field and hides the other two.
        /// fieldType 1 shows the text box plus its lookup button, 2 shows the combo, and any other
        /// value shows a plain text box. When fldActive is false all three are hidden and
        /// fieldValue is ignored.
        /// </summary>
        public static void ConfigureReportParameter(bool fldActive,
                                            int fieldType,
                                            String fieldScript,
                                            String fieldDefault,
                                            ASPxComboBox combo,
                                            TextBox txt,
                                            ASPxButton btn,
                                            String fieldValue)
        {
            if (fldActive == true)
            {
                // Only a type 2 field with a non-empty script gets its combo bound, so a combo
                // with no script stays empty. fieldScript must not be null for an active field,
                // because Length is read before fieldType is checked.
                if (fieldScript.Length > 0 && fldActive == true && fieldType == 2)
                {
                    // The script's result must expose ID and DESCRIPTION columns, because those
                    // are the value and text fields bound on the next lines.
                    combo.DataSource = CYRINO.CORE.DAL.ReporterDAL.GetDropdownList(fieldScript);
                    combo.ValueField = "ID";
                    combo.TextField = "DESCRIPTION";
                    // Binding happens before Value is assigned further down, so fieldValue can
                    // match one of the freshly bound items. The default text is set first and can
                    // be replaced by that later value.
                    combo.DataBind();
                    combo.Text = fieldDefault;
                }
                if (fieldType == 1)
                {
                    combo.Visible = false;
                    // fldActive is always true on this branch, so the text box and the lookup
                    // button are both shown.
                    txt.Visible = fldActive;
                    btn.Visible = fldActive;
                    txt.Text = fieldValue;
                }
                else if (fieldType == 2)
                {
                    combo.Visible = fldActive;
                    combo.Value = fieldValue;
                    txt.Visible = false;
                    btn.Visible = false;
                }
                else
                {
                    txt.Visible = true;
                    txt.Text = fieldValue;
                    combo.Visible = false;
                    btn.Visible = false;
                }
            }
            else
            {
                txt.Visible = false;
                combo.Visible = false;
                btn.Visible = false;
            }
        }
        /// <summary>
        /// Copies each stored email report into a new ReportEmail, keeping only the dates and FLD
        /// values that the report definition enables. A disabled field stays at the
        /// FieldValueEntity default even when the source has a value. Every entry gets rsl.UserName
        /// as its owner, while the inner email values keep the source entry's own UserName. An
        /// empty redl gives an empty list.
        /// </summary>
        public static List<CYRINO.CORE.Entities.ReportEmail> GetReportEmailList(List<EmailReportEntity> redl, ReporterEntity rpt, ReportParameterValuesEntity rpv, ReportScheduleEntity rsl)
        {
            List<CYRINO.CORE.Entities.ReportEmail> redl_select = new List<ReportEmail>();
            try
            {
                foreach (EmailReportEntity eReport in redl)
                {
                    ReportEmail rpe = new ReportEmail();
                    rpe.ID = eReport.ID;
                    rpe.UserName = rsl.UserName;
                    // The EmailValueEntity is rebuilt rather than shared, so later changes to an
                    // entry do not reach the source list. Subject and From are not carried over
                    // here.
                    rpe.EmailValues = new EmailValueEntity()
                    {
                        ID = eReport.ID,
                        Username = eReport.UserName,
                        EmailTo = eReport.EmailValues.EmailTo,
                        EmailCC = eReport.EmailValues.EmailCC,
                        EmailBCC = eReport.EmailValues.EmailBCC,
                        EmailBody = eReport.EmailValues.EmailBody,
                        EmailSourceReference = eReport.EmailValues.EmailSourceReference,
                        EmailRecipientReference = eReport.EmailValues.EmailRecipientReference
                    };
                    // The date flags gate the copy. With rpt.DateFrom false, rpe.DateFrom keeps
                    // its default, and ReplaceReportScriptWithParameters will not read it either.
                    if (rpt.DateFrom)
                    {
                        rpe.DateFrom = eReport.DateFrom;
                    }
                    if (rpt.DateTo)
                    {
                        rpe.DateTo = eReport.DateTo;
                    }
                    FieldValueEntity fve = new FieldValueEntity();
                    if (rpt.FieldActiveValues.FLD01Active)
                    {
                        fve.FLD01 = eReport.FieldValues.FLD01;
                    }
                    if (rpt.FieldActiveValues.FLD02Active)
                    {
                        fve.FLD02 = eReport.FieldValues.FLD02;
                    }
                    if (rpt.FieldActiveValues.FLD03Active)
                    {
                        fve.FLD03 = eReport.FieldValues.FLD03;
                    }
                    if (rpt.FieldActiveValues.FLD04Active)
                    {
                        fve.FLD04 = eReport.FieldValues.FLD04;
                    }
                    if (rpt.FieldActiveValues.FLD05Active)
                    {
                        fve.FLD05 = eReport.FieldValues.FLD05;
                    }
                    if (rpt.FieldActiveValues.FLD06Active)
                    {
                        fve.FLD06 = eReport.FieldValues.FLD06;
                    }
                    if (rpt.FieldActiveValues.FLD07Active)
                    {
                        fve.FLD07 = eReport.FieldValues.FLD07;
                    }
                    if (rpt.FieldActiveValues.FLD08Active)
                    {
                        fve.FLD08 = eReport.FieldValues.FLD08;
                    }
                    if (rpt.FieldActiveValues.FLD09Active)
                    {
                        fve.FLD09 = eReport.FieldValues.FLD09;
                    }
                    if (rpt.FieldActiveValues.FLD10Active)
                    {
                        fve.FLD10 = eReport.FieldValues.FLD10;
                    }
                    if (rpt.FieldActiveValues.FLD11Active)
                    {
                        fve.FLD11 = eReport.FieldValues.FLD11;
                    }
                    if (rpt.FieldActiveValues.FLD12Active)
                    {
                        fve.FLD12 = eReport.FieldValues.FLD12;
                    }
                    if (rpt.FieldActiveValues.FLD13Active)
                    {
                        fve.FLD13 = eReport.FieldValues.FLD13;
                    }
                    if (rpt.FieldActiveValues.FLD14Active)
                    {
                        fve.FLD14 = eReport.FieldValues.FLD14;
                    }
                    if (rpt.FieldActiveValues.FLD15Active)
                    {
                        fve.FLD15 = eReport.FieldValues.FLD15;
                    }
                    rpe.FieldValues = fve;
                    // Attachment data is treated as optional. If copying it throws, for example
                    // because the source has no AttachmentValues, the exception is swallowed and
                    // the entry is still added without attachment values.
                    try
                    {
                        rpe.AttachmentValues = new AttachmentValueEntity()
                        {
                            AttachmentApplicationName = eReport.AttachmentValues.AttachmentApplicationName,
                            AttachmentSourcePrimaryKey = eReport.AttachmentValues.AttachmentSourcePrimaryKey,
                            AttachmentReference = eReport.AttachmentValues.AttachmentReference,
                            AttachmentDescription = eReport.AttachmentValues.AttachmentDescription,
                            AttachmentModuleName = eReport.AttachmentValues.AttachmentModuleName,
                            AttachmentFileDescription = eReport.AttachmentValues.AttachmentFileDescription
                        };
                    }
                    catch (Exception)
                    {
                    }
                    redl_select.Add(rpe);
                }
            }
            catch (Exception)
            {
                throw;
            }
            return redl_select;
        }
        /// <summary>
        /// Builds the same ReportEmail list from the rows a user selected in a grid. It reads cells
        /// by column name, so the grid's data source must expose ID, UserID, the Email* columns,
        /// the enabled FLD columns and, optionally, the Attachment* columns.
        /// </summary>
        public static List<CYRINO.CORE.Entities.ReportEmail> GetReportEmailList(ASPxGridView grid, ReporterEntity rpt)
        {
            // VisibleRowCount is captured once. The loop runs over visible row indexes 0 to count
            // minus 1, so rows hidden by paging or filtering are never read.
            int visibleCount = grid.VisibleRowCount;
            List<CYRINO.CORE.Entities.ReportEmail> redl_select = new List<ReportEmail>();
            try
            {
                if (visibleCount > 0)
                {
                    for (int i = 0; i < visibleCount; i++)
                    {
                        // A row is taken only when it is both selected and its AllowSelect cell is
                        // true. For example, a selected row whose AllowSelect is false is skipped.
                        if (grid.Selection.IsRowSelected(i) == true && LTDevExpressBLL.GetGridFieldValue(grid, i, "AllowSelect") == true)
                        {
                            ReportEmail rpe = new ReportEmail();
                            // Each cell is turned into text with ToString. A database null usually
                            // arrives as DBNull and becomes an empty string, but a missing column
                            // or a true null reference would throw here.
                            rpe.ID = grid.GetRowValues(i, "ID").ToString();
                            rpe.UserName = grid.GetRowValues(i, "UserID").ToString();
                            rpe.EmailValues = new EmailValueEntity()
                            {
                                EmailTo = grid.GetRowValues(i, "EmailTo").ToString(),
                                EmailCC = grid.GetRowValues(i, "EmailCC").ToString(),
                                EmailBCC = grid.GetRowValues(i, "EmailBCC").ToString(),
                                EmailBody = grid.GetRowValues(i, "EmailBody").ToString(),
                                EmailSourceReference = grid.GetRowValues(i, "EmailSourceReference").ToString(),
                                EmailRecipientReference = grid.GetRowValues(i, "EmailRecipientReference").ToString()
                            };
                            if (rpt.DateFrom)
                            {
                                // Convert.ToDateTime needs the cell to hold a date or a parseable
                                // value. These columns are read only when the report uses the
                                // matching date.
                                rpe.DateFrom = Convert.ToDateTime(grid.GetRowValues(i, "DateFrom"));
                            }
                            if (rpt.DateTo)
                            {
                                rpe.DateTo = Convert.ToDateTime(grid.GetRowValues(i, "DateTo"));
                            }
                            FieldValueEntity fve = new FieldValueEntity();
                            if (rpt.FieldActiveValues.FLD01Active)
                            {
                                fve.FLD01 = grid.GetRowValues(i, "FLD01").ToString();
                            }
                            if (rpt.FieldActiveValues.FLD02Active)
                            {
                                fve.FLD02 = grid.GetRowValues(i, "FLD02").ToString();
                            }
                            if (rpt.FieldActiveValues.FLD03Active)
                            {
                                fve.FLD03 = grid.GetRowValues(i, "FLD03").ToString();
                            }
                            if (rpt.FieldActiveValues.FLD04Active)
                            {
                                fve.FLD04 = grid.GetRowValues(i, "FLD04").ToString();
                            }
                            if (rpt.FieldActiveValues.FLD05Active)
                            {
                                fve.FLD05 = grid.GetRowValues(i, "FLD05").ToString();
                            }
                            if (rpt.FieldActiveValues.FLD06Active)
                            {
                                fve.FLD06 = grid.GetRowValues(i, "FLD06").ToString();
                            }
                            if (rpt.FieldActiveValues.FLD07Active)
                            {
                                fve.FLD07 = grid.GetRowValues(i, "FLD07").ToString();
                            }
                            if (rpt.FieldActiveValues.FLD08Active)
                            {
                                fve.FLD08 = grid.GetRowValues(i, "FLD08").ToString();
                            }
                            if (rpt.FieldActiveValues.FLD09Active)
                            {
                                fve.FLD09 = grid.GetRowValues(i, "FLD09").ToString();
                            }
                            if (rpt.FieldActiveValues.FLD10Active)
                            {
                                fve.FLD10 = grid.GetRowValues(i, "FLD10").ToString();
                            }
                            if (rpt.FieldActiveValues.FLD11Active)
                            {
                                fve.FLD11 = grid.GetRowValues(i, "FLD11").ToString();
                            }
                            if (rpt.FieldActiveValues.FLD12Active)
                            {
                                fve.FLD12 = grid.GetRowValues(i, "FLD12").ToString();
                            }
                            if (rpt.FieldActiveValues.FLD13Active)
                            {
                                fve.FLD13 = grid.GetRowValues(i, "FLD13").ToString();
                            }
                            if (rpt.FieldActiveValues.FLD14Active)
                            {
                                fve.FLD14 = grid.GetRowValues(i, "FLD14").ToString();
                            }
                            if (rpt.FieldActiveValues.FLD15Active)
                            {
                                fve.FLD15 = grid.GetRowValues(i, "FLD15").ToString();
                            }
                            rpe.FieldValues = fve;
                            // As in the list overload, attachment columns are optional. A failure
                            // reading them is swallowed and the row is still added.
                            try
                            {
                                rpe.AttachmentValues = new AttachmentValueEntity()
                                {
                                    AttachmentApplicationName = grid.GetRowValues(i, "AttachmentApplicationName").ToString(),
                                    AttachmentSourcePrimaryKey = grid.GetRowValues(i, "AttachmentSourcePrimaryKey").ToString(),
                                    AttachmentReference = grid.GetRowValues(i, "AttachmentReference").ToString(),
                                    AttachmentDescription = grid.GetRowValues(i, "AttachmentDescription").ToString(),
                                    AttachmentModuleName = grid.GetRowValues(i, "AttachmentModuleName").ToString(),
                                    AttachmentFileDescription = grid.GetRowValues(i, "AttachmentFileDescription").ToString()
                                };
                            }
                            catch (Exception)
                            {
                            }
                            redl_select.Add(rpe);
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return redl_select;
        }
        /// <summary>
        /// Maps one ReportEmail into the parameter entity used for script substitution, Crystal
        /// parameters and attachment saving. EmailValues may be null and is then left unset, but
        /// AttachmentValues and FieldValues must be present, because they are read without a check.
        /// </summary>
        public static ReportParameterValuesEntity TransformReportEmailsToRPV(ReportEmail re)
        {
            ReportParameterValuesEntity rpv = new ReportParameterValuesEntity();
            // ReportEmailID links the run back to the email entry. The schedule transform sets
            // ReportScheduleID instead.
            rpv.ReportEmailID = re.ID;
            rpv.DateFrom = re.DateFrom;
            rpv.DateTo = re.DateTo;
            rpv.UserName = re.UserName;
            rpv.CompanyID = re.CompanyID;
            if (re.EmailValues != null)
            {
                rpv.EmailValues = new EmailValueEntity()
                {
                    EmailSubject = re.EmailValues.EmailSubject,
                    EmailFrom = re.EmailValues.EmailFrom,
                    EmailTo = re.EmailValues.EmailTo,
                    EmailCC = re.EmailValues.EmailCC,
                    EmailBCC = re.EmailValues.EmailBCC,
                    EmailBody = re.EmailValues.EmailBody,
                    EmailSourceReference = re.EmailValues.EmailSourceReference,
                    EmailRecipientReference = re.EmailValues.EmailRecipientReference
                };
            }
            rpv.AttachmentValues = new AttachmentValueEntity()
            {
                AttachmentDescription = re.AttachmentValues.AttachmentDescription,
                AttachmentFileDescription = re.AttachmentValues.AttachmentFileDescription,
                AttachmentFileName = re.AttachmentValues.AttachmentFileName,
                AttachmentFilePath = re.AttachmentValues.AttachmentFilePath,
                AttachmentModuleName = re.AttachmentValues.AttachmentModuleName,
                AttachmentReference = re.AttachmentValues.AttachmentReference,
                AttachmentSourcePrimaryKey = re.AttachmentValues.AttachmentSourcePrimaryKey
            };
            // SaveAttachments is turned on only when a non-empty source key exists. A null or ""
            // key leaves the flag at its default, so no attachment header is written for that run.
            if (rpv.AttachmentValues.AttachmentSourcePrimaryKey != null && rpv.AttachmentValues.AttachmentSourcePrimaryKey.Length > 0)
            {
                rpv.SaveAttachments = true;
            }
            // All fifteen values are copied whatever the active flags say. The flags are applied
            // later, when the script or report reads the values.
            rpv.FieldValues = new FieldValueEntity()
            {
                FLD01 = re.FieldValues.FLD01,
                FLD02 = re.FieldValues.FLD02,
                FLD03 = re.FieldValues.FLD03,
                FLD04 = re.FieldValues.FLD04,
                FLD05 = re.FieldValues.FLD05,
                FLD06 = re.FieldValues.FLD06,
                FLD07 = re.FieldValues.FLD07,
                FLD08 = re.FieldValues.FLD08,
                FLD09 = re.FieldValues.FLD09,
                FLD10 = re.FieldValues.FLD10,
                FLD11 = re.FieldValues.FLD11,
                FLD12 = re.FieldValues.FLD12,
                FLD13 = re.FieldValues.FLD13,
                FLD14 = re.FieldValues.FLD14,
                FLD15 = re.FieldValues.FLD15
            };
            return rpv;
        }
        public static ReportParameterValuesEntity TransformReportScheduleProcessListToRPV(ReportScheduleEntity rspl)
        {
            ReportParameterValuesEntity rpv = new ReportParameterValuesEntity();
            rpv.DateFrom = rspl.DateFrom;
            rpv.DateTo = rspl.DateTo;
            rpv.UserName = rspl.UserName;
            rpv.UserID = rspl.UserID;
            rpv.CompanyID = rspl.CompanyID;
            rpv.ReportScheduleID = rspl.ID;
            rpv.FieldValues = new FieldValueEntity()
            {
                FLD01 = rspl.FieldValues.FLD01,
                FLD02 = rspl.FieldValues.FLD02,
                FLD03 = rspl.FieldValues.FLD03,
                FLD04 = rspl.FieldValues.FLD04,
                FLD05 = rspl.FieldValues.FLD05,
                FLD06 = rspl.FieldValues.FLD06,
                FLD07 = rspl.FieldValues.FLD07,
                FLD08 = rspl.FieldValues.FLD08,
                FLD09 = rspl.FieldValues.FLD09,
                FLD10 = rspl.FieldValues.FLD10,
                FLD11 = rspl.FieldValues.FLD11,
                FLD12 = rspl.FieldValues.FLD12,
                FLD13 = rspl.FieldValues.FLD13,
                FLD14 = rspl.FieldValues.FLD14,
                FLD15 = rspl.FieldValues.FLD15
            };
            return rpv;
        }
        /// <summary>
        /// Reads a field's current input as a string. An inactive field always gives an empty
        /// string. For a combo (type 2), isValue picks the bound value or the shown text. Every
        /// other type reads the text box and ignores isValue.
        /// </summary>
        public static String GetReportObjectValue(Boolean fieldActive, int fieldType, TextBox txt, ASPxComboBox cb, Boolean isValue)
        {
            String retValue = String.Empty;
            if (fieldActive)
            {
                if (fieldType == 2)
                {
                    if (isValue)
                    {
                        retValue = LTHelper.GetObjectValue(cb);
                    }
                    else
                    {
                        retValue = LTHelper.GetObjectText(cb);
                    }
                }
                else
                {
                    retValue = LTHelper.GetObjectValue(txt);
                }
            }
            return retValue;
        }
        /// <summary>
        /// Fills the default email setup's data script. The first setup with IsDefault true is
        /// used. If none is marked default, Find returns null and reading DataScript throws a
        /// NullReferenceException, so callers need a default setup.
        /// </summary>
        public static String FormatEmailSelectScript(ReporterEntity rpt, ReportParameterValuesEntity rpv)
        {
            String emailSelectScript = rpt.EmailSetupValues.Find
                                                    (delegate (EmailSetupEntity r) { return r.IsDefault == true; })
                                                    .DataScript;
            return (ReplaceReportScriptWithParameters(rpt, rpv, emailSelectScript));
        }
        /// <summary>
        /// Lets the caller supply the script directly, so the default email setup is not required
        /// to provide it.
        /// </summary>
        public static String FormatEmailSelectScript(ReporterEntity rpt, ReportParameterValuesEntity rpv, String dataScript)
        {
            return (ReplaceReportScriptWithParameters(rpt, rpv, dataScript));
        }
        /// <summary>
        /// Fills the report's ShowDataScript with the current parameter values, ready to run as the
        /// report's query.
        /// </summary>
        public static String FormatQueryScript(ReporterEntity rpt, ReportParameterValuesEntity rpv)
        {
            return (ReplaceReportScriptWithParameters(rpt, rpv, rpt.ShowDataScript));
        }
        public static String ReplaceReportScriptWithParameters(ReporterEntity rpt, ReportParameterValuesEntity rpv, String script)
        {
            EmailSetupEntity emailSetupValue = null;
            emailSetupValue = rpt.EmailSetupValues.Find
                                                    (delegate (EmailSetupEntity r) { return r.IsDefault == true; });

            // UserName is put into both {@UserID} and {@UserName}, and rpv.UserID is not used
            // here.
            script = script.Replace("{@UserID}", rpv.UserName);
            script = script.Replace("{@CompanyID}", rpv.CompanyID);
            script = script.Replace("{@UserName}", rpv.UserName);
            script = script.Replace("{@ApplicationName}", rpt.ApplicationName);
            // The closing brace is part of each pattern, so {@DateFrom} never matches inside
            // {@DateFromTag} and the pair can be replaced in either order.
            script = script.Replace("{@ReportID}", rpt.ID.ToString());
            if (rpt.DateFrom)
            {
                // The date is written in a fixed, culture-independent 24-hour pattern, year first
                // with zero-padded parts, so the text has the same layout on every server locale.
                script = script.Replace("{@DateFrom}", rpv.DateFrom.ToString("yyyy-MM-dd HH:mm:ss"));
                // Tag placeholders get text from the report definition rather than from user
                // input, so they are inserted unescaped.
                script = script.Replace("{@DateFromTag}", rpt.FieldTagValues.DateFromTAG);
            }
            if (rpt.DateTo)
            {
                script = script.Replace("{@DateTo}", rpv.DateTo.ToString("yyyy-MM-dd HH:mm:ss"));
                script = script.Replace("{@DateToTag}", rpt.FieldTagValues.DateToTAG);
            }
            // A field value is typed by the user and placed inside a quoted literal of the script, so
            // its single quotes are doubled. A null value leaves the placeholder empty.
            if (rpt.FieldActiveValues.FLD01Active)
            {
                script = script.Replace("{@FLD01}", UtilityDAL.EscapeSqlLiteral(rpv.FieldValues.FLD01));
                script = script.Replace("{@FLD01Tag}", rpt.FieldTagValues.FLD01TAG);
            }
            if (rpt.FieldActiveValues.FLD02Active)
            {
                script = script.Replace("{@FLD02}", UtilityDAL.EscapeSqlLiteral(rpv.FieldValues.FLD02));
                script = script.Replace("{@FLD02Tag}", rpt.FieldTagValues.FLD02TAG);
            }
            if (rpt.FieldActiveValues.FLD03Active)
            {
                script = script.Replace("{@FLD03}", UtilityDAL.EscapeSqlLiteral(rpv.FieldValues.FLD03));
                script = script.Replace("{@FLD03Tag}", rpt.FieldTagValues.FLD03TAG);
            }
            if (rpt.FieldActiveValues.FLD04Active)
            {
                script = script.Replace("{@FLD04}", UtilityDAL.EscapeSqlLiteral(rpv.FieldValues.FLD04));
                script = script.Replace("{@FLD04Tag}", rpt.FieldTagValues.FLD04TAG);
            }
            if (rpt.FieldActiveValues.FLD05Active)
            {
                script = script.Replace("{@FLD05}", UtilityDAL.EscapeSqlLiteral(rpv.FieldValues.FLD05));
                script = script.Replace("{@FLD05Tag}", rpt.FieldTagValues.FLD05TAG);
            }
            if (rpt.FieldActiveValues.FLD06Active)
            {
                script = script.Replace("{@FLD06}", UtilityDAL.EscapeSqlLiteral(rpv.FieldValues.FLD06));
                script = script.Replace("{@FLD06Tag}", rpt.FieldTagValues.FLD06TAG);
            }
            if (rpt.FieldActiveValues.FLD07Active)
            {
                script = script.Replace("{@FLD07}", UtilityDAL.EscapeSqlLiteral(rpv.FieldValues.FLD07));
                script = script.Replace("{@FLD07Tag}", rpt.FieldTagValues.FLD07TAG);
            }
            if (rpt.FieldActiveValues.FLD08Active)
            {
                script = script.Replace("{@FLD08}", UtilityDAL.EscapeSqlLiteral(rpv.FieldValues.FLD08));
                script = script.Replace("{@FLD08Tag}", rpt.FieldTagValues.FLD08TAG);
            }
            if (rpt.FieldActiveValues.FLD09Active)
            {
                script = script.Replace("{@FLD09}", UtilityDAL.EscapeSqlLiteral(rpv.FieldValues.FLD09));
                script = script.Replace("{@FLD09Tag}", rpt.FieldTagValues.FLD09TAG);
            }
            if (rpt.FieldActiveValues.FLD10Active)
            {
                script = script.Replace("{@FLD10}", UtilityDAL.EscapeSqlLiteral(rpv.FieldValues.FLD10));
                script = script.Replace("{@FLD10Tag}", rpt.FieldTagValues.FLD10TAG);
            }
            if (rpt.FieldActiveValues.FLD11Active)
            {
                script = script.Replace("{@FLD11}", UtilityDAL.EscapeSqlLiteral(rpv.FieldValues.FLD11));
                script = script.Replace("{@FLD11Tag}", rpt.FieldTagValues.FLD11TAG);
            }
            if (rpt.FieldActiveValues.FLD12Active)
            {
                script = script.Replace("{@FLD12}", UtilityDAL.EscapeSqlLiteral(rpv.FieldValues.FLD12));
                script = script.Replace("{@FLD12Tag}", rpt.FieldTagValues.FLD12TAG);
            }
            if (rpt.FieldActiveValues.FLD13Active)
            {
                script = script.Replace("{@FLD13}", UtilityDAL.EscapeSqlLiteral(rpv.FieldValues.FLD13));
                script = script.Replace("{@FLD13Tag}", rpt.FieldTagValues.FLD13TAG);
            }
            if (rpt.FieldActiveValues.FLD14Active)
            {
                script = script.Replace("{@FLD14}", UtilityDAL.EscapeSqlLiteral(rpv.FieldValues.FLD14));
                script = script.Replace("{@FLD14Tag}", rpt.FieldTagValues.FLD14TAG);
            }
            if (rpt.FieldActiveValues.FLD15Active)
            {
                script = script.Replace("{@FLD15}", UtilityDAL.EscapeSqlLiteral(rpv.FieldValues.FLD15));
                script = script.Replace("{@FLD15Tag}", rpt.FieldTagValues.FLD15TAG);
            }
            // Email placeholders are filled only when the report has a default email setup.
            // Otherwise {@EmailDocumentTemplateID} and {@ReportScheduleID} stay in the script.
            if (emailSetupValue != null)
            {
                script = script.Replace("{@EmailDocumentTemplateID}", emailSetupValue.DocumentTemplateID);
                script = script.Replace("{@ReportScheduleID}", rpv.ReportScheduleID);
            }
            return script;
        }
        /// <summary>
        /// Maps a lookup button's ID to that field's lookup script. The key is the button ID, for
        /// example "btnFLD07" returns FLD07Script. An unknown ID returns the text "Session Variable
        /// not available" rather than an empty string, so callers cannot tell it from a real script
        /// by emptiness alone.
        /// </summary>
        public static String GetLookupScript(ReporterEntity rpt, String reportLookupFieldID)
        {
            String retValue = String.Empty;
            switch (reportLookupFieldID)
            {
                case "btnFLD01":
                    retValue = rpt.FieldScriptValues.FLD01Script;
                    break;
                case "btnFLD02":
                    retValue = rpt.FieldScriptValues.FLD02Script;
                    break;
                case "btnFLD03":
                    retValue = rpt.FieldScriptValues.FLD03Script;
                    break;
                case "btnFLD04":
                    retValue = rpt.FieldScriptValues.FLD04Script;
                    break;
                case "btnFLD05":
                    retValue = rpt.FieldScriptValues.FLD05Script;
                    break;
                case "btnFLD06":
                    retValue = rpt.FieldScriptValues.FLD06Script;
                    break;
                case "btnFLD07":
                    retValue = rpt.FieldScriptValues.FLD07Script;
                    break;
                case "btnFLD08":
                    retValue = rpt.FieldScriptValues.FLD08Script;
                    break;
                case "btnFLD09":
                    retValue = rpt.FieldScriptValues.FLD09Script;
                    break;
                case "btnFLD10":
                    retValue = rpt.FieldScriptValues.FLD10Script;
                    break;
                case "btnFLD11":
                    retValue = rpt.FieldScriptValues.FLD11Script;
                    break;
                case "btnFLD12":
                    retValue = rpt.FieldScriptValues.FLD12Script;
                    break;
                case "btnFLD13":
                    retValue = rpt.FieldScriptValues.FLD13Script;
                    break;
                case "btnFLD14":
                    retValue = rpt.FieldScriptValues.FLD14Script;
                    break;
                case "btnFLD15":
                    retValue = rpt.FieldScriptValues.FLD15Script;
                    break;
                default:
                    retValue = "Session Variable not available";
                    break;
            }
            return retValue;
        }
        /// <summary>
        /// Points every table of a loaded Crystal report, and of each of its subreports, at the
        /// server and database named in the application's connection string. SQL authentication is
        /// used with the user and password from that string. The report must already be loaded, and
        /// this has to run before export so the report does not use the connection saved in its
        /// file.
        /// </summary>
        public static void SetReportConnection(ReportDocument report)
        {
            ReportDocument subReport = new ReportDocument();
            Tables tables = report.Database.Tables;

            ConnectionInfo crConnectionInfo = new ConnectionInfo();
            try
            {

                // SqlConnectionStringBuilder splits the connection string into its parts.
                // DataSource, InitialCatalog, UserID and Password fill the Crystal ConnectionInfo,
                // which is shared by every table below.
                SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder(BaseDAL.GetConnectionString());
                crConnectionInfo.ServerName = sb.DataSource;
                crConnectionInfo.DatabaseName = sb.InitialCatalog;
                crConnectionInfo.IntegratedSecurity = false;
                crConnectionInfo.UserID = sb.UserID;
                crConnectionInfo.Password = sb.Password;

                foreach (CrystalDecisions.CrystalReports.Engine.Table myTable in tables)
                {
                    CrystalDecisions.Shared.TableLogOnInfo myTableLogonInfo = myTable.LogOnInfo;
                    myTableLogonInfo.ConnectionInfo = crConnectionInfo;
                    // ApplyLogOnInfo makes the new logon take effect. Changing LogOnInfo alone
                    // only edits a copy.
                    myTable.ApplyLogOnInfo(myTableLogonInfo);

                    // Keeps only the text after the last dot and prefixes the target database.
                    // "OldDb.dbo.Orders" with catalog "Sales" becomes "Sales.dbo.Orders". A name
                    // with no dot has LastIndexOf equal to -1, so the whole name is kept and
                    // "Orders" also becomes "Sales.dbo.Orders".
                    myTable.Location = sb.InitialCatalog + ".dbo." + myTable.Location.Substring(myTable.Location.LastIndexOf(".") + 1);
                }

                // Subreports keep their own table lists, so every report object in every section
                // is scanned for subreport objects.
                foreach (CrystalDecisions.CrystalReports.Engine.Section section in report.ReportDefinition.Sections)
                {
                    foreach (CrystalDecisions.CrystalReports.Engine.ReportObject reportObjs in section.ReportObjects)
                    {
                        if (reportObjs.Kind == ReportObjectKind.SubreportObject)
                        {
                            SubreportObject subReportObj = (SubreportObject)reportObjs;

                            // The previous subreport document is closed before the variable is
                            // reassigned, so only one opened subreport is held at a time.
                            subReport.Close(); subReport.Dispose();
                            subReport = subReportObj.OpenSubreport(subReportObj.SubreportName);
                            tables = subReport.Database.Tables;

                            foreach (CrystalDecisions.CrystalReports.Engine.Table myTable in tables)
                            {
                                CrystalDecisions.Shared.TableLogOnInfo myTableLogonInfo = myTable.LogOnInfo;
                                myTableLogonInfo.ConnectionInfo = crConnectionInfo;
                                myTable.ApplyLogOnInfo(myTableLogonInfo);
                                myTable.Location = sb.InitialCatalog + ".dbo." + myTable.Location.Substring(myTable.Location.LastIndexOf(".") + 1);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }
            finally
            {
                // The last opened subreport is released whether or not an exception occurred.
                subReport.Close(); subReport.Dispose();
            }

        }
        /// <summary>
        /// Pushes the enabled values into the Crystal report's parameters, gated by the same flags
        /// used for scripts. Each named parameter must exist in the report file. Any failure is
        /// logged rather than thrown, so the report comes back with only the parameters set before
        /// the failure, and the footer notes may be missing.
        /// </summary>
        public static ReportDocument SetParameterValues(CrystalDecisions.CrystalReports.Engine.ReportDocument report, ReporterEntity rpt, ReportParameterValuesEntity rpv, String userName)
        {
            try
            {
                if (rpt.DateFrom)
                {
                    report.SetParameterValue("@dateFrom", rpv.DateFrom);
                }
                if (rpt.DateTo)
                {
                    report.SetParameterValue("@dateTo", rpv.DateTo);
                }
                if (rpt.UserID)
                {
                    // The user name passes through FormatParameter, so an empty name prints as
                    // "Not Selected" on the report.
                    report.SetParameterValue("@USERID", FormatParameter(userName));
                }
                if (rpt.CompanyID_Active)
                {
                    report.SetParameterValue("@CompanyID", rpv.CompanyID);
                }
                if (rpt.FieldActiveValues.FLD01Active)
                {
                    report.SetParameterValue("@FLD01", rpv.FieldValues.FLD01);
                }
                if (rpt.FieldActiveValues.FLD02Active)
                {
                    report.SetParameterValue("@FLD02", rpv.FieldValues.FLD02);
                }
                if (rpt.FieldActiveValues.FLD03Active)
                {
                    report.SetParameterValue("@FLD03", rpv.FieldValues.FLD03);
                }
                if (rpt.FieldActiveValues.FLD04Active)
                {
                    report.SetParameterValue("@FLD04", rpv.FieldValues.FLD04);
                }
                if (rpt.FieldActiveValues.FLD05Active)
                {
                    report.SetParameterValue("@FLD05", rpv.FieldValues.FLD05);
                }
                if (rpt.FieldActiveValues.FLD06Active)
                {
                    report.SetParameterValue("@FLD06", rpv.FieldValues.FLD06);
                }
                if (rpt.FieldActiveValues.FLD07Active)
                {
                    report.SetParameterValue("@FLD07", rpv.FieldValues.FLD07);
                }
                if (rpt.FieldActiveValues.FLD08Active)
                {
                    report.SetParameterValue("@FLD08", rpv.FieldValues.FLD08);
                }
                if (rpt.FieldActiveValues.FLD09Active)
                {
                    report.SetParameterValue("@FLD09", rpv.FieldValues.FLD09);
                }
                if (rpt.FieldActiveValues.FLD10Active)
                {
                    report.SetParameterValue("@FLD10", rpv.FieldValues.FLD10);
                }
                if (rpt.FieldActiveValues.FLD11Active)
                {
                    report.SetParameterValue("@FLD11", rpv.FieldValues.FLD11);
                }
                if (rpt.FieldActiveValues.FLD12Active)
                {
                    report.SetParameterValue("@FLD12", rpv.FieldValues.FLD12);
                }
                if (rpt.FieldActiveValues.FLD13Active)
                {
                    report.SetParameterValue("@FLD13", rpv.FieldValues.FLD13);
                }
                if (rpt.FieldActiveValues.FLD14Active)
                {
                    report.SetParameterValue("@FLD14", rpv.FieldValues.FLD14);
                }
                if (rpt.FieldActiveValues.FLD15Active)
                {
                    report.SetParameterValue("@FLD15", rpv.FieldValues.FLD15);
                }
                // @FooterNotes is set on every report, so every report file used here must define
                // that parameter, or this call fails and is logged.
                report.SetParameterValue("@FooterNotes", AssemblyVersion.GetReportFooterNotes());
            }
            catch (Exception ex)
            {
                BaseDAL.LogMessage(ex);
            }
            return report;
        }
        /// <summary>
        /// Turns an empty string into "Not Selected" and returns any other value unchanged. A null
        /// input is not equal to String.Empty, so it is returned as null.
        /// </summary>
        static String FormatParameter(String sParam)
        {
            String retValue = String.Empty;

            if (sParam == String.Empty)
            {
                retValue = "Not Selected";
            }
            else
            {
                retValue = sParam;
            }
            return retValue;
        }
        /// <summary>
        /// Writes a previously exported PDF into the attachment store in two steps. First it
        /// inserts a header row from the attachment values and gets its ID. Then it uploads the
        /// file bytes under that ID as application/pdf. Any failure, such as a missing file, is
        /// logged with the file path and not rethrown, so a header row can exist without its detail
        /// row.
        /// </summary>
        public static void SaveReportAsAttachment(ReportParameterValuesEntity rpv)
        {
            try
            {
                String gAttachmentHeaderID =
                    UtilityDAL.AttachmentHeaderInsert(
                            new FileAttachmentEntity()
                            {
                                SourcePrimaryKey = rpv.AttachmentValues.AttachmentSourcePrimaryKey,
                                Reference = rpv.AttachmentValues.AttachmentReference,
                                Description = rpv.AttachmentValues.AttachmentDescription,
                                ApplicationName = LTBaseWebBLL.GetApplicationName(),
                                ModuleName = rpv.AttachmentValues.AttachmentModuleName
                            });
                using (var fs = File.OpenRead(rpv.AttachmentValues.AttachmentFilePath))
                {
                    MemoryStream st = new MemoryStream();
                    // SetLength sizes the memory stream to the file, so the read lands directly in
                    // its buffer.
                    st.SetLength(fs.Length);
                    fs.Read(st.GetBuffer(), 0, (int)fs.Length);
                    if (st.Length > 0)
                    {
                        // GetBuffer returns the stream's internal array, which can be larger than
                        // the file. For that reason fs.Length, not the buffer length, is passed as
                        // the content size.
                        Byte[] buffer = st.GetBuffer();
                        UtilityDAL.LT_SYS_AttachmentDetails_UPDATE(gAttachmentHeaderID, buffer, fs.Length, rpv.AttachmentValues.AttachmentFileName, "application/pdf", null);
                    }
                }
            }
            catch (Exception ex)
            {
                BaseDAL.LogMessage(String.Format("Exception: {0}. Filename: {1}", ex.Message, rpv.AttachmentValues.AttachmentFilePath), "SaveReportAsAttachment", "Error");
            }
        }
        /// <summary>
        /// Loads the report file, applies parameters and the connection through LTBaseWebBLL, and
        /// exports a PDF to a temporary path. Only the file name is stored in session under
        /// "PDFViewerFileName". On failure that session entry is set to an empty string before the
        /// exception is rethrown, so a viewer reading it never picks up an older file name.
        /// </summary>
        public static void SaveReportAsPDF(ReporterEntity rpt, ReportParameterValuesEntity rpv, String userName)
        {
            CrystalDecisions.CrystalReports.Engine.ReportDocument report = new CrystalDecisions.CrystalReports.Engine.ReportDocument();
            try
            {
                String pdfFileName = LTBaseWebBLL.GetPDFFileName(rpt, rpv, userName);
                String pdfFilePath = LTBaseWebBLL.GetPDFFileNameWithTempPath(pdfFileName);

                // The order matters: the report must be loaded before parameters and connection
                // are applied, and both must be set before ExportToDisk runs the report.
                report.Load(LTBaseWebBLL.GetReportNameWithPath(rpt));
                LTBaseWebBLL.SetParameterValues(report, rpt, rpv);
                LTBaseWebBLL.SetReportConnection(report);
                report.ExportToDisk(ExportFormatType.PortableDocFormat, pdfFilePath);
                report.Dispose();
                // The session entry holds only the bare file name. The temporary folder is added
                // by GetPDFFileNameWithTempPath when the file is located again.
                LTBaseWebBLL.SessionAdd("PDFViewerFileName", pdfFileName);
            }
            catch (Exception ex)
            {
                LTBaseWebBLL.SessionAdd("PDFViewerFileName", "");
                throw ex;
            }
            finally
            {
                // The finally block runs after both success and failure, so the Crystal document
                // is closed and its resources are released on every path.
                report.Close();
                report.Dispose();
            }

        }
    }
}
