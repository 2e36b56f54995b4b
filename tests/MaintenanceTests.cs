/*
 * Tests the scheduled maintenance job and the FTP upload of database backups, against a local FTP
 * server whose files land in FtpFolder and against a small scripted FTP server built on a
 * TcpListener. Each test instance gets its own key, which tags its temporary folder, company,
 * backup log rows, process source and file names, so that Dispose can find and remove everything
 * it created. Backup log rows are created through BackupRow and read back through Row as one
 * pipe-joined string. FTPManagerBLL is driven both through its batch entry point for a process
 * source and item by item with a FileManagerEntity built by Item.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using CYRINO.CORE.BLL;
using CYRINO.CORE.Entities;
using Quartz;
using Xunit;

namespace CYRINO.CORE.Tests
{
    /// <summary>
    /// The scheduled maintenance job and the backup FTP uploads (J16), against the FTP server that
    /// .ci/ftp.sh starts and the refusing licence service stand-in.
    /// </summary>
    [Collection("Files")]
    public class MaintenanceTests : IDisposable
    {
        /// <summary>
        /// Address and login of the local FTP server; FtpFolder is the directory that server writes
        /// into, so the tests check uploads by reading files there directly.
        /// </summary>
        private const string FtpAddress = "ftp://127.0.0.1:2121";
        private const string FtpUser = "ftpuser";
        private const string FtpPassword = "ftppass";
        private const string FtpFolder = "/tmp/cyrino-ftp";
        /// <summary>
        /// Relative folders the maintenance job is expected to clean below the
        /// ApplicationStartupPath it is given.
        /// </summary>
        private static readonly string[] Folders = { "App_Data/Attachments", "App_Data/UploadTemp", "Content/Attachments", "Content/Temp", "Content/Logs" };

        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own 10-character key
        /// and Dispose runs after each test.
        /// </summary>
        private readonly string key = Guid.NewGuid().ToString("N").Substring(0, 10);
        private readonly string dir;
        private readonly string company;

        public MaintenanceTests()
        {
            dir = Path.Combine("/tmp/cyrino-tests", "maint-" + key);
            company = "F" + key;
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            TestDb.Execute("DELETE FROM LT_SYS_DatabaseBackupLog WHERE ProcessSource = @p0", key);
            TestDb.Execute("DELETE FROM LT_SYS_FTPUpload WHERE FileName LIKE @p0", "%" + key + "%");
            // The module settings are found through the configuration view by company, so they are
            // deleted while the company's configuration master rows are still present.
            TestDb.Execute("DELETE FROM LT_SYS_ModuleConfiguration WHERE SourceID IN (SELECT ID FROM LT_SYS_Configuration_vw WHERE CompanyID = @p0)", company);
            TestDb.Execute("DELETE FROM LT_SYS_ConfigurationMaster WHERE CompanyID = @p0", company);
            Directory.Delete(dir, true);
            // Uploaded names carry a prefix before the original file name, so the key is matched
            // anywhere in the name.
            foreach (string file in Directory.GetFiles(FtpFolder, "*" + key + "*"))
                File.Delete(file);
        }

        /// <summary>
        /// Writes size bytes cycling through 0 to 250 so that a byte comparison notices truncation
        /// or reordering; a negative size creates no file and just returns the path, which the
        /// missing-file case relies on.
        /// </summary>
        private string BackupFile(string name, int size)
        {
            string path = Path.Combine(dir, name);
            if (size >= 0)
                File.WriteAllBytes(path, Enumerable.Range(0, size).Select(i => (byte)(i % 251)).ToArray());
            return path;
        }

        /// <summary>
        /// Adds a backup log row waiting for upload, with ProcessSource set to the key so a batch
        /// run for the key sees only this test's rows; ftpUpload and ftpCustom are the central and
        /// custom upload flags, and the new ID comes back through RETURNING.
        /// </summary>
        private Guid BackupRow(string path, int ftpUpload, int ftpCustom)
        {
            return (Guid)TestDb.Scalar("INSERT INTO LT_SYS_DatabaseBackupLog (CompanyID, ServerName, DatabaseName, Filename, FullFilename, Status, FTPUpload, FTPCustom, ProcessSource, SourceReference) "
                + "VALUES (@p0, 'SRV', 'cyrino', @p1, @p2, 'Waiting for FTP Upload', @p3, @p4, @p5, 'J16') RETURNING ID", company, Path.GetFileName(path), path, ftpUpload, ftpCustom, key);
        }

        // Status|FTPUpload|FTPCustom|custom upload date set
        private static string Row(Guid id)
        {
            // For example a row that was uploaded to the custom server reads "Completed|0|0|true";
            // the boolean is rendered as true or false in the text.
            return (string)TestDb.Scalar("SELECT Status || '|' || FTPUpload || '|' || FTPCustom || '|' || (FTPCustomDate IS NOT NULL) FROM LT_SYS_DatabaseBackupLog WHERE ID = @p0", id);
        }

        // The company's "System.DatabaseBackup.FTPUploadCustom" rule and its module settings.
        private void CustomFTPRule(string value, string password)
        {
            // The rule ID returned here becomes the SourceID of the module settings, which is how
            // the settings are tied to this company.
            Guid rule = Core.AddRule("LinkWeb", company, "System.DatabaseBackup.FTPUploadCustom", value, "System");
            // The VALUES list turns the four flag and value pairs into four rows, all under the
            // same rule; the password is a parameter so tests can store a wrong one.
            TestDb.Execute("INSERT INTO LT_SYS_ModuleConfiguration (ApplicationName, ModuleName, SourceID, Flag, Value) SELECT 'LinkWeb', 'System.DatabaseBackup', @p0, v.f, v.v FROM "
                + "(VALUES ('CustomFTP.Address', @p1), ('CustomFTP.Username', @p2), ('CustomFTP.Password', @p3), ('CustomFTP.UsePassiveMode', 'true')) v(f, v)",
                rule, FtpAddress, FtpUser, password);
        }

        private static string Remote(string fileName)
        {
            // Matches on whatever prefix precedes "_SRV_" (SRV is the server name in BackupRow);
            // returns null when nothing was uploaded and throws if more than one file matches.
            return Directory.GetFiles(FtpFolder, "*_SRV_" + fileName).SingleOrDefault();
        }

        [Fact]
        public async Task ScheduledMaintenanceJobCleansFoldersAndUploadsCustomBackups()
        {
            // Starting one second early keeps log rows written in the same second inside the
            // LogDate filter at the end.
            DateTime start = DateTime.Now.AddSeconds(-1);
            foreach (string folder in Folders)
            {
                Directory.CreateDirectory(Path.Combine(dir, folder));
                File.WriteAllText(Path.Combine(dir, folder, "new.txt"), "new");
                File.WriteAllText(Path.Combine(dir, folder, "old.txt"), "old");
                // Only old.txt is backdated by two days, so every folder holds one file the job
                // should remove and one it should keep.
                File.SetLastWriteTime(Path.Combine(dir, folder, "old.txt"), DateTime.Now.AddDays(-2));
            }
            // Enables custom FTP for the company with the right password, so the custom-only
            // backup below can be uploaded.
            CustomFTPRule("Y", FtpPassword);
            string backup = BackupFile("db_" + key + ".bak", 20000);
            // Custom upload only (FTPUpload 0, FTPCustom 1).
            Guid custom = BackupRow(backup, 0, 1);
            // Central upload only; this one is expected to stay waiting.
            Guid central = BackupRow(BackupFile("central_" + key + ".bak", 10), 1, 0);

            // The job reads its folder root, process source and application name from the job
            // data, so it cleans only the test folder and processes only this key's rows.
            await ReportTests.RunOnce(JobBuilder.Create<ScheduledMaintenanceJob>().WithIdentity("maintenance", key)
                .UsingJobData("ApplicationStartupPath", dir).UsingJobData("ProcessSource", key).UsingJobData("ApplicationName", "LinkWeb").Build());

            foreach (string folder in Folders)
            {
                Assert.False(File.Exists(Path.Combine(dir, folder, "old.txt")), folder);
                Assert.True(File.Exists(Path.Combine(dir, folder, "new.txt")), folder);
            }
            // The uploaded copy must match the local backup byte for byte.
            Assert.Equal(File.ReadAllBytes(backup), File.ReadAllBytes(Remote(Path.GetFileName(backup))));
            // Custom upload done: status Completed, both flags cleared and the custom upload date
            // set.
            Assert.Equal("Completed|0|0|true", Row(custom));
            // The central batch asks the licence service for its FTP rules; the stand-in refuses.
            Assert.Equal("Waiting for FTP Upload|1|0|false", Row(central));
            // The central file never reaches the server.
            Assert.Null(Remote("central_" + key + ".bak"));
            // count(*) comes back as a long, hence 0L.
            Assert.NotEqual(0L, TestDb.Scalar("SELECT count(*) FROM LT_SYS_Log WHERE Message LIKE '%refused%' AND LogDate >= @p0", start));
        }

        [Fact]
        public void CustomItemsAreClearedWithoutUploadWhenNotAllowed()
        {
            // Company rule not "Y": skipped; the row also waiting for the central upload keeps its status.
            CustomFTPRule("N", FtpPassword);
            // The row has both flags set, so the custom step must clear only FTPCustom and leave
            // the central upload pending.
            Guid notEnabled = BackupRow(BackupFile("n_" + key + ".bak", 10), 1, 1);
            // Runs the whole batch for this key without the scheduler.
            FTPManagerBLL.ProcessDatabaseBackupFTPJob(key);
            Assert.Equal("Waiting for FTP Upload|1|0|false", Row(notEnabled));

            // The upload fails (login refused): only logged, the flag is cleared all the same.
            TestDb.Execute("UPDATE LT_SYS_ConfigurationRule SET Value = 'Y' WHERE ID IN (SELECT ID FROM LT_SYS_Configuration_vw WHERE CompanyID = @p0)", company);
            // A wrong password makes the server refuse the login for the next run.
            TestDb.Execute("UPDATE LT_SYS_ModuleConfiguration SET Value = 'wrong' WHERE Flag = 'CustomFTP.Password' AND SourceID IN (SELECT ID FROM LT_SYS_Configuration_vw WHERE CompanyID = @p0)", company);
            Guid failed = BackupRow(BackupFile("f_" + key + ".bak", 10), 0, 1);
            FTPManagerBLL.ProcessDatabaseBackupFTPJob(key);
            // The failed upload still completes the row, with no custom date since nothing reached
            // the server.
            Assert.Equal("Completed|0|0|false", Row(failed));

            // AllowCustomFTP not "yes" in the host's settings: every custom flag is cleared.
            TestDb.Execute("UPDATE LT_SYS_ModuleConfiguration SET Value = @p1 WHERE Flag = 'CustomFTP.Password' AND SourceID IN (SELECT ID FROM LT_SYS_Configuration_vw WHERE CompanyID = @p0)", company, FtpPassword);
            // Correct password again, so only the host setting below can stop this upload.
            Guid disabled = BackupRow(BackupFile("d_" + key + ".bak", 10), 0, 1);
            // The try/finally puts the setting back even when the run throws, since the change is
            // process-wide and later tests expect "yes".
            AllowCustomFTP("no");
            try
            {
                FTPManagerBLL.ProcessDatabaseBackupFTPJob(key);
            }
            finally
            {
                AllowCustomFTP("yes");
            }
            Assert.Equal("Completed|0|0|false", Row(disabled));
            // None of the three rows left a file on the server.
            Assert.Empty(Directory.GetFiles(FtpFolder, "*" + key + "*"));
        }

        // The setting as this process holds it (Mono keeps the parsed config file: RefreshSection does not re-read it).
        private static void AllowCustomFTP(string value)
        {
            // Reads the runtime's private static configSystem field of ConfigurationManager; if
            // that field or the Configuration property below does not exist, the result is null
            // and the next call throws.
            object system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var config = (System.Configuration.Configuration)system.GetType().GetProperty("Configuration", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(system);
            // Changes only the in-memory setting that later ConfigurationManager.AppSettings reads
            // return; the config file on disk is untouched.
            config.AppSettings.Settings["AllowCustomFTP"].Value = value;
        }

        /// <summary>
        /// Builds an upload item for a backup row: FileName gets the "LIC_SRV_" prefix the server
        /// side expects, the per-customer limit is effectively unlimited and the per-file limit is
        /// 10, with the limit unit being MB going by the theory below.
        /// </summary>
        private static FileManagerEntity Item(Guid id, string path, string command, string password = FtpPassword)
        {
            return new FileManagerEntity { ID = id.ToString(), FTPAddress = FtpAddress, FTPUsername = FtpUser, FTPPassword = password, UsePassiveMode = true,
                UploadLimitPerCustomer = int.MaxValue, UploadLimitPerFile = 10, FileNameAndPath = path, FileName = "LIC_SRV_" + Path.GetFileName(path), Command = command, SourceReference = "J16" };
        }

        [Fact]
        public void ProcessFTPItemsUploadsThenDeletesByRename()
        {
            // About 1.05 MB, so the size recorded for the upload is 1 (1,100,000 bytes divided by
            // 1,048,576 bytes).
            string path = BackupFile("up_" + key + ".bak", 1100000);
            Guid id = BackupRow(path, 1, 0);
            FileManagerEntity item = Item(id, path, "Upload");
            FTPManagerBLL.ProcessFTPItems(item);
            // The item's FileName is exactly the name on the server.
            Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(Path.Combine(FtpFolder, item.FileName)));
            Assert.Equal("Completed|0|0|false", Row(id));
            // The upload is recorded in LT_SYS_FTPUpload with its size in whole MB.
            Assert.Equal(1, TestDb.Scalar("SELECT FileSizeMB FROM LT_SYS_FTPUpload WHERE FileName = @p0", item.FileName));

            // The lower-case command is accepted here while "Copy" below is rejected, so the
            // command is matched without regard to case.
            item.Command = "delete";
            FTPManagerBLL.ProcessFTPItems(item);
            // Deleting renames the remote file with a "_Deleted" suffix instead of removing it.
            Assert.True(File.Exists(Path.Combine(FtpFolder, item.FileName + "_Deleted")));
            Assert.False(File.Exists(Path.Combine(FtpFolder, item.FileName)));
            Assert.Equal("Deleted|0|0|false", Row(id));
            // The upload record is removed when the file is deleted; Scalar returns null when no
            // row exists.
            Assert.Null(TestDb.Scalar("SELECT FileSizeMB FROM LT_SYS_FTPUpload WHERE FileName = @p0", item.FileName));

            // The file is already gone from the server: the delete still counts as done.
            TestDb.Execute("UPDATE LT_SYS_DatabaseBackupLog SET Status = 'Waiting for FTP Delete' WHERE ID = @p0", id);
            // Same item again, after the status is reset to waiting; the rename target no longer
            // exists on the server.
            FTPManagerBLL.ProcessFTPItems(item);
            Assert.Equal("Deleted|0|0|false", Row(id));
        }

        /// <summary>
        /// Each case must leave the row with its status set, both flags cleared and no file on the
        /// server.
        /// </summary>
        [Theory]
        [InlineData("Upload", 2100000, 1, int.MaxValue, FtpPassword, "FTP Upload Failed")] // 2 MB over the 1 MB per file
        [InlineData("Upload", 10, 10, -1, FtpPassword, "FTP Upload Failed")]               // usage over the per-customer limit
        [InlineData("Upload", -1, 10, int.MaxValue, FtpPassword, "FTP Upload Failed")]      // the file is missing
        [InlineData("Upload", 10, 10, int.MaxValue, "wrong", "FTP Upload Failed")]          // the server refuses the login
        [InlineData("Copy", 10, 10, int.MaxValue, FtpPassword, "Invalid Command - Copy")]
        public void ProcessFTPItemsMarksTheRowWhenItCannotUpload(string command, int size, int perFile, int perCustomer, string password, string status)
        {
            // Size -1 means the local file is never created.
            string path = BackupFile("x_" + key + ".bak", size);
            Guid id = BackupRow(path, 1, 0);
            FileManagerEntity item = Item(id, path, command, password);
            // Per-file and per-customer limits are set per case; a per-customer limit of -1 is
            // already exceeded with no usage at all.
            item.UploadLimitPerFile = perFile;
            item.UploadLimitPerCustomer = perCustomer;
            FTPManagerBLL.ProcessFTPItems(item);
            Assert.Equal(status + "|0|0|false", Row(id));
            Assert.False(File.Exists(Path.Combine(FtpFolder, item.FileName)));
        }

        // One FTP session on the listener: takes one upload and answers its end with the given reply.
        // Without passive it refuses PASV, as a server that needs active mode does.
        private static Task<byte[]> OneUpload(TcpListener control, bool passive, string final)
        {
            // Runs on a pool thread so the fake server can answer while ProcessFTPItems blocks the
            // test thread.
            return Task.Run(() =>
            {
                using (TcpClient client = control.AcceptTcpClient())
                using (var reader = new StreamReader(client.GetStream()))
                using (var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
                {
                    // A 10-second read timeout keeps the session from waiting forever if the
                    // client stops talking.
                    client.ReceiveTimeout = 10000;
                    // Port 0 lets the system pick a free data port; the listener is only started
                    // when PASV arrives.
                    var data = new TcpListener(IPAddress.Loopback, 0);
                    TcpClient dataClient = null;
                    writer.WriteLine("220 Ready");
                    for (string line; (line = reader.ReadLine()) != null; )
                    {
                        // The verb is the first space-separated word; any user name and password
                        // are accepted.
                        string[] cmd = line.Split(' ');
                        if (cmd[0] == "USER")
                            writer.WriteLine("331 Password");
                        else if (cmd[0] == "PASS")
                            writer.WriteLine("230 Logged in");
                        else if (cmd[0] == "PWD")
                            writer.WriteLine("257 \"/\"");
                        else if (cmd[0] == "PASV" && !passive)
                            writer.WriteLine("502 Active mode only");
                        else if (cmd[0] == "PASV")
                        {
                            data.Start();
                            int port = ((IPEndPoint)data.LocalEndpoint).Port;
                            // The port is sent as two bytes, high then low: port 50000 is sent as
                            // 195,80 because 195 * 256 + 80 = 50000.
                            writer.WriteLine("227 Entering Passive Mode (127,0,0,1," + port / 256 + "," + port % 256 + ")");
                        }
                        else if (cmd[0] == "PORT")
                        {
                            // PORT carries h1,h2,h3,h4,p1,p2; only the port is used and the server
                            // always connects back to loopback.
                            int[] p = cmd[1].Split(',').Select(int.Parse).ToArray();
                            dataClient = new TcpClient("127.0.0.1", p[4] * 256 + p[5]);
                            writer.WriteLine("200 PORT");
                        }
                        else if (cmd[0] == "STOR")
                        {
                            writer.WriteLine("150 Sending");
                            // In active mode the connection made on PORT carries the data;
                            // otherwise the passive listener waits for the client.
                            using (TcpClient stream = dataClient ?? data.AcceptTcpClient())
                            using (var received = new MemoryStream())
                            {
                                // Copies until the client closes the data connection, which marks
                                // the end of the file.
                                stream.GetStream().CopyTo(received);
                                data.Stop();
                                // This reply after the transfer decides the result the client
                                // records: 226 succeeds, 452 fails.
                                writer.WriteLine(final);
                                return received.ToArray();
                            }
                        }
                        else
                            writer.WriteLine("200 OK");
                    }
                    // The client closed the control connection without sending STOR.
                    return null;
                }
            });
        }

        /// <summary>
        /// In the active case the server refuses PASV, so the upload can only succeed if the client
        /// uses active mode as the item says.
        /// </summary>
        [Theory]
        [InlineData(false, "226 Transfer complete.", "Completed")]            // active mode, as set up
        [InlineData(true, "452 Insufficient storage.", "FTP Upload Failed")]  // refused when the transfer ends
        public void ProcessFTPItemsUploadsInTheSetModeAndTakesTheServerReply(bool passive, string final, string status)
        {
            // Port 0 gives a free port, which is then written into the item's FTP address.
            var control = new TcpListener(IPAddress.Loopback, 0);
            control.Start();
            try
            {
                string path = BackupFile("m_" + key + ".bak", 30000);
                Guid id = BackupRow(path, 1, 0);
                FileManagerEntity item = Item(id, path, "Upload");
                item.FTPAddress = "ftp://127.0.0.1:" + ((IPEndPoint)control.LocalEndpoint).Port;
                item.UsePassiveMode = passive;
                // The server task is started before the upload so the listener's accept is already
                // pending.
                Task<byte[]> upload = OneUpload(control, passive, final);
                FTPManagerBLL.ProcessFTPItems(item);
                Assert.Equal(status + "|0|0|false", Row(id));
                // Result waits for the server task; the bytes must arrive in full even when the
                // final reply rejects the upload.
                Assert.Equal(File.ReadAllBytes(path), upload.Result);
            }
            finally
            {
                // Stopped in finally so the port is freed even when an assertion fails.
                control.Stop();
            }
        }
    }
}
