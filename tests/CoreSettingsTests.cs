/*
 * Checks settings, the connection string, and logging. Connection-string tests compare the stored,
 * encrypted value with the parts BaseDAL reads from it and check the timeouts. The write test runs
 * its writes and reads in separate application domains that load a temporary copy of the
 * configuration file, through RunWith, so this process's settings never change. Logging tests
 * write through each LogMessage overload and LogEvent, then read the rows back from LT_SYS_Log and
 * the text from the daily file.
 */
using System;
using System.Configuration;
using System.IO;
using CYRINO.CORE.BLL;
using CYRINO.CORE.DAL;
using CYRINO.CORE.Utilities;
using Xunit;

namespace CYRINO.CORE.Tests
{
    // J2: settings and the connection string; J3: logging to LT_SYS_Log and to the daily file.
    public class CoreSettingsTests
    {
        [Fact]
        public void ConfiguredConnectionIsDecryptedAndItsPartsRead()
        {
            string stored = ConfigurationManager.ConnectionStrings["LinkConnection"].ConnectionString;
            Assert.Equal(stored, AppConfig.GetConnectionString());
            // The PWD part of the stored string is the encrypted pass key, while asking the helper
            // for "password" below gives the decrypted one.
            Assert.Equal(BaseDAL.GetEncryptedSqlPassKey(), BaseDAL.GetConnectionStringProperties(stored, "PWD"));
            Assert.Equal(BaseDAL.GetSqlPassKey(), BaseDAL.GetConnectionStringValues("password"));
            Assert.Equal("AppAdmin", BaseDAL.GetConnectionStringValues("uid"));
            Assert.Equal("cyrino", BaseDAL.GetConnectionStringValues("LinkConnection", "Initial Catalog"));
            // A part not present in the connection string gives an empty string.
            Assert.Equal("", BaseDAL.GetConnectionStringValues("port"));
            // An unknown connection name throws NullReferenceException rather than returning an
            // empty value.
            Assert.Throws<NullReferenceException>(() => BaseDAL.GetDecryptedConnectionString("NoSuchConnection"));
            Assert.Equal(30, BaseDAL.GetCommandTimeout());
            Assert.Equal(45, BaseDAL.GetDataViewCommandTimeout());
        }

        [Fact]
        public void WrittenSettingAndConnectionStringWorkAtTheNextStart()
        {
            // Each start of the program is an application domain whose "exe" configuration is a copy of the test
            // configuration: the settings of this process stay as they are (Mono's RefreshSection does not re-read).
            string file = Path.Combine(Path.GetTempPath(), "core-" + Core.Key() + ".config");
            // Writes go to the copy, so the configuration the test run loads is left as it was.
            File.Copy(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, file);
            try
            {
                RunWith(file, WriteConfiguration);
                // The rewritten connection string stores the password encrypted.
                Assert.Contains("password=" + BaseDAL.GetEncryptedSqlPassKey() + ";", File.ReadAllText(file));
                // In order: the written timeout, the key that was absent and has been added,
                // BaseDAL's data-view timeout of 30 rather than the written 1, and the same
                // application name as read from the connection string and from the live session.
                Assert.Equal("1|1|30|Contoso Systems - Point of Sales|Contoso Systems - Point of Sales", RunWith(file, ReadConfiguration));
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Runs action in a new domain that loads configFile and returns the value the action
        /// stored under "result", or null if it stored none.
        /// </summary>
        private static object RunWith(string configFile, CrossAppDomainDelegate action)
        {
            AppDomain domain = AppDomain.CreateDomain("core-config", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = configFile });
            try
            {
                // The callback runs inside the new domain, so its result can only come back as
                // domain data.
                domain.DoCallBack(action);
                return domain.GetData("result");
            }
            finally
            {
                // Unloading in finally frees the domain even if the callback throws.
                AppDomain.Unload(domain);
            }
        }

        private static void WriteConfiguration()
        {
            AppConfig.WriteConfig("DataViewCommandTimeout", "1");
            // The third argument becomes the application name that the next domain checks.
            BaseDAL.UpdateConnectionString("127.0.0.1,5432", "cyrino", "POS");
            // A key that does not exist yet is added rather than ignored, as the read back shows.
            AppConfig.WriteConfig("NoSuchKey", "1");
        }

        private static void ReadConfiguration()
        {
            AppDomain.CurrentDomain.SetData("result", string.Join("|", AppConfig.ReadConfig("DataViewCommandTimeout"), AppConfig.ReadConfig("NoSuchKey"), BaseDAL.GetDataViewCommandTimeout(),
                BaseDAL.GetConnectionStringValues("application"), UtilityDAL.ExecuteSQLStringCommand("SELECT current_setting('application_name') AS result")));
        }

        [Fact]
        public void MessagesGoToTheLogTableAndTheDailyFile()
        {
            string message = "core log " + Core.Key();
            // Outside ASP.NET the file is Application.StartupPath\Content\Logs\LinkPOS_yyyyMMdd.txt (the folder must exist).
            string content = Path.Combine(Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]), "Content"), folder = Path.Combine(content, "Logs");
            // Records whether Content existed, so cleanup deletes the folder only when this test
            // created it.
            bool made = !Directory.Exists(content);
            Directory.CreateDirectory(folder);
            try
            {
                BaseDAL.LogMessage(message, "CoreTests", "Warning", "data 'quoted'", T1: "t1", CFD: "cfd", sourceReference: "ref");
                // Named arguments land in their own columns; Consolidate is 0 and the user and
                // machine names come from the environment.
                Assert.Equal("CoreTests|Warning|data 'quoted'|t1|cfd|ref|0|" + Environment.UserName + "|" + Environment.MachineName,
                    TestDb.Scalar("SELECT concat_ws('|', Module, Status, LogData, T1, CFD, SourceReference, Consolidate, UserName, MachineName) FROM LT_SYS_Log WHERE Message = @p0", message));
                string text = File.ReadAllText(Path.Combine(folder, "LinkPOS_" + DateTime.Now.ToString("yyyyMMdd") + ".txt"));
                Assert.Contains(" Module: CoreTests Status: Warning Message: " + message + Environment.NewLine + "data 'quoted'" + Environment.NewLine, text);

                // For an exception the status is Error, the second argument becomes the log data,
                // CFD records T1=Exception, and T1 holds text that includes the message.
                BaseDAL.LogMessage(new InvalidOperationException(message + " failed"), "context");
                Assert.Equal("Error|context|T1=Exception|1", TestDb.Scalar("SELECT concat_ws('|', Status, LogData, CFD, CAST(T1 LIKE '%' || Message || '%' AS integer)) FROM LT_SYS_Log WHERE Message = @p0", message + " failed"));

                BaseDAL.LogEvent(message + " event", DateTime.Now.AddMinutes(-3), "CoreTests");
                // The event text is wrapped in bold markup and a leading quote, followed by the
                // start time.
                Assert.StartsWith("'<b>Event Log</b> " + message + " event <b>Start</b>: ", (string)TestDb.Scalar("SELECT Message FROM LT_SYS_Log WHERE Message LIKE '%' || @p0 || '%'", message + " event"));

                // The web layer's logger writes to the same table.
                LTBaseWebBLL.LogMessage(message + " web", "CoreWeb", "Information");
                Assert.Equal("CoreWeb", TestDb.Scalar("SELECT Module FROM LT_SYS_Log WHERE Message = @p0", message + " web"));

                // Three positional texts are message, module and status; the named report call keeps its JSON as the log data.
                BaseDAL.LogMessage(message + " three", "CoreTests", "Error");
                Assert.Equal("CoreTests|Error", TestDb.Scalar("SELECT concat_ws('|', Module, Status, LogData) FROM LT_SYS_Log WHERE Message = @p0", message + " three"));
                BaseDAL.LogMessage(message + " report", logCategory: "Report Log", rptContents: "{\"ID\":1}");
                Assert.Equal("Report Log|Information|{\"ID\":1}", TestDb.Scalar("SELECT concat_ws('|', Module, Status, LogData) FROM LT_SYS_Log WHERE Message = @p0", message + " report"));
            }
            finally
            {
                TestDb.Execute("DELETE FROM LT_SYS_Log WHERE Message LIKE '%' || @p0 || '%'", message);
                if (made)
                    Directory.Delete(content, true);
            }
        }

        [Fact]
        public void FailedStatementIsLoggedUnlessAskedNotTo()
        {
            string table = "core_missing_" + Core.Key();
            try
            {
                Assert.ThrowsAny<Exception>(() => UtilityDAL.ExecuteSQLStringCommand("SELECT x AS result FROM " + table));
                // With raiseError false a failure gives an empty string; logMessage false also
                // stops the entry being written.
                Assert.Equal("", UtilityDAL.ExecuteSQLStringCommand("SELECT x AS result FROM " + table + "_quiet", raiseError: false, logMessage: false));
                Assert.Equal("", UtilityDAL.ExecuteSQLStringCommand("SELECT x AS result FROM " + table + "_kept", raiseError: false));
                // Logged: the first and the last, not the quiet one.
                Assert.Equal("Error,Error", TestDb.Scalar("SELECT string_agg(Status, ',') FROM LT_SYS_Log WHERE Message LIKE '%' || @p0 || '%'", table));
            }
            finally
            {
                // One LIKE on the table name removes every error entry the three statements wrote.
                TestDb.Execute("DELETE FROM LT_SYS_Log WHERE Message LIKE '%' || @p0 || '%'", table);
            }
        }
    }
}
