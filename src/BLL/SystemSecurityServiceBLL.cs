/*
 * Turns a JSON licence request into issued module licences. The request is deserialized, and
 * ImplementLicenceRequest2018 resolves it against stored licences in one of four ways: it reuses
 * existing ones, migrates earlier ones, issues demo ones or denies the request. The result is
 * serialized back and a note is logged. The SYS entry picked by GetLicenceEntitySYS is the key for
 * every data-layer lookup. The static returnMessage field carries the outcome text from
 * ImplementLicenceRequest2018 to ProcessLicenceRequest2018, so it is reset before each request and
 * read only after the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYRINO.CORE.DAL;
using CYRINO.CORE.Utilities;
using CYRINO.CORE.Entities;
using System.Data;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Management;
using RestSharp;
using Newtonsoft.Json;
using System.Web.Mail;
using DevExpress.Web;

namespace CYRINO.CORE.BLL
{
    public class SystemSecurityServiceBLL
    {
        private const string securityToken = "YOUR_SECURITY_TOKEN";
        /// <summary>
        /// Returns true only when sToken equals the constant exactly, by ordinal case-sensitive
        /// comparison; a null token gives false.
        /// </summary>
        public static bool IsTokenValid(string sToken)
        {
            if (sToken == securityToken)
                return true;

            return false;
        }

        /// <summary>
        /// Outcome text of the current licence request, written by ImplementLicenceRequest2018 and
        /// read by ProcessLicenceRequest2018 to build the stored note; being static, it is shared
        /// by every call in the process.
        /// </summary>
        private static string returnMessage = string.Empty;
        /// <summary>
        /// Picks the first entry whose LicenceGroup is SYS. When there is none and the first
        /// entry's MajorVersion is below 10, that first entry is used instead: a lone HRM entry at
        /// version 9 is returned, while at version 12 the result is null. An empty list throws on
        /// the index.
        /// </summary>
        public static LinkLicenceEntity GetLicenceEntitySYS(List<LinkLicenceEntity> ll)
        {
            LinkLicenceEntity leSYS = ll.Find(x => x.LicenceGroup == "SYS");
            //for backwards compatibility to SYS version 9
            if (leSYS == null)
                if (ll[0].MajorVersion < 10)
                    leSYS = ll[0];

            return leSYS;
        }

        public static string ProcessLicenceRequest2018(string licenceRequest)
        {
            // Cleared here because ImplementLicenceRequest2018 appends to the field, rather than
            // replacing it, on its denial and failure paths.
            returnMessage = string.Empty;
            List<LinkLicenceEntity> ll = JsonConvert.DeserializeObject<List<LinkLicenceEntity>>(licenceRequest);
           
            List<LinkLicenceEntity> li = ImplementLicenceRequest2018(ll);

            // leIN supplies the requester's username and version; leOUT supplies the stored ID and
            // RequestID that the note is attached to.
            LinkLicenceEntity leIN = GetLicenceEntitySYS(ll);
            LinkLicenceEntity leOUT = GetLicenceEntitySYS(li);
            if (li.Count > 0)
            {
                // Username and version are HTML-encoded because the note is built as HTML markup;
                // returnMessage and RequestID are inserted as they are.
                string requestedBy = System.Net.WebUtility.HtmlEncode(Convert.ToString(leIN.Username));
                // Clients at major version 13 or later also have their full version written into
                // the note.
                if (leIN.MajorVersion >= 13)
                    UtilityDAL.LT_SYS_Notes_UPDATE(null, null, leOUT.ID, "GENERATELICENCE", returnMessage + ". <b>Version:</b> " + System.Net.WebUtility.HtmlEncode(Convert.ToString(leIN.Version)) + ". <br>" + requestedBy + " <br><b>RequestID:</b> " + leOUT.RequestID, null, true);
                else
                    UtilityDAL.LT_SYS_Notes_UPDATE(null, null, leOUT.ID, "GENERATELICENCE", returnMessage + ". <b>Requested by:</b> " + requestedBy + " <br><b>RequestID:</b> " + leOUT.RequestID, null, true);

            }
            return JsonConvert.SerializeObject(li);
        }

        //This will be used for SYS license as the first license
        public static List<LinkLicenceEntity> ImplementLicenceRequest2018(List<LinkLicenceEntity> licenceRequestEntity)
        {
            // Returned only when an exception is caught, so a failure yields an empty list.
            List<LinkLicenceEntity> li = new List<LinkLicenceEntity>();

            try
            {
                LinkLicenceEntity leSYS = GetLicenceEntitySYS(licenceRequestEntity);
                // Every entry in the request gets the same RequestID, so the stored licences can
                // be traced back to this request.
                string requestID = System2018DAL.LT_LIC_ModuleLicence_PrepareRequest(leSYS);
                foreach (var item in licenceRequestEntity)
                    item.RequestID = requestID;

                List<LinkLicenceEntity> lo = System2018DAL.LT_LIC_ModuleLicence_SELECT(leSYS);

                // First case: licences already stored for this SYS entry. Any with an empty key
                // get one generated and saved; the same objects are returned, so they carry their
                // new keys without a reselect.
                if (lo.Count > 0)
                {
                    //update the Licence Key for those required
                    foreach (var item in lo)
                        if (item.LicenceKey == "")
                            UpdateLicenceKey(item);

                    returnMessage = "Licence request completed. Existing licence found";
                    return lo;
                }

                // Second case: earlier licences are migrated and then reselected. If any now
                // exist, their missing keys are filled in and the list is read again before
                // returning.
                System2018DAL.MigratePreviousLicence(leSYS);
                lo = System2018DAL.LT_LIC_ModuleLicence_SELECT(leSYS);

                if (lo.Count > 0)
                {
                    //update the Licence Key for those required
                    foreach (var item in lo)
                        if (item.LicenceKey == "")
                            UpdateLicenceKey(item);

                    lo = System2018DAL.LT_LIC_ModuleLicence_SELECT(leSYS);

                    LinkLicenceEntity le = GetLicenceEntitySYS(lo);
                    // The message reports the MajorVersion of the SYS entry found in the migrated
                    // list.
                    returnMessage = string.Format("Licence migrated to version {0}", le.MajorVersion);
                    return lo;
                }

                //Issue a demo licence if a license hasnt been issued for that license group type
                if (System2018DAL.CanIssueDemoLicence(leSYS))
                {
                    // Third case: demo licences, with days, minimum version and employee cap read
                    // from configuration.
                    int demoLicenceDays = ConfigurationBLL.GetConfigurationValueInt32("Licence.Demo.Days");
                    decimal demoLicenceVersion = ConfigurationBLL.GetConfigurationValueDecimal("Licence.Demo.Version");
                    int demoLicenceEmployeeCount = ConfigurationBLL.GetConfigurationValueInt32("Licence.Demo.EmployeeCount");
                    // lo was empty on reaching this branch and is not refreshed inside the loop,
                    // so every requested entry gets a demo licence.
                    foreach (var item in licenceRequestEntity)
                        if (lo.Where(x => x.LicenceGroup == item.LicenceGroup).Count() == 0)//if doesnt exist create a new demo one
                        {
                            //we should also void the demo if the version is different
                            if (LTConversions.ToDecimal(item.MajorVersion) < demoLicenceVersion)
                                demoLicenceDays = 0;

                            // Once an entry's MajorVersion is below the configured demo version,
                            // demoLicenceDays stays 0 for all later entries and in the message.
                            // With demo version 12, an entry at 11 expires at creation, and so
                            // does every entry after it.
                            CreateDemoLicence(item, demoLicenceDays, demoLicenceEmployeeCount);
                        }

                    // Reselected so that the returned list holds the stored demo licences with
                    // their generated keys.
                    lo = System2018DAL.LT_LIC_ModuleLicence_SELECT(leSYS);
                    leSYS = GetLicenceEntitySYS(lo);
                    returnMessage = string.Format("Licence issued - DEMO Licence. Days: {0}", demoLicenceDays);
                    return lo;
                }
                else
                {
                    //reject the licence key
                    foreach (var item in licenceRequestEntity)
                        item.LicenceKey = "Cannot Issue Licence. Reason: Used";

                    // On denial the request itself is returned with every LicenceKey replaced by
                    // the reason text, and no licence key is generated.
                    returnMessage += "Licence request was denied. Reason: Used";
                    return licenceRequestEntity;

                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed; the caller gets the empty list and the
                // failure text in returnMessage.
                returnMessage += "Licence request failed. Ex Message: " + ex.Message;
                BaseDAL.LogMessage(ex.Message, "ProcessLicenceRequest2018", "Error", ex, null, null, null);
               
            }
            return li;
        }
        /// <summary>
        /// Sets the per-group user and employee limits, the expiry and the key on the entry, then
        /// saves it; the default arguments apply only when a caller omits them.
        /// </summary>
        private static void CreateDemoLicence(LinkLicenceEntity item, int demoLicenceDays = 20, int demoLicenceEmployeeCount = 10)
        {
            try
            {
                switch (item.LicenceGroup)
                {
                    case "SYS":
                        item.MaxUsers = 1;//only one logon at a time(even though this license isn't used in SYS)
                        item.MaximumEmployees = 0;
                        break;
                    case "HRM":
                        item.MaxUsers = 0;
                        // HRM is the only group whose demo is capped on employee count, using the
                        // configured number.
                        item.MaximumEmployees = demoLicenceEmployeeCount;
                        break;
                    case "POS":
                        item.MaxUsers = 1;
                        item.MaximumEmployees = 0;
                        break;
                    case "FCI":
                        item.MaxUsers = 0;
                        item.MaximumEmployees = 0;
                        break;
                    case "API":
                        item.MaxUsers = 0;
                        item.MaximumEmployees = 0;
                        break;
                    case "EFT":
                        item.MaxUsers = 0;
                        item.MaximumEmployees = 0;
                        break;
                    case "VMS":
                        item.MaxUsers = 0;
                        item.MaximumEmployees = 0;
                        break;
                    case "FMS":
                        item.MaxUsers = 0;
                        item.MaximumEmployees = 0;//0=No person limitations
                        break;
                    case "REC":
                        item.MaxUsers = 0;
                        item.MaximumEmployees = 0;//0=No person limitations
                        break;
                    case "HEL":
                        item.MaxUsers = 0;
                        item.MaximumEmployees = 0;//0=No person limitations
                        break;
                    case "TNA":
                        item.MaxUsers = 0;
                        item.MaximumEmployees = 0;//0=No person limitations
                        break;
                    case "REPL":
                        item.MaxUsers = 0;
                        item.MaximumEmployees = 0;//0=No person limitations
                        break;
                    case "ARV":
                        item.MaxUsers = 0;
                        item.MaximumEmployees = 0;//0=No person limitations
                        break;
                    case "AYW":
                        item.MaxUsers = 0;
                        item.MaximumEmployees = 0;//0=No person limitations
                        break;
                    case "LTT":
                        item.MaxUsers = 0;
                        item.MaximumEmployees = 0;//0=No person limitations
                        break;
                    case "ESS":
                        item.MaxUsers = 0;
                        item.MaximumEmployees = 0;//0=No person limitations
                        break;
                    case "PAY":
                        item.MaxUsers = 0;
                        item.MaximumEmployees = 0;//0=No person limitations
                        break;
                    default:
                        // An unknown group is only logged. The entry keeps whatever limits it
                        // already had and is still given an expiry and a key and saved.
                        BaseDAL.LogMessage("Could not find licenceGroup: " + item.LicenceGroup, "LinkLicenceServiceBLL.CreateDemoLicence", "Error");
                        break;
                }

                // With demoLicenceDays of 0 the licence expires at the moment it is created.
                item.ExpiryDate = System.DateTime.Now.AddDays(demoLicenceDays);
                item.RequestID = item.RequestID;
                // Limits and expiry are set first so they are already on the entry passed to
                // GenerateLicence.
                item.LicenceKey = System2018BLL.GenerateLicence(item);

                System2018DAL.ModuleLicence_UPDATE(item);
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the caller's loop carries on with the next
                // entry.
                CYRINO.CORE.DAL.BaseDAL.LogMessage(ex);
            }
        }
        /// <summary>
        /// Generates a key for an existing stored entry and saves it. Errors are logged and
        /// swallowed, so one failing entry does not stop the loop in ImplementLicenceRequest2018.
        /// </summary>
        private static void UpdateLicenceKey(LinkLicenceEntity item)
        {
            try
            {
                item.LicenceKey = System2018BLL.GenerateLicence(item);

                System2018DAL.ModuleLicence_UPDATE(item);
            }
            catch (Exception ex)
            {
                CYRINO.CORE.DAL.BaseDAL.LogMessage(ex);
            }
        }
    }
}
