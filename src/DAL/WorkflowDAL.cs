/*
 * Runs the LT_SYS_UserWorkflow delete and update stored procedures on the default database with
 * the given record ID and user ID, the update also passing a workflow ID.
 */
namespace CYRINO.CORE.DAL
{
    using Microsoft.Practices.EnterpriseLibrary.Data;
    using System;
    using System.Data;
    using System.Data.Common;

    public class WorkflowDAL : BaseDAL
    {
        /// <summary>
        /// A failure is logged, then rethrown to the caller.
        /// </summary>
        public static void LT_SYS_UserWorkflow_DELETE(string id, string userID)
        {
            Database db = BaseDAL.CreateDatabase();
            DbCommand dbCommand = db.GetStoredProcCommand("LT_SYS_UserWorkflow_DELETE");
            db.AddInParameter(dbCommand, "ID", DbType.String, id);
            db.AddInParameter(dbCommand, "UserID", DbType.String, userID);
            // Parameters are built before the try, so a failure creating the database or command
            // reaches the caller without being logged.
            try
            {
                ExecuteDBCommand(db, dbCommand);
            }
            catch (Exception ex)
            {
                LogMessage(ex);
                // A bare throw rethrows with the original stack trace intact.
                throw;
            }
        }

        /// <summary>
        /// Links workflowID to the record. Like the delete, errors are logged and rethrown.
        /// </summary>
        public static void LT_SYS_UserWorkflow_Update(string id, string userID, string workflowID)
        {
            Database db = BaseDAL.CreateDatabase();
            DbCommand dbCommand = db.GetStoredProcCommand("LT_SYS_UserWorkflow_Update");
            db.AddInParameter(dbCommand, "ID", DbType.String, id);
            db.AddInParameter(dbCommand, "UserID", DbType.String, userID);
            db.AddInParameter(dbCommand, "WorkflowID", DbType.String, workflowID);

            try
            {
                ExecuteDBCommand(db, dbCommand);
            }
            catch (Exception ex)
            {
                LogMessage(ex);
                throw;
            }
        }
    }

    
}
