/*
 * Carries the eight text values that describe one attachment. Every member is a plain string
 * property with no default, so each is null until set.
 */
namespace CYRINO.CORE.Entities
{
    public class AttachmentValueEntity
    {

        public string AttachmentFilePath { get; set; }
        public string AttachmentFileName { get; set; }
        public string AttachmentSourcePrimaryKey { get; set; }
        public string AttachmentReference { get; set; }
        public string AttachmentDescription { get; set; }
        public string AttachmentModuleName { get; set; }
        public string AttachmentApplicationName { get; set; }
        public string AttachmentFileDescription { get; set; }

    }
}
