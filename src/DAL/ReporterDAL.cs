/*
 * Reads and writes report definitions, report schedules and queued report emails. Most methods get
 * a Database from CreateDatabase, bind parameters to a stored procedure or SQL text, and then
 * either map reader rows into entities or run a write. No fields are kept, so each call stands
 * alone. The private helpers at the end map one reader row's FLD01 to FLD15 column groups, email
 * columns and attachment columns, so callers use them inside a dr.Read() loop. Errors take two
 * routes: most methods rethrow, while the queue readers and ReportEmailControl_Insert log and
 * return what they have.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using CYRINO.CORE.Entities;
using CYRINO.CORE.Utilities;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Newtonsoft.Json;

namespace CYRINO.CORE.DAL
{
    /// <summary>
    /// Static data-access methods over the report tables; the reader and command helpers it calls
    /// (CreateDatabase, DataReaderString, ExecuteDBCommand, LogMessage and similar) come from
    /// BaseDAL.
    /// </summary>
    public class ReporterDAL : BaseDAL
    {
        /// <summary>
        /// Reads one rule value for a report and flag through a scalar SQL function, returning the
        /// "result" column as a string via UtilityDAL.
        /// </summary>
        public static string GetReportRulesValue(string reportID, string flag)
        {
            // Each argument has its single quotes doubled before it goes inside a quoted literal,
            // so Q'1 is sent as 'Q''1'. A null argument makes ?. yield null, which interpolates as
            // nothing, so the function receives ''.
            return UtilityDAL.ExecuteSQLStringCommand($"SELECT dbo.LT_SYS_GetReportRulesValue_fx('{reportID?.Replace("'", "''")}', '{flag?.Replace("'", "''")}') as result", "", "result");
        }


        /// <summary>
        /// Looks up a report's ID from its name through a scalar SQL function; the name gets the
        /// same quote doubling as in GetReportRulesValue, and a null name is sent as ''.
        /// </summary>
        public static string GetReportID(string reportName)
        {
            // The "result" alias here must match the column name given as the last argument,
            // because that is the column whose value is returned.
            return UtilityDAL.ExecuteSQLStringCommand($"SELECT dbo.LT_SYS_GetReportID_fx2('{reportName?.Replace("'", "''")}') as result", "", "result");
        }


        #region Data Methods
        /// <summary>
        /// Loads the full definition of one report for a company and user, selected by reportID or
        /// reportName (either may be null). If the procedure returns no rows, the caller gets a new
        /// ReporterEntity with every property at its default rather than null.
        /// </summary>
        public static ReporterEntity GetReportEntity(string applicationName, string companyID, string userName, string reportID=null, string reportName=null)
        {
            // A new Database and command are made per call, so nothing is shared between
            // concurrent calls of this method.
            Database db = CreateDatabase();
            DbCommand dbCommand = db.GetStoredProcCommand("LT_SYS_Reports_Select");

            ReporterEntity rptEntity = new ReporterEntity();

            try
            {
                // Both ID and ReportName are always bound, with a null value when not supplied;
                // which one selects the report is up to LT_SYS_Reports_Select.
                db.AddInParameter(dbCommand, "ID", DbType.String, reportID);
                db.AddInParameter(dbCommand, "CompanyID", DbType.String, companyID);
                db.AddInParameter(dbCommand, "ApplicationName", DbType.String, applicationName);
                db.AddInParameter(dbCommand, "Username", DbType.String, userName);
                db.AddInParameter(dbCommand, "ReportName", DbType.String, reportName);
                using (IDataReader dr = db.ExecuteReader(dbCommand))
                {
                    // Every row overwrites the same rptEntity, so if the procedure returns several
                    // rows the last one read wins.
                    while (dr.Read())
                    {
                        rptEntity.ID = DataReaderString(dr, "ID");
                        rptEntity.Description = DataReaderString(dr, "ReportDescription");
                        rptEntity.Reportname = DataReaderString(dr, "ReportName");
                        rptEntity.Active = DataReaderBoolean(dr, "Active");
                        rptEntity.DateFrom = DataReaderBoolean(dr, "DateFrom");
                        rptEntity.DateTo = DataReaderBoolean(dr, "DateTo");
                        rptEntity.MenuCode = DataReaderString(dr, "Menu_Code");
                        rptEntity.UserID = DataReaderBoolean(dr, "UserID");
                        rptEntity.CompanyID_Active = DataReaderBoolean(dr, "CompanyID_Active");
                        rptEntity.TimeFrom = DataReaderBoolean(dr, "TimeFrom");
                        rptEntity.TimeTo = DataReaderBoolean(dr, "TimeTo");
                        // The second argument is presumably the fallback caption when the column
                        // gives no value. GetReportTAGEntity reads the same column without a
                        // fallback.
                        rptEntity.DateFromTag = DataReaderString(dr, "DateFrom_Tag", "Date From");
                        rptEntity.DateToTag = DataReaderString(dr, "DateTo_Tag", "Date To");
                        rptEntity.ShowDataScript = DataReaderString(dr, "QueryScript");
                        // The lower-casing lets later comparisons of EmailMode ignore the case
                        // stored in the database.
                        rptEntity.EmailMode = DataReaderString(dr, "EmailMode").ToLower();
                        rptEntity.Notes = DataReaderString(dr, "Notes");
                        rptEntity.ApplicationName = DataReaderString(dr, "MODULE");
                        rptEntity.AllowCrystalViewer = DataReaderBoolean(dr, "AllowCrystalViewer");
                        rptEntity.AllowPDFViewer = DataReaderBoolean(dr, "AllowPDFViewer");

                        // The FLD01 to FLD15 groups are read from the same row, so
                        // LT_SYS_Reports_Select has to return all of the _Active, _TAG, _Script,
                        // _Default and _type columns that the helpers below name.
                        rptEntity.FieldActiveValues = GetReportFieldActiveEntity(dr);
                        rptEntity.FieldTagValues = GetReportTAGEntity(dr);
                        // companyID and userName are passed through so the field scripts come back
                        // with their placeholders already filled in for this caller.
                        rptEntity.FieldScriptValues = GetReportFieldScriptEntity(dr, companyID, userName);
                        rptEntity.FieldDefaultValues = GetReportFieldDefaultEntity(dr);
                        rptEntity.FieldTypeValues = GetReportFieldTypeEntity(dr);
                        // Runs a second stored procedure for every row while this reader is still
                        // open, keyed on the ID just read. The email setups are fetched with the
                        // same userName and applicationName as the report.
                        rptEntity.EmailSetupValues = GetReportEmailData(rptEntity.ID.ToString(), userName, applicationName);
                    }
                }
            }

            catch (Exception ex)
            {
                throw ex;
            }

            return rptEntity;
        }

        /// <summary>
        /// Returns the reports a user may pick from in an application and company, each with only
        /// ID and Description filled. includeShowDataReports and licenceGroup are passed through
        /// unchanged; the default null licenceGroup is bound as a null parameter.
        /// </summary>
        public static List<ReporterEntity> GetReportList(string applicationName, string companyID, string userName, bool includeShowDataReports=false, string licenceGroup = null)
        {
            Database db = CreateDatabase();
            DbCommand dbCommand = db.GetStoredProcCommand("LT_SYS_Reports_List");

            List<ReporterEntity> entities = new List<ReporterEntity>();
            try
            {
                db.AddInParameter(dbCommand, "ApplicationName", DbType.String, applicationName);
                db.AddInParameter(dbCommand, "CompanyID", DbType.String, companyID);
                db.AddInParameter(dbCommand, "Username", DbType.String, userName);
                db.AddInParameter(dbCommand, "IncludeShowDataReports", DbType.Boolean, includeShowDataReports);
                db.AddInParameter(dbCommand, "LicenceGroup", DbType.String, licenceGroup);

                using (IDataReader dr = db.ExecuteReader(dbCommand))
                {
                    while (dr.Read())
                    {
                        // Only the two list columns are mapped, so other ReporterEntity properties
                        // stay at their defaults; call GetReportEntity for the full definition.
                        entities.Add(new ReporterEntity
                        {
                            ID = DataReaderString(dr, "ID"),
                            Description = DataReaderString(dr, "Description")
                        });
                    }
                }
            }

            catch (Exception ex)
            {
                throw ex;
            }

            return entities;
        }


        /// <summary>
        /// Lists the email setups of one report for a user and application, in the order the
        /// procedure returns them. It returns an empty list when the report has none;
        /// GetReportEntity calls it to fill EmailSetupValues.
        /// </summary>
        public static List<EmailSetupEntity> GetReportEmailData(string reportID, string userName, string applicationName)
        {
            Database db = CreateDatabase();
            DbCommand dbCommand = db.GetStoredProcCommand("LT_SYS_ReportEmailSetup_SELECT");

            List<EmailSetupEntity> entities = new List<EmailSetupEntity>();
            try
            {
                db.AddInParameter(dbCommand, "ReportID", DbType.String, reportID);
                db.AddInParameter(dbCommand, "ApplicationName", DbType.String, applicationName);
                db.AddInParameter(dbCommand, "UserName", DbType.String, userName);
                using (IDataReader dr = db.ExecuteReader(dbCommand))
                {
                    while (dr.Read())
                    {
                        EmailSetupEntity emailEntity = new EmailSetupEntity();

                        emailEntity.ID = DataReaderString(dr, "ID");
                        emailEntity.Description = DataReaderString(dr, "Description");
                        emailEntity.DataScript = DataReaderString(dr, "DataScript");
                        emailEntity.DataExistsScript = DataReaderString(dr, "DataExistsScript");
                        emailEntity.DocumentTemplateID = DataReaderString(dr, "DocumentTemplateID");
                        // IsDefault marks which setup is preselected; the method does not check
                        // that at most one row has it set.
                        emailEntity.IsDefault = DataReaderBoolean(dr, "IsDefault");

                        entities.Add(emailEntity);
                    }
                }
            }

            catch (Exception ex)
            {
                throw ex;
            }

            return entities;
        }

        /// <summary>
        /// Runs the caller's SQL text as given and returns its first result set as a table named
        /// "Details". The text is not parameterised here, so whatever builds sSQL decides what
        /// runs.
        /// </summary>
        public static DataTable GetDropdownList(string sSQL)
        {
            DataTable dt = new DataTable();

            Database db = CreateDatabase();
            DbCommand dbCommand = db.GetSqlStringCommand(sSQL);

            try
            { 
                // Tables[0] needs the SQL to produce at least one result set; a statement that
                // returns none leaves the DataSet without tables and this indexer throws.
                dt = db.ExecuteDataSet(dbCommand).Tables[0];
                dt.TableName = "Details";
            }

            catch (Exception ex)
            {
                throw ex;
            }

            return dt;
        }

        /// <summary>
        /// Saves the notes of one report for a user through LT_SYS_Reports_Update3; IDs are bound
        /// as Guid here, unlike the string IDs used elsewhere in this class.
        /// </summary>
        public static void Reports_UpdateNotes(Guid gID, string sNotes, Guid userID)
        {
            Database db = CreateDatabase();
            DbCommand dbCommand = db.GetStoredProcCommand("LT_SYS_Reports_Update3");

            db.AddInParameter(dbCommand, "ID", DbType.Guid, gID);
            db.AddInParameter(dbCommand, "UserID", DbType.Guid, userID);
            db.AddInParameter(dbCommand, "Notes", DbType.String, sNotes);

            try
            {
                ExecuteDBCommand(db, dbCommand);
            }

            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region Report Control Methods

        #region Report Methods
        /// <summary>
        /// Writes one report-run entry under the "Report Log" category. The message holds the user,
        /// report description, report style and minutes elapsed since reportStart, and rptContents
        /// holds the whole ReporterEntity serialised to JSON.
        /// </summary>
        public static void LogReport(ReporterEntity rpt, string reportStyle, string companyID, string userName, DateTime reportStart)
        {
            // The elapsed time is worked out when this line runs, so callers pass the start time
            // and call this after the report finishes.
            LogMessage($"Username: {userName}, Report: {rpt.Description}, Report option: {reportStyle}. Time Taken: {LTDateTime.GetTimeElapsedInMinutes(reportStart)}", logCategory:"Report Log", rptContents: JsonConvert.SerializeObject(rpt));
        }

        /// <summary>
        /// Saves a report schedule by combining the schedule settings from rse with the fifteen
        /// field values from rpv. rse.FieldValues is not used; rpv and rpv.FieldValues must be
        /// non-null or binding the FLD parameters throws.
        /// </summary>
        public static void ReportSchedule_Update(ReportParameterValuesEntity rpv,ReportScheduleEntity rse )
        {
            Database db = CreateDatabase();
            DbCommand dbCommand = db.GetStoredProcCommand("LT_SYS_ReportSchedule_UPDATE");

            db.AddInParameter(dbCommand, "ID", DbType.String, rse.ID);
            db.AddInParameter(dbCommand, "CompanyID", DbType.String, rse.CompanyID);
            db.AddInParameter(dbCommand, "Description", DbType.String, rse.Description);
            db.AddInParameter(dbCommand, "ReportID", DbType.String, rse.ReportID);
            db.AddInParameter(dbCommand, "FrequencyID", DbType.String, rse.FrequencyID);
            db.AddInParameter(dbCommand, "EmailSubject", DbType.String, rse.EmailSubject);
            db.AddInParameter(dbCommand, "DateFromType", DbType.String, rse.DateFromType);
            // The offsets go in as Int32 while the date types go in as strings; the procedure
            // pairs each type with its offset.
            db.AddInParameter(dbCommand, "DateFromOffset", DbType.Int32, rse.DateFromOffset);
            db.AddInParameter(dbCommand, "DateToType", DbType.String, rse.DateToType);
            db.AddInParameter(dbCommand, "DateToOffset", DbType.Int32, rse.DateToOffset);
            db.AddInParameter(dbCommand, "NextRunDate", DbType.DateTime, rse.NextRunDate);
            db.AddInParameter(dbCommand, "Active", DbType.Boolean, rse.Active);
            db.AddInParameter(dbCommand, "UserID", DbType.String, rse.UserID);
            db.AddInParameter(dbCommand, "EmailSendMode", DbType.String, rse.EmailSendMode);
            db.AddInParameter(dbCommand, "ReportUserName", DbType.String, rse.ReportUserName);
            db.AddInParameter(dbCommand, "ReportEmailSetupID", DbType.String, rse.ReportEmailSetupID);
            db.AddInParameter(dbCommand, "EmailTo", DbType.String, rse.EmailTo);
            // FLD01 to FLD15 are bound one for one from rpv.FieldValues, the same set that
            // GetReportScheduleEntity later reads back through GetReportFieldValueEntity.
            db.AddInParameter(dbCommand, "FLD01", DbType.String, rpv.FieldValues.FLD01);
            db.AddInParameter(dbCommand, "FLD02", DbType.String, rpv.FieldValues.FLD02);
            db.AddInParameter(dbCommand, "FLD03", DbType.String, rpv.FieldValues.FLD03);
            db.AddInParameter(dbCommand, "FLD04", DbType.String, rpv.FieldValues.FLD04);
            db.AddInParameter(dbCommand, "FLD05", DbType.String, rpv.FieldValues.FLD05);
            db.AddInParameter(dbCommand, "FLD06", DbType.String, rpv.FieldValues.FLD06);
            db.AddInParameter(dbCommand, "FLD07", DbType.String, rpv.FieldValues.FLD07);
            db.AddInParameter(dbCommand, "FLD08", DbType.String, rpv.FieldValues.FLD08);
            db.AddInParameter(dbCommand, "FLD09", DbType.String, rpv.FieldValues.FLD09);
            db.AddInParameter(dbCommand, "FLD10", DbType.String, rpv.FieldValues.FLD10);
            db.AddInParameter(dbCommand, "FLD11", DbType.String, rpv.FieldValues.FLD11);
            db.AddInParameter(dbCommand, "FLD12", DbType.String, rpv.FieldValues.FLD12);
            db.AddInParameter(dbCommand, "FLD13", DbType.String, rpv.FieldValues.FLD13);
            db.AddInParameter(dbCommand, "FLD14", DbType.String, rpv.FieldValues.FLD14);
            db.AddInParameter(dbCommand, "FLD15", DbType.String, rpv.FieldValues.FLD15);

            try
            {
                ExecuteDBCommand(db, dbCommand);
            }

            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static ReportScheduleEntity GetReportScheduleEntity(string id)
        {
            Database db = CreateDatabase();
            DbCommand dbCommand = db.GetSqlStringCommand("SELECT * from LT_SYS_ReportSchedule where ID = @ID");

                ReportScheduleEntity rse= new ReportScheduleEntity();
                // The requested id is set before the query, so even with no matching row the
                // returned entity carries that id while all other properties stay at their
                // defaults.
                rse.ID = id; 

            try
            {
                dbCommand.Parameters.Clear();

                // The parameter name "ID" lines up with @ID in the SQL text above.
                db.AddInParameter(dbCommand, "ID", DbType.String, id);

                using (IDataReader dr = db.ExecuteReader(dbCommand))
                {
                    // With several rows the last one wins, as in GetReportEntity; ID is unique in
                    // normal use, so one row is expected.
                    while (dr.Read())
                    {
                        rse.CompanyID  = DataReaderString(dr, "CompanyID");
                        rse.Description = DataReaderString(dr, "Description");
                        rse.ReportID = DataReaderString(dr, "ReportID");
                        rse.FrequencyID = DataReaderString(dr, "FrequencyID");
                        rse.EmailSubject = DataReaderString(dr, "EmailSubject");
                        rse.EmailTo = DataReaderString(dr, "EmailTo");
                        rse.UserID = DataReaderString(dr, "UserID");
                        rse.DateFromType = DataReaderString(dr, "DateFromType");
                        rse.DateFromOffset = DataReaderInt(dr, "DateFromOffset");
                        rse.DateToType = DataReaderString(dr, "DateToType");
                        rse.DateToOffset = DataReaderInt(dr, "DateToOffset");
                        rse.CreatedByUserName = DataReaderString(dr, "CreatedByUserName");
                        rse.ReportUserName = DataReaderString(dr, "ReportUserName");
                        rse.EmailSendMode = DataReaderString(dr, "EmailSendMode"); 
                        rse.ReportEmailSetupID = DataReaderString(dr, "ReportEmailSetupID");
                        // The row's FLD01 to FLD15 columns are gathered into one FieldValueEntity,
                        // matching what ReportSchedule_Update writes.
                        rse.FieldValues = GetReportFieldValueEntity(dr); 
                        rse.LastRunDate = DataReaderDateTime(dr, "LastRunDate");
                        rse.NextRunDate = DataReaderDateTime(dr, "NextRunDate");
                        rse.Active= DataReaderBoolean(dr, "Active");
                     }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return rse;
        }

        #endregion

        #region Email Methods

        /// <summary>
        /// Runs caller-supplied SQL that produces email rows and maps each row into an
        /// EmailReportEntity with its dates, status, body and recipients, fields and attachment
        /// details. The SQL must return every column the mapping and the helpers name.
        /// </summary>
        public static List<EmailReportEntity> GetReportEmailDataList(string sSQL)
        {
            Database db = CreateDatabase();
            DbCommand dbCommand = db.GetSqlStringCommand(sSQL);

            List<EmailReportEntity> entities = new List<EmailReportEntity>();
            try
            {
                // The timeout comes from GetCommandTimeout because these data scripts can run
                // longer than the provider's default command timeout.
                dbCommand.CommandTimeout = GetCommandTimeout();
                using (IDataReader dr = db.ExecuteReader(dbCommand))
                {
                    while (dr.Read())
                    {
                        EmailReportEntity emailEntity = new EmailReportEntity();

                        emailEntity.ID = DataReaderString(dr, "ID");
                        emailEntity.DateFrom = DataReaderDateTime(dr, "DateFrom");
                        emailEntity.DateTo = DataReaderDateTime(dr, "DateTo");
                        // UserName is filled from the "UserID" column, so the SQL has to supply
                        // the user under that name.
                        emailEntity.UserName = DataReaderString(dr, "UserID");
                        emailEntity.Status = DataReaderString(dr, "Status");
                        // The variant without subject is used, so EmailSubject and EmailFrom stay
                        // unset on these entities.
                        emailEntity.EmailValues = GetReportEmailEntityWithoutSubject(dr);
                        emailEntity.FieldValues = GetReportFieldValueEntity(dr);
                        emailEntity.AttachmentValues = GetReportAttachmentEntity(dr);

                        entities.Add(emailEntity);
                    }
                }
            }

            catch (Exception ex)
            {
                throw ex;
            }

            return entities;
        }

        /// <summary>
        /// Lists the schedules due for processing for an application and process source, with the
        /// data scripts, dates and field values needed to build each run.
        /// </summary>
        public static List<ReportScheduleEntity> GetReportScheduleList(string applicationName, string processSource)
        {
            Database db = CreateDatabase();
            DbCommand dbCommand = db.GetStoredProcCommand("LT_SYS_ReportSchedule_ProcessList");
            // Parameters are bound before the try block, so a failure here escapes without passing
            // through the catch below.
            db.AddInParameter(dbCommand, "ApplicationName", DbType.String, applicationName);
            db.AddInParameter(dbCommand, "ProcessSource", DbType.String, processSource);

            List<ReportScheduleEntity> entities = new List<ReportScheduleEntity>();
            try
            {
                using (IDataReader dr = db.ExecuteReader(dbCommand))
                {
                    while (dr.Read())
                    {
                        ReportScheduleEntity scheduleEntity = new ReportScheduleEntity();

                        scheduleEntity.ID = DataReaderString(dr, "ID");
                        scheduleEntity.ReportID = DataReaderString(dr, "ReportID");
                        scheduleEntity.CompanyID = DataReaderString(dr, "CompanyID");
                        scheduleEntity.EmailSubject = DataReaderString(dr, "EmailSubject");
                        // Unlike the two-argument date reads elsewhere in this class, these pass
                        // DateTime.MinValue for DateFrom and DateTime.MaxValue for DateTo as a
                        // third argument to DataReaderDateTime.
                        scheduleEntity.DateFrom = DataReaderDateTime(dr, "DateFrom", DateTime.MinValue);
                        scheduleEntity.DateTo = DataReaderDateTime(dr, "DateTo", DateTime.MaxValue);
                        scheduleEntity.UserName = DataReaderString(dr, "UserName");
                        scheduleEntity.UserID = DataReaderString(dr, "UserID");
                        scheduleEntity.ApplicationName = DataReaderString(dr, "ApplicationName");
                        scheduleEntity.EmailSendMode = DataReaderString(dr, "EmailSendMode");
                        // DataScript and DataExistsScript come per row from the procedure, so each
                        // schedule can carry its own scripts.
                        scheduleEntity.DataScript = DataReaderString(dr, "DataScript");
                        scheduleEntity.DataExistsScript = DataReaderString(dr, "DataExistsScript");

                        scheduleEntity.ReportEmailSetupID = DataReaderString(dr, "ReportEmailSetupID");
                        scheduleEntity.FieldValues = GetReportFieldValueEntity(dr);
                        entities.Add(scheduleEntity);
                    }
                }
            }

            catch (Exception ex)
            {
                throw ex;
            }

            return entities;
        }

        #endregion

        #region email queue methods

        /// <summary>
        /// Creates one email control record and returns the ID the procedure writes to its output
        /// parameter. On any exception the error is logged and an empty string is returned instead
        /// of throwing, so callers must check for an empty result before using it.
        /// </summary>
        public static string ReportEmailControl_Insert(EmailEntity ree)
        {
            string transID = string.Empty;
            try
            {
                Database db = CreateDatabase();
                DbCommand dbCommand = db.GetStoredProcCommand("LT_SYS_ReportEmailControl_INSERT");

                // The output ID is sized 36 characters, enough for a GUID in its usual hyphenated
                // text form.
                db.AddOutParameter(dbCommand, "ID", System.Data.DbType.String, 36);
                db.AddInParameter(dbCommand, "CompanyID", DbType.String, ree.CompanyID);
                db.AddInParameter(dbCommand, "ReportID", DbType.String, ree.ReportID);
                db.AddInParameter(dbCommand, "EmailSubject", DbType.String, ree.EmailSubject);

                db.AddInParameter(dbCommand, "ReportEmailSetupID", DbType.String, ree.ReportEmailSetupID);
                db.AddInParameter(dbCommand, "UserID", DbType.String, ree.UserID);

                // The returned string is the value of the "ID" output parameter after the command
                // runs.
                transID = ExecuteDBCommandReturnParameterString(db, dbCommand, "ID");
            }
            catch (Exception ex)
            {
                LogMessage(ex);
            }

            return transID;
        }

        /// <summary>
        /// Inserts the queued emails of one EmailEntity through LT_SYS_ReportEmail_Insert, reusing
        /// a single command object for every ReportEmail in emailEntity.ReportEmails.
        /// </summary>
        public static void ReportEmail_Insert(EmailEntity emailEntity)
        {
            Database db = CreateDatabase();
            DbCommand dbCommand = db.GetStoredProcCommand("LT_SYS_ReportEmail_Insert");

            try
            {
                // Each ReportEmail becomes its own insert under the same ReportEmailControlID
                // taken from emailEntity.ID. Any exception is logged and rethrown, so rows
                // already inserted stay and the caller is told the remaining emails were skipped.
                foreach (ReportEmail reportEmail in emailEntity.ReportEmails)
                {
                    // Clearing is needed because the same command is reused; without it each pass
                    // would add a second set of parameters with the same names.
                    dbCommand.Parameters.Clear();
                    db.AddInParameter(dbCommand, "UserID", DbType.String, emailEntity.UserID);
                    db.AddInParameter(dbCommand, "ReportEmailControlID", DbType.String, emailEntity.ID);
                    db.AddInParameter(dbCommand, "EmailSendMode", DbType.String, emailEntity.EmailSendMode);
                    db.AddInParameter(dbCommand, "ID", DbType.String, reportEmail.EmailValues.ID);
                    db.AddInParameter(dbCommand, "EmailBody", DbType.String, reportEmail.EmailValues.EmailBody);

                    db.AddInParameter(dbCommand, "EmailTo", DbType.String, reportEmail.EmailValues.EmailTo);
                    db.AddInParameter(dbCommand, "EmailCC", DbType.String, reportEmail.EmailValues.EmailCC);

                    db.AddInParameter(dbCommand, "EmailBCC", DbType.String, reportEmail.EmailValues.EmailBCC);
                    db.AddInParameter(dbCommand, "EmailSourceReference", DbType.String, reportEmail.EmailValues.EmailSourceReference);
                    db.AddInParameter(dbCommand, "EmailRecipientReference", DbType.String, reportEmail.EmailValues.EmailRecipientReference);
                    // An unset DateTime is 0001-01-01, Year 1, so such dates are not bound at all
                    // and the procedure falls back on its own default for that parameter. Because
                    // of the Clear above, a date bound for one email never carries over to the
                    // next.
                    if (reportEmail.DateFrom.Year > 1) db.AddInParameter(dbCommand, "DateFrom", DbType.DateTime, reportEmail.DateFrom);
                    if (reportEmail.DateTo.Year > 1) db.AddInParameter(dbCommand, "DateTo", DbType.DateTime, reportEmail.DateTo);
                    db.AddInParameter(dbCommand, "FLD01", DbType.String, reportEmail.FieldValues.FLD01);
                    db.AddInParameter(dbCommand, "FLD02", DbType.String, reportEmail.FieldValues.FLD02);
                    db.AddInParameter(dbCommand, "FLD03", DbType.String, reportEmail.FieldValues.FLD03);
                    db.AddInParameter(dbCommand, "FLD04", DbType.String, reportEmail.FieldValues.FLD04);
                    db.AddInParameter(dbCommand, "FLD05", DbType.String, reportEmail.FieldValues.FLD05);
                    db.AddInParameter(dbCommand, "FLD06", DbType.String, reportEmail.FieldValues.FLD06);
                    db.AddInParameter(dbCommand, "FLD07", DbType.String, reportEmail.FieldValues.FLD07);
                    db.AddInParameter(dbCommand, "FLD08", DbType.String, reportEmail.FieldValues.FLD08);
                    db.AddInParameter(dbCommand, "FLD09", DbType.String, reportEmail.FieldValues.FLD09);
                    db.AddInParameter(dbCommand, "FLD10", DbType.String, reportEmail.FieldValues.FLD10);
                    db.AddInParameter(dbCommand, "FLD11", DbType.String, reportEmail.FieldValues.FLD11);
                    db.AddInParameter(dbCommand, "FLD12", DbType.String, reportEmail.FieldValues.FLD12);
                    db.AddInParameter(dbCommand, "FLD13", DbType.String, reportEmail.FieldValues.FLD13);
                    db.AddInParameter(dbCommand, "FLD14", DbType.String, reportEmail.FieldValues.FLD14);
                    db.AddInParameter(dbCommand, "FLD15", DbType.String, reportEmail.FieldValues.FLD15);
                    // Username comes from each ReportEmail, while UserID, control ID and send mode
                    // come from the parent emailEntity and are the same for every insert.
                    db.AddInParameter(dbCommand, "Username", DbType.String, reportEmail.UserName);
                    // reportEmail.AttachmentValues, EmailValues and FieldValues are read without
                    // null checks, so each ReportEmail needs all three set.
                    db.AddInParameter(dbCommand, "AttachmentSourcePrimaryKey", DbType.String, reportEmail.AttachmentValues.AttachmentSourcePrimaryKey);
                    db.AddInParameter(dbCommand, "AttachmentReference", DbType.String, reportEmail.AttachmentValues.AttachmentReference);
                    db.AddInParameter(dbCommand, "AttachmentDescription", DbType.String, reportEmail.AttachmentValues.AttachmentDescription);
                    db.AddInParameter(dbCommand, "AttachmentModuleName", DbType.String, reportEmail.AttachmentValues.AttachmentModuleName);
                    db.AddInParameter(dbCommand, "AttachmentApplicationName", DbType.String, reportEmail.AttachmentValues.AttachmentApplicationName);
                    db.AddInParameter(dbCommand, "AttachmentFileDescription", DbType.String, reportEmail.AttachmentValues.AttachmentFileDescription);
                    ExecuteDBCommand(db, dbCommand);
                }
            }
            catch (Exception ex)
            {
                LogMessage(ex);
                // The bare throw keeps the original stack trace after the error has been logged.
                throw;
            }
        }
        #endregion

        #region email attach
        /// <summary>
        /// Lists the queued attachment-from-report jobs for an application and process source. On
        /// an exception the error is logged and the rows read so far are returned, which may be an
        /// empty list.
        /// </summary>
        public static List<ReportEmail> GetAttachmentFromReportsList(string applicationName, string processSource)
        {
            List<ReportEmail> entities = new List<ReportEmail>();
            Database db = CreateDatabase();
            DbCommand dbCommand = db.GetStoredProcCommand("LT_SYS_AttachmentFromReports_GetQueueList");
            try
            {
                // The command is fresh, so clearing its parameters has no effect on the result.
                dbCommand.Parameters.Clear();
                db.AddInParameter(dbCommand, "ApplicationName", DbType.String, applicationName);
                db.AddInParameter(dbCommand, "ProcessSource", DbType.String, processSource);

                using (IDataReader dr = db.ExecuteReader(dbCommand))
                {
                    while (dr.Read())
                    {
                        ReportEmail eml = new ReportEmail();

                        eml.ID = DataReaderString(dr, "ID");
                        eml.DataExistsScript = DataReaderString(dr, "DataExistsScript");
                        eml.ReportID = DataReaderString(dr, "ReportID");
                        eml.UserName = DataReaderString(dr, "UserName");
                        eml.DateFrom = DataReaderDateTime(dr, "DateFrom");
                        eml.DateTo = DataReaderDateTime(dr, "DateTo");
                        eml.Status = DataReaderString(dr, "Status");
                        eml.CompanyID = DataReaderString(dr, "CompanyID");

                        eml.FieldValues = GetReportFieldValueEntity(dr);
                        eml.AttachmentValues = GetReportAttachmentEntity(dr);
                        entities.Add(eml);
                    }
                }
            }

            catch (Exception ex)
            {
                LogMessage(ex);
            }
            return entities;
        }

        /// <summary>
        /// Marks one attachment-from-report job as done through
        /// LT_SYS_AttachmentFromReports_Finalize, identified by the same ID that
        /// GetAttachmentFromReportsList returns.
        /// </summary>
        public static void AttachmentFromReports_Finalise(string gID)
        {
            Database db = CreateDatabase();
            DbCommand dbCommand = db.GetStoredProcCommand("LT_SYS_AttachmentFromReports_Finalize");

            db.AddInParameter(dbCommand, "ID", DbType.String, gID);

            try
            {
                ExecuteDBCommand(db, dbCommand);
            }

            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region Email Processing == Without Lock, Just Note that they are queued
        /// <summary>
        /// Lists queued report emails for an application and process source, with full email, field
        /// and attachment values. On an exception the error is logged and the rows read so far are
        /// returned, so an empty list can mean either no work or a failure.
        /// </summary>
        public static List<ReportEmail> GetReportEmailListByStatus(string applicationName, string processSource)
        {
            List<ReportEmail> entities = new List<ReportEmail>();
            Database db = CreateDatabase();
            DbCommand dbCommand = db.GetStoredProcCommand("LT_SYS_ReportEmail_GetQueueList");
            // The timeout comes from GetCommandTimeout, as for GetReportEmailDataList, because
            // this queue procedure may run longer than the provider's default command timeout.
            dbCommand.CommandTimeout = GetCommandTimeout();
            try
            {
                dbCommand.Parameters.Clear();
                db.AddInParameter(dbCommand, "ApplicationName", DbType.String, applicationName);
                db.AddInParameter(dbCommand, "ProcessSource", DbType.String, processSource);

                using (IDataReader dr = db.ExecuteReader(dbCommand))
                {
                    while (dr.Read())
                    {
                        ReportEmail eml = new ReportEmail();
                        eml.ID = DataReaderString(dr, "ID");
                        eml.ReportEmailControlID = DataReaderString(dr, "ReportEmailControlID");
                        eml.DataExistsScript = DataReaderString(dr, "DataExistsScript");
                        eml.ReportID = DataReaderString(dr, "ReportID");                        
                        eml.UserName = DataReaderString(dr, "UserName");
                        eml.DateFrom = DataReaderDateTime(dr, "DateFrom");
                        eml.DateTo = DataReaderDateTime(dr, "DateTo");
                        eml.Status = DataReaderString(dr, "Status");
                        eml.EmailSentDate = DataReaderDateTime(dr, "EmailSentDate");
                        eml.CompanyID = DataReaderString(dr, "CompanyID");
                        // The full email mapping is used here, so subject and sender are filled,
                        // unlike in GetReportEmailDataList.
                        eml.EmailValues = GetReportEmailEntity(dr);
                        eml.FieldValues = GetReportFieldValueEntity(dr);
                        eml.AttachmentValues = GetReportAttachmentEntity(dr);
                        entities.Add(eml);
                    }
                }
            }

            catch (Exception ex)
            {
                LogMessage(ex);
            }
            return entities;
        }

        /// <summary>
        /// Reads one queued email by ID for a user. When no row matches, or an error is logged, the
        /// caller gets a new ReportEmail with every property at its default rather than null.
        /// </summary>
        public static ReportEmail GetReportEmailByID(string ID, string userID)
        {
            ReportEmail eml = new ReportEmail();
            Database db = CreateDatabase();
            DbCommand dbCommand = db.GetStoredProcCommand("LT_SYS_ReportEmail_SelectByID");
            try
            {
                dbCommand.Parameters.Clear();
                db.AddInParameter(dbCommand, "ID", DbType.String, ID);
                db.AddInParameter(dbCommand, "UserID", DbType.String, userID);
                using (IDataReader dr = db.ExecuteReader(dbCommand))
                {
                    // Rows overwrite the same object, so with more than one row the last one read
                    // is returned.
                    while (dr.Read())
                    {
                        eml.ID = DataReaderString(dr, "ID");
                        eml.ReportEmailControlID = DataReaderString(dr, "ReportEmailControlID");
                        eml.ReportID = DataReaderString(dr, "ReportID");
                        eml.DateFrom = DataReaderDateTime(dr, "DateFrom");
                        eml.DateTo = DataReaderDateTime(dr, "DateTo");
                        eml.UserName = DataReaderString(dr, "UserName");
                        // UserModified and DateModified are read only here; the queue list above
                        // does not fill them.
                        eml.UserModified = DataReaderString(dr, "UserModified");
                        eml.DateModified = DataReaderDateTime(dr, "DateModified");
                        eml.Status = DataReaderString(dr, "Status");
                        eml.EmailSentDate = DataReaderDateTime(dr, "EmailSentDate");
                        eml.CompanyID = DataReaderString(dr, "CompanyID");
                        eml.EmailValues = GetReportEmailEntity(dr);
                        eml.FieldValues = GetReportFieldValueEntity(dr);
                        eml.AttachmentValues = GetReportAttachmentEntity(dr);
                    }
                }
            }

            catch (Exception ex)
            {
                LogMessage(ex);
            }
            return eml;
        }
        #endregion

        #endregion

        #region data reader

        /// <summary>
        /// Builds the attachment details from the six Attachment columns of the current reader row;
        /// the row must have all of them.
        /// </summary>
        private static AttachmentValueEntity GetReportAttachmentEntity(IDataReader dr)
        {
            return new AttachmentValueEntity
            {
                AttachmentSourcePrimaryKey = DataReaderString(dr, "AttachmentSourcePrimaryKey"),
                AttachmentReference = DataReaderString(dr, "AttachmentReference"),
                AttachmentDescription = DataReaderString(dr, "AttachmentDescription"),
                AttachmentModuleName = DataReaderString(dr, "AttachmentModuleName"),
                AttachmentApplicationName = DataReaderString(dr, "AttachmentApplicationName"),
                AttachmentFileDescription = DataReaderString(dr, "AttachmentFileDescription"),
            };
        }


        /// <summary>
        /// Builds the email values from the current reader row, including subject and sender.
        /// </summary>
        private static EmailValueEntity GetReportEmailEntity(IDataReader dr)
        {
            return new EmailValueEntity
            {
                EmailSubject = DataReaderString(dr, "EmailSubject"),
                EmailBody = DataReaderString(dr, "EmailBody"),
                EmailFrom = DataReaderString(dr, "EmailFrom"),
                EmailTo = DataReaderString(dr, "EmailTo"),
                EmailCC = DataReaderString(dr, "EmailCC"),
                EmailBCC = DataReaderString(dr, "EmailBCC"),
                EmailSourceReference = DataReaderString(dr, "EmailSourceReference"),
                EmailRecipientReference = DataReaderString(dr, "EmailRecipientReference")
            };
        }

        /// <summary>
        /// Same as GetReportEmailEntity but leaves EmailSubject and EmailFrom unset, so it works
        /// with rows that lack those two columns.
        /// </summary>
        private static EmailValueEntity GetReportEmailEntityWithoutSubject(IDataReader dr)
        {
            return new EmailValueEntity
            {
                EmailBody = DataReaderString(dr, "EmailBody"),
                EmailTo = DataReaderString(dr, "EmailTo"),
                EmailCC = DataReaderString(dr, "EmailCC"),
                EmailBCC = DataReaderString(dr, "EmailBCC"),
                EmailSourceReference = DataReaderString(dr, "EmailSourceReference"),
                EmailRecipientReference = DataReaderString(dr, "EmailRecipientReference")
            };
        }

        /// <summary>
        /// Gathers the fifteen FLD01 to FLD15 columns of the current row into one FieldValueEntity,
        /// keeping each column in the property of the same number.
        /// </summary>
        private static FieldValueEntity GetReportFieldValueEntity(IDataReader dr)
        {
            return new FieldValueEntity
            {
                FLD01 = DataReaderString(dr, "FLD01"),
                FLD02 = DataReaderString(dr, "FLD02"),
                FLD03 = DataReaderString(dr, "FLD03"),
                FLD04 = DataReaderString(dr, "FLD04"),
                FLD05 = DataReaderString(dr, "FLD05"),
                FLD06 = DataReaderString(dr, "FLD06"),
                FLD07 = DataReaderString(dr, "FLD07"),
                FLD08 = DataReaderString(dr, "FLD08"),
                FLD09 = DataReaderString(dr, "FLD09"),
                FLD10 = DataReaderString(dr, "FLD10"),
                FLD11 = DataReaderString(dr, "FLD11"),
                FLD12 = DataReaderString(dr, "FLD12"),
                FLD13 = DataReaderString(dr, "FLD13"),
                FLD14 = DataReaderString(dr, "FLD14"),
                FLD15 = DataReaderString(dr, "FLD15")
            };
        }

        /// <summary>
        /// Reads the FLDnn_Active columns of the current row into the matching FLDnnActive flags,
        /// one per field.
        /// </summary>
        private static FieldActiveEntity GetReportFieldActiveEntity(IDataReader dr)
        {
            return new FieldActiveEntity
            {
                FLD01Active = DataReaderBoolean(dr, "FLD01_Active"),
                FLD02Active = DataReaderBoolean(dr, "FLD02_Active"),
                FLD03Active = DataReaderBoolean(dr, "FLD03_Active"),
                FLD04Active = DataReaderBoolean(dr, "FLD04_Active"),
                FLD05Active = DataReaderBoolean(dr, "FLD05_Active"),
                FLD06Active = DataReaderBoolean(dr, "FLD06_Active"),
                FLD07Active = DataReaderBoolean(dr, "FLD07_Active"),
                FLD08Active = DataReaderBoolean(dr, "FLD08_Active"),
                FLD09Active = DataReaderBoolean(dr, "FLD09_Active"),
                FLD10Active = DataReaderBoolean(dr, "FLD10_Active"),
                FLD11Active = DataReaderBoolean(dr, "FLD11_Active"),
                FLD12Active = DataReaderBoolean(dr, "FLD12_Active"),
                FLD13Active = DataReaderBoolean(dr, "FLD13_Active"),
                FLD14Active = DataReaderBoolean(dr, "FLD14_Active"),
                FLD15Active = DataReaderBoolean(dr, "FLD15_Active")
            };
        }

        /// <summary>
        /// Reads the caption columns of the current row: the two date tags and FLD01_TAG to
        /// FLD15_TAG.
        /// </summary>
        private static FieldTagEntity GetReportTAGEntity(IDataReader dr)
        {
            return new FieldTagEntity
            {
                DateFromTAG = DataReaderString(dr, "DateFrom_Tag"),
                DateToTAG = DataReaderString(dr, "DateTo_Tag"),
                FLD01TAG = DataReaderString(dr, "FLD01_TAG"),
                FLD02TAG = DataReaderString(dr, "FLD02_TAG"),
                FLD03TAG = DataReaderString(dr, "FLD03_TAG"),
                FLD04TAG = DataReaderString(dr, "FLD04_TAG"),
                FLD05TAG = DataReaderString(dr, "FLD05_TAG"),
                FLD06TAG = DataReaderString(dr, "FLD06_TAG"),
                FLD07TAG = DataReaderString(dr, "FLD07_TAG"),
                FLD08TAG = DataReaderString(dr, "FLD08_TAG"),
                FLD09TAG = DataReaderString(dr, "FLD09_TAG"),
                FLD10TAG = DataReaderString(dr, "FLD10_TAG"),
                FLD11TAG = DataReaderString(dr, "FLD11_TAG"),
                FLD12TAG = DataReaderString(dr, "FLD12_TAG"),
                FLD13TAG = DataReaderString(dr, "FLD13_TAG"),
                FLD14TAG = DataReaderString(dr, "FLD14_TAG"),
                FLD15TAG = DataReaderString(dr, "FLD15_TAG")
            };
        }

        private static FieldScriptEntity GetReportFieldScriptEntity(IDataReader dr, string companyID,string userName)
        {
            return new FieldScriptEntity
            {
                FLD01Script = DataReaderString(dr, "FLD01_Script").Replace("{@CompanyID}", companyID).Replace("{@UserName}", userName).Replace("{@UserID}", userName),
                FLD02Script = DataReaderString(dr, "FLD02_Script").Replace("{@CompanyID}", companyID).Replace("{@UserName}", userName).Replace("{@UserID}", userName),
                FLD03Script = DataReaderString(dr, "FLD03_Script").Replace("{@CompanyID}", companyID).Replace("{@UserName}", userName).Replace("{@UserID}", userName),
                FLD04Script = DataReaderString(dr, "FLD04_Script").Replace("{@CompanyID}", companyID).Replace("{@UserName}", userName).Replace("{@UserID}", userName),
                FLD05Script = DataReaderString(dr, "FLD05_Script").Replace("{@CompanyID}", companyID).Replace("{@UserName}", userName).Replace("{@UserID}", userName),
                FLD06Script = DataReaderString(dr, "FLD06_Script").Replace("{@CompanyID}", companyID).Replace("{@UserName}", userName).Replace("{@UserID}", userName),
                FLD07Script = DataReaderString(dr, "FLD07_Script").Replace("{@CompanyID}", companyID).Replace("{@UserName}", userName).Replace("{@UserID}", userName),
                FLD08Script = DataReaderString(dr, "FLD08_Script").Replace("{@CompanyID}", companyID).Replace("{@UserName}", userName).Replace("{@UserID}", userName),
                FLD09Script = DataReaderString(dr, "FLD09_Script").Replace("{@CompanyID}", companyID).Replace("{@UserName}", userName).Replace("{@UserID}", userName),
                FLD10Script = DataReaderString(dr, "FLD10_Script").Replace("{@CompanyID}", companyID).Replace("{@UserName}", userName).Replace("{@UserID}", userName),
                FLD11Script = DataReaderString(dr, "FLD11_Script").Replace("{@CompanyID}", companyID).Replace("{@UserName}", userName).Replace("{@UserID}", userName),
                FLD12Script = DataReaderString(dr, "FLD12_Script").Replace("{@CompanyID}", companyID).Replace("{@UserName}", userName).Replace("{@UserID}", userName),
                FLD13Script = DataReaderString(dr, "FLD13_Script").Replace("{@CompanyID}", companyID).Replace("{@UserName}", userName).Replace("{@UserID}", userName),
                FLD14Script = DataReaderString(dr, "FLD14_Script").Replace("{@CompanyID}", companyID).Replace("{@UserName}", userName).Replace("{@UserID}", userName),
                FLD15Script = DataReaderString(dr, "FLD15_Script").Replace("{@CompanyID}", companyID).Replace("{@UserName}", userName).Replace("{@UserID}", userName)
            };
        }

        /// <summary>
        /// Reads the FLDnn_Default columns of the current row into the matching default properties,
        /// one per field.
        /// </summary>
        private static FieldDefaultEntity GetReportFieldDefaultEntity(IDataReader dr)
        {
            return new FieldDefaultEntity
            {
                FLD01Default = DataReaderString(dr, "FLD01_Default"),
                FLD02Default = DataReaderString(dr, "FLD02_Default"),
                FLD03Default = DataReaderString(dr, "FLD03_Default"),
                FLD04Default = DataReaderString(dr, "FLD04_Default"),
                FLD05Default = DataReaderString(dr, "FLD05_Default"),
                FLD06Default = DataReaderString(dr, "FLD06_Default"),
                FLD07Default = DataReaderString(dr, "FLD07_Default"),
                FLD08Default = DataReaderString(dr, "FLD08_Default"),
                FLD09Default = DataReaderString(dr, "FLD09_Default"),
                FLD10Default = DataReaderString(dr, "FLD10_Default"),
                FLD11Default = DataReaderString(dr, "FLD11_Default"),
                FLD12Default = DataReaderString(dr, "FLD12_Default"),
                FLD13Default = DataReaderString(dr, "FLD13_Default"),
                FLD14Default = DataReaderString(dr, "FLD14_Default"),
                FLD15Default = DataReaderString(dr, "FLD15_Default")
            };
        }

        /// <summary>
        /// Reads the FLDnn type columns of the current row as integers, one per field. FLD01 is
        /// read as "FLD01_Type" and the rest as "FLDnn_type".
        /// </summary>
        private static FieldTypeEntity GetReportFieldTypeEntity(IDataReader dr)
        {
            return new FieldTypeEntity
            {
                FLD01Type = DataReaderInt(dr, "FLD01_Type"),
                FLD02Type = DataReaderInt(dr, "FLD02_type"),
                FLD03Type = DataReaderInt(dr, "FLD03_type"),
                FLD04Type = DataReaderInt(dr, "FLD04_type"),
                FLD05Type = DataReaderInt(dr, "FLD05_type"),
                FLD06Type = DataReaderInt(dr, "FLD06_type"),
                FLD07Type = DataReaderInt(dr, "FLD07_type"),
                FLD08Type = DataReaderInt(dr, "FLD08_type"),
                FLD09Type = DataReaderInt(dr, "FLD09_type"),
                FLD10Type = DataReaderInt(dr, "FLD10_type"),
                FLD11Type = DataReaderInt(dr, "FLD11_type"),
                FLD12Type = DataReaderInt(dr, "FLD12_type"),
                FLD13Type = DataReaderInt(dr, "FLD13_type"),
                FLD14Type = DataReaderInt(dr, "FLD14_type"),
                FLD15Type = DataReaderInt(dr, "FLD15_type")
            };
        }
        #endregion
    }
}
