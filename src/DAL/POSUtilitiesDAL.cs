/*
 * Reads and writes per-station and company-wide configuration through stored procedures. The
 * station build and the five-argument update open their own SqlConnection from a connection string
 * the caller supplies. The other methods use the database returned by BaseDAL.CreateDatabase. The
 * build only logs its failures, while every other method lets the exception reach the caller, and
 * the two SELECT methods return just the first table of the procedure's result.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;

using CYRINO.CORE.Entities;
using CYRINO.CORE.Utilities;

using CYRINO.CORE.DAL;

namespace CYRINO.CORE.DAL
{
    public class POSUtilitiesDAL : BaseDAL
    {
        /// <summary>
        /// Runs LT_SYS_StationConfiguration_Build for one machine and module code on the given
        /// connection. Nothing is returned, so a caller cannot tell whether the build ran.
        /// </summary>
        public static void LT_SYS_StationConfiguration_Build(string moduleCode, string machineName,string connectionString)
        {
            try
            {
                using (SqlConnection con = new SqlConnection(connectionString))
                {
                    // The connection is opened here and closed by the using block once the command
                    // returns.
                    con.Open();
                    ExecuteSQLCommandReader(new SqlCommand
                    { 
                        CommandText = "LT_SYS_StationConfiguration_Build", 
                        Connection=con, 
                        CommandType = CommandType.StoredProcedure,
                        Parameters = {   new SqlParameter() {ParameterName = "MachineName", DbType = DbType.String, Value = machineName }, 
                                    new SqlParameter() {ParameterName = "ModuleCode", DbType = DbType.String, Value = moduleCode }
                                     }
                    });
                }
            }
            catch (Exception ex)
            {
                
                // Exceptions are logged and swallowed, so the caller carries on without being told
                // of the failure.
                LogMessage(ex);
            }
        }


        /// <summary>
        /// Updates one flag value for a machine and module on an explicit connection string. Unlike
        /// the four-argument overload, it also sends BypassValidation, and any failure reaches the
        /// caller.
        /// </summary>
        public static void UpdateStationConfiguration(string flag, string value, string machineName, string moduleID, string connectionString,bool bypassValidation)
        {
            try
            {
                using (SqlConnection con = new SqlConnection(connectionString))
                {
                    con.Open();
                    ExecuteSQLCommandReader(new SqlCommand
                    {
                        CommandText = "LT_SYS_StationConfiguration_UPDATE",
                        Connection = con,
                        CommandType = CommandType.StoredProcedure,
                        Parameters = {   new SqlParameter() {ParameterName = "MachineName", DbType = DbType.String, Value = machineName }, 
                                    new SqlParameter() {ParameterName = "Flag", DbType = DbType.String, Value = flag },
                                    new SqlParameter() {ParameterName = "ModuleID", DbType = DbType.String, Value = moduleID },
                                    new SqlParameter() {ParameterName = "Value", DbType = DbType.String, Value = value },
                                    new SqlParameter() {ParameterName = "BypassValidation", DbType = DbType.Boolean, Value = bypassValidation }
                                     }
                    });
                }
            }
            catch (Exception ex)
            {                
                throw ex;
            }
        }


        /// <summary>
        /// Performs the same update through the default database from CreateDatabase and sends no
        /// BypassValidation parameter.
        /// </summary>
        public static void UpdateStationConfiguration(string flag, string value,string machineName,string moduleID)
        {
            Database dbLinkserver = CreateDatabase();
            DbCommand dbCommand = dbLinkserver.GetStoredProcCommand("LT_SYS_StationConfiguration_UPDATE");
            try
            {
                dbLinkserver.AddInParameter(dbCommand, "MachineName", DbType.String, machineName);
                dbLinkserver.AddInParameter(dbCommand, "Flag", DbType.String, flag);
                dbLinkserver.AddInParameter(dbCommand, "ModuleID", DbType.String, moduleID);
                dbLinkserver.AddInParameter(dbCommand, "Value", DbType.String, value);
                ExecuteDBCommand(dbLinkserver, dbCommand);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        /// <summary>
        /// Returns the first table produced by LT_SYS_StationConfiguration_SELECT for a machine,
        /// module and flag group. If the procedure yields no result set, Tables[0] throws and the
        /// exception reaches the caller.
        /// </summary>
        public static DataTable GetStationConfiguration(string machineName, string moduleID, string flagGroup)
        {
            Database dbLinkserver = CreateDatabase();
            DbCommand dbCommand = dbLinkserver.GetStoredProcCommand("LT_SYS_StationConfiguration_SELECT");

            try
            {
                dbLinkserver.AddInParameter(dbCommand, "MachineName", DbType.String,machineName);
                dbLinkserver.AddInParameter(dbCommand, "ModuleID", DbType.String, moduleID);
                dbLinkserver.AddInParameter(dbCommand, "FlagGroup", DbType.String, flagGroup);
                return dbLinkserver.ExecuteDataSet(dbCommand).Tables[0];

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Company-wide counterpart that reads LT_SAA_Configuration_SELECT by company and module,
        /// with the same first-table rule.
        /// </summary>
        public static DataTable GetGlobalConfiguration(string companyID, string moduleID)
        {
            Database dbLinkserver = CreateDatabase();
            DbCommand dbCommand = dbLinkserver.GetStoredProcCommand("LT_SAA_Configuration_SELECT");

            try
            {
                dbLinkserver.AddInParameter(dbCommand, "CompanyID", DbType.String, companyID);
                dbLinkserver.AddInParameter(dbCommand, "ModuleID", DbType.String, moduleID);
                return dbLinkserver.ExecuteDataSet(dbCommand).Tables[0];

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
