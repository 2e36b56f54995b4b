/*
 * Describes one report definition: its names, email mode, which inputs it shows, its viewer
 * options, a list of email setups and the six per-field objects.
 */
using System.Collections.Generic;

namespace CYRINO.CORE.Entities
{
    public class ReporterEntity
    {

        public string ID { get; set; }
        public string Description { get; set; }
        public string Reportname { get; set; }
        public string MenuCode { get; set; }

        public string EmailMode { get; set; }
        public bool Active { get; set; }
        /// <summary>
        /// DateFrom, DateTo, TimeFrom, TimeTo and UserID are bools here, while the same names are
        /// DateTime or string in other entities. Every bool in this class defaults to false.
        /// </summary>
        public bool DateFrom { get; set; }
        public bool DateTo { get; set; }
        public bool TimeFrom { get; set; }
        public bool TimeTo { get; set; }
        public string DateFromTag { get; set; }
        public string DateToTag { get; set; }
        public bool UserID { get; set; }
        public bool CompanyID_Active { get; set; }
        public string Notes { get; set; }
        public string ShowDataScript { get; set; }

        public string UserName { get; set; }
        public string ApplicationName { get; set; }
        public bool AllowCrystalViewer { get; set; }
        public bool AllowPDFViewer { get; set; }
        /// <summary>
        /// The email setup list and all six field objects are null until assigned.
        /// </summary>
        public List<EmailSetupEntity> EmailSetupValues { get; set; }
        public FieldDefaultEntity FieldDefaultValues { get; set; }
        public FieldTypeEntity FieldTypeValues { get; set; }
        public FieldActiveEntity FieldActiveValues { get; set; }
        public FieldTagEntity FieldTagValues { get; set; }
        public FieldScriptEntity FieldScriptValues { get; set; }
        public FieldValueEntity FieldValues { get; set; }



    }
}
