/*
 * Holds a file's bytes with its name, content type and size. FileSize is an int, so it is limited
 * to int.MaxValue.
 */
namespace CYRINO.CORE.Entities
{
    #region Items
    public class FileAttachment
    {
        public string ID { get; set; }
        public byte[] FileData { get; set; }
        public string FileName { get; set; }
        public string ContentType { get; set; }
        public int FileSize { get; set; }
    }
    #endregion
}
