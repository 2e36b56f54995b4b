/*
 * Holds one attachment's raw bytes and int size, linked to a record by application, module and
 * source key; nothing keeps FileSize equal to FileData.Length.
 */
namespace CYRINO.CORE.Entities
{
    public class LinkAttachmentsEntity
    {
        public string ID { get; set; }
        public string Reference { get; set; }
        public string Description { get; set; }
        public string FileName { get; set; }
        public int FileSize { get; set; }
        public byte[] FileData { get; set; }
        public string ApplicationName { get; set; }
        public string ModuleName { get; set; }
        public string SourcePrimaryKey { get; set; }
    }
}
