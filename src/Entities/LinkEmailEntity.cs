/*
 * Describes one email with its addresses, content, delivery status, retry count and attachments.
 */
using CYRINO.CORE.Utilities;
using System;
using System.Collections.Generic;

namespace CYRINO.CORE.Entities
{
    public class LinkEmailEntity
    {
        public string ID { get; set; }

        public string CompanyID { get; set; }
        public DateTime CreateDate { get; set; }
        public string EmailFrom { get; set; }
        public string EmailTo { get; set; }
        public string EmailCopy { get; set; }
        public string EmailBCC { get; set; }
        public string EmailSubject { get; set; }
        public string EmailBody { get; set; }
        public string Reference { get; set; }
        public string Status { get; set; }
        public DateTime SentDate { get; set; }
        /// <summary>
        /// RetryAttempts starts at 0 and SentDate stays DateTime.MinValue until set.
        /// </summary>
        public int RetryAttempts { get; set; }
        public string Comment { get; set; }
        /// <summary>
        /// Starts true, so every new instance has test-mode checking on unless it is cleared.
        /// </summary>
        public bool CheckEmailTestMode { get; set; } = true;

        public string EmailType { get; set; }
        public string AttachmentFilePath { get; set; }
        public string AttachmentPath { get; set; }

        /// <summary>
        /// Null until assigned; no empty list is created for it.
        /// </summary>
        public List<LinkAttachmentsEntity> AttachmentList { get; set; }

}
}
