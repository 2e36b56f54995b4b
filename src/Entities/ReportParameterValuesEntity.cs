/*
 * Carries the parameters for one report run: date range, user, company, the three value objects,
 * and the SaveAttachments and SendEmail flags.
 */
using System;

namespace CYRINO.CORE.Entities
{
    public class ReportParameterValuesEntity
    {
        public string ReportScheduleID { get; set; }
        public string ReportEmailID { get; set; }

        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
        public string UserName { get; set; }
        public string UserID { get; set; }
        public string CompanyID { get; set; }
        public EmailValueEntity EmailValues { get; set; }
        public FieldValueEntity FieldValues { get; set; }
        public AttachmentValueEntity  AttachmentValues { get; set; }
        /// <summary>
        /// Both flags default to false, so a new instance requests neither action until set.
        /// </summary>
        public bool SaveAttachments { get; set; }
        public bool SendEmail { get; set; }
    }
}
