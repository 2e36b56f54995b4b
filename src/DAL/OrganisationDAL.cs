/*
 * Reads a message for an application and user name from the LT_SYS_Organisation_GetMessage stored
 * procedure through its Result output parameter, and lets any failure reach the caller.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;
using CYRINO.CORE.Entities;
using CYRINO.CORE.Utilities;

namespace CYRINO.CORE.DAL
{
    public class OrganisationDAL : BaseDAL
    {
        public static String LT_SYS_Organisation_GetMessage(string applicationName, string userName)
        {
            String message = string.Empty;

            Database dbLinkserver = CreateDatabase();
            DbCommand dbCommand = dbLinkserver.GetStoredProcCommand("LT_SYS_Organisation_GetMessage");
            dbLinkserver.AddInParameter(dbCommand, "ApplicationName", DbType.String, applicationName);
            dbLinkserver.AddInParameter(dbCommand, "UserName", DbType.String, userName);
            // The output parameter is declared with a size of 1000, and the helper below reads it
            // back by name to fill message.
            dbLinkserver.AddOutParameter(dbCommand, "Result", DbType.String, 1000);

            try
            {
                message = ExecuteDBCommandReturnParameterString(dbLinkserver, dbCommand, "result");
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return message;
        }
    }
}
