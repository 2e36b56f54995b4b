/*
 * Describes a file attachment linked to a source record by key. It carries the file's name, path
 * and combined path, the content type, the raw bytes, and the encryption method and key file name
 * recorded for it.
 */
namespace CYRINO.CORE.Entities
{
	/// <summary>
	/// The FileAttachmentEntity. Encapsulates a file attachment in object form.
	/// </summary>
	public class FileAttachmentEntity
	{
		public string AttachmentID { get; set; }
		public string SourcePrimaryKey { get; set; }
		public string Reference { get; set; }
		public string Description { get; set; }
		public string ApplicationName { get; set; }
		public string ModuleName { get; set; }
		public string FileName { get; set; }
		public string FilePath { get; set; }
		public string FilePathAndName { get; set; }
		public string ContentType { get; set; }
		public byte[] ContentByte { get; set; }
		public string EncryptionMethod { get; set; }
		public string EncryptionKeyFileName { get; set; }
	}
}
