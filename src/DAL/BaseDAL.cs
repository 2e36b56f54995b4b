/*
 * Static data-access helpers shared by the DAL classes. They cover building Enterprise Library
 * Database objects from a configured connection string whose password is stored encrypted and is
 * decrypted on each read, reading timeouts and app settings, running commands to pull a single
 * value or output parameter, and turning DBNull-aware column values from readers and rows into
 * .NET types. Connection lookups depend on the "DefaultConnection" app setting naming an entry in
 * connectionStrings; UpdateConnectionString rewrites that entry and refreshes the section so later
 * reads see the new value. Logging goes first to the LT_SYS_Log_Insert stored procedure and then
 * to a daily text file, and the main LogMessage overload swallows failures at each stage.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;
using CYRINO.CORE.BLL;
using CYRINO.CORE.Utilities;
using System.Reflection;
using CYRINO.CORE.Entities;
using System.Web.Hosting;
using System.Windows.Forms;

namespace CYRINO.CORE.DAL
{
    /// <summary>
    /// Every member shown is static; CommonDAL derives from this class so it can call these helpers
    /// without qualifying them.
    /// </summary>
    public class BaseDAL
    {
        public const string sqlUserKey = "AppAdmin";
        /// <summary>
        /// Plain password that UpdateConnectionString encrypts and writes into the saved connection
        /// string; GetDecryptedConnectionString later reverses that encryption.
        /// </summary>
        internal const string sqlPassKey = "<SQL_PASSWORD>";

        public static string GetSqlPassKey()
        {
            return sqlPassKey;
        }

        public static string GetEncryptedSqlPassKey()
        {
            // The key literal here must match the one in GetDecryptedConnectionString, or a
            // connection string saved by UpdateConnectionString can no longer be decrypted when it
            // is read back.
            return CryptorEngineBLL.Encrypt(sqlPassKey, "<ENCRYPTION_KEY>");
        }

        public static Database CreateDatabase(String connectionString = null)
        {
            // Null selects the configured default connection with its password decrypted; any
            // non-null string, including one passed by LogMessage, is used exactly as given and so
            // must already hold the plain password.
            if (connectionString == null)
                return CreateDatabaseWithEncryptedPassword();
            return new SqlDatabase(connectionString);
        }

        public static Database CreateDatabaseWithEncryptedPassword()
        {
            return new SqlDatabase(BaseDAL.GetDecryptedConnectionString());
        }

        public static int GetCommandTimeout()
        {
            int time;

            try
            {
                // ReadConfig returns "" for a missing key, and Convert.ToInt32("") throws, so a
                // missing or non-numeric setting lands in the catch and gives 30; "1" also gives
                // 30 through the check below, while "45" gives 45.
                time = System.Convert.ToInt32(ReadConfig("DataConnectionCommandTimeout"));
                if (time < 2)
                {
                    time = 30;
                }
            }
            catch (Exception)
            {
                return 30;
            }
            return time;
        }

        public static int GetDataViewCommandTimeout()
        {
            int time;

            try
            {
                // Same rule as GetCommandTimeout, applied to the DataViewCommandTimeout setting:
                // missing, unparseable or below-2 values all give 30 seconds.
                time = System.Convert.ToInt32(ReadConfig("DataViewCommandTimeout"));
                if (time < 2)
                {
                    time = 30;
                }
            }
            catch (Exception)
            {
                return 30;
            }
            return time;
        }

        public static String GetConnectionString()
        {
            return GetDecryptedConnectionString();
        }

        public static SqlConnectionStringBuilder GetConnectionStringBuilder()
        {
            return new SqlConnectionStringBuilder(GetConnectionString());
        }

        public static String GetConnectionStringName()
        {
            return BaseDAL.ReadConfig("DefaultConnection");
        }

        public static String GetConnectionStringValues(String property)
        {
            var connectionString = GetDecryptedConnectionString();
            // Decrypts the default entry first, so asking for "password" returns the plain
            // password rather than the stored encrypted form.
            return GetConnectionStringProperties(connectionString, property);
        }

        public static String GetConnectionStringProperties(String connectionString, String property)
        {
            String result = string.Empty;
            SqlConnectionStringBuilder cnb = new SqlConnectionStringBuilder(connectionString);
            // Matching ignores case and accepts several aliases, so "Initial Catalog", "database"
            // and "DATABASE" all return InitialCatalog; any other name returns an empty string,
            // and a null property throws on ToLower.
            if (property.ToLower() == "server" || property.ToLower() == "data source")
            {
                result = cnb.DataSource;
            }
            else if (property.ToLower() == "database" || property.ToLower() == "initial catalog")
            {
                result = cnb.InitialCatalog;
            }
            else if (property.ToLower() == "user" || property.ToLower() == "username" || property.ToLower() == "uid" || property.ToLower() == "user id")
            {
                result = cnb.UserID;
            }
            else if (property.ToLower() == "password" || property.ToLower() == "pwd")
            {
                result = cnb.Password;
            }
            else if (property.ToLower() == "application name" || property.ToLower() == "application")
            {
                result = cnb.ApplicationName;
            }
            return result;
        }

        public static String GetConnectionStringValues(String connectionStringName, String property)
        {
            // Same as the default-entry overload, but for the named connection string; an empty
            // name still falls back to the DefaultConnection setting.
            var connectionString = GetDecryptedConnectionString(connectionStringName);
            return GetConnectionStringProperties(connectionString, property);
        }

        public static String GetDecryptedConnectionString(String connectionStringName = "")
        {
            var key = "<ENCRYPTION_KEY>";

            // An empty name means the entry whose name is stored in the DefaultConnection app
            // setting.
            if (connectionStringName == "")
                connectionStringName = GetConnectionStringName();
            // The collection indexer gives null for an unknown name, so a missing entry throws
            // NullReferenceException here.
            var connectionString = System.Configuration.ConfigurationManager.ConnectionStrings[connectionStringName].ConnectionString;
            SqlConnectionStringBuilder cnb = new SqlConnectionStringBuilder(connectionString);
            // Only the Password is replaced; the builder then rebuilds the whole string from its
            // parsed keywords, so the text it returns can differ in key spelling and order from
            // the configured one.
            cnb.Password = CryptorEngineBLL.Decrypt(cnb.Password, key);
            return cnb.ToString();
        }

        public static String GetConnectionString(String lsConn)
        {
            // Returns the stored text unchanged, so the password stays in its encrypted form; use
            // GetDecryptedConnectionString when connecting.
            return System.Configuration.ConfigurationManager.ConnectionStrings[lsConn].ConnectionString;
        }

        public static String ReadConfig(String key)
        {
            try
            {
                // A missing key yields "" rather than null, which is what sends the timeout
                // readers into their parse-failure fallback.
                return System.Configuration.ConfigurationManager.AppSettings[key] ?? "";
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static void UpdateConnectionString(String serverName, String databaseName, String module)
        {
            try
            {
                var applicationName = AssemblyVersion.GetApplicationNameByModule(module);
                // The new string always uses sqlUserKey as user id, the encrypted password,
                // pooling turned off and an App name looked up from the module, so only server and
                // database come from the caller.
                var connectionString = "Initial Catalog=" + databaseName + "; Data Source=" + serverName + "; user id=" + sqlUserKey + "; password=" + BaseDAL.GetEncryptedSqlPassKey() + "; pooling=false; App=" + applicationName + ";";
                // Opens the running executable's own config file, so this rewrites the desktop
                // app's configuration and only the entry named by DefaultConnection.
                System.Configuration.Configuration openConfiguration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                openConfiguration.ConnectionStrings.ConnectionStrings[BaseDAL.GetConnectionStringName()].ConnectionString = connectionString;
                openConfiguration.Save(ConfigurationSaveMode.Modified, forceSaveAll: true);
                // Without this refresh, ConfigurationManager keeps serving the cached section and
                // GetDecryptedConnectionString would still read the old server and database.
                System.Configuration.ConfigurationManager.RefreshSection("connectionStrings");
            }
            catch (Exception ex)
            {
                // Failures, including a missing DefaultConnection entry, are logged through
                // LogMessage and not thrown, so callers cannot tell whether the update was saved.
                BaseDAL.LogMessage(ex);
            }
        }

        public static Boolean ExecuteDBCommandBool(Database db, DbCommand dbCmd, string fieldName = "result")
        {
            ExecuteDBCommand(db, dbCmd);
            // fieldName names an output parameter that must already be on dbCmd, not a column;
            // ExecuteDBCommand closes the reader first so the parameter value is available.
            return Convert.ToBoolean(db.GetParameterValue(dbCmd, fieldName));
        }

        public static Int32 ExecuteDBCommandInt32(Database db, DbCommand dbCmd, string fieldName = "result")
        {
            // Reads a result-set column by name through ExecuteDBCommandString; with no rows that
            // returns "", which Convert.ToInt32 cannot parse, so it throws.
            return Convert.ToInt32(ExecuteDBCommandString(db, dbCmd, fieldName));
        }

        public static Decimal ExecuteDBCommandDecimal(Database db, DbCommand dbCmd, string fieldName = "result")
        {
            return Convert.ToDecimal(ExecuteDBCommandString(db, dbCmd, fieldName));
        }

        public static String ExecuteDBCommandString(Database db, DbCommand dbCmd, string fieldName = "result")
        {
            string result = string.Empty;
            // Reads every row and keeps only the last value, so rows with result 5 then 7 give
            // "7"; no rows gives "", and a DBNull value also gives "".
            using (IDataReader dr = db.ExecuteReader(dbCmd))
            {
                while (dr.Read())
                {
                    result = DataReaderString(dr, fieldName);
                }
            }
            return result;
        }

        public static void ExecuteDBCommand(Database db, DbCommand dbCmd)
        {
            // Runs the command and discards any rows; closing the reader is what lets output
            // parameters be read afterwards by the methods that call this one.
            db.ExecuteReader(dbCmd).Close();
        }

        public static Int32 ExecuteDBCommandInt32(Database db, DbCommand dbCmd, int columnIndex = 0)
        {
            return Convert.ToInt32(ExecuteDBCommand(db, dbCmd, columnIndex));
        }

        public static String ExecuteDBCommand(Database db, DbCommand dbCmd, int columnIndex)
        {
            String result = string.Empty;
            using (IDataReader dr = db.ExecuteReader(dbCmd))
            {
                while (dr.Read())
                {
                    // Looks the column up by position, not by name; the last row wins, and DBNull
                    // turns into "" through DBNull's ToString.
                    result = dr.GetValue(columnIndex).ToString();
                }
            }
            return result;
        }

        public static IDataReader ExecuteDBCommandReader(Database db, DbCommand dbCmd)
        {
            // The caller owns the returned open reader and must dispose it to release the
            // connection.
            return db.ExecuteReader(dbCmd);
        }

        public static String ExecuteDBCommandReturnParameterString(Database db, DbCommand dbCmd, string parameterName = "result")
        {
            ExecuteDBCommand(db, dbCmd);
            // Takes the output parameter's value as text after the reader is closed; a DBNull
            // value becomes "".
            return db.GetParameterValue(dbCmd, parameterName).ToString();
        }

        public static Decimal ExecuteDBCommandReturnParameterDecimal(Database db, DbCommand dbCmd, string parameterName = "result")
        {
            ExecuteDBCommand(db, dbCmd);
            return LTConversions.ToDecimal(db.GetParameterValue(dbCmd, parameterName));
        }

        public static IDataReader ExecuteSQLCommandReader(SqlCommand sqlCmd)
        {
            // The command's connection must already be open; the caller owns the returned reader.
            return sqlCmd.ExecuteReader();
        }

        public static String ExecuteSQLCommand(SqlCommand sqlCmd, string fieldName = "result")
        {
            string result = string.Empty;
            // Same last-row-wins rule as ExecuteDBCommandString, but on a caller-supplied
            // SqlCommand whose connection is already open.
            using (IDataReader dr = sqlCmd.ExecuteReader())
            {
                while (dr.Read())
                {
                    result = DataReaderString(dr, fieldName);
                }
            }
            return result;
        }

        public static void LogEvent(String sMessage, DateTime dDateStarted, String sModule = "", string sLogData = null, string sUserName = "", Boolean cosolidate = false, string T1 = null, string T2 = null, string T3 = null, string N1 = null, string N2 = null, string N3 = null, string CFD = null, string status = "Information")
        {
            try
            {
                // Wraps the message in bold tags and adds start, finish (now) and the elapsed
                // minutes from LTDateTime; the whole formatted text begins and ends with a single
                // quote character.
                String message = String.Format("'<b>Event Log</b> {0} <b>Start</b>: {1} <b>Finish</b>: {2} <b>Duration</b>: {3}'", sMessage, dDateStarted, DateTime.Now, LTDateTime.GetTimeElapsedInMinutes(dDateStarted));
                // Forwards to the main overload, where the database and file writes are themselves
                // guarded; the catch here only covers formatting and argument errors.
                LogMessage(message, sModule, status, sLogData, T1, T2, T3, N1, N2, N3, CFD, cosolidate, sUserName);
            }
            catch (Exception) // fail silently
            {
            }
        }

        public static void LogMessageWithConnectionString(Exception ex, string connectionString)
        {
            try
            {
                var sqlError = ex as SqlException;
                // SqlException severity (Class) below 16 is skipped, so a class 14 error is
                // dropped while class 16 and above is logged.
                if (sqlError != null && sqlError.Class < 16) return;

                // The given connection string is opened as-is with no password decryption, unlike
                // the main LogMessage overload.
                using (SqlConnection sqlConn = new SqlConnection(connectionString))
                {
                    sqlConn.Open();
                    SqlCommand sqlCmd = new SqlCommand("LT_SYS_Log_Insert", sqlConn);
                    sqlCmd.CommandType = CommandType.StoredProcedure;
                    sqlCmd.Parameters.Add(new SqlParameter { ParameterName = "sUser", DbType = DbType.String, Value = LTBaseWebBLL.GetUserName(true) });
                    sqlCmd.Parameters.Add(new SqlParameter { ParameterName = "sModule", DbType = DbType.String, Value = ex.Source });
                    sqlCmd.Parameters.Add(new SqlParameter { ParameterName = "sMsg", DbType = DbType.String, Value = ex.Message });
                    sqlCmd.Parameters.Add(new SqlParameter { ParameterName = "sStatus", DbType = DbType.String, Value = "Error" });
                    sqlCmd.Parameters.Add(new SqlParameter { ParameterName = "Log_Data", DbType = DbType.String, Value = StringFunction.GetStringFromJSON(ex) });
                    // Unlike the main overload, this sends no machine name, T/N columns or
                    // Consolidate flag and writes no log file; the returned reader is not read,
                    // and disposing sqlConn at the end of the block closes it.
                    ExecuteSQLCommandReader(sqlCmd);
                }
            }
            catch (Exception) // fail silently
            {
            }
        }

        public static void LogMessage(Exception ex)
        {
            // Same severity filter as LogMessageWithConnectionString: SQL errors below class 16
            // are not logged at all; the exception's Source becomes the module and its JSON
            // becomes the log data.
            if (ex as SqlException != null && ((SqlException)ex).Class < 16) return;
            LogMessage(ex.Message, ex.Source, "Error", StringFunction.GetStringFromJSON(ex));
        }

        public static void LogMessage(Exception ex, String logData)
        {
            if (ex as SqlException != null && ((SqlException)ex).Class < 16) return;
            // The caller's logData goes to Log_Data while the exception's JSON goes to T1, and CFD
            // records that T1 holds the exception.
            LogMessage(ex.Message, ex.Source, "Error", logData, StringFunction.GetStringFromJSON(ex), CFD: "T1=Exception");
        }

        // rptContents is typed object so that three positional texts (message, module, status) reach
        // the main overload below; only a call naming rptContents comes here.
        public static void LogMessage(string sMsg, string logCategory, object rptContents)
        {
            // A null rptContents sends null log data; otherwise its ToString text is logged with
            // status Information.
            LogMessage(sMsg, logCategory, "Information", rptContents?.ToString());
        }

        public static void LogMessage(string sMsg, string sModule, string sStatus, object logData, object T1 = null, object T2 = null, object T3 = null, string CFD = null)
        {
            // A call whose arguments are all strings binds to the string overload below, because
            // that is a better match; this one is taken when logData or T1 to T3 is another type,
            // and each object is serialized through GetStringFromJSON. N1 to N3, Consolidate and
            // username keep their defaults.
            LogMessage(sMsg, sModule, sStatus, StringFunction.GetStringFromJSON(logData), StringFunction.GetStringFromJSON(T1), StringFunction.GetStringFromJSON(T2), StringFunction.GetStringFromJSON(T3), CFD: CFD);
        }

        public static void LogMessage(String sMsg, String sModule, String sStatus = "Information", string logData = null, string T1 = null, string T2 = null, string T3 = null, string N1 = null, string N2 = null, string N3 = null, string CFD = null, Boolean Consolidate = false, string username = "", string sourceReference = "", string connectionString = "")
        {
            try
            {
                // The user name is resolved in order: the explicit argument, then the web user
                // when an HTTP context exists, then the operating-system account name.
                if (username == "" && LTBaseWebBLL.IsHTTPContext())
                    username = LTBaseWebBLL.GetUserName(false);
                if (username == "")
                    username = System.Environment.UserName;

                if (connectionString == "")
                    connectionString = GetDecryptedConnectionString();

                // The inner try keeps a failed database insert from skipping the file write below.
                try
                {
                    // The string is non-null here, so CreateDatabase uses it directly without
                    // decrypting it again.
                    var db = CreateDatabase(connectionString);
                    var dbCmd = db.GetStoredProcCommand("LT_SYS_Log_Insert");
                    db.AddInParameter(dbCmd, "sUser", DbType.String, username);
                    db.AddInParameter(dbCmd, "sModule", DbType.String, sModule);
                    db.AddInParameter(dbCmd, "sMsg", DbType.String, sMsg);
                    db.AddInParameter(dbCmd, "sStatus", DbType.String, sStatus);
                    db.AddInParameter(dbCmd, "Log_Data", DbType.String, logData);
                    db.AddInParameter(dbCmd, "sMachine", DbType.String, System.Environment.MachineName);
                    db.AddInParameter(dbCmd, "T1", DbType.String, T1);
                    db.AddInParameter(dbCmd, "T2", DbType.String, T2);
                    db.AddInParameter(dbCmd, "T3", DbType.String, T3);
                    db.AddInParameter(dbCmd, "N1", DbType.String, N1);
                    db.AddInParameter(dbCmd, "N2", DbType.String, N2);
                    db.AddInParameter(dbCmd, "N3", DbType.String, N3);
                    db.AddInParameter(dbCmd, "CFD", DbType.String, CFD);
                    db.AddInParameter(dbCmd, "Consolidate", DbType.Boolean, Consolidate);
                    db.AddInParameter(dbCmd, "SourceReference", DbType.String, sourceReference);
                    ExecuteDBCommand(db, dbCmd);
                }
                catch (Exception)
                {
                }

                // Runs whether or not the insert succeeded; only message, module, status, user and
                // logData reach the file, so T1 to N3, CFD and the reference are lost there.
                LogMessageFile(sMsg, sModule, sStatus, username, logData);
            }
            catch (Exception) // fail silently
            {
            }
        }

        public static void LogMessageFile(String sMsg, String sModule, String sStatus, String userName, string Log_data = "")
        {
            StreamWriter w = null;
            string formattedMessage = String.Empty;
            string path = String.Empty;
            try
            {
                // MapPath returns null outside ASP.NET hosting, so a web host writes to
                // Content\Logs\LinkWeb_ under the site root and a desktop app writes to
                // Content\Logs\LinkPOS_ under its startup folder; each gets one file per day named
                // by the yyyyMMdd of now.
                if (HostingEnvironment.MapPath("~/") != null)
                {
                    path = HostingEnvironment.MapPath("~/") + "Content\\Logs\\LinkWeb_" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
                }
                else if (Application.StartupPath != null)
                {
                    path = Application.StartupPath + "\\Content\\Logs\\LinkPOS_" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
                }
                else
                {
                    return;
                }

                // The Logs folder must already exist, since neither AppendText nor CreateText
                // creates directories; if it is missing, the exception goes to the silent catch
                // and nothing is written.
                if (File.Exists(path))
                {
                    w = File.AppendText(path);
                }
                else
                {
                    w = File.CreateText(path);
                }
                formattedMessage = String.Format("Date Time: {0} User: {1} Module: {2} Status: {3} Message: {4}", DateTime.Now, userName, sModule, sStatus, sMsg);
                if (!string.IsNullOrEmpty(Log_data))
                {
                    formattedMessage += Environment.NewLine + Log_data;
                }
                // Each entry is one header line, followed by the log data on its own lines when
                // present.
                w.Write(formattedMessage + Environment.NewLine);
                w.Flush(); // Update underlying file

                return;
            }
            catch //fail silently
            {
                return;
            }
            finally
            {
                // The writer is closed on both the success and the failure path so the day's file
                // is not left locked.
                if (w != null) w.Close();
            }
        }

        public static Boolean DataRowBoolean(DataRow dr, string fieldName, bool defaultValue)
        {
            // A DBNull value gives the caller's default; any other value goes through Convert, so
            // an unknown column name or an unconvertible value throws.
            if (dr[fieldName] == System.DBNull.Value)
                return defaultValue;
            return System.Convert.ToBoolean(dr[fieldName]);
        }

        public static Decimal DataRowDecimal(DataRow dr, string fieldName)
        {
            // DBNull reads as 0.
            return DataRowDecimal(dr, fieldName, 0);
        }

        public static Decimal DataRowDecimal(DataRow dr, string fieldName, decimal defaultValue)
        {
            if (dr[fieldName] == System.DBNull.Value)
                return defaultValue;
            return System.Convert.ToDecimal(dr[fieldName]);
        }

        public static Int32 DataRowInt(DataRow dr, string fieldName)
        {
            // DBNull reads as 0.
            return DataRowInt(dr, fieldName, 0);
        }

        public static Int32 DataRowInt(DataRow dr, string fieldName, int defaultValue)
        {
            if (dr[fieldName] == System.DBNull.Value)
                return defaultValue;
            return System.Convert.ToInt32(dr[fieldName]);
        }

        public static String DataRowString(DataRow dr, string fieldName)
        {
            // DBNull reads as "".
            if (dr[fieldName] == System.DBNull.Value)
                return string.Empty;
            return System.Convert.ToString(dr[fieldName]);
        }

        public static Boolean DataReaderBoolean(IDataReader dr, string fieldName, bool defaultValue = false)
        {
            // Reader helpers follow the DataRow pattern: the column is looked up by name, DBNull
            // gives the default, and other values go through Convert or a direct cast.
            if (dr[fieldName] == System.DBNull.Value)
                return defaultValue;
            return System.Convert.ToBoolean(dr[fieldName]);
        }

        public static Byte[] DataReaderByte(IDataReader dr, string fieldName, Byte[] defaultValue = null)
        {
            if (dr[fieldName] == System.DBNull.Value)
                return defaultValue;
            // A direct cast, so the column must hold binary data; any other type throws
            // InvalidCastException.
            return (Byte[])dr[fieldName];
        }

        public static DateTime DataReaderDate(IDataReader dr, string fieldName)
        {
            // Identical to DataReaderDateTime: the time part is kept, and DBNull gives
            // DateTime.MinValue.
            return DataReaderDateTime(dr, fieldName, DateTime.MinValue);
        }

        public static DateTime DataReaderDateTime(IDataReader dr, string fieldName)
        {
            return DataReaderDateTime(dr, fieldName, DateTime.MinValue);
        }

        public static DateTime DataReaderDateTime(IDataReader dr, string fieldName, DateTime defaultValue)
        {
            if (dr[fieldName] == System.DBNull.Value)
                return defaultValue;
            return System.Convert.ToDateTime(dr[fieldName]);
        }

        public static Decimal DataReaderDecimal(IDataReader dr, string fieldName, decimal defaultValue = 0)
        {
            if (dr[fieldName] == System.DBNull.Value)
                return defaultValue;
            return System.Convert.ToDecimal(dr[fieldName]);
        }

        public static double DataReaderDouble(IDataReader dr, string fieldName, double defaultValue = 0)
        {
            if (dr[fieldName] == System.DBNull.Value)
                return defaultValue;
            return System.Convert.ToDouble(dr[fieldName]);
        }

        public static Guid DataReaderGuid(IDataReader dr, string fieldName)
        {
            return DataReaderGuid(dr, fieldName, Guid.Empty);
        }

        public static Guid DataReaderGuid(IDataReader dr, string fieldName, Guid defaultValue)
        {
            if (dr[fieldName] == System.DBNull.Value)
                return defaultValue;
            // A direct cast, so the column must already be a GUID type; a GUID stored as text
            // throws InvalidCastException.
            return (Guid)dr[fieldName];
        }

        public static String DataReaderGuidToString(IDataReader dr, string fieldName)
        {
            return DataReaderGuidToString(dr, fieldName, Guid.Empty);
        }

        public static String DataReaderGuidToString(IDataReader dr, string fieldName, Guid defaultValue)
        {
            // DBNull uses the default GUID, so the result is always the standard 36-character
            // hyphenated text and never empty.
            var value = (dr[fieldName] != System.DBNull.Value) ? (Guid)dr[fieldName] : defaultValue;
            return value.ToString();
        }

        public static Int32 DataReaderInt(IDataReader dr, string fieldName, int defaultValue = 0)
        {
            if (dr[fieldName] == System.DBNull.Value)
                return defaultValue;
            // DataReaderInt and DataReaderInt32 behave the same.
            return System.Convert.ToInt32(dr[fieldName]);
        }

        public static Int32 DataReaderInt32(IDataReader dr, string fieldName, int defaultValue = 0)
        {
            if (dr[fieldName] == System.DBNull.Value)
                return defaultValue;
            return System.Convert.ToInt32(dr[fieldName]);
        }

        public static long DataReaderLong(IDataReader dr, string fieldName, long defaultValue = 0)
        {
            if (dr[fieldName] == System.DBNull.Value)
                return defaultValue;
            return System.Convert.ToInt64(dr[fieldName]);
        }

        public static String DataReaderString(IDataReader dr, string fieldName, String defaultValue = "")
        {
            string result = string.Empty;
            if (dr[fieldName] == System.DBNull.Value)
                result = defaultValue;
            else
                result = dr[fieldName].ToString();
            return result;
        }

        public static String DataReaderTime(IDataReader dr, string fieldName)
        {
            try
            {
                // There is no DBNull check: a null or non-DateTime value throws
                // InvalidCastException, which is rethrown; 14:05:09 becomes "14:05:09" in 24-hour
                // form.
                DateTime tmpDate = (DateTime)dr[fieldName];
                return tmpDate.ToString("HH:mm:ss");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static TimeSpan DataReaderTimeSpan(IDataReader dr, string fieldName)
        {
            try
            {
                // Keeps only the time of day and drops the date; the column must come back from
                // the reader as DateTime, not as TimeSpan.
                DateTime tmpDate = (DateTime)dr[fieldName];
                return tmpDate.TimeOfDay;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        public static void AddParameterDatetime(Database db, DbCommand dbCommand, string fieldName, object value)
        {
            // Only DBNull gives a null parameter; a C# null goes to the else branch, where
            // Convert.ToDateTime(null) yields DateTime.MinValue.
            if (value == System.DBNull.Value)
            {
                db.AddInParameter(dbCommand, fieldName, System.Data.DbType.DateTime, null);
            }
            else
            {
                db.AddInParameter(dbCommand, fieldName, System.Data.DbType.DateTime, System.Convert.ToDateTime(value));
            }
        }

        public static String AddQuotes(string stringList)
        {
            // Single quotes are removed first, then each comma-separated item is wrapped in
            // quotes: "a,b" becomes "'a','b'", "O'Neil,x" becomes "'ONeil','x'", spaces stay
            // inside items, and "" becomes "''".
            stringList = stringList.Replace("'", "");
            return string.Format("'{0}'", stringList.Replace(",", "','"));
        }

        public static String RemoveQuotes(string stringList)
        {
            return stringList.Replace("'", "");
        }

        public static String RemoveSQLDrop(string SQL)
        {
            // The match ignores case and word boundaries, so "Dropdown" becomes
            // "**RemovedDrop**down".
            return Regex.Replace(SQL, "drop", "**RemovedDrop**", RegexOptions.IgnoreCase);
        }

        public static String RemoveSQLDelete(string SQL)
        {
            // Same rule as RemoveSQLDrop: any "delete" substring in any case is replaced,
            // including inside longer words.
            return Regex.Replace(SQL, "delete", "**RemovedDelete**", RegexOptions.IgnoreCase);
        }

        public static String RemoveSQLDropAndDelete(string SQL)
        {
            // Neither replacement marker contains the other word, so the order of the two calls
            // does not change the result.
            return BaseDAL.RemoveSQLDrop(BaseDAL.RemoveSQLDelete(SQL));
        }
    }
}
