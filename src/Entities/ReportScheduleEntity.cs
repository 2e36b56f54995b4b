/*
 * Describes one scheduled report: what to run, who receives it, how its date range is set and its
 * last and next run dates.
 */
using System;

namespace CYRINO.CORE.Entities
{
    public class ReportScheduleEntity
    {
        public string ID { get; set; }
        public string CompanyID { get; set; }
        public string ApplicationName { get; set; }
        public string Description { get; set; }
        public string ReportID { get; set; }
        public string FrequencyID { get; set; }
        public string EmailSubject { get; set; }
        public string EmailTo { get; set; }
        /// <summary>
        /// The concrete DateFrom and DateTo are stored alongside the type and offset pairs, and
        /// setting one does not update the other.
        /// </summary>
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
        public string DateFromType { get; set; }
        /// <summary>
        /// The offsets are ints that default to 0, and unset run dates stay DateTime.MinValue.
        /// </summary>
        public int DateFromOffset { get; set; }
        public string DateToType { get; set; }
        public int DateToOffset { get; set; }
        public DateTime NextRunDate { get; set; }
        /// <summary>
        /// Active defaults to false, so a new schedule is inactive until set.
        /// </summary>
        public bool Active { get; set; }
        public string UserID { get; set; }
        public string UserName { get; set; }
        public string ReportUserName { get; set; }
        public string EmailSendMode { get; set; }
        public string ReportEmailSetupID { get; set; }
        public string DataScript { get; set; }
        public string DataExistsScript { get; set; }
        public string DocumentTemplateID { get; set; }
        public string CreatedByUserName { get; set; }
        public DateTime LastRunDate { get; set; }
        public FieldValueEntity FieldValues { get; set; }
    }
}
