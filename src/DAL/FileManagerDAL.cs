/*
 * Moves file-related data between the application and the database. It stores uploaded text one
 * line at a time, lists database backups selected for FTP transfer, reads the FTP file-size
 * setting and removes FTP upload records by file name. Each procedure call builds its command on a
 * fresh Database object from BaseDAL, and errors reach the caller.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data;
using System.Data.Common;
using CYRINO.CORE.Entities;

namespace CYRINO.CORE.DAL
{
    public class FileManagerDAL : BaseDAL
    {
         /// <summary>
         /// Sends one line of an uploaded file per call to the import procedure, together with the
         /// file name, line number and an ID. Importing a whole file therefore takes one call per
         /// line, in whatever order the caller makes them.
         /// </summary>
         public static void UploadFile(string userID, string filename, int lineNumber, string TextData, string ID)
         {
            Database db = BaseDAL.CreateDatabase();

            try
            {
                string sqlCommand = "LT_SYS_IntegrationFileData_Import";
                DbCommand dbCommand = db.GetStoredProcCommand(sqlCommand);

                db.AddInParameter(dbCommand, "ID ", DbType.String, ID);
                db.AddInParameter(dbCommand, "UserID ", DbType.String, userID);
                db.AddInParameter(dbCommand, "filename ", DbType.String, filename);
                db.AddInParameter(dbCommand, "LineNumber ", DbType.Int32, lineNumber);
                db.AddInParameter(dbCommand, "TextData ", DbType.String, TextData);

                BaseDAL.ExecuteDBCommand(db, dbCommand);
            }
            catch (Exception ex)
            {
                throw ex;
            }
         }

        /// <summary>
        /// Lists the backups selected for FTP for one process source and maps each row into a
        /// DatabaseBackupEntity with empty-string, zero or false defaults. Only processSource is
        /// sent to the procedure.
        /// </summary>
        public static List<DatabaseBackupEntity> DatabaseBackup_SelectForFTP(string processSource, string userID = null)
        {

            List<DatabaseBackupEntity> databaseBackupList = new List<DatabaseBackupEntity>();

            try
            {
                Database db = BaseDAL.CreateDatabase();

                string sqlCommand = "LT_SYS_DatabaseBackup_SelectForFTP";
                DbCommand dbCommand = db.GetStoredProcCommand(sqlCommand);

                db.AddInParameter(dbCommand, "ProcessSource ", DbType.String, processSource);

                using (IDataReader dataReader = db.ExecuteReader(dbCommand))
                {
                    while (dataReader.Read())
                    {
                        // FTPUpload and FTPCustom are read as booleans with a default of false.
                        // BackupDate and FTPUploadDate go through the DateTime helper, which takes
                        // no default here.
                        databaseBackupList.Add(new DatabaseBackupEntity
                        {
                            ID = BaseDAL.DataReaderString(dataReader, "ID", ""),
                            CompanyID = BaseDAL.DataReaderString(dataReader, "CompanyID", ""),
                            BackupDate = BaseDAL.DataReaderDateTime(dataReader, "BackupDate"),
                            ServerName = BaseDAL.DataReaderString(dataReader, "ServerName", ""),
                            DatabaseName = BaseDAL.DataReaderString(dataReader, "DatabaseName", ""),
                            Description = BaseDAL.DataReaderString(dataReader, "Description", ""),
                            Filename = BaseDAL.DataReaderString(dataReader, "Filename", ""),
                            FullFilename = BaseDAL.DataReaderString(dataReader, "FullFilename", ""),
                            RetentionDays = BaseDAL.DataReaderInt32(dataReader, "RetentionDays", 0),
                            UserCreated = BaseDAL.DataReaderString(dataReader, "UserCreated", ""),
                            Status = BaseDAL.DataReaderString(dataReader, "Status", ""),
                            FTPUpload = BaseDAL.DataReaderBoolean(dataReader, "FTPUpload", false),
                            FTPCustom = BaseDAL.DataReaderBoolean(dataReader, "FTPCustom", false),
                            FTPUploadDate = BaseDAL.DataReaderDateTime(dataReader, "FTPUploadDate"),
                            LicenceCompanyName = BaseDAL.DataReaderString(dataReader, "LicenceCompanyName", ""),
                            Command = BaseDAL.DataReaderString(dataReader, "Command", ""),
                            SourceReference = BaseDAL.DataReaderString(dataReader, "SourceReference", "")
                        });
                    }
                }

                return databaseBackupList;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Reads the upload size in megabytes from a scalar function as an Int32. There is no try
        /// block, so database errors reach the caller directly.
        /// </summary>
        public static int FTPUploadGetFileSizeMB()
        {
            return UtilityDAL.ExecuteSQLStringCommand_Int32("Select dbo.LT_SYS_FTPUploadGetFileSizeMB_fx() as result", "");
        }

        /// <summary>
        /// Deletes FTP upload records by file name through the procedure with suffix 2, passing the
        /// user ID even when it is null.
        /// </summary>
        public static void FTPUpload_Delete(string filename, string userID = null)
        {
            Database db = BaseDAL.CreateDatabase();

            try
            {
                string sqlCommand = "LT_SYS_FTPUpload_Delete2";
                DbCommand dbCommand = db.GetStoredProcCommand(sqlCommand);

                db.AddInParameter(dbCommand, "UserID ", DbType.String, userID);

                db.AddInParameter(dbCommand, "Filename ", DbType.String, filename);

                BaseDAL.ExecuteDBCommand(db, dbCommand);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
