/*
 * Runs the security, user, role-menu and licensing queries against SQL Server and maps the results
 * into entity objects or scalars. Each method builds one command and runs it, either through an
 * Enterprise Library Database from CreateDatabase or through UtilityDAL's string-command helpers.
 * A command is a stored procedure, parameterised SQL text, or SQL text whose quoted literals are
 * escaped by SqlQuote. No state is kept between calls, since every method creates its own database
 * object and command. Most methods rethrow failures; a few log them, return zero, or return the
 * error text instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Text;
using System.Web.Security;
using Microsoft.Practices.EnterpriseLibrary.Data;
using CYRINO.CORE.Entities;
using CYRINO.CORE.Utilities;

namespace CYRINO.CORE.DAL
{
    /// <summary>
    /// Inherits the reader helpers (DataReaderString, DataReaderBoolean and similar),
    /// CreateDatabase, LogMessage and the command executors from BaseDAL. All members are static
    /// except LT_ROLEMENU_CREATE and LT_SYS_USER_UPDATE, which need an instance.
    /// </summary>
    public class SecurityDAL : BaseDAL
    {
        /// <summary>
        /// Embeds the value as a quoted SQL literal instead of a parameter, so it goes through
        /// SqlQuote first. For example, the value "a'b" is sent as 'a''b'.
        /// </summary>
        public static string DecryptSQL(string encryptedString)
        {
            return UtilityDAL.ExecuteSQLStringCommand($"Select dbo.LT_SYS_Decrypt_fx2('{SqlQuote(encryptedString)}') as result", string.Empty);
        }

        /// <summary>
        /// Same as the one-argument overload, but calls the two-argument decrypt function with the
        /// key first and the encrypted text second. Both values are quote-escaped.
        /// </summary>
        public static string DecryptSQL(string encryptedString, string key)
        {
            return UtilityDAL.ExecuteSQLStringCommand($"Select dbo.LT_SYS_Decrypt_fx('{SqlQuote(key)}','{SqlQuote(encryptedString)}') as result", string.Empty);
        }

        /// <summary>
        /// The stored procedure reports its verdict through the IsValid output parameter. That
        /// value is read back as text and parsed by Convert.ToBoolean, so text other than "True" or
        /// "False" makes this method throw.
        /// </summary>
        public static bool IsValidVarBinary(string stringVB)
        {
            bool isValid = false;
            try
            {
                var db = CreateDatabase();
                var dbCommand = db.GetStoredProcCommand("LT_SYS_IsVarBinary");
                db.AddInParameter(dbCommand, "string", DbType.String, stringVB);
                db.AddOutParameter(dbCommand, "IsValid", DbType.Boolean, 10);
                isValid = Convert.ToBoolean(ExecuteDBCommandReturnParameterString(db, dbCommand, "IsValid"));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return isValid;
        }

        /// <summary>
        /// Returns one LookupEntity per row, in reader order. A missing or NULL ID or Description
        /// column becomes an empty string. No rows gives an empty list, not null.
        /// </summary>
        public static List<LookupEntity> GetUserLookup(string menuGroup)
        {
            Database db = CreateDatabase();
            DbCommand dbCommand = db.GetStoredProcCommand("LT_SYS_User_List");
            List<LookupEntity> entitys = new List<LookupEntity>();

            try
            {
                db.AddInParameter(dbCommand, "MenuGroup", DbType.String, menuGroup);

                using (IDataReader dataReader = db.ExecuteReader(dbCommand))
                {
                    while (dataReader.Read())
                    {
                        entitys.Add(new LookupEntity
                        {
                            ID = DataReaderString(dataReader, "ID", "")
                            , Description = DataReaderString(dataReader, "Description", "")
                        });
                    }
                }
                return entitys;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Only hands the user and company to the alert procedure. Nothing is returned, and any
        /// database error propagates to the caller.
        /// </summary>
        public static void UserLockedAlert(string userID, string companyID)
        {
            Database db = CreateDatabase();

            try
            {
                DbCommand dbCommand = db.GetStoredProcCommand("LT_SYS_Alert_UserAccountLockedOut");
                // The command was just created, so clearing its parameters leaves it empty before
                // the explicit parameters are added.
                dbCommand.Parameters.Clear();

                db.AddInParameter(dbCommand, "UserID", DbType.String, userID);
                db.AddInParameter(dbCommand, "CompanyID", DbType.String, companyID);

                ExecuteDBCommand(db, dbCommand);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static void LT_SYS_UnlockUser(string userID)
        {
            Database db = CreateDatabase();

            try
            {
                DbCommand dbCommand = db.GetStoredProcCommand("LT_SYS_UnlockUser");
                dbCommand.Parameters.Clear();

                db.AddInParameter(dbCommand, "UserID", DbType.String, userID);

                ExecuteDBCommand(db, dbCommand);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The procedure receives all three identifiers together. The caller must supply whichever
        /// of them the procedure matches on.
        /// </summary>
        public static void LT_SYS_UsersInRole_Delete(string ID, string userID, string roleID)
        {
            Database db = CreateDatabase();

            try
            {
                DbCommand dbCommand = db.GetStoredProcCommand("LT_SYS_UsersInRole_Delete");
                dbCommand.Parameters.Clear();

                db.AddInParameter(dbCommand, "ID", DbType.String, ID);
                db.AddInParameter(dbCommand, "UserID", DbType.String, userID);
                db.AddInParameter(dbCommand, "RoleID", DbType.String, roleID);

                ExecuteDBCommand(db, dbCommand);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Writes the given password and salt straight into the membership row with no hashing of
        /// its own. It marks the format as MembershipPasswordFormat.Hashed and clears the question
        /// and answer. Callers must therefore pass values already in the stored hashed form.
        /// </summary>
        public static void UpdateASPNETUserPasswordToHashed(string userID, string salt, string password)
        {
            string sql = $"UPDATE aspnet_Membership set Password = '{SqlQuote(password)}', PasswordSalt = '{SqlQuote(salt)}', PasswordFormat = {(int)MembershipPasswordFormat.Hashed}, PasswordQuestion=NULL,PasswordAnswer=NULL where UserID = '{SqlQuote(userID)}'";
            UtilityDAL.ExecuteSQLStringCommand(sql, string.Empty);
        }

        /// <summary>
        /// Reads the company name from the licence row whose group is 'SYS'.
        /// </summary>
        public static string GetLicencedCompanyName()
        {
            return UtilityDAL.ExecuteSQLStringCommand("Select CompanyName as result from LT_SYS_ApplicationLicence where LicenceGroup = 'SYS'", string.Empty);
        }

        /// <summary>
        /// Returns the full access list for the user, one entry per row of the table-valued
        /// function. A flag that is missing or NULL defaults to false, which denies that action.
        /// </summary>
        public static List<UserAccessEntity> GetUserAccess(string userID)
        {
            List<UserAccessEntity> retList = new List<UserAccessEntity>();

            try
            {
                Database db = CreateDatabase();
                DbCommand dbCommand = db.GetSqlStringCommand("Select * from [dbo].[LT_SYS_RoleMenuAccessList_fx5](@UserID)");
                db.AddInParameter(dbCommand, "UserID", DbType.String, userID);
                using (IDataReader dataReader = db.ExecuteReader(dbCommand))
                {
                    while (dataReader.Read())
                    {
                        retList.Add(new UserAccessEntity
                        {
                            MenuCode = DataReaderString(dataReader, "MenuCode", "")
                            ,
                            MenuDescription = DataReaderString(dataReader, "MenuDescription", "")
                            ,
                            Active = DataReaderBoolean(dataReader, "Active", false)
                            ,
                            AllowAdd = DataReaderBoolean(dataReader, "AllowAdd", false)
                            ,
                            AllowEdit = DataReaderBoolean(dataReader, "AllowEdit", false)
                            ,
                            AllowDelete = DataReaderBoolean(dataReader, "AllowDelete", false)
                        });
                    }
                }
                return retList;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reads the access row for one menu. If several rows come back, the last one overwrites
        /// the earlier values. If none come back, every flag stays at its default.
        /// </summary>
        public static UserAccessEntity GetUserAccess(string userID, string menuCode)
        {
            UserAccessEntity retval = new UserAccessEntity();

            try
            {
                Database db = CreateDatabase();
                DbCommand dbCommand = db.GetSqlStringCommand("Select * from [dbo].[LT_SYS_RoleMenuAccessList_fx2](@UserID, @MenuCode)");
                db.AddInParameter(dbCommand, "UserID", DbType.String, userID);
                db.AddInParameter(dbCommand, "MenuCode", DbType.String, menuCode);
                using (IDataReader dataReader = db.ExecuteReader(dbCommand))
                {
                    while (dataReader.Read())
                    {
                        retval.Active = DataReaderBoolean(dataReader, "Active", false);
                        retval.AllowAdd = DataReaderBoolean(dataReader, "AllowAdd", false);
                        retval.AllowEdit = DataReaderBoolean(dataReader, "AllowEdit", false);
                        retval.AllowDelete = DataReaderBoolean(dataReader, "AllowDelete", false);

                    }
                }
                return retval;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The SQL comes from GetApplicationLicenceUsageCountSQL. For a module not listed there it
        /// is an empty string, and the outcome then depends on UtilityDAL.
        /// </summary>
        public static int GetApplicationLicenceUsageCount(string module, string connectionString)
        {
            return UtilityDAL.ExecuteSQLStringCommand_Int32(GetApplicationLicenceUsageCountSQL(module), connectionString);
        }

        /// <summary>
        /// Lists the distinct menu groups the user can reach through an active role-menu access
        /// row. Only groups that also appear as a LicenceGroup in the licence table are kept.
        /// </summary>
        public static List<ModuleUserCountEntity> GetActiveModuleList(string userID)
        {
            List<ModuleUserCountEntity> retList = new List<ModuleUserCountEntity>();
            try
            {
                Database db = CreateDatabase();
                StringBuilder sbSQL = new StringBuilder();

                sbSQL.Append(" SELECT DISTINCT m.MenuGroup FROM aspnet_UsersInRoles ur");
                sbSQL.Append("     JOIN aspnet_Roles r ON ur.RoleId = r.RoleId");
                sbSQL.Append("     JOIN aspnet_Applications a ON r.ApplicationId = a.ApplicationId");
                sbSQL.Append("     JOIN LT_SYS_RoleMenuAccess ac ON a.ApplicationName = ac.APPLICATION_NAME AND r.RoleName = ac.ROLE_NAME AND ac.Active = 1");
                sbSQL.Append("     JOIN LT_SYS_Menu m ON ac.APPLICATION_NAME = m.ApplicationName AND ac.MENU_CODE = m.MenuCode");
                // UserId is converted to VARCHAR(36) so it can be compared with the string
                // parameter. A caller must pass the 36-character hyphenated form for a match.
                sbSQL.Append(" WHERE CONVERT(VARCHAR(36), ur.UserId) = @UserID and m.MenuGroup in (select LicenceGroup from LT_SYS_ApplicationLicence) ");

                DbCommand dbCommand = db.GetSqlStringCommand(sbSQL.ToString());
                db.AddInParameter(dbCommand, "UserID", DbType.String, userID);
                using (IDataReader dataReader = db.ExecuteReader(dbCommand))
                {
                    while (dataReader.Read())
                    {
                        retList.Add(new ModuleUserCountEntity
                        {
                            Module = DataReaderString(dataReader, "MenuGroup", "")
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return retList;
        }

        /// <summary>
        /// Clones the connection string with the catalog switched to master, so the check runs as
        /// the same login. IS_SRVROLEMEMBER returns 1 for a member of the sysadmin server role and
        /// 0 otherwise.
        /// </summary>
        public static bool IsUserSYSAdmin(string connectionString)
        {
            bool retBool = false;
            try
            {
                SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder(connectionString);
                sb.InitialCatalog = "master";

                retBool = UtilityDAL.ExecuteSQLStringCommand_Boolean("Select IS_SRVROLEMEMBER ( 'sysadmin', SUSER_NAME()) as result", sb.ToString());
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return retBool;
        }

        /// <summary>
        /// Runs a fixed login-creation procedure with constant arguments. On failure it returns the
        /// exception message instead of throwing, and on success it returns an empty string, so
        /// callers test the result for emptiness.
        /// </summary>
        public static string CreateSQLLogin(string connectionString)
        {
            string errorMessage = string.Empty;

            try
            {
                UtilityDAL.ExecuteSQLStringCommand("EXEC LT_SYS_SQLLogin_CREATE @LoginName = 'ObleRio', @Password = 'PLACEHOLDER_SQL_LOGIN_PASSWORD'", connectionString);
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
            }
            return errorMessage;
        }

        /// <summary>
        /// Opens its own SqlConnection with the given connection string, so it can read another
        /// database. Server, instance and machine names come from SERVERPROPERTY and the database
        /// name from DB_Name(), added to each licence row.
        /// </summary>
        public static LinkLicenceEntity GetApplicationLicence(string connectionString, string licenceGroup)
        {
            LinkLicenceEntity retEnt = new LinkLicenceEntity();

            SqlConnection cnn = new SqlConnection(connectionString);
            try
            {
                string strSQL = string.Empty;
                strSQL = "Select CONVERT(VARCHAR(50), SERVERPROPERTY('servername')) ServerName ";
                strSQL += " ,CONVERT(VARCHAR(50), SERVERPROPERTY('InstanceName')) InstanceName ";
                strSQL += " ,CONVERT(VARCHAR(50), SERVERPROPERTY('MachineName')) as MachineName ";
                strSQL += " ,DB_Name() as DatabaseName ";
                strSQL += " ,CompanyName ";
                strSQL += " ,MaxUsers ";
                strSQL += " ,Version ";
                strSQL += " ,MaxEmployees ";
                strSQL += " ,ExpiryDate ";
                strSQL += " ,LicenceKey ";
                strSQL += " ,LicenceGroup ";
                strSQL += " ,RequestID ";
                strSQL += " from [dbo].[lt_sys_ApplicationLicence] where LicenceGroup = @LicenceGroup";
                strSQL += " order by LicenceGroup";
                SqlConnection conn = cnn;
                conn.Open();
                SqlCommand cmd = new SqlCommand(strSQL, conn);
                cmd.CommandType = CommandType.Text;
                // A null group is sent as an empty string, because AddWithValue with a null value
                // would not supply the parameter at all.
                cmd.Parameters.AddWithValue("@LicenceGroup", licenceGroup ?? string.Empty);
                using (IDataReader dataReader = cmd.ExecuteReader())
                {
                    // With more than one matching row, the last row's values remain. With no rows,
                    // the entity keeps its constructor defaults.
                    while (dataReader.Read())
                    {
                        retEnt.LicenceGroup = DataReaderString(dataReader, "LicenceGroup", "");
                        retEnt.ServerName = DataReaderString(dataReader, "ServerName", "");
                        retEnt.SQLInstanceName = DataReaderString(dataReader, "InstanceName", "");
                        retEnt.DatabaseName = DataReaderString(dataReader, "DatabaseName", "");
                        retEnt.MachineName = DataReaderString(dataReader, "MachineName", "");
                        retEnt.CompanyName = DataReaderString(dataReader, "CompanyName", "");
                        retEnt.RequestID = DataReaderString(dataReader, "RequestID", "");
                        retEnt.MaxUsers = DataReaderInt32(dataReader, "MaxUsers", 0);
                        retEnt.MaximumEmployees = DataReaderInt32(dataReader, "MaxEmployees", 0);
                        retEnt.ExpiryDate = DataReaderDateTime(dataReader, "ExpiryDate");
                        retEnt.LicenceKey = DataReaderString(dataReader, "LicenceKey", "");
                        // ExistingLicence receives the same key as LicenceKey, so both start out
                        // equal.
                        retEnt.ExistingLicence = DataReaderString(dataReader, "LicenceKey", "");
                        // Only the text before the first dot of Version is converted, so a Version
                        // string of "major.minor" yields just the major number.
                        retEnt.MajorVersion = LTConversions.ToInt32(DataReaderString(dataReader, "Version", "").Split('.')[0]);
                    }
                }
                return retEnt;
            }
            catch (Exception ex)
            {
                // Failures are logged, not rethrown, and the method falls through to return
                // whatever was filled in before the error. Callers cannot tell a failed read from
                // a missing licence.
                LogMessage(ex);
            }
            finally
            {
                // Runs on both the success and failure paths, so the connection opened above is
                // always closed and disposed.
                cnn.Close();
                cnn.Dispose();
            }
            return retEnt;
        }

        /// <summary>
        /// Counts HR_EMPLOYEE rows whose EMP_STATUS is 'A' or 'L'. Any error returns 0, which a
        /// caller cannot tell apart from a real count of zero.
        /// </summary>
        public static int GetActiveEmployeeCount(string connectionString)
        {
            int retval = 0;

            try
            {
                retval = UtilityDAL.ExecuteSQLStringCommand_Int32("SELECT count(*) as result from HR_EMPLOYEE where EMP_STATUS in ('A','L')", connectionString);
            }
            catch (Exception)
            {
                return 0;
            }
            return retval;
        }

        /// <summary>
        /// Finds the newest matching licence row for these values, because TOP 1 is combined with
        /// ORDER BY DATE_GENERATED DESC. Only module 'V3' rows qualify.
        /// </summary>
        public static LTLicence GetActiveLicence(string companyName, string databaseName, string serverName, int users, int employees, DateTime expiryDate)
        {
            LTLicence ent = new LTLicence();

            try
            {
                Database db = CreateDatabase();
                string sqlCommand = "SELECT TOP 1 CONVERT(VARCHAR(36), ID) as IDString, * ";
                sqlCommand += "FROM LT_LIC_Licence Where COMPANY_NAME = @CompanyName ";
                sqlCommand += "AND DATABASE_NAME = @DatabaseName ";
                sqlCommand += "AND SERVER_NAME = @ServerName ";
                // The user and employee counts are interpolated as quoted numeric literals,
                // leaving SQL Server to compare them against the columns by implicit conversion.
                sqlCommand += $"AND NUMBER_OF_USERS = '{users}' ";
                sqlCommand += $"AND NumberOfEmployees = '{employees}' ";
                sqlCommand += "AND MODULE_NAME IN ('V3') ";
                // Style 111 formats the stored date as yyyy/mm/dd, the same pattern used for the
                // argument. The comparison therefore ignores the time of day on both sides.
                sqlCommand += $"AND CONVERT(VARCHAR(10), EXPIRY_DATE, 111) = '{expiryDate.ToString("yyyy/MM/dd")}' ";
                sqlCommand += "ORDER BY DATE_GENERATED DESC ";
                DbCommand dbCommand = db.GetSqlStringCommand(sqlCommand);
                db.AddInParameter(dbCommand, "CompanyName", DbType.String, companyName ?? string.Empty);
                db.AddInParameter(dbCommand, "DatabaseName", DbType.String, databaseName ?? string.Empty);
                db.AddInParameter(dbCommand, "ServerName", DbType.String, serverName ?? string.Empty);
                try
                {
                    using (IDataReader dataReader = db.ExecuteReader(dbCommand))
                    {
                        // TOP 1 returns at most one row. When none matches, ID, MajorVersion and
                        // LicenceKey keep the values set by the LTLicence constructor.
                        while (dataReader.Read())
                        {
                            ent.ID = dataReader["IDString"] != DBNull.Value ? (string)dataReader["IDString"] : string.Empty;
                            ent.MajorVersion = dataReader["MajorVersion"] != DBNull.Value ? (string)dataReader["MajorVersion"] : string.Empty;
                            ent.LicenceKey = dataReader["Licence_Code"] != DBNull.Value ? (string)dataReader["Licence_Code"] : string.Empty;
                        }
                    }
                    return ent;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Counts distinct client host names connected to the current database. A session counts
        /// only if its login contains the connection string's user ID and its program name equals
        /// the fixed application name.
        /// </summary>
        public static int GetConcurrentPOSUserCount(string connectionString)
        {
            StringBuilder strSQL = new StringBuilder();
            int retVal = 0;
            SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder(connectionString);

            try
            {
                strSQL.Append("select count(distinct hostname) as result ");
                strSQL.Append("from master..sysprocesses a inner join master..sysdatabases b on a.dbid = b.dbid ");
                // The user ID from the connection string is placed inside a LIKE pattern with
                // wildcards on both sides, so it matches as a substring of the login name.
                strSQL.AppendFormat("where len(a.hostname) > 0 and ltrim(rtrim(a.loginame)) like  '%{0}%' ", sb.UserID);
                strSQL.Append("and b.name = DB_NAME() ");
                strSQL.Append("and a.program_name = 'DraviZo - Point of Sales'");

                retVal = UtilityDAL.ExecuteSQLStringCommand_Int32(strSQL.ToString(), connectionString);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return retVal;
        }

        /// <summary>
        /// Reads every column of the licence with the given ID into a new LTLicence. A null ID is
        /// sent as an empty string.
        /// </summary>
        public static LTLicence GetLicenceByID(string ID)
        {
            LTLicence ent = new LTLicence();

            try
            {
                Database db = CreateDatabase();
                string sqlCommand = "Select * from LT_LIC_Licence where ID = @ID";
                DbCommand dbCommand = db.GetSqlStringCommand(sqlCommand);
                db.AddInParameter(dbCommand, "ID", DbType.String, ID ?? string.Empty);
                try
                {
                    using (IDataReader dataReader = db.ExecuteReader(dbCommand))
                    {
                        while (dataReader.Read())
                        {
                            ent.CompanyName = dataReader["Company_Name"] != DBNull.Value ? (string)dataReader["Company_Name"] : string.Empty;
                            ent.Database = dataReader["Database_Name"] != DBNull.Value ? (string)dataReader["Database_Name"] : string.Empty;
                            ent.Server = dataReader["Server_Name"] != DBNull.Value ? (string)dataReader["Server_Name"] : string.Empty;
                            // These are direct casts, so a column whose type is not int, DateTime
                            // or string throws InvalidCastException rather than being converted.
                            ent.NumberOfUsers = dataReader["Number_Of_Users"] != DBNull.Value ? (int)dataReader["Number_Of_Users"] : 0;
                            ent.NumberOfEmployees = dataReader["NumberOfEmployees"] != DBNull.Value ? (int)dataReader["NumberOfEmployees"] : 0;
                            ent.MajorVersion = dataReader["MajorVersion"] != DBNull.Value ? (string)dataReader["MajorVersion"] : string.Empty;
                            // A NULL expiry date falls back to the current time, not to a fixed
                            // default.
                            ent.ExpiryDate = dataReader["Expiry_Date"] != DBNull.Value ? (DateTime)dataReader["Expiry_Date"] : DateTime.Now;
                            ent.LicenceKey = dataReader["Licence_Code"] != DBNull.Value ? (string)dataReader["Licence_Code"] : string.Empty;
                            ent.Notes = dataReader["Notes"] != DBNull.Value ? (string)dataReader["Notes"] : string.Empty;
                            ent.Email = dataReader["Email"] != DBNull.Value ? (string)dataReader["Email"] : string.Empty;
                        }
                    }
                    return ent;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The procedure creates the token and returns its identifier through the ID output
        /// parameter. That parameter is sized 36, the length of a hyphenated GUID string.
        /// </summary>
        public static string GetSecurityToken(string username, string notes)
        {
            string retVal = string.Empty;

            Database db = CreateDatabase();
            try
            {
                DbCommand dbCommand = db.GetStoredProcCommand("LT_SYS_SecurityToken_INSERT");
                dbCommand.Parameters.Clear();
                db.AddOutParameter(dbCommand, "ID", DbType.String, 36);
                db.AddInParameter(dbCommand, "username", DbType.String, username);
                db.AddInParameter(dbCommand, "Notes", DbType.String, notes);
                retVal = ExecuteDBCommandReturnParameterString(db, dbCommand, "ID");
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return retVal;
        }

        /// <summary>
        /// Returns one detail value for the user, chosen by detailName, from a scalar function. All
        /// three arguments are quote-escaped because they are embedded as literals.
        /// </summary>
        public static string GetUserCompany(string UserName, string ApplicationName, string detailName)
        {
            try
            {
                return UtilityDAL.ExecuteSQLStringCommand($"Select dbo.LT_SYS_User_GetDetails_fx('{SqlQuote(ApplicationName)}','{SqlQuote(UserName)}','{SqlQuote(detailName)}') as result", string.Empty);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The database and command are created outside the try block, so errors there reach the
        /// caller directly. For a user with no companies the method returns an empty list.
        /// </summary>
        public static List<CompanyEntity> GetUserCompanyList(string UserName, string ApplicationName)
        {
            Database db = CreateDatabase();
            DbCommand dbCommand = db.GetStoredProcCommand("LT_SYS_Company_SELECT");
            List<CompanyEntity> nList = new List<CompanyEntity>();

            try
            {
                db.AddInParameter(dbCommand, "UserName", DbType.String, UserName);
                db.AddInParameter(dbCommand, "ApplicationName", DbType.String, ApplicationName);

                using (IDataReader dataReader = db.ExecuteReader(dbCommand))
                {
                    while (dataReader.Read())
                    {
                        nList.Add(new CompanyEntity
                        {
                            CompanyID = DataReaderString(dataReader, "CompanyID", ""),
                            CompanyName = DataReaderString(dataReader, "CompanyName", "")
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return nList;
        }

        public static string GetUserContactDetails(string username, string application)
        {
            string retval = string.Empty;

            try
            {
                retval = UtilityDAL.ExecuteSQLStringCommand($"Select [dbo].[LT_SYS_GetUserContactDetails_fx]('{SqlQuote(application)}','{SqlQuote(username)}') as result", string.Empty);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return retval;
        }

        /// <summary>
        /// When connectionString is null, CreateDatabase receives null. The command timeout comes
        /// from GetCommandTimeout instead of the provider default.
        /// </summary>
        public static bool IsCompanyNameValid(string companyName, string connectionString = null)
        {
            bool retBool = false;
            Database db = CreateDatabase(connectionString);
            DbCommand dbCommand = db.GetStoredProcCommand("LT_SYS_LicenceCompanyName_Validate");
            dbCommand.CommandTimeout = GetCommandTimeout();

            db.AddInParameter(dbCommand, "CompanyName", DbType.String, companyName);
            db.AddOutParameter(dbCommand, "IsValid", DbType.Boolean, 10);

            try
            {
                // This runs the procedure directly, then reads the IsValid output, which
                // LTConversions.ToBoolean converts.
                db.ExecuteNonQuery(dbCommand);
                retBool = LTConversions.ToBoolean(db.GetParameterValue(dbCommand, "IsValid"));
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return retBool;
        }

        public static bool IsSecurityTokenValid(string tokenID)
        {
            bool retBool = false;

            try
            {
                // A null or empty token returns false before any database work happens.
                if (tokenID == null || tokenID.Length == 0) return false;

                Database db = CreateDatabase();

                DbCommand dbCommand = db.GetStoredProcCommand("LT_SYS_SecurityToken_Validate");
                db.AddInParameter(dbCommand, "TokenID", DbType.String, tokenID);
                db.AddOutParameter(dbCommand, "result", DbType.Boolean, 10);
                // The procedure's boolean output comes back as text and is parsed by
                // Convert.ToBoolean.
                retBool = Convert.ToBoolean(ExecuteDBCommandReturnParameterString(db, dbCommand, "result"));

            }
            catch (Exception ex)
            {
                throw ex;
            }

            return retBool;
        }

        /// <summary>
        /// Returns the procedure's EmailBody output. The output parameter is sized to 1000
        /// characters.
        /// </summary>
        public static string GetEmailAlertIdentifier(string companyID)
        {
            string retval = string.Empty;

            try
            {
                Database db = CreateDatabase();
                DbCommand dbCommand = db.GetStoredProcCommand("LT_SYS_ALERT_EmailIdentifier");
                db.AddInParameter(dbCommand, "CompanyID", DbType.String, companyID);
                db.AddOutParameter(dbCommand, "EmailBody", DbType.String, 1000);
                retval = ExecuteDBCommandReturnParameterString(db, dbCommand, "EmailBody");
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return retval;
        }

        /// <summary>
        /// Sends every licence field to the update procedure. The returned ID text goes through
        /// Sql.ToGuid, and retID stays Guid.Empty only if an exception is thrown before the
        /// assignment.
        /// </summary>
        public static Guid LT_LICENCE_UPDATE(LTLicence ent)
        {
            Guid retID = Guid.Empty;
            var db = CreateDatabase();
            try
            {
                var dbCommand = db.GetStoredProcCommand("LT_LIC_Licence_UPDATE");
                dbCommand.Parameters.Clear();
                db.AddInParameter(dbCommand, "ID", DbType.String, ent.ID);
                db.AddInParameter(dbCommand, "COMPANY_NAME", DbType.String, ent.CompanyName);
                db.AddInParameter(dbCommand, "DATABASE_NAME", DbType.String, ent.Database);
                db.AddInParameter(dbCommand, "MODULE_NAME", DbType.String, ent.ModuleName);
                db.AddInParameter(dbCommand, "SERVER_NAME", DbType.String, ent.Server);
                db.AddInParameter(dbCommand, "LICENCE_CODE", DbType.String, ent.LicenceKey);
                db.AddInParameter(dbCommand, "NUMBER_OF_USERS", DbType.Int32, ent.NumberOfUsers);
                db.AddInParameter(dbCommand, "NumberOfEmployees", DbType.Int32, ent.NumberOfEmployees);
                db.AddInParameter(dbCommand, "MajorVersion", DbType.String, ent.MajorVersion);
                db.AddInParameter(dbCommand, "EXPIRY_DATE", DbType.DateTime, ent.ExpiryDate);
                db.AddInParameter(dbCommand, "USER_GENERATED", DbType.String, ent.UserGenerated);
                db.AddInParameter(dbCommand, "NOTES", DbType.String, ent.Notes);
                db.AddInParameter(dbCommand, "EmailMessage", DbType.String, ent.EmailMessage);
                db.AddInParameter(dbCommand, "Email", DbType.String, ent.Email);

                retID = Sql.ToGuid(ExecuteDBCommandReturnParameterString(db, dbCommand, "ID"));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return retID;
        }

        /// <summary>
        /// Fills the access flags and menu description into the entity passed in and returns that
        /// same instance. The caller's object is therefore changed in place. With no rows, its
        /// existing values remain.
        /// </summary>
        public static RoleMenuAccessEntity LT_SYS_RoleMenuAccess_SELECT(RoleMenuAccessEntity rma)
        {
            var db = CreateDatabase();
            try
            {
                var dbCommand = db.GetStoredProcCommand("LT_SYS_RoleMenuAccess_SELECT");

                dbCommand.Parameters.Clear();
                db.AddInParameter(dbCommand, "ApplicationName", DbType.String, rma.ApplicationName);
                db.AddInParameter(dbCommand, "UserName", DbType.String, rma.UserName);
                db.AddInParameter(dbCommand, "MenuCode", DbType.String, rma.MenuCode);

                using (IDataReader dataReader = db.ExecuteReader(dbCommand))
                {
                    while (dataReader.Read())
                    {
                        rma.Active = DataReaderBoolean(dataReader, "Active", false);
                        rma.AllowAdd = DataReaderBoolean(dataReader, "AllowAdd", false);
                        rma.AllowEdit = DataReaderBoolean(dataReader, "AllowEdit", false);
                        rma.AllowDelete = DataReaderBoolean(dataReader, "AllowDelete", false);
                        rma.MenuDescription = DataReaderString(dataReader, "MenuDescription", "");
                    }
                }
                return rma;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Passes the user's default company as CompanyID. Nothing is read back, so the caller
        /// keeps using the ID it supplied.
        /// </summary>
        public static void LT_SYS_User_CREATE(LTUser lu)
        {
            var db = CreateDatabase();
            try
            {
                var dbCommand = db.GetStoredProcCommand("LT_SYS_User_CREATE");

                dbCommand.Parameters.Clear();
                db.AddInParameter(dbCommand, "UserID", DbType.String, lu.ID);
                db.AddInParameter(dbCommand, "CompanyID", DbType.String, lu.DefaultCompanyID);
                db.AddInParameter(dbCommand, "NAME", DbType.String, lu.Name);
                db.AddInParameter(dbCommand, "EMAIL", DbType.String, lu.Email);
                db.AddInParameter(dbCommand, "PHONE", DbType.String, lu.Phone);
                db.AddInParameter(dbCommand, "MOBILE", DbType.String, lu.Mobile);
                db.AddInParameter(dbCommand, "EnableEmailTFA", DbType.Boolean, lu.EnableEmailTFA);
                db.AddInParameter(dbCommand, "LoginFromIdentity", DbType.String, lu.LoginFromIdentity);

                ExecuteDBCommand(db, dbCommand);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Uses the machine name of the process running this code, not the database server's name.
        /// </summary>
        public static void BuildStationConfiguration()
        {
            var db = CreateDatabase();
            try
            {
                var dbCommand = db.GetStoredProcCommand("LT_SYS_StationConfiguration_Build2");
                db.AddInParameter(dbCommand, "MachineName ", DbType.String, Environment.MachineName);
                ExecuteDBCommand(db, dbCommand);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns an LTUser even when no row matches. In that case every field keeps its
        /// constructor default, so callers should check ID rather than test for null.
        /// </summary>
        public static LTUser LT_SYS_User_SelectByID(string UserID)
        {
            LTUser retEnt = new LTUser();
            try
            {
                var db = CreateDatabase();
                var dbCommand = db.GetStoredProcCommand("LT_SYS_User_SelectByID");
                db.AddInParameter(dbCommand, "ID ", DbType.String, UserID);
                using (IDataReader dataReader = db.ExecuteReader(dbCommand))
                {
                    while (dataReader.Read())
                    {
                        retEnt.ID = DataReaderString(dataReader, "ID", "");
                        retEnt.UserName = DataReaderString(dataReader, "UserName", "");
                        retEnt.Name = DataReaderString(dataReader, "Name", "");
                        retEnt.OrganisationID = DataReaderString(dataReader, "OrganisationID", "");
                        retEnt.Email = DataReaderString(dataReader, "Email", "");
                        retEnt.Phone = DataReaderString(dataReader, "Phone", "");
                        retEnt.Mobile = DataReaderString(dataReader, "Mobile", "");
                        retEnt.Reference = DataReaderString(dataReader, "Reference", "");
                        retEnt.DefaultCompanyID = DataReaderString(dataReader, "DefaultCompanyID", "");
                        retEnt.PrimaryCompanyID = DataReaderString(dataReader, "PrimaryCompanyID", "");
                        retEnt.Notes = DataReaderString(dataReader, "Notes", "");
                        retEnt.IsApproved = DataReaderBoolean(dataReader, "IsApproved", false);
                        retEnt.IsLockedOut = DataReaderBoolean(dataReader, "IsLockedOut", false);
                        retEnt.ForcePasswordChange = DataReaderBoolean(dataReader, "ForcePasswordChange", false);
                        retEnt.EnableEmailTFA = DataReaderBoolean(dataReader, "EnableEmailTFA", false);
                        retEnt.EnableAppTFA = DataReaderBoolean(dataReader, "EnableAppTFA", false);
                        retEnt.ForcePasswordChange = DataReaderBoolean(dataReader, "ForcePasswordChange", false);
                        retEnt.LoginFromIdentity = DataReaderString(dataReader, "LoginFromIdentity", "");
                        retEnt.LastActivityDate = DataReaderDateTime(dataReader, "LastActivityDate");
                        // A NULL or missing PasswordFormat column falls back to
                        // MembershipPasswordFormat.Clear.
                        retEnt.PasswordFormat = DataReaderInt(dataReader, "PasswordFormat", (int)MembershipPasswordFormat.Clear);
                        retEnt.LicenceCompanyName = DataReaderString(dataReader, "LicenceCompanyName", "");
                    }
                }
                return retEnt;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fills a smaller set of fields than LT_SYS_User_SelectByID. TFA flags, login identity,
        /// last activity and password format are not read here.
        /// </summary>
        public static LTUser GetUserDetailsByUserName(string userName, string applicationName)
        {
            LTUser retEnt = new LTUser();
            try
            {
                var db = CreateDatabase();
                var dbCommand = db.GetStoredProcCommand("LT_SYS_User_SelectByUserName");
                db.AddInParameter(dbCommand, "UserName ", DbType.String, userName);
                db.AddInParameter(dbCommand, "ApplicationName ", DbType.String, applicationName);
                using (IDataReader dataReader = db.ExecuteReader(dbCommand))
                {
                    while (dataReader.Read())
                    {
                        retEnt.ID = DataReaderString(dataReader, "ID", "");
                        retEnt.UserName = DataReaderString(dataReader, "UserName", "");
                        retEnt.Name = DataReaderString(dataReader, "Name", "");
                        retEnt.OrganisationID = DataReaderString(dataReader, "OrganisationID", "");
                        retEnt.Email = DataReaderString(dataReader, "Email", "");
                        retEnt.Phone = DataReaderString(dataReader, "Phone", "");
                        retEnt.Mobile = DataReaderString(dataReader, "Mobile", "");
                        retEnt.Reference = DataReaderString(dataReader, "Reference", "");
                        retEnt.DefaultCompanyID = DataReaderString(dataReader, "DefaultCompanyID", "");
                        retEnt.PrimaryCompanyID = DataReaderString(dataReader, "PrimaryCompanyID", "");
                        retEnt.Notes = DataReaderString(dataReader, "Notes", "");
                        retEnt.IsApproved = DataReaderBoolean(dataReader, "IsApproved", false);
                        retEnt.IsLockedOut = DataReaderBoolean(dataReader, "IsLockedOut", false);
                        retEnt.ForcePasswordChange = DataReaderBoolean(dataReader, "ForcePasswordChange", false);
                    }
                }
                return retEnt;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Switches the user's current company through the update procedure. Nothing is returned.
        /// </summary>
        public static void UpdateUserCompany(string CompanyID, string UserName, string ApplicationName)
        {
            var db = CreateDatabase();
            try
            {
                var dbCommand = db.GetStoredProcCommand("LT_SYS_UserCompany_Update2");
                db.AddInParameter(dbCommand, "CompanyID ", DbType.String, CompanyID);
                db.AddInParameter(dbCommand, "UserName ", DbType.String, UserName);
                db.AddInParameter(dbCommand, "ApplicationName ", DbType.String, ApplicationName);
                ExecuteDBCommand(db, dbCommand);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Embeds all three values as escaped literals in a scalar function call and returns its
        /// result as a boolean.
        /// </summary>
        public static bool UserHasAccessToCompany(string userName, string companyID, string applicationName)
        {
            return UtilityDAL.ExecuteSQLStringCommand_Boolean($"Select [dbo].[LT_SYS_UserHasAccessToCompany_fx]('{SqlQuote(applicationName)}','{SqlQuote(userName)}','{SqlQuote(companyID)}') as result", string.Empty);
        }

        /// <summary>
        /// Clears the flag through the user view. Errors are logged and swallowed, so a caller is
        /// never told that the update failed.
        /// </summary>
        public static void RemoveForcePasswordChange(string userID)
        {
            try
            {
                UtilityDAL.ExecuteSQLStringCommand($"UPDATE LT_SYS_User_vw set ForcePasswordChange = 0 where ID = '{SqlQuote(userID)}'", string.Empty);
            }
            catch (Exception ex)
            {
                LogMessage(ex);
            }
        }

        /// <summary>
        /// Instance method; it asks the procedure to create role-menu access rows for the
        /// application and returns its RESULT output as a boolean.
        /// </summary>
        public bool LT_ROLEMENU_CREATE(string applicationName)
        {
            bool retBool = false;
            var db = CreateDatabase();
            try
            {
                var dbCommand = db.GetStoredProcCommand("LT_SYS_RoleMenuAccess_CREATE");

                dbCommand.Parameters.Clear();
                db.AddInParameter(dbCommand, "ApplicationName", DbType.String, applicationName);
                db.AddOutParameter(dbCommand, "RESULT", DbType.Boolean, 16);
                retBool = Convert.ToBoolean(ExecuteDBCommandReturnParameterString(db, dbCommand, "result"));

                retBool = (bool)db.GetParameterValue(dbCommand, "result");
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return retBool;
        }

        /// <summary>
        /// Instance method that sends every editable user field along with LoggedInUserID. It
        /// returns the ID output parameter as text.
        /// </summary>
        public string LT_SYS_USER_UPDATE(LTUser lu)
        {
            string retID = string.Empty;
            var db = CreateDatabase();
            try
            {
                var dbCommand = db.GetStoredProcCommand("LT_SYS_USER_UPDATE");

                dbCommand.Parameters.Clear();
                db.AddInParameter(dbCommand, "ID", DbType.String, lu.ID);
                db.AddInParameter(dbCommand, "UserID", DbType.String, lu.LoggedInUserID);
                db.AddInParameter(dbCommand, "USERNAME", DbType.String, lu.UserName);
                db.AddInParameter(dbCommand, "NAME", DbType.String, lu.Name);
                db.AddInParameter(dbCommand, "EMAIL", DbType.String, lu.Email);
                db.AddInParameter(dbCommand, "PHONE", DbType.String, lu.Phone);
                db.AddInParameter(dbCommand, "MOBILE", DbType.String, lu.Mobile);
                db.AddInParameter(dbCommand, "REFERENCE", DbType.String, lu.Reference);
                db.AddInParameter(dbCommand, "PrimaryCompanyID", DbType.String, lu.PrimaryCompanyID);
                db.AddInParameter(dbCommand, "NOTES", DbType.String, lu.Notes);
                db.AddInParameter(dbCommand, "IsApproved", DbType.Boolean, lu.IsApproved);
                db.AddInParameter(dbCommand, "IsLockedOut", DbType.Boolean, lu.IsLockedOut);
                db.AddInParameter(dbCommand, "ForcePasswordChange", DbType.Boolean, lu.ForcePasswordChange);
                db.AddInParameter(dbCommand, "ResetPassword", DbType.Boolean, lu.ResetPassword);
                db.AddInParameter(dbCommand, "EnableEmailTFA", DbType.Boolean, lu.EnableEmailTFA);
                db.AddInParameter(dbCommand, "EnableAppTFA", DbType.Boolean, lu.EnableAppTFA);

                retID = ExecuteDBCommandReturnParameterString(db, dbCommand, "ID");
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return retID;
        }

        /// <summary>
        /// Maps a licence group to the SQL that measures its usage; a group not listed yields an
        /// empty string. Only the exact listed literals ever reach the concatenation below, because
        /// the group is compared before use.
        /// </summary>
        private static string GetApplicationLicenceUsageCountSQL(string licenceGroup)
        {
            StringBuilder sb = new StringBuilder();

            if (licenceGroup == "HRM")
            {
                // HRM is the only branch that returns a plain row count: the number of active HRM
                // station licence flags.
                sb.Append("SELECT count(*) as result FROM LT_SYS_StationConfiguration WHERE Flag = 'HRMStationLicence_Active' AND Value = 'Y' ");
            }
            else if (licenceGroup == "LIC" || licenceGroup == "ARV" || licenceGroup == "AYW" || licenceGroup == "FMS" || licenceGroup == "HEL" || licenceGroup == "REC")
            {
                // COUNT(DISTINCT @@SERVERNAME) yields 1 when any row matches and 0 when none does.
                // For example, five approved users with access to the group give 1, not 5.
                sb.Append("Select COUNT(DISTINCT @@SERVERNAME) as result FROM LT_SYS_User_vw v WHERE v.IsApproved = 1 AND v.ID IN (SELECT ur.UserID ");
                sb.Append("FROM aspnet_UsersInRoles ur ");
                sb.Append("JOIN aspnet_Roles r ON ur.RoleId = r.RoleId ");
                sb.Append("JOIN aspnet_Applications a ON r.ApplicationId = a.ApplicationId ");
                sb.Append("JOIN LT_SYS_RoleMenuAccess ac ON a.ApplicationName = ac.APPLICATION_NAME AND r.RoleName = ac.ROLE_NAME ");
                sb.Append("JOIN LT_SYS_Menu m ON ac.APPLICATION_NAME = m.ApplicationName AND ac.MENU_CODE = m.MenuCode ");
                sb.Append("WHERE ac.Active = 1 AND m.MenuGroup = '" + licenceGroup + "')");
            }
            else if (licenceGroup == "SYS")
            {
                // With no FROM clause this always evaluates the server name once, so SYS reports 1
                // whenever @@SERVERNAME is set.
                sb.Append("SELECT COUNT(DISTINCT @@SERVERNAME) as result ");
            }
            else if (licenceGroup == "TNA")
            {
                sb.Append("SELECT COUNT(DISTINCT @@SERVERNAME) as result FROM LT_ESS_TimesheetImport_EmployeeMapping ");
            }
            else if (licenceGroup == "VMS")
            {
                sb.Append("SELECT COUNT(DISTINCT @@SERVERNAME) as result FROM LT_SYS_StationConfiguration WHERE Flag IN ('TaxIntegration_ESDC_Enabled','TaxIntegration_VSDC_Enabled') AND Value = 'Y' ");
            }
            else if (licenceGroup == "EFT")
            {
                sb.Append("SELECT COUNT(DISTINCT @@SERVERNAME) as result FROM LT_SYS_StationConfiguration WHERE Flag = 'EFTIntegrationEnabled' AND Value = 'Y' ");
            }
            else if (licenceGroup == "FCI")
            {
                sb.Append("SELECT COUNT(DISTINCT @@SERVERNAME) as result FROM LT_SYS_StationConfiguration WHERE Flag = 'ForecourtEnabled' AND Value = 'Y' ");
            }
            else if (licenceGroup == "REPL")
            {
                // Reports 1 when at least one active replication connection links two known
                // servers, and 0 otherwise.
                sb.Append("SELECT COUNT(DISTINCT @@SERVERNAME) as result FROM LT_REPL_ServerConnections c ");
                sb.Append("JOIN LT_REPL_Servers s ON c.SourceServerID = s.ID ");
                sb.Append("JOIN LT_REPL_Servers d ON c.DestinationServerID = d.ID ");
                sb.Append("WHERE c.Active = 1 ");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a SQL string literal. "O'Neil"
        /// becomes "O''Neil", and null stays null.
        /// </summary>
        private static string SqlQuote(string value)
        {
            return value?.Replace("'", "''");
        }
    }
}
