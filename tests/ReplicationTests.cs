/*
 * Tests replication for one server connection per test, keyed by a random 12-character key used as
 * company, connection ID, record ID prefix and file control ID. Status comes from
 * GetReplicationStatus, then export rows are selected as a DataSet, turned into XML and fed back
 * through the import calls, and the test checks the stored rows. Errors such as an inactive
 * connection, an unreachable server or broken XML come back as empty results and log entries, not
 * exceptions.
 */
using System;
using System.Data;
using System.Linq;
using CYRINO.CORE.DAL;
using Xunit;

namespace CYRINO.CORE.Tests
{
    /// <summary>
    /// Replication (J19): status, server connections, data export and import.
    /// </summary>
    public class ReplicationTests
    {
        /// <summary>
        /// Every row a test creates carries this key, which is what Clean deletes by.
        /// </summary>
        private readonly string key = Guid.NewGuid().ToString("N").Substring(0, 12);

        /// <summary>
        /// Two servers of the key's company and one connection from the first to the second; active
        /// is stored in the connection's Active column.
        /// </summary>
        private void AddConnection(int active)
        {
            TestDb.Execute("INSERT INTO LT_REPL_Servers (ID, CompanyID, ServerName) VALUES (@p0 || 'A', @p0, 'shop'), (@p0 || 'B', @p0, 'office')", key);
            TestDb.Execute("INSERT INTO LT_REPL_ServerConnections (ID, SourceServerID, DestinationServerID, Active) VALUES (@p0, @p0 || 'A', @p0 || 'B', @p1)", key, active);
        }

        private void Clean()
        {
            // Deletes the data rows first, then the connection, then its servers.
            foreach (string sql in new[] { "DELETE FROM LT_REPL_DATA_Export WHERE ServerConnectionID = @p0", "DELETE FROM LT_REPL_DATA_Import WHERE RecordID LIKE @p0 || '%'",
                "DELETE FROM LT_REPL_DATA_ImportFile WHERE ImportControlID = @p0", "DELETE FROM LT_REPL_ServerConnections WHERE ID = @p0", "DELETE FROM LT_REPL_Servers WHERE CompanyID = @p0" })
                TestDb.Execute(sql, key);
        }

        [Fact]
        public void ExportedRowsAreImportedFromTheirXml()
        {
            AddConnection(1);
            // The second record has no data, to check that NULL survives export and import.
            TestDb.Execute("INSERT INTO LT_REPL_DATA_Export (ServerConnectionID, TableName, RecordID, RecordData) VALUES "
                + "(@p0, 'HR_EMPLOYEE', @p0 || '-1', '<Name>Ann & Co</Name>'), (@p0, 'HR_EMPLOYEE', @p0 || '-2', NULL)", key);
            // An active connection counts as configured.
            Assert.Equal("Configured", ReplicationDAL.GetReplicationStatus(key));
            // Processing the connection stores the status and the user that processed it.
            ReplicationDAL.LT_REPL_ServerConnections_PROCESS(key, "repl");
            Assert.Equal("Processed|repl", TestDb.Scalar("SELECT Status || '|' || ProcessedBy FROM LT_REPL_ServerConnections WHERE ID = @p0", key));

            // Selects this connection's pending export rows as a DataSet.
            DataSet export = ReplicationDAL.LT_REPL_DATA_Export_Select("repl", key);
            Assert.Equal(2, export.Tables[0].Rows.Count);
            // GetXml escapes the ampersand in the record data; the import must turn it back into
            // the original text.
            string xml = export.GetXml();
            // This call stores the XML with no file name; the batch insert below stores it again
            // with one, which gives the ",batch1.xml" list checked further down.
            ReplicationDAL.LT_REPL_DATA_ImportXMLFile_INSERT(xml, "repl", key);
            ReplicationDAL.LT_REPL_DATA_ImportBatch_INSERT(key, "batch1.xml", xml, "repl");
            Assert.Equal("2 record(s) imported from batch1.xml", ReplicationDAL.LT_REPL_DATA_Import_PROCESS(xml, "repl", "batch1.xml"));

            Assert.Equal("HR_EMPLOYEE|<Name>Ann & Co</Name>|batch1.xml", TestDb.Scalar("SELECT concat_ws('|', TableName, RecordData, FileName) FROM LT_REPL_DATA_Import WHERE RecordID = @p0 || '-1'", key));
            Assert.Equal(DBNull.Value, TestDb.Scalar("SELECT RecordData FROM LT_REPL_DATA_Import WHERE RecordID = @p0 || '-2'", key));
            // coalesce turns the NULL file name into an empty string, so the two stored copies in
            // ID order read ",batch1.xml".
            Assert.Equal(",batch1.xml", TestDb.Scalar("SELECT string_agg(coalesce(FileName, ''), ',' ORDER BY ID) FROM LT_REPL_DATA_ImportFile WHERE ImportControlID = @p0 AND XMLData = @p1", key, xml));
            // Rows go out once.
            Assert.Equal(0, ReplicationDAL.LT_REPL_DATA_Export_Select("repl", key).Tables[0].Rows.Count);
            Clean();
        }

        [Fact]
        public void ARowChangedTwiceInOneBatchIsImportedWithItsLastData()
        {
            // The E1 record is exported twice in one batch, with data v2 and then v3.
            AddConnection(1);
            TestDb.Execute("INSERT INTO LT_REPL_DATA_Export (ServerConnectionID, TableName, RecordID, RecordData) VALUES "
                + "(@p0, 'HR_EMPLOYEE', @p0 || '-E1', 'v2'), (@p0, 'HR_EMPLOYEE', @p0 || '-E1', 'v3'), (@p0, 'HR_EMPLOYEE', @p0 || '-I2', 'i')", key);
            string xml = ReplicationDAL.LT_REPL_DATA_Export_Select("repl-svc", key).GetXml();
            // The two rows for E1 count as one record, so three exported rows give two imported
            // ones.
            Assert.Equal("2 record(s) imported from batch-2.xml", ReplicationDAL.LT_REPL_DATA_Import_PROCESS(xml, "repl-svc", "batch-2.xml"));
            // E1 keeps its last data v3; ordering by RecordID puts "-E1" before "-I2".
            Assert.Equal("v3,i", TestDb.Scalar("SELECT string_agg(RecordData, ',' ORDER BY RecordID) FROM LT_REPL_DATA_Import WHERE RecordID LIKE @p0 || '%'", key));
            Clean();
        }

        [Fact]
        public void MissingOrInactiveReplicationAndBadInputAreReportedNotThrown()
        {
            Assert.Equal("Not Configured", ReplicationDAL.GetReplicationStatus(key));
            AddConnection(0);
            // An inactive connection reports the same as a missing one.
            Assert.Equal("Not Configured", ReplicationDAL.GetReplicationStatus(key));
            // Nothing answers on port 1: the status is empty.
            Assert.Equal("", ReplicationDAL.GetReplicationStatus(key, "Data Source=127.0.0.1,1;Initial Catalog=cyrino;User ID=AppAdmin;Password=x"));

            // Processing an inactive connection leaves its Status NULL.
            ReplicationDAL.LT_REPL_ServerConnections_PROCESS(key, "repl");
            Assert.Equal(DBNull.Value, TestDb.Scalar("SELECT Status FROM LT_REPL_ServerConnections WHERE ID = @p0", key));
            // Broken XML, with the key as the file name, gives an empty result instead of an
            // exception.
            Assert.Equal("", ReplicationDAL.LT_REPL_DATA_Import_PROCESS("<NewDataSet><Table>", "repl", key));
            // Exactly one log row names the key's connection as not active.
            Assert.Equal(1L, TestDb.Scalar("SELECT count(*) FROM LT_SYS_Log WHERE Message LIKE '%connection ' || @p0 || ' is not active%'", key));
            Clean();
        }
    }
}
