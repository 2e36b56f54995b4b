/*
 * Builds a request identifier from the server's Service Broker GUID, machine name and database
 * name, encrypts it, and stores it in LT_SYS_ApplicationLicence. The other methods read licence
 * rows from that table or through the LT_LIC procedures, prepare and select module licence
 * requests, migrate earlier licences, apply price-quote discounts, and write licences back.
 * LinkLicenceEntity carries request, client, server, database and version details in, and carries
 * licence terms out. The identifier helpers swallow errors and return empty strings, while the
 * licence methods rethrow to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using CYRINO.CORE.Entities;
using System.Data.SqlClient;
using CYRINO.CORE.Utilities;
using CYRINO.CORE.BLL;

namespace CYRINO.CORE.DAL
{
    public class System2018DAL : BaseDAL
    {
        /// <summary>
        /// Rebuilds the request identifier and writes it to every row of LT_SYS_ApplicationLicence,
        /// because the UPDATE has no WHERE clause.
        /// </summary>
        public static void UpdateRequestID()
        {
            try
            {
					
					// GetRequestID is called first, and its text is spliced into the SQL string
					// inside single quotes.
					UtilityDAL.ExecuteSQLStringCommand("Update LT_SYS_ApplicationLicence SET RequestID = '" + System2018DAL.GetRequestID() + "'");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }




        /// <summary>
        /// Produces the stored request identifier by encrypting the server-and-database identifier
        /// through CryptorEngineBLL, then passing the result with a length of 50 to
        /// StringFunction.Left.
        /// </summary>
        public static String GetRequestID()
        {
            String requestID = string.Empty;

            try
            {
                requestID = CYRINO.CORE.Utilities.StringFunction.Left(CryptorEngineBLL.Encrypt(GetServiceBrokerServerAndDatabaseIdentifier()), 50);
            }
            catch (Exception ex)
            {
            }

            // Any exception in the lookup or the encryption is discarded, and the initial empty
            // string is returned instead.
            return requestID;
        }


        /// <summary>
        /// Combines three values into one text through dbo.LT_SYS_StringFormat_fx3 with the pattern
        /// {0}|{1}|{2}: the service_broker_guid of the msdb row in sys.databases, the server's
        /// machine name, and the current database name.
        /// </summary>
        public static string GetServiceBrokerServerAndDatabaseIdentifier()
        {
            string requestID = string.Empty;

            try
            {
                // Filtering sys.databases on msdb gives a single row to take the GUID from. The
                // machine and database names come from the connection itself.
                requestID = UtilityDAL.ExecuteSQLStringCommand("SELECT dbo.LT_SYS_StringFormat_fx3('{0}|{1}|{2}',[service_broker_guid], CONVERT(VARCHAR(50), SERVERPROPERTY('MachineName')), DB_NAME()) AS result FROM sys.databases WHERE [name] = N'msdb'");
            }
            catch (Exception ex)
            {
            }
            // Errors are swallowed above, so an empty string is returned on failure.
            return requestID;
        }

        /// <summary>
        /// Builds the same identifier without the Service Broker GUID, formatted as {0}|{1} through
        /// dbo.LT_SYS_StringFormat_fx2. The msdb filter only keeps the query to one row, and errors
        /// yield an empty string.
        /// </summary>
        public static String GetServerDatabaseIdentifier()
        {
            String requestID = string.Empty;

            try
            {
                requestID = UtilityDAL.ExecuteSQLStringCommand("SELECT dbo.LT_SYS_StringFormat_fx2('{0}|{1}', CONVERT(VARCHAR(50), SERVERPROPERTY('MachineName')) ,DB_NAME()) AS result FROM sys.databases WHERE [name] = N'msdb'");
            }
            catch (Exception ex)
            {
            }
            return requestID;
        }



        /// <summary>
        /// Asks LT_LIC_CanIssueDemoLicence whether a demo licence may be issued for the entity's
        /// request, client, database, server, major version and requesting user. The answer is read
        /// from the Boolean Result output parameter.
        /// </summary>
        public static bool CanIssueDemoLicence(LinkLicenceEntity ll)
        {
            bool retVal = false;
            try
            {
                Database db = CreateDatabase();
                DbCommand dbCommand = db.GetStoredProcCommand("LT_LIC_CanIssueDemoLicence");
                db.AddInParameter(dbCommand, "RequestID", DbType.String, ll.RequestID);
                db.AddInParameter(dbCommand, "ClientName", DbType.String, ll.CompanyName);
                db.AddInParameter(dbCommand, "DatabaseName", DbType.String, ll.DatabaseName);
                db.AddInParameter(dbCommand, "ServerName", DbType.String, ll.ServerName);
                // MajorVersion is filled from ToInt32 and DataReaderInt32 elsewhere in this class
                // but is sent here as DbType.String, as in the other LT_LIC calls below.
                db.AddInParameter(dbCommand, "MajorVersion", DbType.String, ll.MajorVersion);
                db.AddInParameter(dbCommand, "RequestedBy", DbType.String, ll.Username);
                db.AddOutParameter(dbCommand, "Result", DbType.Boolean, 10);

                retVal = ExecuteDBCommandBool(db, dbCommand, "Result");

            }
            catch (Exception ex)
            {
                // Every failure is rethrown, so a false result comes from ExecuteDBCommandBool and
                // not from a caught error.
                throw ex;
            }

            return retVal;
        }

        /// <summary>
        /// Applies the discount for one price-quote detail line on behalf of a user and returns the
        /// procedure's ReturnMessage output, declared with a size of 1000.
        /// </summary>
        public static string ApplyDiscount(string userID,string priceQuoteDetailID)
        {
            try
            {
                Database dbLinkserver = null;
                string returnMessage = string.Empty;

                dbLinkserver = CreateDatabase();
                DbCommand dbCommand = dbLinkserver.GetStoredProcCommand("LT_LIC_PriceQuoteDiscount_Apply");
                dbLinkserver.AddInParameter(dbCommand, "UserID", DbType.String, userID);
                dbLinkserver.AddInParameter(dbCommand, "PriceQuoteDetailID", DbType.String, priceQuoteDetailID);
                dbLinkserver.AddOutParameter(dbCommand, "ReturnMessage", DbType.String,1000);

                try
                {
                    // A failure while running the procedure is logged and an empty message is
                    // returned. Only failures while creating the command reach the caller, through
                    // the outer catch.
                    returnMessage = ExecuteDBCommandReturnParameterString(dbLinkserver, dbCommand, "ReturnMessage");
                }
                catch (Exception ex)
                {
                    LogMessage(ex);
                }

                return returnMessage;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Reads every row of LT_SYS_ApplicationLicence together with the server name, instance
        /// name, machine name and current database name, and returns one LinkLicenceEntity per row.
        /// </summary>
        public static List<LinkLicenceEntity> GetAllLicences(string applicationName, string userName, string loggedInUserID)
        {
            List<LinkLicenceEntity> list = new List<LinkLicenceEntity>();
            try
            {
                Database dbLinkserver = CreateDatabase();
                string strSQL = "Select CONVERT(VARCHAR(50), SERVERPROPERTY('servername')) ServerName ";
                strSQL += " ,CONVERT(VARCHAR(50), SERVERPROPERTY('InstanceName')) InstanceName ";
                strSQL += " ,CONVERT(VARCHAR(50), SERVERPROPERTY('MachineName')) as MachineName ";
                strSQL += " ,LicenceGroup ";
                strSQL += " ,DB_Name() as DatabaseName ";
                // CompanyName is trimmed on both sides in SQL, so the entity holds it without
                // leading or trailing spaces.
                strSQL += " ,LTRIM(RTRIM(CompanyName)) as CompanyName"; //added trim
                strSQL += " ,MaxUsers ";
                strSQL += " ,MaxEmployees ";
                strSQL += " ,ExpiryDate ";
                strSQL += " ,LicenceKey ";
                strSQL += " ,RequestID ";
                // Version and PatchNumber are joined with a dot, so Version '12' and PatchNumber
                // '3' arrive as '12.3'. Under SQL Server's default settings, a NULL in either
                // column makes the whole value NULL.
                strSQL += " ,Version + '.' + PatchNumber as Version";
                strSQL += string.Format(" from [dbo].[LT_SYS_ApplicationLicence]");
                DbCommand dbCommand = dbLinkserver.GetSqlStringCommand(strSQL);
                try
                {
                    using (IDataReader dataReader = dbLinkserver.ExecuteReader(dbCommand))
                    {
                        while (dataReader.Read())
                        {
                            LinkLicenceEntity data = new LinkLicenceEntity();
                            data.LicenceGroup = DataReaderString(dataReader, "LicenceGroup", "");
                            data.ServerName = DataReaderString(dataReader, "ServerName", "");
                            data.SQLInstanceName = DataReaderString(dataReader, "InstanceName", "");
                            data.DatabaseName = DataReaderString(dataReader, "DatabaseName", "");
                            data.MachineName = DataReaderString(dataReader, "MachineName", "");
                            data.CompanyName = DataReaderString(dataReader, "CompanyName", "");
                            data.MaxUsers = DataReaderInt(dataReader, "MaxUsers", 0);
                            data.MaximumEmployees = DataReaderInt(dataReader, "MaxEmployees", 0);
                            data.ExpiryDate= DataReaderDateTime(dataReader, "ExpiryDate");
                            data.LicenceKey= DataReaderString(dataReader, "LicenceKey", "");
                            data.RequestID = DataReaderString(dataReader, "RequestID", "");
                            // MajorVersion is the part before the first dot, converted by
                            // LTConversions.ToInt32; for "12.3" that is 12.
                            data.MajorVersion = LTConversions.ToInt32(DataReaderString(dataReader, "Version", "").Split('.')[0]);
                            data.Version = DataReaderString(dataReader, "Version", "");
                            // Username and LoggedInUserID are not read from the table. They are
                            // copied from the arguments so that CanIssueDemoLicence can send them
                            // as RequestedBy and ApplicationLicence_UPDATE can send them as
                            // UserID.
                            data.Username = userName;
                            data.LoggedInUserID = loggedInUserID;
                            list.Add(data);
                        }
                    }
                    return list;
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
        /// Sends the entity's request details to LT_LIC_ModuleLicence_PrepareRequest and returns
        /// the NewRequestID output, declared with a size of 100. Failures reach the caller.
        /// </summary>
        public static string LT_LIC_ModuleLicence_PrepareRequest(LinkLicenceEntity sysLicenceEntity)
        {
            string retValue = string.Empty;
            try
            {
                Database dbLinkserver = CreateDatabase();
                DbCommand dbCommand = dbLinkserver.GetStoredProcCommand("LT_LIC_ModuleLicence_PrepareRequest");
                dbLinkserver.AddInParameter(dbCommand, "RequestID", DbType.String, sysLicenceEntity.RequestID);
                dbLinkserver.AddInParameter(dbCommand, "ClientName", DbType.String, sysLicenceEntity.CompanyName);
                dbLinkserver.AddInParameter(dbCommand, "DatabaseName", DbType.String, sysLicenceEntity.DatabaseName);
                dbLinkserver.AddInParameter(dbCommand, "ServerName", DbType.String, sysLicenceEntity.ServerName);
                dbLinkserver.AddInParameter(dbCommand, "MajorVersion", DbType.String, sysLicenceEntity.MajorVersion);
                dbLinkserver.AddInParameter(dbCommand, "RequestedBy", DbType.String, sysLicenceEntity.Username);
                dbLinkserver.AddOutParameter(dbCommand, "NewRequestID", DbType.String, 100);
                try
                {
                    retValue = ExecuteDBCommandReturnParameterString(dbLinkserver, dbCommand, "NewRequestID");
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

            return retValue;
        }


        /// <summary>
        /// Returns the module licence rows for the entity's request details, one entity per row.
        /// The ClientName column is read into CompanyName, and DetailHTML is included.
        /// </summary>
        public static List<LinkLicenceEntity> LT_LIC_ModuleLicence_SELECT(LinkLicenceEntity sysLicenceEntity)
        {
            List<LinkLicenceEntity> listSysLicenceEntity = new List<LinkLicenceEntity>();

            try
            {
                Database dbLinkserver = CreateDatabase();
                DbCommand dbCommand = dbLinkserver.GetStoredProcCommand("LT_LIC_ModuleLicence_SELECT");
                dbLinkserver.AddInParameter(dbCommand, "RequestID", DbType.String, sysLicenceEntity.RequestID);
                dbLinkserver.AddInParameter(dbCommand, "ClientName", DbType.String, sysLicenceEntity.CompanyName);
                dbLinkserver.AddInParameter(dbCommand, "DatabaseName", DbType.String, sysLicenceEntity.DatabaseName);
                dbLinkserver.AddInParameter(dbCommand, "ServerName", DbType.String, sysLicenceEntity.ServerName);
                dbLinkserver.AddInParameter(dbCommand, "MajorVersion", DbType.String, sysLicenceEntity.MajorVersion);
                dbLinkserver.AddInParameter(dbCommand, "RequestedBy", DbType.String, sysLicenceEntity.Username);
                                
                try
                {
                    using (IDataReader dataReader = dbLinkserver.ExecuteReader(dbCommand))
                    {
                        while (dataReader.Read())
                        {
                            LinkLicenceEntity entity = new LinkLicenceEntity();
                            entity.ID = DataReaderString(dataReader, "ID", "");
                            entity.RequestID = DataReaderString(dataReader, "RequestID", "");
                            entity.CompanyName = DataReaderString(dataReader, "ClientName", "");
                            entity.ServerName = DataReaderString(dataReader, "ServerName", "");
                            entity.DatabaseName = DataReaderString(dataReader, "DatabaseName", "");
                            // Here MajorVersion is read directly as Int32, whereas GetAllLicences
                            // derives it from the Version text.
                            entity.MajorVersion = DataReaderInt32(dataReader, "MajorVersion", 0);
                            entity.LicenceGroup = DataReaderString(dataReader, "LicenceGroup", "");
                            entity.MaxUsers = DataReaderInt(dataReader, "MaxUsers", 0);
                            entity.MaximumEmployees = DataReaderInt(dataReader, "MaxEmployees", 0);
                            entity.ExpiryDate= DataReaderDateTime(dataReader, "ExpiryDate");
                            entity.LicenceKey= DataReaderString(dataReader, "LicenceKey", "");
                            entity.DetailHTML = DataReaderString(dataReader, "DetailHTML", "");

                            listSysLicenceEntity.Add(entity);
                        }
                    }
                    return listSysLicenceEntity;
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
        /// Runs LT_LIC_ModuleLicence_MigratePreviousLicence with the same six request details. The
        /// reader helper's result is not used, and failures reach the caller.
        /// </summary>
        public static void MigratePreviousLicence(LinkLicenceEntity sysLicenceEntity)
        {
            try
            {
                Database dbLinkserver = CreateDatabase();
                DbCommand dbCommand = dbLinkserver.GetStoredProcCommand("LT_LIC_ModuleLicence_MigratePreviousLicence");
                dbLinkserver.AddInParameter(dbCommand, "RequestID", DbType.String, sysLicenceEntity.RequestID);
                dbLinkserver.AddInParameter(dbCommand, "ClientName", DbType.String, sysLicenceEntity.CompanyName);
                dbLinkserver.AddInParameter(dbCommand, "DatabaseName", DbType.String, sysLicenceEntity.DatabaseName);
                dbLinkserver.AddInParameter(dbCommand, "ServerName", DbType.String, sysLicenceEntity.ServerName);
                dbLinkserver.AddInParameter(dbCommand, "MajorVersion", DbType.String, sysLicenceEntity.MajorVersion);
                dbLinkserver.AddInParameter(dbCommand, "RequestedBy", DbType.String, sysLicenceEntity.Username);
                ExecuteDBCommandReader(dbLinkserver, dbCommand);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Writes the licence terms, key, request ID and DetailHTML back through
        /// LT_SYS_ApplicationLicence_UPDATE, passing LoggedInUserID as the UserID parameter.
        /// </summary>
        public static void ApplicationLicence_UPDATE(LinkLicenceEntity ent)
        {
            Database dbLinkserver = CreateDatabase();
            try
            {
                DbCommand dbCommand = dbLinkserver.GetStoredProcCommand("LT_SYS_ApplicationLicence_UPDATE");
                // Clearing first guarantees the command carries only the nine parameters added
                // below.
                dbCommand.Parameters.Clear();
                dbLinkserver.AddInParameter(dbCommand, "LicenceGroup", DbType.String, ent.LicenceGroup);
                dbLinkserver.AddInParameter(dbCommand, "CompanyName", DbType.String, ent.CompanyName);
                dbLinkserver.AddInParameter(dbCommand, "MaxUsers", DbType.Int32, ent.MaxUsers);
                dbLinkserver.AddInParameter(dbCommand, "MaxEmployees", DbType.Int32, ent.MaximumEmployees);
                dbLinkserver.AddInParameter(dbCommand, "ExpiryDate", DbType.DateTime, ent.ExpiryDate);
                dbLinkserver.AddInParameter(dbCommand, "LicenceKey", DbType.String, ent.LicenceKey);
                dbLinkserver.AddInParameter(dbCommand, "RequestID", DbType.String, ent.RequestID);
                dbLinkserver.AddInParameter(dbCommand, "DetailHTML", DbType.String, ent.DetailHTML);
                dbLinkserver.AddInParameter(dbCommand, "UserID", DbType.String, ent.LoggedInUserID);

                ExecuteDBCommandReader(dbLinkserver, dbCommand);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Module counterpart of the application update. It sends client, server, database, major
        /// version and request ID together with the group, limits, expiry date and key to
        /// LT_LIC_ModuleLicence_UPDATE, and unlike the application update it sends no DetailHTML.
        /// </summary>
        public static void ModuleLicence_UPDATE(LinkLicenceEntity ent)
        {
            Database dbLinkserver = CreateDatabase();
            try
            {
                DbCommand dbCommand = dbLinkserver.GetStoredProcCommand("LT_LIC_ModuleLicence_UPDATE");
                dbCommand.Parameters.Clear();
                dbLinkserver.AddInParameter(dbCommand, "ClientName", DbType.String, ent.CompanyName);
                dbLinkserver.AddInParameter(dbCommand, "ServerName", DbType.String, ent.ServerName);
                dbLinkserver.AddInParameter(dbCommand, "DatabaseName", DbType.String, ent.DatabaseName);
                dbLinkserver.AddInParameter(dbCommand, "MajorVersion", DbType.String, ent.MajorVersion);
                dbLinkserver.AddInParameter(dbCommand, "RequestID", DbType.String, ent.RequestID);
                dbLinkserver.AddInParameter(dbCommand, "LicenceGroup", DbType.String, ent.LicenceGroup);
                dbLinkserver.AddInParameter(dbCommand, "MaxUsers", DbType.Int32, ent.MaxUsers);
                dbLinkserver.AddInParameter(dbCommand, "MaxEmployees", DbType.Int32, ent.MaximumEmployees);
                // ExpiryDate goes as DbType.DateTime. Together with MaxUsers and MaxEmployees as
                // Int32, these are the only parameters in this call not sent as strings.
                dbLinkserver.AddInParameter(dbCommand, "ExpiryDate", DbType.DateTime, ent.ExpiryDate);
                dbLinkserver.AddInParameter(dbCommand, "LicenceKey", DbType.String, ent.LicenceKey);
                dbLinkserver.AddInParameter(dbCommand, "UserID", DbType.String, ent.LoggedInUserID);
                ExecuteDBCommandReader(dbLinkserver, dbCommand);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
