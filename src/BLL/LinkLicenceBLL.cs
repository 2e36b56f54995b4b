/*
 * Builds numeric licence codes from a customer's company, module, server and database names, plus
 * user limits and an expiry date. Each generator upper-cases its text inputs and sums the
 * character codes of the joined text with a repeating 9-7-5-3-1 weight cycle. It then folds in a
 * value derived from the expiry date and the character codes of two module letters, and scales the
 * product by the user limit. The result is prefixed with two module letters, so the same inputs
 * always give the same code. GetLicenceGroupCodeV3 maps a module to the group code that
 * GenerateLicenceV3 hashes in place of the module itself, and no state is shared between calls.
 */
using System;

using CYRINO.CORE.DAL;
using CYRINO.CORE.Entities;
using CYRINO.CORE.Utilities;
using System.Reflection;

namespace CYRINO.CORE.BLL
{
    /// <summary>
    /// Stateless set of static generators; calling one with identical arguments always returns an
    /// identical code.
    /// </summary>
    public class LinkLicenceBLL
    {
        /// <summary>
        /// Returns the two letters of the module's group code followed by the computed number, cut
        /// to at most 15 characters. majorVersion joins the hashed text as given, while the other
        /// text inputs are upper-cased, so names differing only in case give the same code. A null
        /// name throws NullReferenceException before the try block is entered.
        /// </summary>
        public static string GenerateLicenceV3(string ls_Company, string ls_Module, string ls_server_name, string ls_database, int li_max_users, DateTime ldt_expiry_date, int li_max_employees, string majorVersion)
        {
            long lngK = 3;
            int intC = 57;
            int intB = 46;
            int intA = 55;
            int intZ = 987654;
            int intX;
            int intV;
            long lngH = 3;

            ls_Company = ls_Company.ToUpper();
            ls_Module = ls_Module.ToUpper();
            ls_server_name = ls_server_name.ToUpper();
            ls_database = ls_database.ToUpper();

            try
            {
                long lngLicence;
                //Company name + Module Code + Server Name + Database +  max employees + server version
                string strNameLI = string.Empty;
                // Hashing the group code rather than ls_Module means all modules mapped to one
                // group produce the same code for otherwise equal inputs.
                var moduleCode = GetLicenceGroupCodeV3(ls_Module);
                strNameLI = ls_Company + moduleCode + ls_server_name + ls_database + li_max_employees.ToString() + majorVersion;

                // Convert.ToInt16 throws OverflowException when the joined text exceeds 32767
                // characters; an empty string leaves the loop unrun and intTotal at 0.
                short j = Convert.ToInt16(strNameLI.Length);
                // Index 0 is never read; intC1 runs 1 to 5, giving weights 9, 7, 5, 3, 1 that
                // repeat every five characters.
                short[] arrayLI = new short[6];
                int intTotal = 0;
                arrayLI[1] = 9;
                arrayLI[2] = 7;
                arrayLI[3] = 5;
                arrayLI[4] = 3;
                arrayLI[5] = 1;
                int intC1 = 0;

                // Each pass weights the first remaining character and then drops it, so j, fixed
                // before the loop, counts the passes. For "AB": 65*9 + 66*7 = 585 + 462 = 1047.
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

				// moduleCode is always "EBO" or "WEB", so these are the codes of 'E' and 'B' (69,
				// 66) or 'W' and 'E' (87, 69).
				intX = Convert.ToInt32(moduleCode[0]);
				intV = Convert.ToInt32(moduleCode[1]);
				// Only the year, month and day are used, so the time of day in ldt_expiry_date
				// never affects the code.
				int intT = (ldt_expiry_date.Year * 19) + (ldt_expiry_date.Month * 16) + (ldt_expiry_date.Day);

                // intT is multiplied by 1, 2 or 3 according to intT % 3, the checksum is added and
                // the sum tripled; Convert.ToInt32 throws OverflowException if the result leaves
                // the int range. With intT 38538, intT % 3 is 0 and the multiplier is 1.
                int intC3 = Convert.ToInt32((Convert.ToInt32(intT * ((intT % lngK) + 1)) + intTotal) * lngH);

                // Modulo and multiply bind left to right, so this is (intX % 46) * 7 - (intV % 55)
                // * 3: for "EBO", 23*7 - 11*3 = 128; for "WEB", 41*7 - 14*3 = 245.
                lngLicence = (intX % intB * 7) - (intV % intA * 3);
                lngLicence = intC3 * lngLicence;

                // Scales by 57 times the user limit plus one, then by 987654; with zero users that
                // first factor is 1, so the code still depends on everything else.
                lngLicence = ((li_max_users * intC) + 1) * lngLicence * intZ;

                // The two group letters lead the code; the cut to 15 characters keeps them and the
                // first 13 characters of the number.
                string strDateLI = moduleCode.Substring(0, 2) + lngLicence.ToString();

                if (strDateLI.Length > 15)
                {
                    strDateLI = strDateLI.Substring(0, 15);
                }

                return strDateLI;

            }
            catch (Exception ex)
            {
                // Any failure, including overflow in the conversions above, reaches the caller.
                throw ex;
            }
        }

        /// <summary>
        /// Added to get old licences to cater for the issue of creating keys when old licence is requested LCERP-39
        /// </summary>
        /// <returns></returns>
        public static string GetLicenceGroupCodeV3(string ls_Module)
        {
            string moduleType = "XXX";
            // Comparison is exact and case-sensitive, so callers pass upper-case codes as
            // GenerateLicenceV3 does; anything not listed, including null, maps to "WEB".
            if (ls_Module == "POS" || ls_Module == "INV" || ls_Module == "PUR" || ls_Module == "DEB" || ls_Module == "EXT" || ls_Module == "LTT" || ls_Module == "REP" || ls_Module == "PAY" || ls_Module == "HRM" || ls_Module == "ESS" || ls_Module == "EBO" || ls_Module == "REC")
            {
                moduleType = "EBO";
            }
            else
            {
                moduleType = "WEB";
            }

            return moduleType;
        }

        /// <summary>
        /// Same arithmetic as GenerateLicenceV3, but it hashes ls_Module itself and uses its first
        /// two letters for intX, intV and the prefix. The employee limit joins the hashed text only
        /// for PAY and HRM. ls_Module must have at least two characters or the indexing below
        /// throws.
        /// </summary>
        public static string GenerateNorvoTixLicence(string ls_Company, string ls_Module, string ls_server_name, string ls_database, int li_max_users, DateTime ldt_expiry_date, int li_max_employees)
        {
            long lngK = 3;
            int intC = 57;
            int intB = 46;
            int intA = 55;
            int intZ = 987654;
            int intX;
            int intV;
            long lngH = 3;

            ls_Company = ls_Company.ToUpper();
            ls_Module = ls_Module.ToUpper();
            ls_server_name = ls_server_name.ToUpper();
            ls_database = ls_database.ToUpper();

            try
            {
                long lngLicence;
                string strNameLI = string.Empty;
                if (ls_Module == "PAY" || ls_Module == "HRM")
                {
                    strNameLI = ls_Company + ls_Module + ls_server_name + ls_database + li_max_employees.ToString();
                }
                else
                {
                    strNameLI = ls_Company + ls_Module + ls_server_name + ls_database;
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
                // For "PAY", 'P' = 80 and 'A' = 65 give (80 % 46)*7 - (65 % 55)*3 = 238 - 30 =
                // 208.
                intX = Convert.ToInt32(ls_Module[0]);
                intV = Convert.ToInt32(ls_Module[1]);
                int intT = (ldt_expiry_date.Year * 19) + (ldt_expiry_date.Month * 16) + (ldt_expiry_date.Day);

                int intC3 = Convert.ToInt32((Convert.ToInt32(intT * ((intT % lngK) + 1)) + intTotal) * lngH);

                lngLicence = (intX % intB * 7) - (intV % intA * 3);
                lngLicence = intC3 * lngLicence;

                lngLicence = ((li_max_users * intC) + 1) * lngLicence * intZ;

                string strDateLI = ls_Module.Substring(0, 2) + lngLicence.ToString();

                if (strDateLI.Length > 15)
                {
                    strDateLI = strDateLI.Substring(0, 15);
                }

                return strDateLI;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Scheme with its own constants: the expiry date in yyyymmdd form reduced modulo 9753,
        /// integer divisions that discard remainders, and a final modulo 987654 in place of
        /// truncation. The number part therefore has at most six digits and the code is never cut.
        /// </summary>
        public static string GenerateModuleLicence(string ls_Company, string ls_Module, string ls_server_name, string ls_database, int li_max_users, DateTime ldt_expiry_date)
        {
            long lngK = 3;
            long lngE = 5;
            int intD = 71;
            int intC = 46;
            int intB = 55;
            int intA = 987654;
            int intX;
            int intV;
            long lngJ = 75;
            long lngG = 3;

            ls_Company = ls_Company.ToUpper();
            ls_Module = ls_Module.ToUpper();
            ls_server_name = ls_server_name.ToUpper();
            ls_database = ls_database.ToUpper();

            try
            {
                long lngLicence;
                string strNameLI = ls_Company + ls_Module + ls_server_name + ls_database;
                short j = Convert.ToInt16(strNameLI.Length);
                // Here the weights sit at indices 0 to 4 and are read with intC1 - 1, giving the
                // same 9-7-5-3-1 cycle as the other generators.
                short[] arrayLI = new short[5];
                int intTotal = 0;
                arrayLI[0] = 9;
                arrayLI[1] = 7;
                arrayLI[2] = 5;
                arrayLI[3] = 3;
                arrayLI[4] = 1;
                int intC1 = 0;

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
                            intTotal = intTotal + intochar * arrayLI[intC1 - 1];
                        }
                        else
                            break;
                    }
                    strNameLI = strNameLI.Substring(1, strNameLI.Length - 1);

                }
                intX = Convert.ToInt32(ls_Module[0]);
                intV = Convert.ToInt32(ls_Module[1]);
                // yyyymmdd form, then modulo 9753, so intT lies between 0 and 9752.
                int intT = ldt_expiry_date.Year * 10000 + ldt_expiry_date.Month * 100 + ldt_expiry_date.Day;
                intT = intT % 9753;
                // Integer division throughout: intT times 1, 2 or 3 is divided by (intT % 5) + 1,
                // the checksum added, the sum divided by 75 and tripled. With intT 100 and
                // intTotal 1047: 100*2/1 = 200, plus 1047 is 1247, divided by 75 is 16, times 3 is
                // 48.
                int intC3 = Convert.ToInt32(Convert.ToInt32((Convert.ToInt32(intT * ((intT % lngK) + 1) / (intT % lngE + 1)) + intTotal) / lngJ) * lngG);

                lngLicence = (intX % intC * 7) - (intV % intB * 3);
                lngLicence = intC3 * lngLicence;

                // Evaluated as ((li_max_users % 71 + 1) * lngLicence) % 987654; the remainder
                // keeps the sign of the product, so a negative product yields a negative number
                // after the prefix.
                lngLicence = (li_max_users % intD + 1) * lngLicence % intA;
                return ls_Module.Substring(0, 2) + lngLicence.ToString();

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
