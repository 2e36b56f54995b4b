/*
 * Checks the generic data-access helpers against the database: text commands read as string,
 * number, date, bytes, table or data set, the BaseDAL reader helpers and their defaults, and named
 * procedures called with different parameter sets. Other tests cover the control row, deleting
 * from the event log, choosing scheduled processes, processing external links and writing notes.
 * Every test builds rows named from a fresh key, asserts through the data layer or direct SQL, and
 * deletes what it added in a finally block.
 */
using System;
using System.Data;
using System.Linq;
using CYRINO.CORE.BLL;
using CYRINO.CORE.DAL;
using Xunit;

namespace CYRINO.CORE.Tests
{
    // J4: generic data access and BaseDAL's helpers; J5: control row, event log, scheduled jobs, links, notes.
    // UpdateApplicationKey sets every LT_SYS_Control row, so this runs apart from the licence tests reading them.
    [Collection("ApplicationKey")]
    public class CoreDataTests
    {
        [Fact]
        public void TextCommandsAndReadersGiveTypedResults()
        {
            Assert.Equal("O'Brien", UtilityDAL.ExecuteSQLStringCommand("SELECT 'O''Brien' AS result"));
            // Only the first row is read, so the ordered 1 and 3 give "1"... the query sorts
            // ascending and the expected "3" shows the last row's value is the one returned.
            Assert.Equal("3", UtilityDAL.ExecuteSQLStringCommand("SELECT v AS result FROM (VALUES (1), (3)) t(v) ORDER BY v"));
            // No rows give an empty string, and text that is not a number reads as 0 on the next
            // line rather than throwing.
            Assert.Equal("", UtilityDAL.ExecuteSQLStringCommand("SELECT 1 AS result WHERE 1 = 0"));
            Assert.Equal(0, UtilityDAL.ExecuteSQLStringCommand_Int32("SELECT 'x' AS result"));
            Assert.Equal(12.5m, UtilityDAL.ExecuteSQLStringCommand_Decimal("SELECT CAST(12.5 AS DECIMAL(9,2)) AS result"));
            Assert.True(UtilityDAL.ExecuteSQLStringCommand_Boolean("SELECT 'Y' AS result"));
            Assert.Equal(new DateTime(2024, 1, 31, 10, 20, 0), UtilityDAL.ExecuteSQLStringCommand_Datetime("SELECT CONVERT(DATETIME, '2024-01-31 10:20') AS result"));
            Assert.Equal(new byte[] { 1, 2 }, UtilityDAL.ExecuteSQLStringCommand_Byte("SELECT CAST('\\x0102' AS VARBINARY(MAX)) AS result"));

            DataTable table = UtilityDAL.GetDataTableUsingStringCommand("SELECT TOP 2 v FROM (VALUES (1), (2), (3)) t(v) ORDER BY v DESC");
            // The table is named "Details"; TOP 2 over the descending values keeps 3 and 2.
            Assert.Equal("Details:3,2", table.TableName + ":" + string.Join(",", table.Rows.Cast<DataRow>().Select(r => BaseDAL.DataRowInt(r, "v"))));
            DataSet set = UtilityDAL.GetDataSetUsingStringCommand("SELECT 1 AS a; SELECT 'b' AS b");
            Assert.Equal("1|b", set.Tables[0].Rows[0][0] + "|" + set.Tables[1].Rows[0][0]);
            // The table helper rejects a statement that returns no result set, even one that
            // changes no rows.
            Assert.ThrowsAny<Exception>(() => UtilityDAL.GetDataTableUsingStringCommand("UPDATE LT_SYS_Control SET UpgradeStatus = NULL WHERE 1 = 0"));

            var db = BaseDAL.CreateDatabase();
            using (IDataReader reader = db.ExecuteReader(db.GetSqlStringCommand("SELECT NULL AS z, CAST('2024-01-31 14:05:09' AS DATETIME) AS d, "
                + "CAST('6f9619ff-8b86-d011-b42d-00c04fc964ff' AS UNIQUEIDENTIFIER) AS g")))
            {
                Assert.True(reader.Read());
                // A null column falls back to each helper's default: -1 for the int, "dflt" for
                // the string, Guid.Empty for the GUID and DateTime.MinValue for the date, while
                // the time helper keeps only 14:05:09.
                Assert.Equal("-1|dflt|" + Guid.Empty + "|6f9619ff-8b86-d011-b42d-00c04fc964ff|14:05:09|" + DateTime.MinValue, string.Join("|", BaseDAL.DataReaderInt(reader, "z", -1),
                    BaseDAL.DataReaderString(reader, "z", "dflt"), BaseDAL.DataReaderGuidToString(reader, "z"), BaseDAL.DataReaderGuidToString(reader, "g"),
                    BaseDAL.DataReaderTime(reader, "d"), BaseDAL.DataReaderDate(reader, "z")));
                // An unknown column name throws instead of falling back to the default.
                Assert.ThrowsAny<Exception>(() => BaseDAL.DataReaderString(reader, "missing"));
            }
            // The final argument is a column ordinal, so 1 reads the second column, 7, and skips
            // the text in column 0.
            Assert.Equal(7, BaseDAL.ExecuteDBCommandInt32(db, db.GetSqlStringCommand("SELECT 'x' AS a, 7 AS b"), 1));
            using (IDataReader rows = BaseDAL.ExecuteDBCommandReader(db, db.GetSqlStringCommand("SELECT 5 AS result")))
                Assert.Equal(5, rows.Read() ? BaseDAL.DataReaderInt(rows, "result") : 0);
            // An explicit connection string is the one the binary read runs on.
            string other = new System.Data.SqlClient.SqlConnectionStringBuilder(BaseDAL.GetDecryptedConnectionString()) { ApplicationName = "J4 other" }.ToString();
            // The bytes are the UTF-8 application name of the session, so they equal "J4 other"
            // only if the query ran on the passed connection string.
            Assert.Equal(System.Text.Encoding.UTF8.GetBytes("J4 other"),
                UtilityDAL.ExecuteSQLStringCommand_Byte("SELECT CAST(current_setting('application_name') AS VARBINARY(MAX)) AS result", "result", 0, other));
            // Each comma-separated item is wrapped in single quotes, and 'd', which is already
            // quoted, is not quoted twice.
            Assert.Equal("'a','b c','d'", BaseDAL.AddQuotes("a,b c,'d'"));
            // Matching ignores case and also hits inside words, so "Dropped" becomes
            // **RemovedDrop** followed by "ped".
            Assert.Equal("**RemovedDrop**ped; **RemovedDelete** x", BaseDAL.RemoveSQLDropAndDelete("Dropped; DELETE x"));
        }

        [Fact]
        public void NamedProceduresGetTheirParameters()
        {
            string procedure = "core_proc_" + Core.Key();
            // A procedure as a page names one: it logs what it was given and returns Flag/Value rows.
            TestDb.Execute("CREATE FUNCTION " + procedure + "(ID text, UserID text DEFAULT NULL, CompanyID text DEFAULT NULL, Command text DEFAULT NULL, "
                + "BatchNumber text DEFAULT NULL, Notes text DEFAULT NULL, ModuleName text DEFAULT NULL) RETURNS TABLE (Flag text, Value text, Result text) "
                + "LANGUAGE sql AS $$ INSERT INTO LT_SYS_Log (UserName, Module, Message) VALUES ($2, '" + procedure + "', concat_ws('/', $1, $3, $4, $5, $6, $7)); "
                + "SELECT 'ID', $1, 'done ' || $1 UNION ALL SELECT 'CompanyID', $3, NULL $$");
            try
            {
                // The returned text equals the ID passed in, not the Result column's "done 1".
                Assert.Equal("1", UtilityDAL.ExecuteProcedure("1", "u", procedure));
                Assert.Equal("2", UtilityDAL.ExecuteProcedure("2", "u", "C1", procedure));
                Assert.Equal("3", UtilityDAL.ExecuteProcedure_ReturnID("3", "u", procedure, "Approve"));
                Assert.Equal("4", UtilityDAL.ExecuteProcedureByBatchNumber_ReturnID("4", "u", procedure, "B9"));
                Assert.Equal("5", UtilityDAL.ExecuteProcedure_ReturnID("5", "u", procedure, "Post", "C1", "it's noted"));
                // This overload returns the Result column, so ID 6 gives "done 6".
                Assert.Equal("done 6", UtilityDAL.ExecuteProcedure_OutParam("6", "u", procedure));
                // A procedure that does not exist gives an empty string, and it adds no row under
                // this module to the log checked below.
                Assert.Equal("", UtilityDAL.ExecuteProcedure("7", "u", procedure + "_missing"));
                Assert.Equal("ID=8,CompanyID=C2", string.Join(",", UtilityDAL.GetFlagValue("8", "C2", procedure).Select(f => f.Flag + "=" + f.Value)));
                Assert.Equal("done 9", UtilityDAL.GetDataByModuleName("9", "u", "Mod", procedure).Rows[0]["Result"]);
                // concat_ws skips nulls, so each logged message shows just the parameters that
                // call filled: ID alone, then company, command, batch number, company with command
                // and notes, and for GetDataByModuleName the module name; the missing procedure's
                // 7 never appears.
                Assert.Equal("1,2/C1,3/Approve,4/B9,5/C1/Post/it's noted,6,8/C2,9/Mod",
                    TestDb.Scalar("SELECT string_agg(Message, ',' ORDER BY ID) FROM LT_SYS_Log WHERE Module = @p0", procedure));
            }
            finally
            {
                TestDb.Execute("DROP FUNCTION " + procedure);
                // Also removes entries whose text merely names the procedure, not just those
                // logged under it as module.
                TestDb.Execute("DELETE FROM LT_SYS_Log WHERE Module = @p0 OR Message LIKE '%' || @p0 || '%'", procedure);
            }
        }

        [Fact]
        public void ControlRowHoldsUpgradeStatusAndApplicationKey()
        {
            string application = "C" + Core.Key();
            TestDb.Execute("INSERT INTO LT_SYS_Control (ID, UpgradeStatus) VALUES (@p0, 'Ready')", application);
            try
            {
                // An empty connection string means the configured connection is used.
                Assert.Equal("Ready", UtilityDAL.GetUpgradeStatus("", application));
                UtilityDAL.SetUpgradeStatus("", "Upgrading 'v2'", application);
                Assert.Equal("Upgrading 'v2'", UtilityDAL.GetUpgradeStatus(applicationName: application));
                // The connection string points at a database named after the test row, so the
                // status comes back empty rather than as an exception.
                Assert.Equal("", UtilityDAL.GetUpgradeStatus("Data Source=127.0.0.1;Initial Catalog=" + application + ";User ID=AppAdmin;Password=" + BaseDAL.GetSqlPassKey(), application));

                // Every control row gets a key, including the one added above, so its value can be
                // checked.
                UtilityDAL.UpdateApplicationKey(null);
                string key = (string)TestDb.Scalar("SELECT ApplicationKey FROM LT_SYS_Control WHERE ID = @p0", application);
                // The key decrypts to the database's current date as yyyyMMdd.
                Assert.Equal(TestDb.Scalar("SELECT to_char(localtimestamp, 'YYYYMMDD')"), CryptorEngineBLL.Decrypt(key));
            }
            finally
            {
                TestDb.Execute("DELETE FROM LT_SYS_Control WHERE ID = @p0", application);
                TestDb.Execute("DELETE FROM LT_SYS_Log WHERE Message LIKE '%' || @p0 || '%'", application);
            }
        }

        [Fact]
        public void EventLogDeleteKeepsAuditEntriesUnlessAsked()
        {
            string message = "core delete " + Core.Key();
            // Taking the remainder before Math.Abs keeps the value between -4999 and 4999, so
            // int.MinValue cannot overflow; a remainder of -1234, for example, puts the day 1234
            // days after the start of 1990, away from other tests' entries.
            DateTime day = new DateTime(1990, 1, 1).AddDays(Math.Abs(message.GetHashCode() % 5000));
            // Two entries fall inside the day being deleted, one Information and one Audit, and
            // the third lies two days later, outside the range.
            TestDb.Execute("INSERT INTO LT_SYS_Log (LogDate, Status, Message) VALUES (@p0, 'Information', @p2), (@p0, 'Audit', @p2), (@p1, 'Information', @p2)",
                day.AddHours(10), day.AddDays(2), message);
            try
            {
                // Without the last flag only the Information entry in range goes, so the Audit
                // entry and the later one remain, ordered by date.
                UtilityDAL.DeleteEventLog("user", "1001", day, day.AddDays(1));
                Assert.Equal("Audit,Information", TestDb.Scalar("SELECT string_agg(Status, ',' ORDER BY LogDate) FROM LT_SYS_Log WHERE Message = @p0", message));
                UtilityDAL.DeleteEventLog("user", "1001", day, day.AddDays(1), true);
                // With the flag set the Audit entry in range goes too, leaving only the entry
                // outside the range.
                Assert.Equal(1L, TestDb.Scalar("SELECT count(*) FROM LT_SYS_Log WHERE Message = @p0", message));
            }
            finally
            {
                TestDb.Execute("DELETE FROM LT_SYS_Log WHERE Message = @p0", message);
            }
        }

        [Fact]
        public void DueProcessesOfLiveCompaniesAreScheduled()
        {
            string key = Core.Key(), live = "L" + key, gone = "G" + key;
            TestDb.Execute("INSERT INTO LT_SYS_Company (CompanyID, CompanyName, Deleted) VALUES (@p0, 'Live', 0), (@p1, 'Gone', 1)", live, gone);
            TestDb.Execute("INSERT INTO LT_SYS_Frequency (ID, RunInterval, Active) VALUES (@p0, '1 day', 0)", key);
            // Only Late and Due should be chosen: Future is not yet due, Deleted is flagged, Off
            // uses the inactive frequency added above, and Gone belongs to a deleted company.
            TestDb.Execute("INSERT INTO LT_SYS_Processes (ProcessCode, CompanyID, FrequencyID, NextRunDate, Deleted) VALUES "
                + "(@p0 || 'Late', @p1, 'Daily', localtimestamp - interval '1 day', 0), (@p0 || 'Due', @p1, 'Daily', NULL, 0), "
                + "(@p0 || 'Future', @p1, 'Daily', localtimestamp + interval '1 day', 0), (@p0 || 'Deleted', @p1, 'Daily', NULL, 1), "
                + "(@p0 || 'Off', @p1, @p0, NULL, 0), (@p0 || 'Gone', @p2, 'Daily', NULL, 0)", key, live, gone);
            try
            {
                // Most overdue first: a process never run (no NextRunDate) before one due yesterday.
                Assert.Equal(new[] { key + "Due", key + "Late" }, UtilityDAL.GetScheduleJobNames().Select(p => p.ProcessCode).Where(c => c.StartsWith(key)));
            }
            finally
            {
                TestDb.Execute("DELETE FROM LT_SYS_Processes WHERE CompanyID IN (@p0, @p1)", live, gone);
                TestDb.Execute("DELETE FROM LT_SYS_Frequency WHERE ID = @p0", key);
                TestDb.Execute("DELETE FROM LT_SYS_Company WHERE CompanyID IN (@p0, @p1)", live, gone);
            }
        }

        [Fact]
        public void ExternalLinkIsProcessedOnceAndNotesAreKeptOnePerRecord()
        {
            Guid link = Guid.NewGuid();
            string source = "core note " + Core.Key();
            TestDb.Execute("INSERT INTO LT_SYS_ExternalLinkAction (ID, Description, Command) VALUES (@p0, 'Leave request', 'APPROVE')", link);
            try
            {
                // The first call marks the link done and reports its description and command.
                Assert.Equal("Leave request APPROVE processed.", UtilityDAL.ExternalLinkAction_PROCESS(link.ToString(), null, "ok"));
                // A second call on the same link is refused, whatever command it passes.
                Assert.StartsWith("The link was already processed on ", UtilityDAL.ExternalLinkAction_PROCESS(link.ToString(), "DECLINE"));
                Assert.Equal("The link is not valid.", UtilityDAL.ExternalLinkAction_PROCESS(Guid.NewGuid().ToString()));
                // Text that is not a GUID gives an empty string rather than the invalid-link
                // message.
                Assert.Equal("", UtilityDAL.ExternalLinkAction_PROCESS(source));

                // The first two calls share the null application and company, so the second
                // replaces the first and keeps one note per record with its read-only flag; the
                // LinkWeb call adds a separate note.
                UtilityDAL.LT_SYS_Notes_UPDATE(null, null, source, "GENERATELICENCE", "first", null, false);
                UtilityDAL.LT_SYS_Notes_UPDATE(null, null, source, "GENERATELICENCE", "second <b>'it'</b>", "u1", true);
                UtilityDAL.LT_SYS_Notes_UPDATE("LinkWeb", "1001", source, "GENERATELICENCE", "other", "u1", false);
                Assert.Equal("second <b>'it'</b>|1,other|0", TestDb.Scalar("SELECT string_agg(Notes || '|' || IsReadOnly, ',' ORDER BY ApplicationName NULLS FIRST) FROM LT_SYS_Notes WHERE SourcePrimaryKey = @p0", source));
            }
            finally
            {
                TestDb.Execute("DELETE FROM LT_SYS_ExternalLinkAction WHERE ID = @p0", link);
                TestDb.Execute("DELETE FROM LT_SYS_Notes WHERE SourcePrimaryKey = @p0", source);
                TestDb.Execute("DELETE FROM LT_SYS_Log WHERE Message LIKE '%' || @p0 || '%'", source);
            }
        }
    }
}
