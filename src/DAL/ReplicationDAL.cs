/*
 * Wraps the replication procedures and one scalar function: a status check, processing of server
 * connections, import of XML data and batches, and export of data as a DataSet. Most methods log a
 * failure and return a default, such as an empty string or an empty DataSet, instead of throwing.
 * The status check discards the exception entirely, so callers see only the default. The process,
 * import and export calls take their timeout from GetCommandTimeout.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;
using CYRINO.CORE.Entities;
using CYRINO.CORE.Utilities;

namespace CYRINO.CORE.DAL
{
    public class ReplicationDAL : BaseDAL
    {

        /// <summary>
        /// When companyID is omitted it defaults to "1001". An empty connection string is replaced
        /// by the decrypted one from BaseDAL.
        /// </summary>
        public static string GetReplicationStatus(string companyID = "1001",string lcConnString = "")
        {


            string pStatus = string.Empty;
            // companyID is written into the SQL text, so each single quote is doubled and null
            // becomes an empty string. For example, a'b is sent as 'a''b'.
            string lcSQL = "SELECT [dbo].[LT_REPL_GetReplicationConfigurationStatus_fx]('" + (companyID ?? string.Empty).Replace("'", "''") + "') as result";
            try
            {
                if (lcConnString == "" )
                {
                    lcConnString = GetDecryptedConnectionString();
                }
                // The function's scalar result comes back as a string. Any exception is swallowed
                // and the initial empty string is returned.
                pStatus = UtilityDAL.ExecuteSQLStringCommand(lcSQL, lcConnString);

            }
            catch (Exception ex)
            {
            }
            return pStatus;

        }


        public static void LT_REPL_ServerConnections_PROCESS(string ID, string UserID)
        {
            // The database and parameters are set up outside the try, so a failure there reaches
            // the caller. A failure while the procedure runs is only logged.
            Database dbLinkserver = CreateDatabase();
            DbCommand dbCommand = dbLinkserver.GetStoredProcCommand("LT_REPL_ServerConnections_PROCESS");
            dbCommand.CommandTimeout = GetCommandTimeout();
            dbLinkserver.AddInParameter(dbCommand, "ID", DbType.String, ID);
            dbLinkserver.AddInParameter(dbCommand, "UserID", DbType.String, UserID);
            try
            {
                ExecuteDBCommand(dbLinkserver, dbCommand);
            }
            catch (Exception ex)
            {
                LogMessage(ex);
            }
        }


        public static string LT_REPL_DATA_Import_PROCESS(string xmlData, string userID, string fileName)
        {

            string returnValue = string.Empty;
            Database dbLinkserver = CreateDatabase();
            try
            {
                DbCommand dbCommand = dbLinkserver.GetStoredProcCommand("LT_REPL_DATA_Import_PROCESS");
                dbCommand.CommandTimeout = GetCommandTimeout();
                // The procedure reports its outcome through retValue, declared with a size of 512.
                // If anything throws, the method logs it and returns an empty string.
                dbLinkserver.AddOutParameter(dbCommand, "retValue", DbType.String, 512);
                // This method sends the XML as DbType.Xml, whereas the two insert methods below
                // pass their XML as plain strings.
                dbLinkserver.AddInParameter(dbCommand, "xmlData", DbType.Xml, xmlData);
                dbLinkserver.AddInParameter(dbCommand, "userID", DbType.String, userID);
                dbLinkserver.AddInParameter(dbCommand, "fileName", DbType.String, fileName);
                returnValue = ExecuteDBCommandReturnParameterString(dbLinkserver, dbCommand, "retValue");

            }
            catch (Exception ex)
            {
                LogMessage(ex);
            }
            return returnValue;
        }


        public static DataSet LT_REPL_DATA_Export_Select(string userID, string ID)
        {
            Database dbLinkserver = CreateDatabase();
            DataSet result = new DataSet();
            DbCommand dbCommand = dbLinkserver.GetStoredProcCommand("LT_REPL_DATA_Export_Select");
            dbCommand.CommandTimeout = GetCommandTimeout();
            dbLinkserver.AddInParameter(dbCommand, "ID", DbType.String, ID);
            dbLinkserver.AddInParameter(dbCommand, "UserID", DbType.String, userID);
            try
            {
                // On failure, the DataSet created above is returned with no tables, so indexing
                // Tables[0] on it would throw.
                result = dbLinkserver.ExecuteDataSet(dbCommand);
                return result;
            }
            catch (Exception ex)
            {
                LogMessage(ex);
            }
            return result;
        }


        public static void LT_REPL_DATA_ImportXMLFile_INSERT(string xmlData, string userID, string importControlID)
        {
            Database dbLinkserver = CreateDatabase();
            DbCommand dbCommand = dbLinkserver.GetStoredProcCommand("LT_REPL_DATA_ImportXMLFile_INSERT");
            // No command timeout is set here, unlike the process and export calls, so the
            // provider's default applies.
            dbLinkserver.AddInParameter(dbCommand, "xmlData", DbType.String, xmlData);
            dbLinkserver.AddInParameter(dbCommand, "UserID", DbType.String, userID);
            dbLinkserver.AddInParameter(dbCommand, "ImportControlID", DbType.String, importControlID);
            try
            {
                ExecuteDBCommand(dbLinkserver, dbCommand);
            }
            catch (Exception ex)
            {
                LogMessage(ex);
            }
        }


        public static void LT_REPL_DATA_ImportBatch_INSERT(string importControlID, string fileName, string xmlData, string userID)
        {
            Database dbLinkserver = CreateDatabase();
            DbCommand dbCommand = dbLinkserver.GetStoredProcCommand("LT_REPL_DATA_ImportBatch_INSERT");
            // Failures of this insert are logged and not rethrown, so a caller cannot tell whether
            // the batch was written.
            dbLinkserver.AddInParameter(dbCommand, "ImportControlID", DbType.String, importControlID);
            dbLinkserver.AddInParameter(dbCommand, "FileName", DbType.String, fileName);
            dbLinkserver.AddInParameter(dbCommand, "UserID", DbType.String, userID);
            dbLinkserver.AddInParameter(dbCommand, "xmlData", DbType.String, xmlData);
            try
            {
                ExecuteDBCommand(dbLinkserver, dbCommand);
            }
            catch (Exception ex)
            {
                LogMessage(ex);
            }
        }


    }
}
