/*
 * Carries the details of one database backup: server and database, backup date, the file produced,
 * retention in days, creator, status and FTP upload details, plus the licensed company name, a
 * command and a source reference.
 */
using System;

namespace CYRINO.CORE.Entities
{
	#region DatabaseBackupEntity
	public class DatabaseBackupEntity
	{
		public string ID { get; set; }
		public string CompanyID { get; set; }
		public DateTime BackupDate { get; set; }
		public string ServerName { get; set; }
		public string DatabaseName { get; set; }
		public string Description { get; set; }
		public string Filename { get; set; }
		public string FullFilename { get; set; }
		public int RetentionDays { get; set; }
		public string UserCreated { get; set; }
		public string Status { get; set; }
		public bool FTPUpload { get; set; }
		public bool FTPCustom { get; set; }
		public DateTime FTPUploadDate { get; set; }
		public string LicenceCompanyName { get; set; }
		public string Command { get; set; }
		public string SourceReference { get; set; }		
	}
	#endregion
}
