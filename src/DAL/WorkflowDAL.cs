namespace CYRINO.CORE.DAL
{
    using Microsoft.Practices.EnterpriseLibrary.Data;
    using System;
    using System.Data;
    using System.Data.Common;

    public class WorkflowDAL : BaseDAL
    {
        /// <summary>
        /// A failure is only logged, so the caller cannot tell whether the workflow was removed.
        /// </summary>
        public static void LT_SYS_UserWorkflow_DELETE(string id, string userID)
        {
            Database db = BaseDAL.CreateDatabase();
            DbCommand dbCommand = db.GetStoredProcCommand("LT_SYS_UserWorkflow_DELETE");
            db.AddInParameter(dbCommand, "ID", DbType.String, id);
            db.AddInParameter(dbCommand, "UserID", DbType.String, userID);
            try
            {
                ExecuteDBCommandReader(db, dbCommand);
            }
            catch (Exception ex)
            {
                LogMessage(ex);
            }
        }

        /// <summary>
        /// Links workflowID to the record. Like the delete, errors are logged and not rethrown.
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
                ExecuteDBCommandReader(db, dbCommand);
            }
            catch (Exception ex)
            {
                LogMessage(ex);
            }
        }
    }

    
}
