/*
 * Runs the LT_SYS_Menu_ListByUserID stored procedure for one user and application and turns each
 * returned row into a NavBarMenuEntity, keeping the order in which the procedure returns them.
 * Column values are read through the BaseDAL reader helpers, and each call passes a fallback of an
 * empty string or zero. Any failure is logged and passed on to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;
using CYRINO.CORE.Entities;
using CYRINO.CORE.Utilities;

namespace CYRINO.CORE.DAL
{
    public class MenuDAL : BaseDAL
    {
        /// <summary>
        /// Both arguments go to the procedure unchanged as string parameters. A result with no rows
        /// gives an empty list, not null.
        /// </summary>
        public static List<NavBarMenuEntity> LT_SYS_Menu_ListByUserID(string userID, string applicationName)
        {
            List<NavBarMenuEntity> list =  new List<NavBarMenuEntity>();

            try
            { 
                Database dbLinkserver = CreateDatabase();
                DbCommand dbCommand = dbLinkserver.GetStoredProcCommand("LT_SYS_Menu_ListByUserID");
                dbLinkserver.AddInParameter(dbCommand, "userID", DbType.String, userID);
                dbLinkserver.AddInParameter(dbCommand, "ApplicationName", DbType.String, applicationName);
                try
                {
                    // The using block closes the reader before the list is returned, including
                    // when mapping a row throws part way through.
                    using (IDataReader dataReader = dbLinkserver.ExecuteReader(dbCommand))
                    {
                        while (dataReader.Read())
                        {
                            NavBarMenuEntity data = new NavBarMenuEntity();
                            data.MenuGroup = DataReaderString(dataReader, "ID", "");
                            data.ParentIndex = DataReaderInt32(dataReader, "ParentIndex", 0);
                            data.ItemIndex = DataReaderInt32(dataReader, "ItemIndex", 0);
                            data.MenuName = DataReaderString(dataReader, "MenuName", "");
                            data.MenuGroup = DataReaderString(dataReader, "MenuGroup", "");
                            data.NavigateURL = DataReaderString(dataReader, "NavigateURL", "");
                            data.ImageURL = DataReaderString(dataReader, "ImageURL", "");
                            data.DisplayOrder = DataReaderInt32(dataReader, "DisplayOrder", 0);
                            data.ToolTip = DataReaderString(dataReader, "ToolTip", "");
                            data.MenuInstructions = DataReaderString(dataReader, "MenuInstructions", "");
                            data.Target = DataReaderString(dataReader, "Target", "");
                            data.ModuleName = DataReaderString(dataReader, "ModuleName", "");
                            list.Add(data);
                        }
                    }
                    return list;
                }
                catch (Exception ex)
                {
                    // A failure inside the reader block is logged here, then logged a second time
                    // by the outer catch before it reaches the caller.
                    LogMessage(ex);
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                LogMessage(ex);
                throw ex;
            }
        }


    }
}
