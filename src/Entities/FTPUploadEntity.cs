/*
 * Property bag for one upload record: creator, creation time, file name, status text and a
 * whole-number size, with no behaviour.
 */
using System;

namespace CYRINO.CORE.Entities
{
    public class FTPUploadEntity
    {
        public string ID { get; set; }
        public DateTime DateCreated { get; set; }
        public string UserID { get; set; }
        public string UserName { get; set; }
        public string FileName { get; set; }
        public string Status { get; set; }
        public long FileSizeMB { get; set; }
    }
}
