/*
 * Records one report email with its date range, status, audit fields and company, plus the email,
 * field and attachment value objects.
 */
using System;

namespace CYRINO.CORE.Entities
{
    /// <summary>
    /// One queued or sent report email.
    /// </summary>
    public class ReportEmail
    {
        public string ID { get; set; }
        public string ReportID { get; set; }
        public string ReportEmailControlID { get; set; }
        public string DataExistsScript { get; set; }
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
        public string UserName { get; set; }
        public string UserModified { get; set; }
        public DateTime DateModified { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// EmailSentDate and DateModified stay DateTime.MinValue until set, as do the date range
        /// bounds.
        /// </summary>
        public DateTime EmailSentDate { get; set; }
        /// <summary>
        /// The three value objects are null until assigned.
        /// </summary>
        public EmailValueEntity EmailValues { get; set; }
        public FieldValueEntity FieldValues { get; set; }
        public AttachmentValueEntity AttachmentValues { get; set; }
        public string CompanyID { get; set; }
    }
}
