/*
 * Stores attachments through the data layer and reads them back, saves one to disk the way the
 * e-mail sender does, and records and removes imported file lines and FTP upload entries. Every
 * row carries the instance's key or a name built from it, and the finally blocks delete those
 * rows.
 */
using System;
using System.IO;
using System.Linq;
using CYRINO.CORE.BLL;
using CYRINO.CORE.DAL;
using CYRINO.CORE.Entities;
using Xunit;

namespace CYRINO.CORE.Tests
{
    /// <summary>
    /// Files and attachments (J17): attachment headers and details, file imports, the FTP upload list.
    /// </summary>
    [Collection("Files")]
    public class FilesTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own
        /// 32-character key.
        /// </summary>
        private readonly string key = Guid.NewGuid().ToString("N");

        [Fact]
        public void AttachmentIsStoredListedBackAndSaved()
        {
            byte[] first = { 37, 80, 68, 70, 0, 255, 1 };
            // The second file has 3000 bytes, each i cast to byte so the values wrap every 256,
            // which makes it longer and different from the first.
            byte[] second = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();
            try
            {
                string id = UtilityDAL.AttachmentHeaderInsert(new FileAttachmentEntity { SourcePrimaryKey = key, Reference = "INV-1", Description = "Invoice", ApplicationName = "LinkWeb", ModuleName = "Sales" });
                // The header ID comes back as GUID text with hyphens, 36 characters.
                Assert.Equal(36, id.Length);
                UtilityDAL.LT_SYS_AttachmentDetails_UPDATE(id, first, first.Length, "first.pdf", "application/pdf");
                // Updating the details again replaces the stored file.
                UtilityDAL.LT_SYS_AttachmentDetails_UPDATE(id, second, second.Length, "invoice.pdf", "application/pdf");

                LinkAttachmentsEntity listed = ImageProcessingDAL.GetFileAttachmentList(key, "LinkWeb", "Sales").Single();
                Assert.Equal(new[] { id, "INV-1", "Invoice", "invoice.pdf" }, new[] { listed.ID, listed.Reference, listed.Description, listed.FileName });
                Assert.Equal(second.Length, listed.FileSize);
                Assert.Equal(second, listed.FileData);
                // A different module name for the same source key lists nothing, so the module is
                // part of the lookup.
                Assert.Empty(ImageProcessingDAL.GetFileAttachmentList(key, "LinkWeb", "Purchases"));

                // The query is built by concatenating the ID, and it reads the same detail row by
                // AttachmentID.
                FileAttachment file = UtilityDAL.GetFileAttachment("Select FileName, FileData, ContentType, FileSize from LT_SYS_AttachmentDetails where AttachmentID = '" + id + "'");
                Assert.Equal(new object[] { "invoice.pdf", "application/pdf", second.Length }, new object[] { file.FileName, file.ContentType, file.FileSize });
                Assert.Equal(second, file.FileData);

                // Saved to disk under a unique name, as the e-mail sender does with a listed attachment.
                string dir = Path.Combine("/tmp/cyrino-tests", "files-" + key);
                Directory.CreateDirectory(dir);
                // The name is the same timestamp, 3-digit random number and original file name
                // pattern that the e-mail tests expect.
                string path = Path.Combine(dir, FileManagerBLL.GetDateTimeStamp() + "-" + FileManagerBLL.GenerateRandom(3) + "-" + listed.FileName);
                FileManagerBLL.SaveByteToFile(new FileAttachmentEntity { FilePathAndName = path, ContentByte = listed.FileData });
                Assert.True(FileManagerBLL.FileExists(path));
                Assert.Equal(second, File.ReadAllBytes(path));
                Assert.Matches(@"^\d{14}-\d{3}-invoice\.pdf$", Path.GetFileName(path));
                // The folder is deleted with its contents only when every assertion before it
                // passed.
                Directory.Delete(dir, true);
            }
            finally
            {
                TestDb.Execute("DELETE FROM LT_SYS_Attachments WHERE SourcePrimaryKey = @p0", key);
            }
        }

        [Fact]
        public void FileLinesAndFTPUploadsAreRecordedListedAndRemoved()
        {
            string name = "upload_" + key + ".bak";
            try
            {
                // The lines are stored out of order, so the ordered string_agg on the next line
                // shows that LineNumber, not insertion order, sets their sequence.
                FileManagerDAL.UploadFile("user1", "rates.csv", 2, "b;2", key);
                FileManagerDAL.UploadFile("user1", "rates.csv", 1, "a;1", key);
                Assert.Equal("a;1|b;2", TestDb.Scalar("SELECT string_agg(TextData, '|' ORDER BY LineNumber) FROM LT_SYS_IntegrationFileData WHERE ID = @p0 AND Filename = 'rates.csv'", key));

                // The total may include uploads from other runs, so the later checks compare with
                // this starting value rather than with a fixed number.
                int used = FileManagerDAL.FTPUploadGetFileSizeMB();
                UtilityDAL.FTPUpload(new FTPUploadEntity { FileName = name, FileSizeMB = 3 });
                // The same remote name uploaded again replaces its entry.
                UtilityDAL.FTPUpload(new FTPUploadEntity { FileName = name, FileSizeMB = 5 });
                FTPUploadEntity listed = UtilityDAL.GetFileUploadList().Single(x => x.FileName == name);
                Assert.Equal(5, listed.FileSizeMB);
                Assert.Equal("Uploaded", listed.Status);
                // The total grows by 5, not 8, which shows the second upload replaced the 3 MB
                // entry.
                Assert.Equal(used + 5, FileManagerDAL.FTPUploadGetFileSizeMB());

                FileManagerDAL.FTPUpload_Delete(name);
                Assert.DoesNotContain(UtilityDAL.GetFileUploadList(), x => x.FileName == name);
                // After the delete, the total is back to the starting value.
                Assert.Equal(used, FileManagerDAL.FTPUploadGetFileSizeMB());
            }
            finally
            {
                TestDb.Execute("DELETE FROM LT_SYS_IntegrationFileData WHERE ID = @p0", key);
                TestDb.Execute("DELETE FROM LT_SYS_FTPUpload WHERE FileName = @p0", name);
            }
        }
    }
}
