/*
 * Property bag for one file export. It holds the rule, module configuration and source record it
 * comes from, and the file name, extension and data procedure that produce it. It also holds
 * encryption details and three ways out (FTP, e-mail, a save location), with the FTP and save
 * outcomes in the message strings and Completed flags.
 */
namespace CYRINO.CORE.Entities
{
    public class IntegrationFileExportEntity
    {
        public string RecordID { get; set; }
        public string IntegrationRuleID { get; set; }
        public string ModuleConfigurationID { get; set; }
        public string Reference { get; set; }
        public string Description { get; set; }
        public string FileName { get; set; }
        public string FileExtension { get; set; }
        public string FileDataProcedureName { get; set; }
        public string SourceModule { get; set; }
        public string SourceID { get; set; }
        public string EncryptionKeyFileName { get; set; }
        public string EncryptionMethod { get; set; }
        public string FTPAddress { get; set; }
        public string FTPUsername { get; set; }
        public string FTPPassword { get; set; }
        public string EmailAddress { get; set; }
        public string EmailSubject { get; set; }
        public string EmailBody { get; set; }
        public string SaveFileLocation { get; set; }
        /// <summary>
        /// File content is held as a string, not bytes.
        /// </summary>
        public string FileData { get; set; }
        public string FTPMessage { get; set; }
        public string FileSaveMessage { get; set; }
        public bool FTPCompleted { get; set; }
        public bool FileSaveCompleted { get; set; }
    }
}
