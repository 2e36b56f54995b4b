/*
 * Groups what a file transfer needs: FTP address, credentials and the passive-mode choice, the
 * file name and path, per-customer and per-file upload limits, the size in megabytes, and a
 * command with its source process and reference.
 */
namespace CYRINO.CORE.Entities
{
    public class FileManagerEntity
    {
        public string ID { get; set; }
        public string FTPAddress { get; set; }
        public string FTPUsername { get; set; }
        public string FTPPassword { get; set; }
        public string FileName { get; set; }
        public string FileNameAndPath { get; set; }
        public bool UsePassiveMode { get; set; }
        public int UploadLimitPerCustomer { get; set; }
        public int UploadLimitPerFile { get; set; }
        public long FileSizeInMB { get; set; }
        public string Command { get; set; }
        public string ProcessSource { get; set; }
        public string SourceReference { get; set; }
    }
}
