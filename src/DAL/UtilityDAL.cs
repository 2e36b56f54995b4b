/*
 * Static data-access helpers that run SQL against the application's database through the
 * Enterprise Library Database object, either as stored procedures with named parameters or as raw
 * SQL strings. Most methods follow one path: create a Database (the default one, or one for a
 * given connection string, where an empty string means the decrypted default), build a command,
 * execute it, then map a reader, a DataSet table or a parameter value to the return type.
 * ExecuteSQLStringCommand is the hub for single-value queries, and the typed _Decimal, _Datetime,
 * _Int32 and _Boolean variants and the control-table methods (validity check, upgrade status,
 * application key) go through it. Error handling differs by method: some log and return a default,
 * some rethrow, some swallow silently.
 */
namespace CYRINO.CORE.DAL
{
    using CYRINO.CORE.Entities;
    using CYRINO.CORE.Utilities;
    using Microsoft.Practices.EnterpriseLibrary.Data;
    using System;
    using System.ServiceModel;
    using System.Data;
    using System.Data.Common;
    using System.Collections.Generic;
    using CYRINO.CORE.BLL;

    /// <summary>
    /// Inherits BaseDAL, whose static helpers (CreateDatabase, ExecuteDBCommand, LogMessage,
    /// GetCommandTimeout and the DataReader readers) supply connection handling, logging and column
    /// conversion; the class holds no state of its own, so every call builds a fresh Database and
    /// command.
    /// </summary>
    public class UtilityDAL : BaseDAL
    {
        /// <summary>
        /// Doubles each single quote so the value can sit between quotes in a T-SQL literal; for
        /// example it's becomes it''s, which SQL Server reads back as it's. Null is returned
        /// unchanged.
        /// </summary>
        internal static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Decides in one T-SQL batch whether the target database has the control tables this code
        /// expects. Any failure, such as an unreachable server, is logged and reported as false
        /// rather than thrown.
        /// </summary>
        public static bool IsValidNorvoTixDB(string lcConnString = "", string applicationName = "LBO")
        {
            bool isValid = false;

            try
            {
                // If LT_SYS_Control exists, the result is 1 only when it holds a row whose ID
                // equals applicationName, so that table without the row yields 0. Only when
                // LT_SYS_Control is absent does the SY_Control table alone make the result 1.
                string lcCommand = "DECLARE @Result BIT = 0 ";
                lcCommand += "IF EXISTS(SELECT* FROM sys.objects WHERE object_id = OBJECT_ID(N'LT_SYS_Control') AND type in (N'U')) ";
                lcCommand += "BEGIN ";
                lcCommand += "   IF EXISTS(SELECT * FROM LT_SYS_Control WHERE ID = '" + EscapeSqlLiteral(applicationName) + "') ";
                lcCommand += "   BEGIN ";
                lcCommand += "       SET @Result = 1 ";
                lcCommand += "   END ";
                lcCommand += "END ";
                lcCommand += "ELSE ";
                lcCommand += "BEGIN ";
                lcCommand += "   IF EXISTS(SELECT* FROM sys.objects WHERE object_id = OBJECT_ID(N'SY_Control') AND type in (N'U'))  ";
                lcCommand += "   BEGIN ";
                lcCommand += "      SET @Result = 1 ";
                lcCommand += "   END ";
                lcCommand += "END ";
                // The alias result matches the default field name that ExecuteSQLStringCommand
                // reads.
                lcCommand += "Select @Result as result ";

                if (lcConnString == "")
                {
                    lcConnString = BaseDAL.GetDecryptedConnectionString();
                }

                isValid = UtilityDAL.ExecuteSQLStringCommand_Boolean(lcCommand, lcConnString);
            }
            catch (Exception ex)
            {
                BaseDAL.LogMessage(ex);
            }

            return isValid;
        }

        /// <summary>
        /// Reads the UpgradeStatus column of the LT_SYS_Control row whose ID is applicationName.
        /// </summary>
        public static string GetUpgradeStatus(string lcConnString = "", string applicationName = "LBO")
        {
            string lcStatus = string.Empty;
            string lcCommand = "SELECT UpgradeStatus as result FROM LT_SYS_Control where ID = '" + EscapeSqlLiteral(applicationName) + "'";

            try
            {
                if (lcConnString == "")
                {
                    lcConnString = BaseDAL.GetDecryptedConnectionString();
                }

                // ExecuteSQLStringCommand logs a failure before rethrowing it, and the empty catch
                // below turns that into an empty string, so a failure and a blank status both come
                // back as empty.
                lcStatus = UtilityDAL.ExecuteSQLStringCommand(lcCommand, lcConnString);
            }
            catch (Exception)
            {

            }

            return lcStatus;
        }

        /// <summary>
        /// Writes upgradeStatus into the LT_SYS_Control row for applicationName, with both values
        /// quote-escaped into the SQL text. The connection string has no default value here, but an
        /// empty string still selects the decrypted default.
        /// </summary>
        public static string SetUpgradeStatus(string lcConnString, string upgradeStatus, string applicationName = "LBO")
        {
            string result = string.Empty;
            string lcCommand = "UPDATE LT_SYS_CONTROL set UpgradeStatus = '" + EscapeSqlLiteral(upgradeStatus) + "' where ID = '" + EscapeSqlLiteral(applicationName) + "'";

            try
            {
                if (lcConnString == "")
                {
                    lcConnString = BaseDAL.GetDecryptedConnectionString();
                }

                // The returned string is whatever ExecuteSQLStringCommand reads from the result
                // field for this UPDATE; on failure it stays empty after the logged error is
                // swallowed.
                result = UtilityDAL.ExecuteSQLStringCommand(lcCommand, lcConnString);
            }
            catch (Exception)
            {

            }

            return result;
        }

        public static void UpdateApplicationKey(string lcConnString = null)
        {
            try
            {
                // CONVERT style 112 formats the date as eight digits, year then month then day,
                // and GETDATE takes it from the database server rather than this machine's clock.
                string lcDate = UtilityDAL.ExecuteSQLStringCommand("Select CONVERT(VARCHAR(10), GETDATE(), 112) as result", lcConnString);
                // The UPDATE has no WHERE clause, so every LT_SYS_CONTROL row receives the same
                // encrypted key. Errors are logged inside ExecuteSQLStringCommand and then
                // swallowed by the empty catch.
                string lcCommand = "UPDATE LT_SYS_CONTROL set ApplicationKey = '" + CryptorEngineBLL.Encrypt(lcDate) + "'";

                if (lcConnString == "")
                {
                    lcConnString = BaseDAL.GetDecryptedConnectionString();
                }

                UtilityDAL.ExecuteSQLStringCommand(lcCommand, lcConnString);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Runs the named stored procedure with ID and CompanyID and maps each row's Flag and Value
        /// columns into a FlagValueEntity; no rows gives an empty list, and errors propagate to the
        /// caller.
        /// </summary>
        public static List<FlagValueEntity> GetFlagValue(string ID, string companyID, string procedureName)
        {
            List<FlagValueEntity> res = new List<FlagValueEntity>();
            try
            {
                Database db = BaseDAL.CreateDatabase();
                DbCommand dbCommand = db.GetStoredProcCommand(procedureName);
                //Add parameters
                db.AddInParameter(dbCommand, "ID", DbType.String, ID);
                db.AddInParameter(dbCommand, "CompanyID", DbType.String, companyID);

                using (IDataReader reader = db.ExecuteReader(dbCommand))
                {
                    while (reader.Read())
                    {
                        res.Add(new FlagValueEntity
                        {
                            Flag = BaseDAL.DataReaderString(reader, "Flag"),
                            Value = BaseDAL.DataReaderString(reader, "Value")
                        });
                    }
                }
                return res;
            }
            catch (Exception ex)
            {                
                throw ex;
            }
        }

        /// <summary>
        /// Runs a stored procedure with ID and UserID inputs and returns the ID parameter's value
        /// read after execution. The Database is created outside the try, so a failure there
        /// propagates, while execution errors are logged and yield an empty string.
        /// </summary>
        public static string ExecuteProcedure(string ID, string userID, string procedureName)
        {            
            string res = string.Empty;
            Database db = BaseDAL.CreateDatabase();

            try
            {
                DbCommand dbCommand = db.GetStoredProcCommand(procedureName);

                db.AddInParameter(dbCommand, "ID", DbType.String, ID);
                db.AddInParameter(dbCommand, "UserID", DbType.String, userID);
                db.ExecuteNonQuery(dbCommand);

                // If the parameter value is DBNull, ToString gives an empty string.
                res = db.GetParameterValue(dbCommand, "ID").ToString();
            }
            catch (Exception ex)
            {
                BaseDAL.LogMessage(ex);
            }

            return res;
        }

        /// <summary>
        /// Same as the overload above with an extra CompanyID input.
        /// </summary>
        public static string ExecuteProcedure(string ID, string userID, string companyID, string procedureName)
        {
            string res = string.Empty;
            Database db = BaseDAL.CreateDatabase();

            try
            {
                DbCommand dbCommand = db.GetStoredProcCommand(procedureName);

                db.AddInParameter(dbCommand, "ID", DbType.String, ID);
                db.AddInParameter(dbCommand, "UserID", DbType.String, userID);
                db.AddInParameter(dbCommand, "CompanyID", DbType.String, companyID);
                db.ExecuteNonQuery(dbCommand);

                res = db.GetParameterValue(dbCommand, "ID").ToString();
            }
            catch (Exception ex)
            {
                BaseDAL.LogMessage(ex);
            }

            return res;
        }

        /// <summary>
        /// Like ExecuteProcedure, but the result comes from an output parameter named by
        /// returnParameterName (Result by default), whatever value the procedure writes to it.
        /// </summary>
        public static string ExecuteProcedure_OutParam(string ID, string userID, string procedureName, string returnParameterName = "Result")
        {
            string res = string.Empty;
            Database db = BaseDAL.CreateDatabase();

            try
            {
                DbCommand dbCommand = db.GetStoredProcCommand(procedureName);

                db.AddInParameter(dbCommand, "ID", DbType.String, ID);
                db.AddInParameter(dbCommand, "UserID", DbType.String, userID);
                // Size -1 asks the provider for an unbounded string, nvarchar(max) on SQL Server,
                // so long results are not cut off.
                db.AddOutParameter(dbCommand, returnParameterName, DbType.String, -1);
                db.ExecuteNonQuery(dbCommand);

                res = db.GetParameterValue(dbCommand, returnParameterName).ToString();
            }
            catch (Exception ex)
            {
                BaseDAL.LogMessage(ex);
            }

            return res;
        }

        /// <summary>
        /// Same ID-readback pattern as ExecuteProcedure, with an added Command input.
        /// </summary>
        public static string ExecuteProcedure_ReturnID(string ID, string userID, string procedureName, string command)
        {            
            //return a string
            string res = string.Empty;
            Database db = BaseDAL.CreateDatabase();

            try
            {
                DbCommand dbCommand = db.GetStoredProcCommand(procedureName);

                db.AddInParameter(dbCommand, "ID", DbType.String, ID);
                db.AddInParameter(dbCommand, "UserID", DbType.String, userID);
                db.AddInParameter(dbCommand, "Command", DbType.String, command);

                db.ExecuteNonQuery(dbCommand);
                res = db.GetParameterValue(dbCommand, "ID").ToString();
            }
            catch (Exception ex)
            {
                BaseDAL.LogMessage(ex);
            }

            return res;
        }

        /// <summary>
        /// Same pattern with a BatchNumber input in place of Command.
        /// </summary>
        public static string ExecuteProcedureByBatchNumber_ReturnID(string ID, string userID, string procedureName, string sBatchNumber)
        {
            //return a string
            string res = string.Empty;
            Database db = BaseDAL.CreateDatabase();

            try
            {
                DbCommand dbCommand = db.GetStoredProcCommand(procedureName);

                db.AddInParameter(dbCommand, "ID", DbType.String, ID);
                db.AddInParameter(dbCommand, "UserID", DbType.String, userID);
                db.AddInParameter(dbCommand, "BatchNumber", DbType.String, sBatchNumber);

                db.ExecuteNonQuery(dbCommand);
                res = db.GetParameterValue(dbCommand, "ID").ToString();
            }
            catch (Exception ex)
            {
                BaseDAL.LogMessage(ex);
            }

            return res;
        }

        /// <summary>
        /// Overload that also passes CompanyID and Notes alongside Command; failures are logged and
        /// yield an empty string.
        /// </summary>
        public static string ExecuteProcedure_ReturnID(string ID, string userID, string procedureName, string command, string companyID, string notes)
        {
            //return a string
            string res = string.Empty;
            Database db = BaseDAL.CreateDatabase();

            try
            {
                DbCommand dbCommand = db.GetStoredProcCommand(procedureName);

                db.AddInParameter(dbCommand, "ID", DbType.String, ID);
                db.AddInParameter(dbCommand, "UserID", DbType.String, userID);
                db.AddInParameter(dbCommand, "CompanyID", DbType.String, companyID);
                db.AddInParameter(dbCommand, "Notes", DbType.String, notes);
                db.AddInParameter(dbCommand, "Command", DbType.String, command);

                db.ExecuteNonQuery(dbCommand);
                res = db.GetParameterValue(dbCommand, "ID").ToString();
            }
            catch (Exception ex)
            {
                BaseDAL.LogMessage(ex);
            }

            return res;
        }

        /// <summary>
        /// Runs the procedure with the configured command timeout and returns its first result set
        /// renamed Details; a procedure returning no result set makes Tables[0] throw, which is
        /// logged and rethrown.
        /// </summary>
        public static DataTable GetDataByModuleName(string ID, string userID, string moduleName, string procedureName)
        {
            Database db = BaseDAL.CreateDatabase();
            try
            {
                DbCommand dbCommand = db.GetStoredProcCommand(procedureName);

                dbCommand.CommandTimeout = GetCommandTimeout();
                db.AddInParameter(dbCommand, "ID", DbType.String, ID);
                db.AddInParameter(dbCommand, "UserID", DbType.String, userID);
                db.AddInParameter(dbCommand, "ModuleName", DbType.String, moduleName);
                DataTable dt = db.ExecuteDataSet(dbCommand).Tables[0];
                dt.TableName = "Details";

                return dt;
            }
            catch (Exception ex)
            {
                BaseDAL.LogMessage(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Saves the file bytes, size, name and content type for the given attachment ID through
        /// LT_SYS_AttachmentDetails_UPDATE; userID is optional and errors propagate.
        /// </summary>
        public static void LT_SYS_AttachmentDetails_UPDATE(string sAttachmentID, byte[] filedata, Int64 iFilesize, string sFileName, string contentType, string userID = null)
        {
            try
            {
                Database db = BaseDAL.CreateDatabase();

                DbCommand dbCommand = db.GetStoredProcCommand("LT_SYS_AttachmentDetails_UPDATE");
                db.AddInParameter(dbCommand, "AttachmentID", DbType.String, sAttachmentID);
                db.AddInParameter(dbCommand, "filedata", DbType.Binary, filedata);
                db.AddInParameter(dbCommand, "filesize", DbType.Int32, iFilesize);
                db.AddInParameter(dbCommand, "FileName", DbType.String, sFileName);
                db.AddInParameter(dbCommand, "ContentType", DbType.String, contentType);
                db.AddInParameter(dbCommand, "UserID", DbType.String, userID);
                ExecuteDBCommand(db, dbCommand);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Creates or updates an attachment header row and returns the ID the procedure writes to
        /// its output parameter, read back as a string of at most 36 characters. Errors propagate.
        /// </summary>
        public static string AttachmentHeaderInsert(FileAttachmentEntity ah)
        {
            Database db = BaseDAL.CreateDatabase();
            DbCommand dbCommand = db.GetStoredProcCommand("LT_SYS_Attachments_InsertUpdate");
            db.AddOutParameter(dbCommand, "ID", DbType.String, 36);
            db.AddInParameter(dbCommand, "SourcePrimaryKey", DbType.String, ah.SourcePrimaryKey);
            db.AddInParameter(dbCommand, "Reference", DbType.String, ah.Reference);
            db.AddInParameter(dbCommand, "Description", DbType.String, ah.Description);
            db.AddInParameter(dbCommand, "ApplicationName", DbType.String, ah.ApplicationName);
            db.AddInParameter(dbCommand, "ModuleName", DbType.String, ah.ModuleName);            
            try
            {
                return ExecuteDBCommandReturnParameterString(db, dbCommand, "ID");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Runs the caller's SQL text as given and copies FileName, FileData, ContentType and
        /// FileSize from the result. Each row overwrites the previous one, so the last row wins;
        /// with no rows the returned object keeps its default property values.
        /// </summary>
        public static FileAttachment GetFileAttachment(string sSQL)
        {
            Database db = CreateDatabase();
            DbCommand dbCommand = db.GetSqlStringCommand(sSQL);
            FileAttachment entity = new FileAttachment();

            try
            {
                using (IDataReader reader = db.ExecuteReader(dbCommand))
                {
                    while (reader.Read())
                    {
                        // DBNull columns map to an empty string, a null byte array or 0; FileSize
                        // is unboxed straight to int, so a column of any other type makes the cast
                        // throw.
                        entity.FileName = (reader["FileName"] != DBNull.Value) ? (string)reader["FileName"] : string.Empty;
                        entity.FileData = (reader["FileData"] != DBNull.Value) ? (byte[])reader["FileData"] : null;
                        entity.ContentType = (reader["ContentType"] != DBNull.Value) ? (string)reader["ContentType"] : string.Empty;
                        entity.FileSize = (reader["FileSize"] != DBNull.Value) ? (int)reader["FileSize"] : 0;
                    }
                }

                return entity;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Calls LT_SYS_ExternalLinkAction_PROCESS and returns its ReturnMessage output of up to
        /// 1000 characters. An execution failure is logged and returns an empty string, while a
        /// failure building the command before the try propagates.
        /// </summary>
        public static string ExternalLinkAction_PROCESS(string ID, string Command = null, string notes = "")
        {
            string sRetVal = string.Empty;
            Database db = BaseDAL.CreateDatabase();
            DbCommand dbCommand = db.GetStoredProcCommand("LT_SYS_ExternalLinkAction_PROCESS");
            db.AddOutParameter(dbCommand, "ReturnMessage", DbType.String, 1000);
            db.AddInParameter(dbCommand, "ID", DbType.String, ID);
            db.AddInParameter(dbCommand, "Command", DbType.String, Command);
            db.AddInParameter(dbCommand, "Notes", DbType.String, notes);
            try
            {
                sRetVal = ExecuteDBCommandReturnParameterString(db, dbCommand, "ReturnMessage");
                return sRetVal;
            }
            catch (Exception ex)
            {
                BaseDAL.LogMessage(ex);
                return sRetVal;
            }
        }

        /// <summary>
        /// Saves the notes text and read-only flag for the record identified by application,
        /// company, source key and module; errors propagate.
        /// </summary>
        public static void LT_SYS_Notes_UPDATE(string applicationName, string companyID, string sourcePrimaryKey, string moduleName, string notes, string userID, bool isReadOnly)
        {
            Database db = BaseDAL.CreateDatabase();
            DbCommand dbCommand = db.GetStoredProcCommand("LT_SYS_Notes_UPDATE");
            db.AddInParameter(dbCommand, "ApplicationName", DbType.String, applicationName);
            db.AddInParameter(dbCommand, "CompanyID", DbType.String, companyID);
            db.AddInParameter(dbCommand, "SourcePrimaryKey", DbType.String, sourcePrimaryKey);
            db.AddInParameter(dbCommand, "ModuleName", DbType.String, moduleName);
            db.AddInParameter(dbCommand, "UserID", DbType.String, userID);
            db.AddInParameter(dbCommand, "Notes", DbType.String, notes);
            db.AddInParameter(dbCommand, "IsReadOnly", DbType.Boolean, isReadOnly);
            try
            {
                ExecuteDBCommand(db, dbCommand);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static List<LinkProcessEntity> GetScheduleJobNames()
        {
            Database db = CreateDatabase();
            // GROUP BY yields one row per ProcessCode with its earliest NextRunDate, and ORDER BY
            // 2 sorts on that second column ascending. A process qualifies when it and its company
            // are not deleted, its NextRunDate is null or not in the future, and
            // LT_SYS_IsFrequencyActive_fx returns 1. For example, code A with due dates t1 and t3
            // and code B with t2 (t1 < t2 < t3) give A then B.
            string sSQL = "Select DISTINCT p.ProcessCode, MIN(p.NextRunDate) as NextRunDate ";
            sSQL += "FROM LT_SYS_Processes p ";
            sSQL += "JOIN LT_SYS_Company c ON c.CompanyID = p.CompanyID AND c.Deleted = 0 ";
            sSQL += "WHERE ISNULL(p.Deleted, 0) = 0 AND ISNULL(p.NextRunDate, GETDATE()) <= GETDATE() ";
            sSQL += "AND dbo.LT_SYS_IsFrequencyActive_fx(p.FrequencyID) = 1 ";
            sSQL += "GROUP BY p.ProcessCode ";
            sSQL += "ORDER BY 2 ";

            DbCommand dbCommand = db.GetSqlStringCommand(sSQL);
            List<LinkProcessEntity> list = new List<LinkProcessEntity>();
            try
            {
                using (IDataReader reader = db.ExecuteReader(dbCommand))
                {
                    while (reader.Read())
                    {
                        // Only ProcessCode is copied; NextRunDate serves only to order the list.
                        string code = BaseDAL.DataReaderString(reader, "ProcessCode", "");

                        list.Add(new LinkProcessEntity
                        {
                            ProcessCode = code                           
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, and the rows read before the failure are still returned.
                BaseDAL.LogMessage(ex);
            }

            return list;
        }

        /// <summary>
        /// Lists upload records from LT_SYS_FTPUpload_SELECT, passing userID (null by default) to
        /// the procedure; errors propagate.
        /// </summary>
        public static List<FTPUploadEntity> GetFileUploadList(string userID = null)
        {
            List<FTPUploadEntity> res = new List<FTPUploadEntity>();

            try
            {
                Database db = BaseDAL.CreateDatabase();
                DbCommand dbCommand = db.GetStoredProcCommand("LT_SYS_FTPUpload_SELECT");

                db.AddInParameter(dbCommand, "UserID", DbType.String, userID);

                using (IDataReader reader = db.ExecuteReader(dbCommand))
                {
                    while (reader.Read())
                    {
                        res.Add(new FTPUploadEntity
                        {
                            ID = BaseDAL.DataReaderString(reader, "ID"),
                            DateCreated = BaseDAL.DataReaderDateTime(reader, "DateCreated"),
                            UserName = BaseDAL.DataReaderString(reader, "UserName"),
                            FileName = BaseDAL.DataReaderString(reader, "FileName"),
                            FileSizeMB = BaseDAL.DataReaderInt32(reader, "FileSizeMB"),
                            Status = BaseDAL.DataReaderString(reader, "Status")
                        });
                    }
                }

                return res;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Saves one upload record's ID, user, file name and size in MB; failures are logged and
        /// not rethrown, so the caller receives no signal.
        /// </summary>
        public static void FTPUpload(FTPUploadEntity ue)
        {
            Database db = BaseDAL.CreateDatabase();
            DbCommand dbCommand = db.GetStoredProcCommand("LT_SYS_FTPUpload_Update");
            db.AddInParameter(dbCommand, "ID", DbType.String, ue.ID);
            db.AddInParameter(dbCommand, "UserID", DbType.String, ue.UserID);
            db.AddInParameter(dbCommand, "FileName", DbType.String, ue.FileName);
            db.AddInParameter(dbCommand, "FileSizeMB", DbType.Int32, ue.FileSizeMB);

            try
            {
                ExecuteDBCommand(db, dbCommand);
            }
            catch (Exception ex)
            {
                BaseDAL.LogMessage(ex);
            }
        }

        /// <summary>
        /// Passes user, company, date range and the includeAuditLogs flag to LT_SYS_Log_Delete;
        /// failures are logged only.
        /// </summary>
        public static void DeleteEventLog(string userID, string companyID, DateTime dateFrom, DateTime dateTo, bool includeAuditLogs = false)
        {
            Database db = BaseDAL.CreateDatabase();

            try
            {
                DbCommand dbCommand = db.GetStoredProcCommand("LT_SYS_Log_Delete");        //Add parameters

                db.AddInParameter(dbCommand, "UserID", DbType.String, userID);
                db.AddInParameter(dbCommand, "CompanyID", DbType.String, companyID);
                db.AddInParameter(dbCommand, "DateFrom", DbType.DateTime, dateFrom);
                db.AddInParameter(dbCommand, "DateTo", DbType.DateTime, dateTo);
                db.AddInParameter(dbCommand, "IncludeAuditLogs", DbType.Boolean, includeAuditLogs);

                db.ExecuteNonQuery(dbCommand);
            }
            catch (Exception ex)
            {
                BaseDAL.LogMessage(ex);
            }
        }

        /// <summary>
        /// Reads a binary column from a raw SQL query, where a zero timeout or an empty connection
        /// string selects the configured defaults. Here fieldName comes before commandTimeout and
        /// connectionString, unlike ExecuteSQLStringCommand.
        /// </summary>
        public static byte[] ExecuteSQLStringCommand_Byte(string sSQL, string fieldName = "result", int commandTimeout = 0, string connectionString = "")
        {
            if (commandTimeout == 0)
            {
                commandTimeout = BaseDAL.GetCommandTimeout();
            }

            if (connectionString == "")
            {
                connectionString = BaseDAL.GetDecryptedConnectionString();
            }

            Database db = BaseDAL.CreateDatabase(connectionString);
            DbCommand sSQLCommand = db.GetSqlStringCommand(sSQL);
            sSQLCommand.CommandTimeout = commandTimeout;
            byte[] retVal = null;

            try
            {
                using (IDataReader reader = db.ExecuteReader(sSQLCommand))
                {
                    // Each row overwrites retVal, so the last row's value is returned; no rows or
                    // a DBNull value gives null.
                    while (reader.Read())
                    {
                        retVal = (reader[fieldName] != DBNull.Value) ? (byte[])reader[fieldName] : null;
                    }
                }
                return retVal;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }        

        /// <summary>
        /// The result string is converted by the ToDecimal extension; with the defaults, query
        /// errors are logged and rethrown by ExecuteSQLStringCommand.
        /// </summary>
        public static decimal ExecuteSQLStringCommand_Decimal(string sSQL, string connectionString = "")
        {
            return UtilityDAL.ExecuteSQLStringCommand(sSQL, connectionString).ToDecimal();
        }

        /// <summary>
        /// Same pattern, converting with ToDateTime.
        /// </summary>
        public static DateTime ExecuteSQLStringCommand_Datetime(string sSQL, string connectionString = "")
        {
            return UtilityDAL.ExecuteSQLStringCommand(sSQL, connectionString).ToDateTime();
        }

        /// <summary>
        /// Same pattern, converting with ToInt32.
        /// </summary>
        public static int ExecuteSQLStringCommand_Int32(string sSQL, string connectionString = "")
        {
            try
            {
                return UtilityDAL.ExecuteSQLStringCommand(sSQL, connectionString).ToInt32();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static bool ExecuteSQLStringCommand_Boolean(string sSQL, string connectionString = "")
        {
            return UtilityDAL.ExecuteSQLStringCommand(sSQL, connectionString).ToBoolean();
        }

        /// <summary>
        /// Resolves the connection string and timeout, builds a text command and returns the named
        /// field (result by default) through BaseDAL.ExecuteDBCommandString. logMessage and
        /// raiseError independently choose whether a failure is logged and whether it is rethrown;
        /// with both false a failure returns an empty string silently.
        /// </summary>
        public static string ExecuteSQLStringCommand(string sSQL, string connectionString = "", string fieldName = "result", int commandTimeout = 0, bool raiseError = true, bool logMessage = true)
        {
            string sRetVal = string.Empty;

            // Only an empty string selects the decrypted default connection; null is passed on to
            // CreateDatabase as it is.
            if (connectionString == "")
            {
                connectionString = BaseDAL.GetDecryptedConnectionString();
            }

            // Zero means the configured timeout, so an explicit zero never reaches the command.
            if (commandTimeout == 0)
            {
                commandTimeout = BaseDAL.GetCommandTimeout();
            }

            Database db = BaseDAL.CreateDatabase(connectionString);
            DbCommand sSQLCommand = db.GetSqlStringCommand(sSQL);
            sSQLCommand.CommandTimeout = commandTimeout;

            try
            {
                sRetVal = BaseDAL.ExecuteDBCommandString(db, sSQLCommand, fieldName);
                return sRetVal;
            }
            catch (Exception ex)
            {
                if (logMessage)
                {
                    BaseDAL.LogMessage(ex);
                }

                if (raiseError)
                {
                    throw ex;
                }

                return sRetVal;
            }
        }

        /// <summary>
        /// Same setup as ExecuteSQLStringCommand for statements whose output is not read; with
        /// raiseError false a failure returns quietly after optional logging.
        /// </summary>
        public static void ExecuteSQLCommand(string sSQL, string connectionString = "", int commandTimeout = 0, bool raiseError = true, bool logMessage = true)
        {
            if (connectionString == "")
            {
                connectionString = BaseDAL.GetDecryptedConnectionString();
            }

            if (commandTimeout == 0)
            {
                commandTimeout = BaseDAL.GetCommandTimeout();
            }

            Database db = BaseDAL.CreateDatabase(connectionString);
            DbCommand sSQLCommand = db.GetSqlStringCommand(sSQL);
            sSQLCommand.CommandTimeout = commandTimeout;

            try
            {
                BaseDAL.ExecuteDBCommand(db, sSQLCommand);
            }
            catch (Exception ex)
            {
                if (logMessage)
                {
                    BaseDAL.LogMessage(ex);
                }

                if (raiseError)
                {
                    throw ex;
                }

                return;
            }
        }

        /// <summary>
        /// Uses the configured command timeout.
        /// </summary>
        public static DataTable GetDataTableUsingStringCommand(string sSQL)
        {
            return GetDataTableUsingStringCommand(sSQL, GetCommandTimeout());
        }

        /// <summary>
        /// Runs raw SQL on the default database and returns the first result table renamed Details;
        /// a query with no result set makes Tables[0] throw.
        /// </summary>
        public static DataTable GetDataTableUsingStringCommand(string sSQL, int commandTimeout)
        {
            try
            {
                Database db = CreateDatabase();
                DbCommand dbCommand = db.GetSqlStringCommand(sSQL);
                dbCommand.CommandTimeout = commandTimeout;
                DataTable dt = db.ExecuteDataSet(dbCommand).Tables[0];
                dt.TableName = "Details";

                return dt;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns every result set of the query; no timeout is assigned here, so the command keeps
        /// its default.
        /// </summary>
        public static DataSet GetDataSetUsingStringCommand(string sSQL)
        {
            try
            {
                Database db = CreateDatabase();
                DbCommand dbCommand = db.GetSqlStringCommand(sSQL);
                return db.ExecuteDataSet(dbCommand);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }    
}
