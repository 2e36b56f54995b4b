/*
 * Static data-access methods run named stored procedures through the Enterprise Library Database
 * object returned by CreateDatabase. Each call builds its own command, adds parameters, and then
 * either reads rows into entity lists or runs a write. The read methods map each row by column
 * name through the DataReader helpers, passing fallbacks of empty strings, zero or false. Entities
 * returned by the list methods are later passed back into the finalise and error methods, which
 * reuse their RecordID, IntegrationRuleID and similar keys so the procedures know which record to
 * update. The class keeps no fields of its own between calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using CYRINO.CORE.Entities;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace CYRINO.CORE.DAL
{
    /// <summary>
    /// CreateDatabase, GetCommandTimeout, the DataReader mappers, ExecuteDBCommand,
    /// ExecuteDBCommandReturnParameterString and LogMessage are not declared in this class and are
    /// called unqualified, so they come from BaseDAL.
    /// </summary>
    public class IntegrationDAL : BaseDAL
    {
        #region Process Maintenance

        /// <summary>
        /// Returns one ProcessMaintenanceEntity per row the procedure yields for the given source.
        /// When no rows come back the result is an empty list, not null.
        /// </summary>
        public static List<ProcessMaintenanceEntity> LT_SYS_ProcessMaintenance_GetProcessesToStart(string ProcessSource)
        {
            Database database = CreateDatabase(null);
            DbCommand dbCommand = database.GetStoredProcCommand("LT_SYS_ProcessMaintenance_GetProcessesToStart");
            // No CommandTimeout is set here, unlike the web API and file export reads, so this
            // command keeps whatever timeout it was created with.
            database.AddInParameter(dbCommand, "ProcessSource", DbType.String, ProcessSource);
            List<ProcessMaintenanceEntity> LT_SYS_ProcessMaintenance_GetProcessesToStartResult = new List<ProcessMaintenanceEntity>();
            try
            {
                // The using block disposes the reader even when mapping a row throws, so the
                // connection behind it is not left open.
                using (IDataReader dataReader = database.ExecuteReader(dbCommand))
                {
                    while (dataReader.Read())
                    {
                        // StartingAt and EndingAt go through DataReaderDateTime with no fallback
                        // argument, unlike the other columns, which each pass one.
                        LT_SYS_ProcessMaintenance_GetProcessesToStartResult.Add(new ProcessMaintenanceEntity()
                        {
                            Code = DataReaderString(dataReader, "Code", ""),
                            FrequencyInSeconds = DataReaderInt32(dataReader, "FrequencyInSeconds", 0),
                            StartingAt = DataReaderDateTime(dataReader, "StartingAt"),
                            EndingAt = DataReaderDateTime(dataReader, "EndingAt"),
                            Enabled = DataReaderBoolean(dataReader, "Enabled", false)
                        });
                    }
                }

                return LT_SYS_ProcessMaintenance_GetProcessesToStartResult;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Sends an action string and a process source to the status-update procedure and returns
        /// nothing. Both values are passed as they are, including null.
        /// </summary>
        public static void ProcessMaintenance_StatusUpdate(string action, string processSource)
        {
            try
            {
                Database database = CreateDatabase(null);
                DbCommand storedProcCommand = database.GetStoredProcCommand("LT_SYS_ProcessMaintenance_StatusUpdate");
                try
                {
                    database.AddInParameter(storedProcCommand, "Action", DbType.String, action);
                    database.AddInParameter(storedProcCommand, "ProcessSource", DbType.String, processSource);
                    // Any failure here is rethrown by both the inner and the outer catch, so it
                    // still reaches the caller.
                    ExecuteDBCommand(database, storedProcCommand);
                }
                catch (Exception exc)
                {
                    throw exc;
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        #endregion

        #region WEB API

        /// <summary>
        /// Exceptions never escape this method. Every failure from CreateDatabase through reading
        /// the output is turned into Status false, with data holding the exception message. The
        /// JSON string goes in unchanged, and the procedure's output JSON comes back in data.
        /// </summary>
        public static APIRootEntity ImplementLinkAPI(string inputJSON)
        {
            // Status starts false so that any path through the catch leaves it false.
            var ent = new APIRootEntity()
            {
                Status = false
            };
            try
            {
                Database database = CreateDatabase(null);

                var storedName = "LT_SYS_Integration_WebAPI_NorvoTix_Process";
                DbCommand storedProcCommand = database.GetStoredProcCommand(storedName);
                // GetCommandTimeout supplies the timeout, so a long-running procedure is limited
                // by that shared setting rather than by the command's initial value.
                storedProcCommand.CommandTimeout = GetCommandTimeout();
                database.AddInParameter(storedProcCommand, "inputJSON", DbType.String, inputJSON);
                // The 8000 sets the declared length of the output parameter that carries the
                // response JSON.
                database.AddOutParameter(storedProcCommand, "outputJSON", DbType.String, 8000);

                // If the output value is null, reading it throws. That is caught below, and data
                // then holds the exception message instead of JSON.
                ent.data = ExecuteDBCommandReturnParameterString(database, storedProcCommand, "outputJSON");
                // Status is set only after the output read has succeeded. A caller can therefore
                // treat Status true as data holding procedure output, and Status false as data
                // holding an error message.
                ent.Status = true;
            }
            catch (Exception exc)
            {
                ent.data = exc.Message;
            }
            return ent;
        }

        /// <summary>
        /// Loads the web API call definitions for the company, process source and application held
        /// in ise. The ProcessSource on each result is copied from ise rather than read from the
        /// row, because WebAPI_Finalize and WebAPI_Error later send it back to the database.
        /// </summary>
        public static List<IntegrationWebAPIEntity> GetWebAPIList(IntegrationSetupEntity ise)
        {
            Database database = CreateDatabase(null);
            DbCommand storedProcCommand = database.GetStoredProcCommand("LT_SYS_Integration_WebAPI_Select");
            List<IntegrationWebAPIEntity> IntegrationWebAPIEntityList = new List<IntegrationWebAPIEntity>();
            try
            {
                storedProcCommand.CommandTimeout = GetCommandTimeout();
                // ise is dereferenced here, so a null argument throws before any row is read.
                database.AddInParameter(storedProcCommand, "CompanyID", DbType.String, ise.CompanyID);
                database.AddInParameter(storedProcCommand, "ProcessSource", DbType.String, ise.ProcessSource);
                database.AddInParameter(storedProcCommand, "ApplicationName", DbType.String, ise.ApplicationName);

                using (IDataReader dataReader = database.ExecuteReader(storedProcCommand))
                {

                    while (dataReader.Read())
                    {
                        // The AuthorizationMethod column feeds the AuthorisationMethod property;
                        // the spellings differ. Timeout and DelayBetweenAPICalls use
                        // DataReaderInt, while the process maintenance read uses DataReaderInt32.
                        IntegrationWebAPIEntityList.Add(new IntegrationWebAPIEntity()
                        {
                            ProcessSource = ise.ProcessSource,
                            APIID = DataReaderString(dataReader, "APIID", ""),
                            RecordID = DataReaderString(dataReader, "RecordID", ""),
                            IntegrationRuleID = DataReaderString(dataReader, "IntegrationRuleID", ""),
                            ModuleConfigurationID = DataReaderString(dataReader, "ModuleConfigurationID", ""),
                            RuleCode = DataReaderString(dataReader, "RuleCode", ""),
                            APIURL = DataReaderString(dataReader, "APIURL", ""),
                            Timeout = DataReaderInt(dataReader, "Timeout", 0),
                            DelayBetweenAPICalls = DataReaderInt(dataReader, "DelayBetweenAPICalls", 0),
                            AuthorisationMethod = DataReaderString(dataReader, "AuthorizationMethod", ""),
                            AuthorizationConsumerKey = DataReaderString(dataReader, "AuthorizationConsumerKey", ""),
                            AuthorizationConsumerSecret = DataReaderString(dataReader, "AuthorizationConsumerSecret", ""),
                            AuthorizationTokenSecret = DataReaderString(dataReader, "AuthorizationTokenSecret", ""),
                            AuthorizationAccessToken = DataReaderString(dataReader, "AuthorizationAccessToken", ""),
                            AuthorizationRealm = DataReaderString(dataReader, "AuthorizationRealm", ""),
                            RequestMethod = DataReaderString(dataReader, "RequestMethod", ""),
                            RequestBody = DataReaderString(dataReader, "RequestBody", ""),
                            RequestBodyContentType = DataReaderString(dataReader, "RequestBodyContentType", ""),
                            RequestHeaders = Newtonsoft.Json.JsonConvert.DeserializeObject<List<FlagValueEntity>>(DataReaderString(dataReader, "RequestHeader", "")),
                            RequestParameters = Newtonsoft.Json.JsonConvert.DeserializeObject<List<FlagValueEntity>>(DataReaderString(dataReader, "RequestParameter", ""))
                        });
                    }
                }
                return IntegrationWebAPIEntityList;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Records a completed call. It sends the keys from the entity, Response, ResponseContent
        /// as the Data parameter, and the caller's processing time as a Double. The entity should
        /// be one loaded by GetWebAPIList, so that APIID, RecordID and ProcessSource identify the
        /// right row.
        /// </summary>
        public static void WebAPI_Finalize(IntegrationWebAPIEntity ent, double apiProcessingTime)
        {
            try
            {
                Database database = CreateDatabase(null);
                DbCommand storedProcCommand = database.GetStoredProcCommand("LT_SYS_Integration_WebAPI_Finalise");
                storedProcCommand.CommandTimeout = GetCommandTimeout();
                try
                {
                    database.AddInParameter(storedProcCommand, "APIID", DbType.String, ent.APIID);
                    database.AddInParameter(storedProcCommand, "ProcessSource", DbType.String, ent.ProcessSource);
                    database.AddInParameter(storedProcCommand, "RecordID", DbType.String, ent.RecordID);
                    database.AddInParameter(storedProcCommand, "IntegrationRuleID", DbType.String, ent.IntegrationRuleID);
                    database.AddInParameter(storedProcCommand, "ModuleConfigurationID", DbType.String, ent.ModuleConfigurationID);
                    // Response and ResponseContent are not set by GetWebAPIList, so the caller
                    // must fill them after making the request.
                    database.AddInParameter(storedProcCommand, "Response", DbType.String, ent.Response);
                    database.AddInParameter(storedProcCommand, "Data", DbType.String, ent.ResponseContent);
                    database.AddInParameter(storedProcCommand, "APIProcessingTime", DbType.Double, apiProcessingTime);
                    ExecuteDBCommand(database, storedProcCommand);
                }
                catch (Exception exc)
                {
                    throw exc;
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Records a failed call. ResponseContent is passed as Message and Response as T1, and a
        /// trimmed JSON copy of the whole entity goes into LogData.
        /// </summary>
        public static void WebAPI_Error(IntegrationWebAPIEntity ent)
        {
            try
            {
                Database database = CreateDatabase(null);
                DbCommand storedProcCommand = database.GetStoredProcCommand("LT_SYS_Integration_WebAPI_Error");
                storedProcCommand.CommandTimeout = GetCommandTimeout();
                try
                {
                    database.AddInParameter(storedProcCommand, "APIID", DbType.String, ent.APIID);
                    database.AddInParameter(storedProcCommand, "ProcessSource", DbType.String, ent.ProcessSource);
                    database.AddInParameter(storedProcCommand, "RecordID", DbType.String, ent.RecordID);
                    database.AddInParameter(storedProcCommand, "IntegrationRuleID", DbType.String, ent.IntegrationRuleID);
                    database.AddInParameter(storedProcCommand, "ModuleConfigurationID", DbType.String, ent.ModuleConfigurationID);
                    database.AddInParameter(storedProcCommand, "Message", DbType.String, ent.ResponseContent);
                    // LogData is a JSON snapshot of the whole entity, including the request fields
                    // populated by GetWebAPIList, less its OAuth secrets.
                    var logData = Newtonsoft.Json.Linq.JObject.FromObject(ent);
                    // Removal matches the exact property names produced by JObject.FromObject. If
                    // one of these properties is renamed on the entity, the string here must
                    // change too, or that value will appear in LogData. Removing a name that is
                    // absent does not throw.
                    logData.Remove("AuthorizationConsumerSecret");
                    logData.Remove("AuthorizationAccessToken");
                    logData.Remove("AuthorizationTokenSecret");
                    // Formatting.None writes the snapshot as single-line JSON with no indentation.
                    database.AddInParameter(storedProcCommand, "LogData", DbType.String, logData.ToString(Newtonsoft.Json.Formatting.None));
                    database.AddInParameter(storedProcCommand, "T1", DbType.String, ent.Response);
                    // A fixed text is sent alongside T1 on every call.
                    database.AddInParameter(storedProcCommand, "CFD", DbType.String, "API Response Object");
                    ExecuteDBCommand(database, storedProcCommand);
                }
                catch (Exception exc)
                {
                    throw exc;
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        #endregion

        #region Integration General

        /// <summary>
        /// Returns the integration setups the procedure selects for an application, process source
        /// and maintenance code. Each entity is stamped with the given processSource so
        /// GetWebAPIList can read it back from the entity later.
        /// </summary>
        public static List<IntegrationSetupEntity> GetAllActiveIntegrations(string applicationName, string processSource, string processMaintenanceCode)
        {
            Database database = CreateDatabase(null);
            DbCommand storedProcCommand = database.GetStoredProcCommand("LT_SYS_Integration_Select2");
            List<IntegrationSetupEntity> entitiesList = new List<IntegrationSetupEntity>();
            database.AddInParameter(storedProcCommand, "ApplicationName", DbType.String, applicationName);
            database.AddInParameter(storedProcCommand, "ProcessSource", DbType.String, processSource);
            database.AddInParameter(storedProcCommand, "ProcessMaintenanceCode", DbType.String, processMaintenanceCode);
            // No user is given; null is sent as the value of UserID.
            database.AddInParameter(storedProcCommand, "UserID", DbType.String, null);

            try
            {
                using (IDataReader dataReader = database.ExecuteReader(storedProcCommand))
                {
                    while (dataReader.Read())
                    {
                        var ent = new IntegrationSetupEntity()
                        {
                            ID = DataReaderString(dataReader, "ID", ""),
                            CompanyID = DataReaderString(dataReader, "CompanyID", ""),
                            ApplicationName = DataReaderString(dataReader, "ApplicationName", ""),
                            IntegrationCode = DataReaderString(dataReader, "IntegrationCode", ""),
                            Description = DataReaderString(dataReader, "Description", ""),
                            InterfaceType = DataReaderString(dataReader, "Module", ""),
                            ModuleGroup = DataReaderString(dataReader, "ModuleGroup", ""),
                            Active = DataReaderBoolean(dataReader, "Active", false),
                            ProcessSource = processSource
                        };
                        entitiesList.Add(ent);
                    }
                }
                return entitiesList;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        #endregion

        #region File Exports

        /// <summary>
        /// Loads the file export definitions for a company. Each row names the procedure that
        /// builds the content, and carries the encryption, FTP, email and save-location settings
        /// used by the later steps. The applicationID argument is sent as the ApplicationName
        /// parameter.
        /// </summary>
        public static List<IntegrationFileExportEntity> GetIntegrationFileExportList(string companyID, string applicationID)
        {
            Database database = CreateDatabase(null);
            DbCommand storedProcCommand = database.GetStoredProcCommand("LT_SYS_Integration_FileExport_SELECT");
            storedProcCommand.CommandTimeout = GetCommandTimeout();
            List<IntegrationFileExportEntity> IntegrationFileExportEntityList = new List<IntegrationFileExportEntity>();
            database.AddInParameter(storedProcCommand, "CompanyID", DbType.String, companyID);
            database.AddInParameter(storedProcCommand, "ApplicationName", DbType.String, applicationID);
            try
            {
                using (IDataReader dataReader = database.ExecuteReader(storedProcCommand))
                {
                    while (dataReader.Read())
                    {
                        // FileData, FTPCompleted, FileSaveCompleted and their messages are not
                        // filled here; they are set during processing and written back by the
                        // finalise methods.
                        IntegrationFileExportEntityList.Add(new IntegrationFileExportEntity()
                        {
                            RecordID = DataReaderString(dataReader, "RecordID", ""),
                            IntegrationRuleID = DataReaderString(dataReader, "IntegrationRuleID", ""),
                            ModuleConfigurationID = DataReaderString(dataReader, "ModuleConfigurationID", ""),
                            Reference = DataReaderString(dataReader, "Reference", ""),
                            Description = DataReaderString(dataReader, "Description", ""),
                            FileName = DataReaderString(dataReader, "FileName", ""),
                            FileExtension = DataReaderString(dataReader, "FileExtension", ""),
                            FileDataProcedureName = DataReaderString(dataReader, "FileDataProcedureName", ""),
                            SourceModule = DataReaderString(dataReader, "SourceModule", ""),
                            SourceID = DataReaderString(dataReader, "SourceID", ""),
                            EncryptionKeyFileName = DataReaderString(dataReader, "EncryptionKeyFileName", ""),
                            EncryptionMethod = DataReaderString(dataReader, "EncryptionMethod", ""),
                            FTPAddress = DataReaderString(dataReader, "FTPAddress", ""),
                            FTPUsername = DataReaderString(dataReader, "FTPUsername", ""),
                            FTPPassword = DataReaderString(dataReader, "FTPPassword", ""),
                            EmailAddress = DataReaderString(dataReader, "EmailAddress", ""),
                            EmailSubject = DataReaderString(dataReader, "EmailSubject", ""),
                            EmailBody = DataReaderString(dataReader, "EmailBody", ""),
                            SaveFileLocation = DataReaderString(dataReader, "SaveFileLocation", "")
                        });
                    }
                }
                return IntegrationFileExportEntityList;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Runs the procedure named by the entity's FileDataProcedureName, so which procedure
        /// executes depends on the export row. That procedure must accept RecordID and return the
        /// content in a FileContent output parameter.
        /// </summary>
        public static string GetIntegrationFileContent(IntegrationFileExportEntity ent)
        {
            try
            {
                Database database = CreateDatabase(null);
                // The name comes from data, not from a constant, so an export row whose procedure
                // is missing or renamed fails only at this call.
                DbCommand storedProcCommand = database.GetStoredProcCommand(ent.FileDataProcedureName);
                storedProcCommand.CommandTimeout = GetCommandTimeout();
                try
                {
                    database.AddInParameter(storedProcCommand, "RecordID", DbType.String, ent.RecordID);
                    // 8000 sets the declared length of the FileContent output, as for outputJSON
                    // in ImplementLinkAPI.
                    database.AddOutParameter(storedProcCommand, "FileContent", DbType.String, 8000);
                    return ExecuteDBCommandReturnParameterString(database, storedProcCommand, "FileContent");
                }
                catch (Exception exc)
                {
                    throw exc;
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Marks a file export as done and sends its content as the Data parameter. FileData is not
        /// set by GetIntegrationFileExportList, so the caller must assign it before this call.
        /// </summary>
        public static void FinaliseIntegrationFileExportProcess(IntegrationFileExportEntity ent)
        {
            try
            {
                // No CommandTimeout is set for this write, unlike the error call below it.
                Database database = CreateDatabase(null);
                DbCommand storedProcCommand = database.GetStoredProcCommand("LT_SYS_Integration_FileExport_Finalise");
                try
                {
                    database.AddInParameter(storedProcCommand, "RecordID", DbType.String, ent.RecordID);
                    database.AddInParameter(storedProcCommand, "IntegrationRuleID", DbType.String, ent.IntegrationRuleID);
                    database.AddInParameter(storedProcCommand, "ModuleConfigurationID", DbType.String, ent.ModuleConfigurationID);
                    database.AddInParameter(storedProcCommand, "Data", DbType.String, ent.FileData);
                    ExecuteDBCommand(database, storedProcCommand);
                }
                catch (Exception exc)
                {
                    throw exc;
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Logs a failed export step. Only exc.Message is sent, not the stack or inner exceptions,
        /// and exc must not be null because its Message is read.
        /// </summary>
        public static void LT_SYS_Integration_FileExport_Error(IntegrationFileExportEntity ent, Exception exc)
        {
            try
            {
                Database database = CreateDatabase(null);
                DbCommand storedProcCommand = database.GetStoredProcCommand("LT_SYS_Integration_FileExport_Error");
                storedProcCommand.CommandTimeout = GetCommandTimeout();
                try
                {
                    database.AddInParameter(storedProcCommand, "RecordID", DbType.String, ent.RecordID);
                    database.AddInParameter(storedProcCommand, "IntegrationRuleID", DbType.String, ent.IntegrationRuleID);
                    database.AddInParameter(storedProcCommand, "ModuleConfigurationID", DbType.String, ent.ModuleConfigurationID);
                    database.AddInParameter(storedProcCommand, "Message", DbType.String, exc.Message);
                    ExecuteDBCommand(database, storedProcCommand);
                }
                catch (Exception exc2)
                {
                    throw exc2;
                }
            }
            catch (Exception exc2)
            {
                throw exc2;
            }
        }

        /// <summary>
        /// Stores the outcome of the FTP step from FTPCompleted and FTPMessage. Unlike
        /// FinaliseIntegrationFileExportProcess, it does not send ModuleConfigurationID, so the
        /// record is identified by RecordID and IntegrationRuleID.
        /// </summary>
        public static void LT_SYS_Integration_FileExport_FinaliseFTP(IntegrationFileExportEntity ent)
        {
            try
            {
                Database database = CreateDatabase(null);
                DbCommand storedProcCommand = database.GetStoredProcCommand("LT_SYS_Integration_FileExport_FinaliseFTP");
                try
                {
                    database.AddInParameter(storedProcCommand, "RecordID", DbType.String, ent.RecordID);
                    database.AddInParameter(storedProcCommand, "IntegrationRuleID", DbType.String, ent.IntegrationRuleID);
                    // The flag is sent as a Boolean, so the procedure receives a bit value rather
                    // than text.
                    database.AddInParameter(storedProcCommand, "FTPCompleted", DbType.Boolean, ent.FTPCompleted);
                    database.AddInParameter(storedProcCommand, "FTPMessage", DbType.String, ent.FTPMessage);
                    ExecuteDBCommand(database, storedProcCommand);
                }
                catch (Exception exc)
                {
                    throw exc;
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Stores the outcome of saving the file to SaveFileLocation, using the same two keys as
        /// the FTP step plus the completion flag and message.
        /// </summary>
        public static void LT_SYS_Integration_FileExport_FinaliseFileSave(IntegrationFileExportEntity ent)
        {
            try
            {
                Database database = CreateDatabase(null);
                DbCommand storedProcCommand = database.GetStoredProcCommand("LT_SYS_Integration_FileExport_FinaliseFileSave");
                try
                {
                    database.AddInParameter(storedProcCommand, "RecordID", DbType.String, ent.RecordID);
                    database.AddInParameter(storedProcCommand, "IntegrationRuleID", DbType.String, ent.IntegrationRuleID);
                    database.AddInParameter(storedProcCommand, "FileSaveCompleted", DbType.Boolean, ent.FileSaveCompleted);
                    database.AddInParameter(storedProcCommand, "FileSaveMessage", DbType.String, ent.FileSaveMessage);
                    ExecuteDBCommand(database, storedProcCommand);
                }
                catch (Exception exc)
                {
                    throw exc;
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        #endregion

        #region AccountsReceivableIntegration

        /// <summary>
        /// Errors are logged, then rethrown to the caller.
        /// </summary>
        public static void IntegrationARTransactionSubmit(string transactionID, string userID)
        {
            // CreateDatabase is outside the try, so a failure to create the database propagates
            // to the caller without being logged.
            Database database = CreateDatabase(null);
            try
            {
                DbCommand storedProcCommand = database.GetStoredProcCommand("LT_SYS_AccountsReceivableTransaction_SUBMIT");
                database.AddInParameter(storedProcCommand, "TransactionID", DbType.String, transactionID);
                database.AddInParameter(storedProcCommand, "UserID", DbType.String, userID);
                // Uses ExecuteNonQuery directly, unlike the other write methods in this class,
                // which go through ExecuteDBCommand.
                database.ExecuteNonQuery(storedProcCommand);
            }
            catch (Exception exc)
            {
                // The exception is logged first; the bare throw then passes the same exception
                // object on to the caller.
                LogMessage(exc);
                throw;
            }
        }

        #endregion

        #region API Authentication
        /// <summary>
        /// Builds SQL text that calls a scalar database function and reads its result column. A
        /// null argument becomes an empty string.
        /// </summary>
        public static string GetAPIAuthorisationUrl(string companyID, string integrationCode)
        {
            // Each single quote is doubled so the value stays inside its quoted SQL literal. For
            // example, AB'C becomes AB''C and is sent as 'AB''C'.
            string safeCompanyID = (companyID ?? "").Replace("'", "''");
            string safeIntegrationCode = (integrationCode ?? "").Replace("'", "''");
            string sql = "Select [dbo].[LT_SYS_GetIntegrationAuthorisationURL_fx]('" + safeCompanyID + "','" + safeIntegrationCode + "') as result";
            // The statement aliases the function value as result, and that alias is the column
            // name passed here; the other arguments are passed through to UtilityDAL as they are.
            return UtilityDAL.ExecuteSQLStringCommand(sql, "", "result", 0, true, true);
        }

        /// <summary>
        /// Stores an authorisation code for an integration. The code is sent as AccessCode,
        /// together with the company, the integration and the user making the change.
        /// </summary>
        public static void UpdateAPIAuthorisationCode(string companyID, string integrationID, string code, string userID)
        {
            try
            {
                Database database = CreateDatabase(null);

                string storedName = "LT_SYS_Integration_WebAPI_AccessCode_Update";
                DbCommand storedProcCommand = database.GetStoredProcCommand(storedName);
                try
                {
                    // This parameter name is written in lower camel case, unlike the other
                    // parameters in the class. Matching it to the procedure's parameter depends on
                    // how the database treats case.
                    database.AddInParameter(storedProcCommand, "companyID", DbType.String, companyID);
                    database.AddInParameter(storedProcCommand, "IntegrationID", DbType.String, integrationID);
                    database.AddInParameter(storedProcCommand, "AccessCode", DbType.String, code);
                    database.AddInParameter(storedProcCommand, "UserID", DbType.String, userID);

                    ExecuteDBCommand(database, storedProcCommand);
                }
                catch (Exception exc)
                {
                    throw exc;
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        #endregion

        #region Integration Rule FTP Credentials
        /// <summary>
        /// Returns the code and value pairs the procedure lists for a company and integration code.
        /// The RuleValue column feeds the Value property, and an empty result gives an empty list.
        /// </summary>
        public static List<IntegrationRulesListEntity> FTPUploadIntegrationRuleList(string companyID, string companyName, string integrationCode)
        {
            Database database = CreateDatabase(null);
            DbCommand storedProcCommand = database.GetStoredProcCommand("LT_LIC_FTPUploadIntegrationRule_List");
            List<IntegrationRulesListEntity> listEntities = new List<IntegrationRulesListEntity>();
            try
            {
                database.AddInParameter(storedProcCommand, "CompanyID", DbType.String, companyID);
                database.AddInParameter(storedProcCommand, "CompanyName", DbType.String, companyName);
                database.AddInParameter(storedProcCommand, "IntegrationCode", DbType.String, integrationCode);
                using (IDataReader dataReader = database.ExecuteReader(storedProcCommand))
                {
                    while (dataReader.Read())
                    {
                        listEntities.Add(new IntegrationRulesListEntity()
                        {
                            RuleCode = DataReaderString(dataReader, "RuleCode", ""),
                            Value = DataReaderString(dataReader, "RuleValue", "")
                        });
                    }
                }
                return listEntities;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion
    }
}
