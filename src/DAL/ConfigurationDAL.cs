/*
 * Reads configuration settings for an application and company from the database in two ways:
 * scalar SQL functions called through UtilityDAL, or stored procedures run on an Enterprise
 * Library Database object that BaseDAL creates. The scalar lookups build their SQL text by
 * concatenation, so every caller-supplied value first passes through EscapeSqlLiteral. The list
 * methods instead pass values as command parameters and map each reader row into an entity. Errors
 * from the scalar and list methods reach the caller, GetConfigurationRuleValue turns them into a
 * marker string, and GetSQLServerAgentStatus logs them and returns an empty string. No state is
 * kept between calls.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Data;
using CYRINO.CORE.Entities;

namespace CYRINO.CORE.DAL
{
    public class ConfigurationDAL : BaseDAL
    {
        /// <summary>
        /// Doubles every single quote so that a value stays inside the surrounding '...' literal;
        /// for example, O'Brien becomes O''Brien. A null input returns null, and C# concatenation
        /// treats null as empty, so the SQL then holds ''.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Reads one flag from the module configuration of the fixed module
        /// 'Framework.MenuMaintenance'. A nested SQL function call inside the same statement turns
        /// the menu code into a menu ID, so no separate round trip is needed, and the value comes
        /// back as a string.
        /// </summary>
        public static string GetMenuMaintenanceModuleConfigurationValue(string sApplicationName, string sFlag, string sMenuCode)
        {
            return UtilityDAL.ExecuteSQLStringCommand("SELECT dbo.LT_SYS_GetModuleConfigurationValue_fx('" + EscapeSqlLiteral(sApplicationName) + "','Framework.MenuMaintenance',dbo.LT_SYS_GetMenuID_fx('" + EscapeSqlLiteral(sMenuCode) + "'),'" + EscapeSqlLiteral(sFlag) + "') as result", "");
        }

        /// <summary>
        /// The SQL function takes company, rule code and application in that order, which differs
        /// from this method's parameter order, so keep the two in step when editing. The UtilityDAL
        /// helper converts the result to bool.
        /// </summary>
        public static bool GetConfigurationRuleValueBoolean(string sApplicationName, string sCompany, string sRuleCode)
        {
            return UtilityDAL.ExecuteSQLStringCommand_Boolean("Select dbo.LT_SYS_Configuration_GetValueBIT_fx('" + EscapeSqlLiteral(sCompany) + "', '" + EscapeSqlLiteral(sRuleCode) + "', '" + EscapeSqlLiteral(sApplicationName) + "') as result", "");
        }

        /// <summary>
        /// The SQL function is the INT variant, but the result is read through the decimal helper.
        /// Callers therefore get a decimal and must convert it themselves if they need an integer.
        /// </summary>
        public static decimal GetConfigurationRuleValueINT(string sApplicationName, string sCompany, string sRuleCode)
        {
            return UtilityDAL.ExecuteSQLStringCommand_Decimal("Select dbo.LT_SYS_Configuration_GetValueINT_fx('" + EscapeSqlLiteral(sCompany) + "', '" + EscapeSqlLiteral(sRuleCode) + "', '" + EscapeSqlLiteral(sApplicationName) + "') as result", "");
        }

        /// <summary>
        /// Uses the same argument order as the other scalar lookups: company, rule code,
        /// application.
        /// </summary>
        public static decimal GetConfigurationRuleValueDecimal(string sApplicationName, string sCompany, string sRuleCode)
        {
            return UtilityDAL.ExecuteSQLStringCommand_Decimal("Select dbo.LT_SYS_Configuration_GetValueDecimal_fx('" + EscapeSqlLiteral(sCompany) + "', '" + EscapeSqlLiteral(sRuleCode) + "', '" + EscapeSqlLiteral(sApplicationName) + "') as result", "");
        }

        /// <summary>
        /// Returns one rule value as a string, using the stored procedure when useProcedure is true
        /// and a direct three-table join otherwise. Errors in either path are not thrown. They
        /// become text starting with "***Incorrect Setting***": for rule X, company C and
        /// application A this is "***Incorrect Setting*** Rule: X Company: C Application: A. Error:
        /// " plus the message. Callers can tell a failure only by that prefix.
        /// </summary>
        public static string GetConfigurationRuleValue(string sApplicationName, string sCompany, string sRuleCode, bool useProcedure = true, string sUserID = null)
        {
            string value = string.Empty;

            if (useProcedure)
            {
                // This line runs outside the try, so a failure to create the database object
                // escapes as an exception instead of becoming the marker text.
                Database db = BaseDAL.CreateDatabase();

                string tSQL = "LT_SYS_ConfigurationRuleValue_SELECT";
                DbCommand dbCommand = db.GetStoredProcCommand(tSQL);
                try
                {
                    db.AddInParameter(dbCommand, "CompanyID", DbType.String, sCompany);
                    db.AddInParameter(dbCommand, "RuleCode", DbType.String, sRuleCode);
                    db.AddInParameter(dbCommand, "ApplicationName", DbType.String, sApplicationName);

                    // A null or empty user ID is sent as DBNull rather than as an empty string.
                    db.AddInParameter(dbCommand, "UserID", DbType.String, !string.IsNullOrEmpty(sUserID) ? (object)sUserID : DBNull.Value);

                    // The value is read from the column named result.
                    value = BaseDAL.ExecuteDBCommandString(db, dbCommand, "result");
                }
                catch (Exception ex)
                {
                    value = "***Incorrect Setting*** Rule: " + sRuleCode + " Company: " + sCompany + " Application: " + sApplicationName + ". Error: " + ex.Message;
                }
            }
            else
            {
                try
                {
                    // The join goes from master to detail to rule and filters by rule code,
                    // company and application as quoted literals, which is why each value is
                    // escaped. This path takes no user ID, so sUserID matters only when the
                    // procedure is used.
                    value = UtilityDAL.ExecuteSQLStringCommand("SELECT Value as result "
                                                             + "FROM dbo.LT_SYS_ConfigurationMaster c "
                                                             + "JOIN dbo.LT_SYS_ConfigurationDetail d ON c.ID = d.ConfigurationMasterID "
                                                             + "JOIN dbo.LT_SYS_ConfigurationRule r ON d.ID = r.ConfigurationDetailID "
                                                             + "WHERE r.RuleCode = '" + EscapeSqlLiteral(sRuleCode) + "' "
                                                             + "AND c.CompanyID = '" + EscapeSqlLiteral(sCompany) + "' "
                                                             + "AND c.ApplicationName = '" + EscapeSqlLiteral(sApplicationName) + "' "
                        , "");
                }
                catch (Exception ex)
                {
                    value = "***Incorrect Setting*** Rule: " + sRuleCode + " Company: " + sCompany + " Application: " + sApplicationName + ". Error: " + ex.Message;
                }
            }
            return value;
        }

        /// <summary>
        /// Returns only flag and value pairs. It calls the same procedure as
        /// GetConfigurationListFlagLike with an empty FlagLike and maps just the Flag and VALUE_STR
        /// columns.
        /// </summary>
        public static List<FlagValueEntity> GetConfigurationList(string applicationName, string companyID)
        {
            Database db = BaseDAL.CreateDatabase();

            DbCommand dbCommand = db.GetStoredProcCommand("LT_SYS_Configuration_List3");
            db.AddInParameter(dbCommand, "ApplicationName", DbType.String, applicationName);
            db.AddInParameter(dbCommand, "CompanyID", DbType.String, companyID);
            db.AddInParameter(dbCommand, "FlagLike", DbType.String, "");

            List<FlagValueEntity> configList = new List<FlagValueEntity>();

            try
            {
                using (IDataReader dataReader = db.ExecuteReader(dbCommand))
                {
                    while (dataReader.Read())
                    {
                        // Each field is read by column name, with an empty string given to the
                        // BaseDAL helper as the default.
                        configList.Add(new FlagValueEntity
                        {
                            Flag = BaseDAL.DataReaderString(dataReader, "Flag", ""),
                            Value = BaseDAL.DataReaderString(dataReader, "VALUE_STR", "")
                        });
                    }

                }

                return configList;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// This overload filters by a flag prefix through a different procedure (LIST2) and fills
        /// the whole ConfigurationEntity, including ID, company, description, module and control
        /// type.
        /// </summary>
        public static List<ConfigurationEntity> GetConfigurationList(string applicationName, string companyID, string flagStartsWith)
        {
            Database db = BaseDAL.CreateDatabase();

            DbCommand dbCommand = db.GetStoredProcCommand("LT_SYS_Configuration_LIST2");
            db.AddInParameter(dbCommand, "ApplicationName", DbType.String, applicationName);
            db.AddInParameter(dbCommand, "CompanyID", DbType.String, companyID);
            db.AddInParameter(dbCommand, "FlagStartsWith", DbType.String, flagStartsWith);

            List<ConfigurationEntity> configList = new List<ConfigurationEntity>();

            try
            {
                using (IDataReader dataReader = db.ExecuteReader(dbCommand))
                {
                    while (dataReader.Read())
                    {
                        // These column names (COMPANY_ID, VALUE_STR, MODULE_ID) must match what
                        // the procedure returns. GetConfigurationListFlagLike repeats the same
                        // mapping, so a column change needs both methods edited.
                        ConfigurationEntity configurationRule = new ConfigurationEntity();
                        configurationRule.ID = BaseDAL.DataReaderString(dataReader, "ID", "");
                        configurationRule.CompanyID = BaseDAL.DataReaderString(dataReader, "COMPANY_ID", "");
                        configurationRule.Flag = BaseDAL.DataReaderString(dataReader, "Flag", "");
                        configurationRule.Description = BaseDAL.DataReaderString(dataReader, "Description", "");
                        configurationRule.Value = BaseDAL.DataReaderString(dataReader, "VALUE_STR", "");
                        configurationRule.Module = BaseDAL.DataReaderString(dataReader, "MODULE_ID", "");
                        configurationRule.ControlType = BaseDAL.DataReaderString(dataReader, "ControlType", "");

                        configList.Add(configurationRule);
                    }

                }

                return configList;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Calls the same procedure as the two-argument GetConfigurationList but passes the
        /// caller's pattern as FlagLike and maps every column into ConfigurationEntity.
        /// </summary>
        public static List<ConfigurationEntity> GetConfigurationListFlagLike(string applicationName, string companyID, string flagLike)
        {
            Database db = BaseDAL.CreateDatabase();

            DbCommand dbCommand = db.GetStoredProcCommand("LT_SYS_Configuration_List3");
            db.AddInParameter(dbCommand, "ApplicationName", DbType.String, applicationName);
            db.AddInParameter(dbCommand, "CompanyID", DbType.String, companyID);
            db.AddInParameter(dbCommand, "FlagLike", DbType.String, flagLike);

            List<ConfigurationEntity> configList = new List<ConfigurationEntity>();

            try
            {
                using (IDataReader dataReader = db.ExecuteReader(dbCommand))
                {
                    while (dataReader.Read())
                    {
                        ConfigurationEntity configurationRule = new ConfigurationEntity();
                        configurationRule.ID = BaseDAL.DataReaderString(dataReader, "ID", "");
                        configurationRule.CompanyID = BaseDAL.DataReaderString(dataReader, "COMPANY_ID", "");
                        configurationRule.Flag = BaseDAL.DataReaderString(dataReader, "Flag", "");
                        configurationRule.Description = BaseDAL.DataReaderString(dataReader, "Description", "");
                        configurationRule.Value = BaseDAL.DataReaderString(dataReader, "VALUE_STR", "");
                        configurationRule.Module = BaseDAL.DataReaderString(dataReader, "MODULE_ID", "");
                        configurationRule.ControlType = BaseDAL.DataReaderString(dataReader, "ControlType", "");

                        configList.Add(configurationRule);
                    }

                }

                return configList;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reuses ConfigurationEntity for integration rules by mapping other columns onto its
        /// fields: RuleCode into Flag, RuleDescription into Description, ApplicationName into
        /// Module and ValueType into ControlType.
        /// </summary>
        public static List<ConfigurationEntity> GetIntegrationRuleList(string companyID, string integrationCode)
        {
            Database db = BaseDAL.CreateDatabase();

            DbCommand dbCommand = db.GetStoredProcCommand("LT_SYS_IntegrationRules_List");
            db.AddInParameter(dbCommand, "CompanyID", DbType.String, companyID);
            db.AddInParameter(dbCommand, "IntegrationCode", DbType.String, integrationCode);

            List<ConfigurationEntity> configList = new List<ConfigurationEntity>();

            try
            {
                using (IDataReader dataReader = db.ExecuteReader(dbCommand))
                {
                    while (dataReader.Read())
                    {
                        ConfigurationEntity configurationRule = new ConfigurationEntity();
                        configurationRule.ID                  = BaseDAL.DataReaderString(dataReader,  "ID",              "");
                        // The company is copied from the argument, not read from the row.
                        configurationRule.CompanyID           = companyID;
                        configurationRule.Flag                = BaseDAL.DataReaderString(dataReader,  "RuleCode",        "");
                        configurationRule.Description         = BaseDAL.DataReaderString(dataReader,  "RuleDescription", "");
                        configurationRule.Value               = BaseDAL.DataReaderString(dataReader,  "Value",           "");
                        configurationRule.Module              = BaseDAL.DataReaderString(dataReader,  "ApplicationName", "");
                        configurationRule.ControlType         = BaseDAL.DataReaderString(dataReader,  "ValueType",       "");

                        configList.Add(configurationRule);
                    }

                }

                return configList;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Lists the module rules whose code matches RuleCodeLike for a company; companyID defaults
        /// to an empty string. Unlike GetConfigurationRuleValue, this method passes the user ID as
        /// given, without turning null into DBNull. The database object is created inside the try
        /// here, so failures to create it are rethrown as well.
        /// </summary>
        public static List<ModuleConfigurationEntity> GetModuleConfiguration(string RuleCodeLike, string userID = null, string companyID = "")
        {
            List<ModuleConfigurationEntity> configList = new List<ModuleConfigurationEntity>();

            try
            {
                Database db = BaseDAL.CreateDatabase();

                DbCommand dbCommand = db.GetStoredProcCommand("LT_SYS_ModuleConfiguration_List");
                db.AddInParameter(dbCommand, "CompanyID",    DbType.String, companyID);
                db.AddInParameter(dbCommand, "RuleCodeLike", DbType.String, RuleCodeLike);
                db.AddInParameter(dbCommand, "UserID", DbType.String, userID);

                using (IDataReader dataReader = db.ExecuteReader(dbCommand))
                {
                    while (dataReader.Read())
                    {
                        // ProcessOrder is the only integer field and is read with a default of 0;
                        // the rest use empty-string defaults.
                        configList.Add(new ModuleConfigurationEntity
                        {
                            CompanyID               = BaseDAL.DataReaderString(dataReader, "CompanyID",             ""),
                            RuleCode                = BaseDAL.DataReaderString(dataReader, "RuleCode",              ""),
                            RuleDescription         = BaseDAL.DataReaderString(dataReader, "RuleDescription",       ""),
                            RuleValue               = BaseDAL.DataReaderString(dataReader, "RuleValue",             ""),
                            ModuleFlag              = BaseDAL.DataReaderString(dataReader, "ModuleFlag",            ""),
                            ModuleFlagDescription   = BaseDAL.DataReaderString(dataReader, "ModuleFlagDescription", ""),
                            ModuleValue             = BaseDAL.DataReaderString(dataReader, "ModuleValue",           ""),
                            ProcessOrder            = BaseDAL.DataReaderInt32 (dataReader, "ProcessOrder",          0)
                        });
                    }
                }

                return configList;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the SQL Server Agent status from a scalar function. On any error the exception
        /// goes to LogMessage and the empty string set first is returned, so an empty result can
        /// mean either an empty status or a failure.
        /// </summary>
        public static string GetSQLServerAgentStatus()
        {
            string value = string.Empty;
            try
            {
                value = UtilityDAL.ExecuteSQLStringCommand("SELECT dbo.LT_SYS_GetSQLAgentStatus_fx() as result ", "");
            }
            catch (Exception e)
            {
                ConfigurationDAL.LogMessage(e);
            }
            return value;
        }


    }

}
