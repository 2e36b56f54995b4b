/*
 * Models a user account and a set of record permissions. Every member is a plain auto-property
 * that keeps the language default until set.
 */
using System;

namespace CYRINO.CORE.Entities
{
    /// <summary>
    /// All three permissions default to false, so a new instance allows no new, edit or delete
    /// action until set.
    /// </summary>
    public class RecordAccessEntity
    {
        public bool New { get; set; }
        public bool Edit { get; set; }
        public bool Delete { get; set; }
    }


    public class LTUser
    {
        public string ID { get; set; }
        public string LoggedInUserID { get; set; }
        public string UserName { get; set; }
        public string Name { get; set; }
        public string Department { get; set; }
        public string OrganisationID { get ; set ; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Mobile { get ; set ; }
        public string SecurityQuestion { get; set; }
        public string SecurityAnswer { get; set; }
        public string Reference {get ; set ; }
        /// <summary>
        /// DateTime members that are never set, including ExpityDate and the email security code
        /// dates, stay DateTime.MinValue.
        /// </summary>
        public DateTime ExpityDate { get; set; }
        public string PrimaryCompanyID { get ; set ; }
        /// <summary>
        /// PrimaryCompanyID and DefaultCompanyID are separate strings; setting one leaves the other
        /// unchanged.
        /// </summary>
        public string DefaultCompanyID { get; set; }
        public string ApplicationName { get; set; }
        public string Notes { get; set; }
        public bool IsApproved { get; set ; }
        public bool IsLockedOut { get ; set ; }
        public bool ForcePasswordChange { get; set; }
        public bool ResetPassword { get; set; }
        public int PasswordFormat { get; set; }
        public bool EnableEmailTFA { get; set; }
        public bool EnableAppTFA { get; set; }
        public string LoginFromIdentity { get; set ; }
        public DateTime LastActivityDate { get ; set ; }
        /// <summary>
        /// The security code, its expiry date and its sent date are independent values, and nothing
        /// here checks one against another.
        /// </summary>
        public string EmailSecurityCode { get; set; }
        public DateTime EmailSecurityCodeExpiryDate { get; set; }
        public DateTime EmailSecurityCodeSentDate { get; set; }
        public string Password { get; set; }

        public string LicenceCompanyName { get; set; }


        
    }
}
