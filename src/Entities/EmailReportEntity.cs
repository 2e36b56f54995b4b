/*
 * Bundles one report email's date range, user and status with its email, attachment and field
 * value objects. The three object properties are null until assigned.
 */
using System;

namespace CYRINO.CORE.Entities
{
    public class EmailReportEntity
    {

        public string ID { get; set; }
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
        public string UserName { get; set; }
        public string Status { get; set; }
        public EmailValueEntity EmailValues { get; set; }
        public AttachmentValueEntity AttachmentValues { get; set; }
        public FieldValueEntity FieldValues { get; set; }
    }
}
