/*
 * Reads queued notification emails, updates or deletes them by ID through stored procedures, and
 * asks the database to send a new-user registration email. GetEmailToSend fills each
 * LinkEmailEntity and then loads its attachments through ImageProcessingDAL, so the two classes
 * share one read. The notification read, update and delete rethrow errors. The report-email status
 * update and SendNewUserEmail log errors and return normally.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Data;
using CYRINO.CORE.Entities;
using System.Collections.Generic;

namespace CYRINO.CORE.DAL
{
    /// <summary>
    /// EmailDAL inherits from BaseDAL.
    /// Contains CRUD methods for Email notifications to use.
    /// </summary>
    public class EmailDAL : BaseDAL
    {
        /// <summary>
        /// Reads pending notifications for an application and process source. The module argument
        /// is not sent to the procedure and is used only to look up attachments. The command
        /// timeout comes from BaseDAL.GetCommandTimeout.
        /// </summary>
        public static List<LinkEmailEntity> GetEmailToSend(string applicationName, string module, string processSource)
        {
            Database db = BaseDAL.CreateDatabase();

            string sqlCommand = "LT_SYS_MSG_Notifications_Select2";
            DbCommand dbCommand = db.GetStoredProcCommand(sqlCommand);
            dbCommand.CommandTimeout = BaseDAL.GetCommandTimeout();

            List<LinkEmailEntity> emailList = new List<LinkEmailEntity>();

            try
            {
                db.AddInParameter(dbCommand, "ApplicationName", DbType.String, applicationName);
                db.AddInParameter(dbCommand, "ProcessSource", DbType.String, processSource);

                using (IDataReader dataReader = db.ExecuteReader(dbCommand))
                {
                    while (dataReader.Read())
                    {
                        LinkEmailEntity email = new LinkEmailEntity();
                        email.ID = BaseDAL.DataReaderString(dataReader, "ID", "");
                        email.CompanyID = BaseDAL.DataReaderString(dataReader, "CompanyID", "");
                        email.CreateDate = BaseDAL.DataReaderDateTime(dataReader, "CreateDate");
                        email.EmailFrom = BaseDAL.DataReaderString(dataReader, "FromAddress", "");
                        email.EmailTo = BaseDAL.DataReaderString(dataReader, "ToAddress", "");
                        email.EmailCopy = BaseDAL.DataReaderString(dataReader, "CopyAddress", "");
                        email.EmailBCC = BaseDAL.DataReaderString(dataReader, "BlindAddress", "");
                        email.EmailSubject = BaseDAL.DataReaderString(dataReader, "EmailSubject", "");
                        email.EmailBody = BaseDAL.DataReaderString(dataReader, "Body", "");
                        email.Reference = BaseDAL.DataReaderString(dataReader, "Reference", "");
                        email.Status = BaseDAL.DataReaderString(dataReader, "Status", "");
                        email.SentDate = BaseDAL.DataReaderDateTime(dataReader, "SentDate");
                        email.RetryAttempts = BaseDAL.DataReaderInt32(dataReader, "RetryAttempts", 0);
                        email.Comment = BaseDAL.DataReaderString(dataReader, "Comment", "");
                        email.EmailType = BaseDAL.DataReaderString(dataReader, "EmailType", "");
                        email.AttachmentFilePath = BaseDAL.DataReaderString(dataReader, "AttachmentFilePath", "");

                        // Runs one more query per email while this reader is still open, so a
                        // batch of N emails costs N+1 queries. Attachments are matched using the
                        // email ID as the source key.
                        email.AttachmentList = ImageProcessingDAL.GetFileAttachmentList(email.ID.ToString(), applicationName, module);

                        emailList.Add(email);
                    }

                }

                return emailList;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Removes one notification by ID; failures propagate to the caller.
        /// </summary>
        public static void LT_SYS_MSG_Notifications_Delete(string ID, string userID = null)
        {
            Database db = BaseDAL.CreateDatabase();

            string sqlCommand = "LT_SYS_MSG_Notifications_Delete";
            DbCommand dbCommand = db.GetStoredProcCommand(sqlCommand);

            db.AddInParameter(dbCommand, "ID", DbType.String, ID);
            db.AddInParameter(dbCommand, "UserID", DbType.String, userID);

            try
            {
                BaseDAL.ExecuteDBCommand(db, dbCommand);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Records a new status and message for one notification; the user ID is passed even when
        /// it is null.
        /// </summary>
        public static void LT_SYS_MSG_Notifications_UPDATE(string ID, string status, string statusMessage, string userID = null)
        {
            Database db = BaseDAL.CreateDatabase();

            string sqlCommand = "LT_SYS_MSG_Notifications_UPDATE";
            DbCommand dbCommand = db.GetStoredProcCommand(sqlCommand);

            db.AddInParameter(dbCommand, "ID", DbType.String, ID);
            db.AddInParameter(dbCommand, "Status", DbType.String, status);
            db.AddInParameter(dbCommand, "StatusMessage", DbType.String, statusMessage);
            db.AddInParameter(dbCommand, "UserID", DbType.String, userID);

            try
            {
                BaseDAL.ExecuteDBCommand(db, dbCommand);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// This overload has no user argument and forwards null, so the UserID parameter is left
        /// off the command.
        /// </summary>
        public static void ReportEmail_UpdateStatus(string ID, string status, string statusMessage)
        {
            ReportEmail_UpdateStatus(ID, status, statusMessage, null);
        }

        public static void ReportEmail_UpdateStatus(string ID, string status, string statusMessage, string userID)
        {
            Database db = BaseDAL.CreateDatabase();

            string sqlCommand = "LT_SYS_ReportEmail_UpdateStatus";
            DbCommand dbCommand = db.GetStoredProcCommand(sqlCommand);

            db.AddInParameter(dbCommand, "ID", DbType.String, ID);
            db.AddInParameter(dbCommand, "Status", DbType.String, status);
            db.AddInParameter(dbCommand, "StatusMessage", DbType.String, statusMessage);
            // When userID is null, the parameter is omitted entirely rather than sent as null or
            // DBNull, which leaves the procedure to handle its absence.
            if (userID != null) db.AddInParameter(dbCommand, "UserID", DbType.String, userID);

            try
            {
                BaseDAL.ExecuteDBCommand(db, dbCommand);
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so a failed status write does not stop the
                // caller.
                BaseDAL.LogMessage(ex);
            }
        }




        /// <summary>
        /// Asks the database procedure to send the registration email for a user in a company.
        /// Errors are logged rather than thrown, so the caller gets no signal that it failed.
        /// </summary>
        public static void SendNewUserEmail(string UserID, string companyID)
        {
            Database db = BaseDAL.CreateDatabase();

            string sqlCommand = "LT_SYS_SendNewUserRegistrationEmail";
            DbCommand dbCommand = db.GetStoredProcCommand(sqlCommand);

            db.AddInParameter(dbCommand, "UserID", DbType.String, UserID);
            db.AddInParameter(dbCommand, "CompanyID", DbType.String, companyID);

            try
            {
                BaseDAL.ExecuteDBCommand(db, dbCommand);
            }
            catch (Exception ex)
            {
                BaseDAL.LogMessage(ex);
            }
        }

    }
}
