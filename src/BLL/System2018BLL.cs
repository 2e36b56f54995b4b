/*
 * Checks licences stored in the database against codes recomputed from their own fields and
 * against live usage counts. Callers enter by user, by licence group, or for the POS status view.
 * Each path loads LinkLicenceEntity records through SecurityDAL, recomputes the code with
 * GenerateLicence, then tests it, the expiry date and user or employee limits. Failures come back
 * as readable messages, one per module with a trailing newline, and success as "Valid Licence" in
 * varying case, so most callers compare case-insensitively. A separate application key check
 * compares the database server's date with a decrypted stored date.
 */
using System;
using System.ComponentModel.Design;
using System.Reflection;
using CYRINO.CORE.DAL;
using CYRINO.CORE.Entities;
using CYRINO.CORE.Utilities;
using System.Collections.Generic;
using System.Linq;


namespace CYRINO.CORE.BLL
{
    public class System2018BLL
    {
        /// <summary>
        /// Exact, case-sensitive match: only the "Valid Licence" spelling that
        /// ValidateLicenceByUser returns on success counts as true.
        /// </summary>
        public static bool IsLicenceValid(string userID) 
        {
            if (ValidateLicenceByUser(userID) == "Valid Licence")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Validates every module active for userID through the entity overload, adding each
        /// failure message on its own line. Only when all modules pass does the stored application
        /// key decide the result; a user with no active modules goes straight to that check.
        /// </summary>
        public static string ValidateLicenceByUser(string userID)
        {
            string s_licenceIssue = string.Empty;
            string connectionString = CYRINO.CORE.DAL.BaseDAL.GetConnectionString();

            List<ModuleUserCountEntity> liList = CYRINO.CORE.DAL.SecurityDAL.GetActiveModuleList(userID);
            foreach (ModuleUserCountEntity moduleCount in liList)
            {
                LinkLicenceEntity licenceEntity = CYRINO.CORE.DAL.SecurityDAL.GetApplicationLicence(connectionString, moduleCount.Module);
                string isValid = ValidateLicenceByLicenceGroup(licenceEntity, connectionString);
                // The case-insensitive test lets either spelling of "valid licence" count as
                // success.
                if (isValid.ToLower() != "valid licence")
                {
                    s_licenceIssue += isValid + System.Environment.NewLine;
                }
                
            }

            if (s_licenceIssue == string.Empty)
            {
                s_licenceIssue = ValidateApplicationKey();
                return ValidateApplicationKey();
            }

            return s_licenceIssue;
        }

		/// <summary>
		/// Returns "Valid Licence" unless the stored key is missing, decrypts to nothing, or
		/// decrypts to a date later than the database server's current date. Both dates are
		/// yyyymmdd strings (SQL style 112), so comparing them as strings orders them by date.
		/// </summary>
		public static string ValidateApplicationKey()
		{
			string isValid = "Valid Licence";
			try
            {

                string currentData =
                    DAL.UtilityDAL.ExecuteSQLStringCommand("Select CONVERT(VARCHAR(10), GETDATE(), 112) as result",
                        "", "result", 0, true, true);

                string dbValue = DAL
                    .UtilityDAL.ExecuteSQLStringCommand("Select ApplicationKey as result from LT_SYS_Control", "",
                        "result", 0, true, true);

                string decryptedDbValue = CryptorEngineBLL.Decrypt(dbValue);
                // An empty stored or decrypted value fails the check without comparing dates.
                if (LTHelper.IsEmpty(dbValue) || LTHelper.IsEmpty(decryptedDbValue))
                {
                    isValid = "Invalid Application Date";
                }
                else
                {
                    // A result of 1 means the server date is later than the stored one, and
                    // UpdateApplicationKey is called with null; -1 means it is earlier, which
                    // fails; equal dates leave the result valid.
                    int result = currentData.CompareTo(decryptedDbValue);
                    if (result == 1)
                    {
                        DAL.UtilityDAL.UpdateApplicationKey(null);
                    }
                    else if (result == -1)
                        isValid = "Invalid Application Date";
                }

            }
            catch (Exception e)
			{
			}
			// Also reached after a discarded exception, returning isValid as it stood when the
			// failure occurred.
			return isValid;
		}

        /// <summary>
        /// Builds the POS status view: expiry date and days remaining, whether the stored code
        /// matches GenerateLicence and the company name passes IsCompanyNameValid, and whether
        /// current POS users exceed MaxUsers. A null licence record makes the first property access
        /// throw NullReferenceException.
        /// </summary>
        public static LicenceByModuleEntity GETModuleLicenceForPOS()
        {
            LicenceByModuleEntity licenceEntity = new LicenceByModuleEntity();
            string connectionString = CYRINO.CORE.DAL.BaseDAL.GetConnectionString();
            LinkLicenceEntity lle = CYRINO.CORE.DAL.SecurityDAL.GetApplicationLicence(connectionString, "POS");
            lle.CalculatedLicence = GenerateLicence(lle);

            licenceEntity.ExpiryDate = lle.ExpiryDate;
            licenceEntity.ModuleGroup = "POS";
            // TotalDays is fractional if ExpiryDate carries a time of day, and negative once it
            // has passed.
            licenceEntity.ExpiresIn = (lle.ExpiryDate - DateTime.Today).TotalDays;

            if (lle.CalculatedLicence == lle.ExistingLicence && SecurityDAL.IsCompanyNameValid(lle.CompanyName, null))
            {
                licenceEntity.CodeIsValid = true;
            }
            else
            {
                licenceEntity.CodeIsValid = false;
            }

            // Strictly greater, so a count equal to MaxUsers is not flagged as exceeded.
            if (CYRINO.CORE.DAL.SecurityDAL.GetConcurrentPOSUserCount(connectionString) > lle.MaxUsers)
            {
                licenceEntity.POSUserCountExceeded = true;
            }
            else
            {
                licenceEntity.POSUserCountExceeded = false;
            }

            return licenceEntity;
        }

        /// <summary>
        /// Takes the connection string from BaseDAL and hands off to the group check, which loads
        /// the record itself.
        /// </summary>
        public static string ValidateLicenceByModule(string licenceGroup)
        {
            string connectionString = CYRINO.CORE.DAL.BaseDAL.GetConnectionString();
            LinkLicenceEntity licenceEntity = CYRINO.CORE.DAL.SecurityDAL.GetApplicationLicence(connectionString, licenceGroup);

            return ValidateLicenceByLicenceGroup(licenceGroup, connectionString);
        }

        /// <summary>
        /// Same as the overload above, with a caller-supplied connection string.
        /// </summary>
        public static string ValidateLicenceByModule(string licenceGroup, string connectionString)
        {
            LinkLicenceEntity licenceEntity = CYRINO.CORE.DAL.SecurityDAL.GetApplicationLicence(connectionString, licenceGroup);
            return ValidateLicenceByLicenceGroup(licenceGroup, connectionString);
        }
        /// <summary>
        /// Public entry for one licence group: returns "Invalid licence " at once when the group
        /// has no record or key, then validates the group and any groups bundled with it,
        /// concatenating each failure message. Success returns lower-case "valid licence"; an
        /// exception replaces all gathered messages with its own text.
        /// </summary>
        public static string ValidateLicenceByLicenceGroup(string licenceGroup, string connectionString)
        {
            string isValid = string.Empty;
            string isInvalid = string.Empty;
            try
            {
                LinkLicenceEntity lleTrace = CYRINO.CORE.DAL.SecurityDAL.GetApplicationLicence(connectionString, licenceGroup);
                if (lleTrace == null || lleTrace.LicenceKey == null)
                {
                    return "Invalid licence " + System.Environment.NewLine;
                }

                // HRM also requires the TNA and REC licences to pass.
                if (licenceGroup == "HRM")
                {
                    isValid = ValidateLicenceByLicenceGroup(lleTrace, connectionString);
                    if (isValid.ToLower() != "valid licence")
                    {
                        isInvalid += isValid;
                    }

                    LinkLicenceEntity lle = CYRINO.CORE.DAL.SecurityDAL.GetApplicationLicence(connectionString, "TNA");
                    isValid = ValidateLicenceByLicenceGroup(lle, connectionString);
                    if (isValid.ToLower() != "valid licence")
                    {
                        isInvalid += isValid;
                    }

                    lle = CYRINO.CORE.DAL.SecurityDAL.GetApplicationLicence(connectionString, "REC");
                    isValid = ValidateLicenceByLicenceGroup(lle, connectionString);
                    if (isValid.ToLower() != "valid licence")
                    {
                        isInvalid += isValid;
                    }

                }
                else if (licenceGroup == "POS")
                {
                    // For POS the station configuration for this machine is built first, before
                    // any licence is checked; VMS, EFT, FCI and REPL are then checked as well.
                    CYRINO.CORE.DAL.POSUtilitiesDAL.LT_SYS_StationConfiguration_Build(licenceGroup, Environment.MachineName, connectionString);
                    isValid = ValidateLicenceByLicenceGroup(lleTrace, connectionString);
                    if (isValid.ToLower() != "valid licence")
                    {
                        isInvalid += isValid;
                    }

                    // A null record or key for a bundled group yields "Invalid licence " from the
                    // entity overload rather than stopping the checks, so every bundled group is
                    // still reported.
                    LinkLicenceEntity lle = CYRINO.CORE.DAL.SecurityDAL.GetApplicationLicence(connectionString, "VMS");
                    isValid = ValidateLicenceByLicenceGroup(lle, connectionString);
                    if (isValid.ToLower() != "valid licence")
                    {
                        isInvalid += isValid;
                    }

                    lle = CYRINO.CORE.DAL.SecurityDAL.GetApplicationLicence(connectionString, "EFT");
                    isValid = ValidateLicenceByLicenceGroup(lle, connectionString);
                    if (isValid.ToLower() != "valid licence")
                    {
                        isInvalid += isValid;
                    }

                    lle = CYRINO.CORE.DAL.SecurityDAL.GetApplicationLicence(connectionString, "FCI");
                    isValid = ValidateLicenceByLicenceGroup(lle, connectionString);
                    if (isValid.ToLower() != "valid licence")
                    {
                        isInvalid += isValid;
                    }

                    lle = CYRINO.CORE.DAL.SecurityDAL.GetApplicationLicence(connectionString, "REPL");
                    isValid = ValidateLicenceByLicenceGroup(lle, connectionString);
                    if (isValid.ToLower() != "valid licence")
                    {
                        isInvalid += isValid;
                    }

                }
                else
                {
                    isValid = ValidateLicenceByLicenceGroup(lleTrace, connectionString);
                    if (isValid.ToLower() != "valid licence")
                    {
                        isInvalid += isValid;
                    }
                }


            }
            catch (Exception exNextGen)
            {
                isInvalid = exNextGen.Message;
            }

            if (isInvalid.Length == 0)
            {
                return "valid licence";
            }
            else
            {
                return isInvalid;
            }
        }

        /// <summary>
        /// Checks one licence record by its group, storing the recomputed code in
        /// CalculatedLicence. Each branch returns the first failing rule in the order code, expiry,
        /// usage. Expiry uses strictly less than today, so a licence expiring today still passes.
        /// </summary>
        private static string ValidateLicenceByLicenceGroup(LinkLicenceEntity lle, string connectionString)
        {
            string isValid = "Valid Licence";
            try
            {
                
                if (lle == null || lle.LicenceKey == null)
                {
                    return "Invalid licence " + System.Environment.NewLine;
                }
                if (connectionString == null || connectionString.Length == 0)
                {
                    return "Invalid connection string " + System.Environment.NewLine;
                }

                lle.CalculatedLicence = GenerateLicence(lle);

                // These groups are limited by concurrent users, and their code, expiry and usage
                // checks run only when usage is above zero.
                if (lle.LicenceGroup == "SYS" || lle.LicenceGroup == "HEL" || lle.LicenceGroup == "FMS" || lle.LicenceGroup == "REPL"
                    || lle.LicenceGroup == "VMS" || lle.LicenceGroup == "FCI" || lle.LicenceGroup == "EFT" || lle.LicenceGroup == "TNA"
                    || lle.LicenceGroup == "REC")
                {
                    //get the count of users (concurrent access)
                    int concurrentUsersCount = CYRINO.CORE.DAL.SecurityDAL.GetApplicationLicenceUsageCount(lle.LicenceGroup, connectionString);

                    if (concurrentUsersCount > 0)
                    {
                        if (lle.CalculatedLicence != lle.ExistingLicence)
                        {
                            return "Module: " + lle.LicenceGroup + ". Licence code is invalid " + System.Environment.NewLine;
                        }
                        else if (lle.ExpiryDate < DateTime.Today)
                        {
                            return "Module: " + lle.LicenceGroup + ". User licence expired on " + lle.ExpiryDate.ToShortDateString() + " " + System.Environment.NewLine;
                        }
                        else if (concurrentUsersCount > lle.MaxUsers)
                        {
                            return String.Format("Module: {0}. Licence usage exceeded. Allowed: {1}, Used: {2} {3}", lle.LicenceGroup, lle.MaxUsers, concurrentUsersCount, Environment.NewLine);
                        }
                    }

                    // SYS has further rules applied regardless of usage: the company name must
                    // pass IsCompanyNameValid and the record's RequestID must equal
                    // System2018DAL.GetRequestID.
                    if (lle.LicenceGroup == "SYS")
                    {
                        if (!CYRINO.CORE.DAL.SecurityDAL.IsCompanyNameValid(lle.CompanyName, connectionString))
                        {
                            return "Module: " + lle.LicenceGroup + ". Invalid Licence. Check the 'Company Name' applied to the licence.  " + System.Environment.NewLine;
                        }
                        if (lle.RequestID != CORE.DAL.System2018DAL.GetRequestID())
                        {
                            return "Module: " + lle.LicenceGroup + ". Invalid Licence. Please request a new licence.  " + System.Environment.NewLine;
                        }
                    }
                }
                else if (lle.LicenceGroup == "HRM")
                {
                    // HRM is limited by active employees rather than users; with no active
                    // employees no rule is applied.
                    lle.ActiveEmployees = CYRINO.CORE.DAL.SecurityDAL.GetActiveEmployeeCount(connectionString);
                    if (lle.ActiveEmployees > 0)
                    {
                        if (lle.CalculatedLicence != lle.ExistingLicence)
                        {
                            return "Module: " + lle.LicenceGroup + ". Licence code is invalid " + System.Environment.NewLine;
                        }
                        else if (lle.ExpiryDate < System.DateTime.Today)
                        {
                            return "Module: " + lle.LicenceGroup + ". User licence expired on " + lle.ExpiryDate.ToShortDateString() + " " + System.Environment.NewLine;
                        }
                        else if (lle.ActiveEmployees > lle.MaximumEmployees)
                        {
                            return String.Format("Module: {0}. Licence usage exceeded. Allowed employees: {1}. Current employee count: {2} {3}", lle.LicenceGroup, lle.MaximumEmployees, lle.ActiveEmployees, Environment.NewLine);
                        }
                    }
                }
                else if (lle.LicenceGroup == "POS")
                {
                    // POS tests code and expiry even with no users signed in; the count fetched
                    // here is used only for the limit.
                    int concurrentUsersCount = CORE.DAL.SecurityDAL.GetConcurrentPOSUserCount(connectionString);
                    if (lle.CalculatedLicence != lle.ExistingLicence)
                    {
                        return "Module: " + lle.LicenceGroup + ". Licence code is invalid " + System.Environment.NewLine;
                    }
                    else if (lle.ExpiryDate < System.DateTime.Today)
                    {
                        return "Module: " + lle.LicenceGroup + ". User licence expired on " + lle.ExpiryDate.ToShortDateString() + " " + System.Environment.NewLine;
                    }
					else if (concurrentUsersCount > lle.MaxUsers)
					{
						// This branch sets isValid instead of returning, and the message still
						// reaches the caller because nothing afterwards changes isValid.
						isValid = String.Format("Module: {0}. Licence usage exceeded. Allowed users: {1}. Current user count: {2} {3}", lle.LicenceGroup, lle.MaxUsers, concurrentUsersCount, Environment.NewLine);
                    }
				}
                else
                {
                    // Any other group is checked only for code and expiry, with no usage limit.
                    if (lle.CalculatedLicence != lle.ExistingLicence)
                    {
                        return "Module: " + lle.LicenceGroup + ". Licence code is invalid " + System.Environment.NewLine;
                    }
                    else if (lle.ExpiryDate < System.DateTime.Today)
                    {
                        return "Module: " + lle.LicenceGroup + ". User licence expired on " + lle.ExpiryDate.ToShortDateString() + " " + System.Environment.NewLine;
                    }
                }
            }
            catch (Exception exNextGen)
            {
                // Exceptions are logged through BaseDAL and reported as a general failure.
                isValid = "Invalid Licence";
                BaseDAL.LogMessage(exNextGen);
            }
            return isValid;
        }

        //using Major server version to build licence
        public static string GenerateLicence(LinkLicenceEntity lle)
        {
            // Recomputes the expected code for a stored record from its company, group, server,
            // database, employee limit, major version, user limit and expiry date, with text
            // upper-cased. The result is two group letters plus 13 characters.
            long lngK = 3;
            int intC = 57;
            int intB = 46;
            int intA = 55;
            int intZ = 987654;
            int intX;
            int intV;
            long lngH = 3;
            long lngLicence;

            string strCompany = lle.CompanyName.ToUpper();
            string strModule = lle.LicenceGroup.ToUpper();
            // Backslashes are removed, so a named instance such as SERVER\INST hashes as
            // SERVERINST.
            string strServerName = lle.ServerName.ToUpper().Replace(@"\", "");
            string strDatabase = lle.DatabaseName.ToUpper();

            try
            {

                // MaximumEmployees and MajorVersion join the text in their default string form,
                // followed by a fixed literal suffix.
                string strNameLI = String.Format("{0}{1}{2}{3}{4}{5}LICENCE_SALT_PLACEHOLDER", strCompany, strModule, strServerName, strDatabase, lle.MaximumEmployees, lle.MajorVersion);
                // From version 13 the RequestID and the letters UX are appended, so a different
                // request ID gives a different code.
                if (lle.MajorVersion >= 13)
                {
                    strNameLI = strNameLI + lle.RequestID + "UX";
                }

                short j = Convert.ToInt16(strNameLI.Length);
                short[] arrayLI = new short[6];
                int intTotal = 0;
                arrayLI[1] = 9;
                arrayLI[2] = 7;
                arrayLI[3] = 5;
                arrayLI[4] = 3;
                arrayLI[5] = 1;
                int intC1 = 0;

                // Same 9-7-5-3-1 weighted character sum as in LinkLicenceBLL; each pass consumes
                // one leading character.
                for (int i = 1; i <= j; i++)
                {
                    intC1++;
                    if (intC1 == 6)
                    {
                        intC1 = 1;
                    }
                    char strochar = Convert.ToChar(strNameLI.Substring(0, 1));
                    if (strochar.ToString().Length > 0)
                    {
                        int intochar = Convert.ToInt32(strochar);
                        if (intochar.ToString().Length > 0)
                        {
                            intTotal = intTotal + intochar * arrayLI[intC1];
                        }
                        else
                            break;
                    }
                    strNameLI = strNameLI.Substring(1, strNameLI.Length - 1);

                }
                // A LicenceGroup of fewer than two characters makes this indexing throw, and the
                // catch passes the exception on.
                intX = Convert.ToInt32(strModule[0]);
                intV = Convert.ToInt32(strModule[1]);
                int intT = (lle.ExpiryDate.Year * 19) + (lle.ExpiryDate.Month * 16) + (lle.ExpiryDate.Day);

                int intC3 = Convert.ToInt32((Convert.ToInt32(intT * ((intT % lngK) + 1)) + intTotal) * lngH);

                lngLicence = (intX % intB * 7) - (intV % intA * 3);
                lngLicence = intC3 * lngLicence;

                lngLicence = ((lle.MaxUsers * intC) + 1) * lngLicence * intZ;

                string strDateLI = String.Empty;
                // From version 13 the number is encrypted with CryptorEngineBLL, upper-cased, and
                // the 13 characters from index 3 kept. Earlier versions keep the first 13
                // characters of the number, and Substring throws ArgumentOutOfRangeException if
                // that text is shorter.
                if (lle.MajorVersion >= 13)
                    strDateLI = strModule.Substring(0, 2) + CryptorEngineBLL.Encrypt(lngLicence.ToString()).ToUpper().Substring(3, 13);
                else
                    strDateLI = strModule.Substring(0, 2) + lngLicence.ToString().Substring(0, 13);


                return strDateLI;

            }
            catch (Exception ex)
            {
                // Failures propagate: the entity overload of ValidateLicenceByLicenceGroup catches
                // and logs them, while GETModuleLicenceForPOS does not.
                throw ex;
            }
        }

    }

}
