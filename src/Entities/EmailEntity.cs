/*
 * Groups the identifying strings for a report email batch with its ReportEmail items.
 */
using System.Collections.Generic;

namespace CYRINO.CORE.Entities
{
    public class EmailEntity
    {
        public string ID { get; set; }
        public string CompanyID { get; set; }
        public string ReportID { get; set; }
        public string EmailSubject { get; set; }
        public string UserID { get; set; }
        public string EmailSendMode { get; set; }
        public string ReportEmailSetupID { get; set; }
        /// <summary>
        /// This is a field, not a property. It starts as an empty list, so items can be added
        /// without a null check.
        /// </summary>
        public List<ReportEmail> ReportEmails = new List<ReportEmail>();
    }
}
