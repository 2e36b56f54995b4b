/*
 * Describes licences in three shapes: a licence record with an optional list of per-module
 * licences, a link request carrying server, database, limit and version details, and the
 * per-module licence itself. Each is a plain property bag with language defaults.
 */
using CYRINO.CORE.Utilities;
using System;
using System.Collections.Generic;



namespace CYRINO.CORE.Entities
{
    public class LTLicence
    {
        public string ID { get; set; }
        public string CompanyName { get; set; }
        public string Server { get; set; }
        public string Database { get; set; }
        /// <summary>
        /// The user and employee limits are ints that default to 0 when unset.
        /// </summary>
        public int NumberOfUsers { get; set; }
        public int NumberOfEmployees { get; set; }
        public DateTime ExpiryDate { get; set; }
        /// <summary>
        /// MajorVersion is a string here and in ModuleLicence but an int in LinkLicenceEntity, so
        /// moving a value between them needs a conversion.
        /// </summary>
        public string MajorVersion { get; set; }
        public string UserGenerated { get; set; }
        public string Notes { get; set; }
        public string ModuleCode { get; set; }
        public string ModuleName { get; set; }
        public string LicenceKey { get; set; }
        public string Email { get; set; }
        public string FileName { get; set; }
        public string EmailMessage { get; set; }

        /// <summary>
        /// This property is virtual, so a derived type can override it. The list is null until
        /// assigned.
        /// </summary>
        public virtual List<ModuleLicence> ModuleLicence { get; set; }
    }



    public class LinkLicenceEntity
    {
        public string ID { get; set; }
        public string RequestID { get; set; }
        public string LicenceGroup { get; set; }
        public string ServerName { get; set; }
        public string SQLInstanceName { get; set; }
        public string DatabaseName { get; set; }
        public string MachineName { get; set; }
        public string CompanyName { get; set; }
        public int MaxUsers { get; set; }
        public int MaximumEmployees { get; set; }

        /// <summary>
        /// MajorVersion holds a number while Version holds text, and the two are set independently.
        /// </summary>
        public int MajorVersion { get; set; }
        public string  Version  { get; set; }
        public DateTime ExpiryDate { get; set; }
        public string LicenceKey { get; set; }
        public string ExistingLicence { get; set; }
        public string Username { get; set; }
        public string CalculatedLicence { get; set; }
        public int ActiveEmployees { get; set; }

        public string LoggedInUserID { get; set; }

        public string DetailHTML { get; set; }

    }
    public class ModuleLicence
    {
        public string ModuleCode { get; set; }
        public string ModuleName { get; set; }
        public string MajorVersion { get; set; }
        public string LicenceKey { get; set; }


    }
}
