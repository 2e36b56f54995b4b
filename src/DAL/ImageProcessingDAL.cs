/*
 * Loads the attachments stored for one source record of an application module, including the file
 * data. EmailDAL calls it once per email, using the email ID as the source key.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Data;
using CYRINO.CORE.Entities;

namespace CYRINO.CORE.DAL
{
    public class ImageProcessingDAL : BaseDAL
    {

        #region Link_Attachments

        /// <summary>
        /// Returns every attachment row for the given application, module and source key; an empty
        /// list means none matched. The three keys are copied onto each entity from the arguments
        /// rather than read from the row, so they always match the request. FileSize defaults to 0,
        /// and FileData is read through the byte helper with a null default.
        /// </summary>
        public static List<LinkAttachmentsEntity> GetFileAttachmentList(string sourcePrimaryKey, string applicationName, string moduleName)
        {
            Database db = BaseDAL.CreateDatabase();

            string sqlCommand = "LT_SYS_AttachmentDetails_Select2";
            DbCommand dbCommand = db.GetStoredProcCommand(sqlCommand);

            List<LinkAttachmentsEntity> docList = new List<LinkAttachmentsEntity>();

            try
            {
                db.AddInParameter(dbCommand, "ApplicationName", DbType.String, applicationName);
                db.AddInParameter(dbCommand, "ModuleName", DbType.String, moduleName);
                db.AddInParameter(dbCommand, "SourcePrimaryKey", DbType.String, sourcePrimaryKey);


                using (IDataReader dataReader = db.ExecuteReader(dbCommand))
                {
                    while (dataReader.Read())
                    {
                        docList.Add(
                            new LinkAttachmentsEntity
                            {
                                ID = BaseDAL.DataReaderString(dataReader, "ID", ""),
                                Reference = BaseDAL.DataReaderString(dataReader, "Reference", ""),
                                Description = BaseDAL.DataReaderString(dataReader, "Description", ""),
                                FileName = BaseDAL.DataReaderString(dataReader, "FileName", ""),
                                FileSize = BaseDAL.DataReaderInt32(dataReader, "FileSize", 0),
                                FileData = BaseDAL.DataReaderByte(dataReader, "FileData", null),
                                ApplicationName = applicationName,
                                ModuleName = moduleName,
                                SourcePrimaryKey = sourcePrimaryKey
                            });
                    }
                }

                return docList;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

    }
}
