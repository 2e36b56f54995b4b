/*
 * Lookup-list readers built on BaseDAL. Each opens the default database, runs a stored procedure
 * or SQL text, and maps every row's ID and Description columns into a LookupEntity, with DBNull
 * becoming an empty string. Exceptions go back to the caller unlogged, and a row source without
 * the expected column names throws while it is being read.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using CYRINO.CORE.Entities;
using Microsoft.Practices.EnterpriseLibrary.Data;
using CYRINO.CORE.BLL;
using CYRINO.CORE.Utilities;
using System.Data.SqlClient;

namespace CYRINO.CORE.DAL
{
    /// <summary>
    /// Inherits BaseDAL only to reach its static helpers; it holds no state of its own.
    /// </summary>
    public class CommonDAL : BaseDAL
    {
        public static List<LookupEntity> LT_SYS_DropDown_LIST(String CompanyID, String UserID, String dropdownName, Boolean ShowActiveOnly = false)
        {
            // not logging errors because of Log table error
            Database db = CreateDatabase();
            List<LookupEntity> resultList = new List<LookupEntity>();
            try
            {
                var dbCmd = db.GetStoredProcCommand("LT_SYS_DropDown_LIST");
                db.AddInParameter(dbCmd, "CompanyID", System.Data.DbType.String, CompanyID);
                db.AddInParameter(dbCmd, "UserID", System.Data.DbType.String, UserID);
                db.AddInParameter(dbCmd, "DropdownName", System.Data.DbType.String, dropdownName);
                // Filtering is left to the stored procedure; this method returns every row it
                // receives.
                db.AddInParameter(dbCmd, "ShowActiveOnly", System.Data.DbType.Boolean, ShowActiveOnly);
                using (IDataReader dr = db.ExecuteReader(dbCmd))
                {
                    while (dr.Read())
                    {
                        // This is the only method here that also reads an Active column, so the
                        // procedure must return it; DBNull Active reads as false.
                        resultList.Add(new LookupEntity { ID = BaseDAL.DataReaderString(dr, "ID", ""), Description = BaseDAL.DataReaderString(dr, "Description", ""), Active = BaseDAL.DataReaderBoolean(dr, "Active") });
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return resultList;
        }

        public static List<LookupEntity> GetLookupList(string userID, string CompanyID, string procedureName)
        {
            // not logging error because of custom error
            Database db = CreateDatabase();
            List<LookupEntity> resultList = new List<LookupEntity>();
            try
            {
                // procedureName may be any procedure that accepts UserID and CompanyID and returns
                // ID and Description columns.
                DbCommand dbCmd = db.GetStoredProcCommand(procedureName);
                db.AddInParameter(dbCmd, "UserID", System.Data.DbType.String, userID);
                db.AddInParameter(dbCmd, "CompanyID", System.Data.DbType.String, CompanyID);
                using (IDataReader dr = db.ExecuteReader(dbCmd))
                {
                    while (dr.Read())
                    {
                        resultList.Add(new LookupEntity { ID = BaseDAL.DataReaderString(dr, "ID", ""), Description = BaseDAL.DataReaderString(dr, "Description", "") });
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return resultList;
        }

        /// <summary>
        /// return Lookup List
        /// </summary>
        /// <param name="CompanyID">blank unless CompanyID specific already</param>
        /// <param name="LookupType">'Sender','Recipient','IconType'</param>
        /// <returns></returns>
        public static List<LookupEntity> GetLookup(string ApplicationName, string CompanyID, string LookupType)
        {
            // not logging errors because of log error
            Database db = CreateDatabase();
            List<LookupEntity> resultList = new List<LookupEntity>();
            try
            {
                // Parameters are added by name, so their order here does not need to match the
                // procedure's parameter order.
                var dbCmd = db.GetStoredProcCommand("LT_SYS_Lookup_SELECT");
                db.AddInParameter(dbCmd, "CompanyID", DbType.String, CompanyID);
                db.AddInParameter(dbCmd, "ApplicationName", DbType.String, ApplicationName);
                db.AddInParameter(dbCmd, "LookupType", DbType.String, LookupType);
                using (IDataReader dr = db.ExecuteReader(dbCmd))
                {
                    while (dr.Read())
                    {
                        resultList.Add(new LookupEntity { ID = BaseDAL.DataReaderString(dr, "ID", ""), Description = BaseDAL.DataReaderString(dr, "Description", "") });
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return resultList;
        }

        public static List<LookupEntity> GetLookup(string sSQL)
        {
            // not logging errors because of log error
            Database db = CreateDatabase();
            // sSQL runs exactly as given and must return columns named ID and Description.
            DbCommand dbCmd = db.GetSqlStringCommand(sSQL);
            List<LookupEntity> resultList = new List<LookupEntity>();
            try
            {
                using (IDataReader dr = db.ExecuteReader(dbCmd))
                {
                    while (dr.Read())
                    {
                        resultList.Add(new LookupEntity { ID = BaseDAL.DataReaderString(dr, "ID", ""), Description = BaseDAL.DataReaderString(dr, "Description", "") });
                    }
                }
                // The list is returned from inside the try, so an empty result set gives an empty
                // list rather than null.
                return resultList;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
