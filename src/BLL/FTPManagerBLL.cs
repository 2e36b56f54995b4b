/*
 * Sends database backup files to FTP servers and records each outcome in the
 * LT_SYS_DatabaseBackupLog table. ProcessDatabaseBackupFTPJob selects pending rows, hands
 * company-specific custom uploads to ProcessftpCustomItems, and runs standard uploads and deletes
 * through ProcessFTPItems with server settings fetched once per run. Uploads first pass
 * ValidateFTPSizeLimits and then stream through PublishFile. Deletes rename the remote file
 * through RenameFile. Each path updates the row's Status and flags with SQL strings whose values
 * are quoted by SqlValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Newtonsoft.Json;
using CYRINO.CORE.DAL;
using CYRINO.CORE.Entities;
using CYRINO.CORE.Utilities;

namespace CYRINO.CORE.BLL
{
    public class FTPManagerBLL
    {
        /// <summary>
        /// Custom items are handled before standard ones, so a row flagged for both has FTPCustom
        /// cleared before the standard branch tries to complete it.
        /// </summary>
        public static void ProcessDatabaseBackupFTPJob(string processSource)
        {
            try
            {
                List<DatabaseBackupEntity> archiveItems = FileManagerDAL.DatabaseBackup_SelectForFTP(processSource);
                List<DatabaseBackupEntity> ftpCustomItems = archiveItems.Where(x => x.FTPCustom == true && x.Status == "Waiting for FTP Upload").ToList();
                if (ftpCustomItems.Count > 0)
                {
                    // Any exception that escapes ProcessftpCustomItems, such as a null
                    // AllowCustomFTP setting, is caught by the outer handler and also skips the
                    // standard items below.
                    ProcessftpCustomItems(ftpCustomItems, processSource);
                }

                // Rows waiting for deletion are included even when FTPUpload is off, so a delete
                // request does not need the upload flag.
                List<DatabaseBackupEntity> ftpItems = archiveItems.Where(x => x.FTPUpload == true || x.Status == "Waiting for FTP Delete").ToList();
                if (ftpItems.Count > 0)
                {
                    FileManagerEntity ftpEntity = new FileManagerEntity();
                    // Rules are fetched only when there is standard work. List.Find returns null
                    // when a rule code is absent, and reading .Value then throws into the outer
                    // catch, which skips every standard item in this run.
                    List<IntegrationRulesListEntity> ftpRules = JsonConvert.DeserializeObject<List<IntegrationRulesListEntity>>(WEBServicesBLL.GetFTPIntegrationRules("1001", SecurityDAL.GetLicencedCompanyName(), "FTPUpload"));

                    ftpEntity.ProcessSource = processSource;
                    ftpEntity.FTPAddress = ftpRules.Find(x => x.RuleCode == "FTPAddress").Value;
                    ftpEntity.FTPUsername = ftpRules.Find(x => x.RuleCode == "FTPUsername").Value;
                    ftpEntity.FTPPassword = ftpRules.Find(x => x.RuleCode == "FTPPassword").Value;
                    ftpEntity.UsePassiveMode = LTConversions.ToBoolean(ftpRules.Find(x => x.RuleCode == "UsePassiveMode").Value);
                    ftpEntity.UploadLimitPerCustomer = LTConversions.ToInt32(ftpRules.Find(x => x.RuleCode == "UploadLimitPerCustomer").Value);
                    ftpEntity.UploadLimitPerFile = LTConversions.ToInt32(ftpRules.Find(x => x.RuleCode == "UploadLimitPerFile").Value);

                    // One entity is reused for all items. The server settings stay fixed while the
                    // per-item fields are overwritten on each pass.
                    foreach (DatabaseBackupEntity item in ftpItems)
                    {
                        try
                        {
                            ftpEntity.ID = item.ID;
                            ftpEntity.SourceReference = item.SourceReference;
                            ftpEntity.FileNameAndPath = item.FullFilename;
                            // The remote name joins the company, server and file names. For
                            // example, LC, S1 and b.bak give LC_S1_b.bak.
                            ftpEntity.FileName = item.LicenceCompanyName + "_" + item.ServerName + "_" + item.Filename;
                            ftpEntity.Command = item.Command;

                            ProcessFTPItems(ftpEntity);
                        }
                        catch (Exception ex)
                        {
                            BaseDAL.LogMessage(ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                BaseDAL.LogMessage(ex);
            }
        }

        /// <summary>
        /// Dispatches on Command, compared case-insensitively. A null Command throws in the first
        /// comparison and is handled by the catch, which writes the status "FTP  Failed".
        /// </summary>
        public static void ProcessFTPItems(FileManagerEntity file)
        {
            try
            {
                if (file.Command.ToLower() == "upload")
                {
                    // No else branch is needed, because ValidateFTPSizeLimits writes the failed
                    // status itself. It also sets FileSizeInMB, which is recorded after the
                    // upload.
                    if (ValidateFTPSizeLimits(ref file))
                    {
                        PublishFile(file);

                        // The row is marked Completed only after PublishFile returns. If the
                        // transfer throws, the catch below marks the row failed instead.
                        UtilityDAL.ExecuteSQLStringCommand("Update LT_SYS_DatabaseBackupLog set FTPUploadDate = GETDATE(), Status = 'Completed', FTPUpload = 0 where ID = '" + SqlValue(file.ID) + "'", "", "result", 0, true, true);

                        BaseDAL.LogMessage("FTP File Upload to DraviZo secure cloud repository. Server Name: " + Environment.MachineName + ". Filename: " + file.FileNameAndPath, "ProcessFTPItems", "Information", null, null, null, null, null, null, null, null, false, "", file.SourceReference, "");

                        UtilityDAL.FTPUpload(new FTPUploadEntity() { FileName = file.FileName, FileSizeMB = file.FileSizeInMB });
                    }
                }
                else if (file.Command.ToLower() == "delete")
                {
                    // If the rename fails for any other reason, no update is written, so the row
                    // keeps its "Waiting for FTP Delete" status and matches the delete filter on
                    // the next run.
                    if (RenameFile(file))
                    {
                        UtilityDAL.ExecuteSQLStringCommand("Update LT_SYS_DatabaseBackupLog set FTPUploadDate = GETDATE(), Status = 'Deleted', FTPUpload = 0 where ID = '" + SqlValue(file.ID) + "'", "", "result", 0, true, true);

                        BaseDAL.LogMessage("FTP File Removed from DraviZo secure cloud repository. Server Name: " + Environment.MachineName + ". Filename: " + file.FileNameAndPath, "ProcessFTPItems", "Information", null, null, null, null, null, null, null, null, false, "", file.SourceReference, "");

                        // Uses the same remote FileName that the upload branch passed to
                        // UtilityDAL.FTPUpload.
                        FileManagerDAL.FTPUpload_Delete(file.FileName);
                    }
                }
                else
                {
                    // Replacing the status and clearing FTPUpload means the filter in
                    // ProcessDatabaseBackupFTPJob no longer matches this row.
                    UtilityDAL.ExecuteSQLStringCommand("Update LT_SYS_DatabaseBackupLog set FTPUploadDate = GETDATE(), Status = 'Invalid Command - " + SqlValue(file.Command) + "', FTPUpload = 0 where ID = '" + SqlValue(file.ID) + "'", "", "result", 0, true, true);
                }
            }
            catch (Exception ex)
            {
                BaseDAL.LogMessage("FTP Upload Failed. " + ex.Message + " Server Name: " + Environment.MachineName + ". Filename: " + file.FileNameAndPath, "ProcessFTPItems", "Error", null, null, null, null, null, null, null, null, false, "", file.SourceReference, "");

                UtilityDAL.ExecuteSQLStringCommand("Update LT_SYS_DatabaseBackupLog set Status = 'FTP " + SqlValue(file.Command) + " Failed', FTPUpload = 0 where ID = '" + SqlValue(file.ID) + "'", "", "result", 0, true, true);
            }
        }

        /// <summary>
        /// Uploads each item to a server configured for the item's own company. Every item has
        /// FTPCustom cleared, whether its upload succeeded, failed or was not configured.
        /// </summary>
        private static void ProcessftpCustomItems(List<DatabaseBackupEntity> ftpCustom, string processSource)
        {
            string CustomFTPEnabled = AppConfig.ReadConfig("AllowCustomFTP");

            // Any value other than "yes", in any case, disables custom uploads.
            if (CustomFTPEnabled.ToLower() != "yes")
            {
                BaseDAL.LogMessage("Custom FTP items are NOT enabled for this website. Reference: Config.AllowCustomFTP", "ProcessftpCustomItems", "Information");

                foreach (DatabaseBackupEntity item in ftpCustom)
                {
                    UtilityDAL.ExecuteSQLStringCommand("Update LT_SYS_DatabaseBackupLog set FTPCustom = 0 where ID = '" + SqlValue(item.ID) + "'", "", "result", 0, true, true);
                    // This runs after FTPCustom is cleared, so the condition sees the new value. A
                    // row still waiting for a standard upload keeps its status.
                    UtilityDAL.ExecuteSQLStringCommand("Update LT_SYS_DatabaseBackupLog set Status = 'Completed' where ID = '" + SqlValue(item.ID) + "' AND FTPUpload = 0 AND FTPCustom = 0", "", "result", 0, true, true);
                }

                return;
            }
            
            // Loaded once for all items and then filtered per company inside the loop.
            List<ModuleConfigurationEntity> configRulesList = ConfigurationDAL.GetModuleConfiguration("System.DatabaseBackup.FTPUploadCustom");

            foreach (DatabaseBackupEntity item in ftpCustom)
            {
                FileManagerEntity ftpEntity = new FileManagerEntity();
                // Only rules whose RuleValue is "Y" are used, so a company with none of these
                // rules falls to the else branch.
                List<ModuleConfigurationEntity> configRulesCompany = configRulesList.Where(x => x.CompanyID == item.CompanyID && x.RuleValue == "Y").ToList();

                if (configRulesCompany.Count > 0)
                {
                    try
                    {
                        ftpEntity.ProcessSource = processSource;
                        ftpEntity.ID = item.ID;
                        ftpEntity.SourceReference = item.SourceReference;
                        ftpEntity.FileNameAndPath = item.FullFilename;
                        ftpEntity.FileName = item.LicenceCompanyName + "_" + item.ServerName + "_" + item.Filename;
                        // A missing flag makes Find return null. The resulting exception is caught
                        // below and logged for this item only.
                        ftpEntity.FTPAddress = configRulesCompany.Find(x => x.ModuleFlag == "CustomFTP.Address").ModuleValue;
                        ftpEntity.FTPUsername = configRulesCompany.Find(x => x.ModuleFlag == "CustomFTP.Username").ModuleValue;
                        ftpEntity.FTPPassword = configRulesCompany.Find(x => x.ModuleFlag == "CustomFTP.Password").ModuleValue;
                        ftpEntity.UsePassiveMode = LTConversions.ToBoolean(configRulesCompany.Find(x => x.ModuleFlag == "CustomFTP.UsePassiveMode").ModuleValue);

                        PublishFile(ftpEntity);

                        // FTPCustomDate is set only after a successful transfer.
                        UtilityDAL.ExecuteSQLStringCommand("Update LT_SYS_DatabaseBackupLog set FTPCustomDate = GETDATE() where ID = '" + SqlValue(ftpEntity.ID) + "'", "", "result", 0, true, true);

                        BaseDAL.LogMessage("FTP Upload Completed. Company: " + item.CompanyID + ". FTP: " + ftpEntity.FTPAddress + ". Filename: " + ftpEntity.FileNameAndPath, "ProcessftpCustomItems", "Information", null, null, null, null, null, null, null, null, false, "", ftpEntity.SourceReference, "");
                    }
                    catch (Exception ex)
                    {
                        BaseDAL.LogMessage("FTP Upload Failed. " + ex.Message + " Company: " + item.CompanyID + ". FTP: " + ftpEntity.FTPAddress + ". Filename: " + ftpEntity.FileNameAndPath, "ProcessftpCustomItems", "Error", StringFunction.GetStringFromJSON(ex), null, null, null, null, null, null, null, false, "", ftpEntity.SourceReference, "");
                    }
                }
                else
                {
                    BaseDAL.LogMessage("FTP Upload was not completed. Configuration is not enabled for company: " + item.CompanyID + ". FTP: " + ftpEntity.FTPAddress + ". Filename: " + ftpEntity.FileNameAndPath, "ProcessftpCustomItems", "Information", null, null, null, null, null, null, null, null, false, "", ftpEntity.SourceReference, "");
                }

                // These two updates run for every item, so a failed custom upload is not picked up
                // again by this filter.
                UtilityDAL.ExecuteSQLStringCommand("Update LT_SYS_DatabaseBackupLog set FTPCustom = 0 where ID = '" + SqlValue(item.ID) + "'", "", "result", 0, true, true);
                UtilityDAL.ExecuteSQLStringCommand("Update LT_SYS_DatabaseBackupLog set Status = 'Completed' where ID = '" + SqlValue(item.ID) + "' AND FTPUpload = 0 AND FTPCustom = 0", "", "result", 0, true, true);
            }
        }

        /// <summary>
        /// Returns true only when the local file exists and both size checks pass. Every false path
        /// writes the failed status before returning.
        /// </summary>
        private static bool ValidateFTPSizeLimits(ref FileManagerEntity file)
        {
            bool fileSizeValid = false;

            try
            {
                FileInfo fileInfo = new FileInfo(file.FileNameAndPath);

                if (fileInfo.Exists == false)
                {
                    BaseDAL.LogMessage("FTP Upload Failed. The file specified does not exist or the user account does not have access. Server Name: " + Environment.MachineName + ". Filename: " + file.FileNameAndPath, "FTPManager.ValidateFTPSizeLimits", "Error", null, null, null, null, null, null, null, null, false, "", file.SourceReference, "");
                }
                else
                {
                    double usedSpaceMB = FileManagerDAL.FTPUploadGetFileSizeMB();
                    // The byte length is divided as whole numbers and truncated. For example,
                    // 2,500,000 bytes / 1024000 gives 2.
                    file.FileSizeInMB = fileInfo.Length / 1024000;

                    // The per-file limit is checked first. The per-customer check then compares
                    // the used-space total returned by FileManagerDAL against
                    // UploadLimitPerCustomer.
                    if (file.FileSizeInMB > file.UploadLimitPerFile)
                    {
                        BaseDAL.LogMessage(string.Format("FTP Upload Failed. Upload Limit Per File exceeded. File Size: {0} MB. Maximum allowed is: {1} MB. Upload File Name: {2}", file.FileSizeInMB, file.UploadLimitPerFile, file.FileNameAndPath), "FTPManager.ValidateFTPSizeLimits", "Error", null, null, null, null, null, null, null, null, false, "", file.SourceReference, "");
                    }
                    else if (usedSpaceMB > file.UploadLimitPerCustomer)
                    {
                        BaseDAL.LogMessage(string.Format("FTP Upload Failed. Upload Limit Per Customer exceeded. File Size: {0} MB. Maximum allowed is: {1} MB. Upload File Name: {2}", file.FileSizeInMB, file.UploadLimitPerCustomer, file.FileNameAndPath), "FTPManager.ValidateFTPSizeLimits", "Error", null, null, null, null, null, null, null, null, false, "", file.SourceReference, "");
                    }
                    else
                    {
                        fileSizeValid = true;
                    }
                }
            }
            catch (Exception ex)
            {
                BaseDAL.LogMessage("FTP Upload Failed. " + ex.Message + " FTP: " + file.FTPAddress + ". Filename: " + file.FileNameAndPath, "FTPManager.ValidateFTPSizeLimits", "Error", null, null, null, null, null, null, null, null, false, "", file.SourceReference, "");
            }

            if (fileSizeValid == false)
            {
                UtilityDAL.ExecuteSQLStringCommand("Update LT_SYS_DatabaseBackupLog set Status = 'FTP " + SqlValue(file.Command) + " Failed', FTPUpload = 0 where ID = '" + SqlValue(file.ID) + "'", "", "result", 0, true, true);
            }

            return fileSizeValid;
        }

        /// <summary>
        /// Streams a local file to FTPAddress + "/" + FileName using the entity's credentials and
        /// passive setting. Failures go to the caller, which logs them and updates the row.
        /// </summary>
        public static void PublishFile(FileManagerEntity file)
        {
            FileStream fileStreamIn = null;
            Stream writer = null;
            long totalBytes = 0;

            try
            {
                fileStreamIn = new FileStream(file.FileNameAndPath, FileMode.Open, FileAccess.Read);

                // The address must use the ftp scheme. Otherwise the "as" cast yields null and the
                // next line throws.
                var ftpRequest = WebRequest.Create(string.Format("{0}/{1}", file.FTPAddress, file.FileName)) as FtpWebRequest;
                ftpRequest.Method = WebRequestMethods.Ftp.UploadFile;
                ftpRequest.Credentials = new NetworkCredential(file.FTPUsername, file.FTPPassword);
                ftpRequest.UsePassive = file.UsePassiveMode;
                writer = ftpRequest.GetRequestStream();

                byte[] buffer = new byte[8092];
                int byteRead = 0;

                // Writes only byteRead bytes, so the final short chunk is not padded with stale
                // buffer contents.
                while ((byteRead = fileStreamIn.Read(buffer, 0, buffer.Length)) != 0)
                {
                    writer.Write(buffer, 0, byteRead);
                    totalBytes += buffer.Length;

                    // Lets the Windows Forms message loop run between chunks, so a long transfer
                    // does not freeze a UI thread.
                    Application.DoEvents();
                }

                writer.Flush();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The streams are closed on every path. Closing the request stream reads the
                // server's final reply, so a transfer it refuses at the end throws here.
                if (fileStreamIn != null)
                {
                    fileStreamIn.Close();
                }

                if (writer != null)
                {
                    writer.Close();
                }
            }
        }

        /// <summary>
        /// Deletion is a remote rename to FileName + "_Deleted". The file stays on the server under
        /// the new name.
        /// </summary>
        private static bool RenameFile(FileManagerEntity file)
        {
            bool Result = false;

            try
            {
                FtpWebRequest reqFtp = (FtpWebRequest)WebRequest.Create(file.FTPAddress + "/" + file.FileName);
                reqFtp.Credentials = new NetworkCredential(file.FTPUsername, file.FTPPassword);
                reqFtp.Method = WebRequestMethods.Ftp.Rename;
                reqFtp.RenameTo = file.FileName + "_Deleted";
                reqFtp.UseBinary = false;
                reqFtp.UsePassive = file.UsePassiveMode;

                FtpWebResponse ftpResponse = (FtpWebResponse)reqFtp.GetResponse();
                ftpResponse.Close();

                Result = true;
            }
            catch (Exception ex)
            {
                // A message containing "File unavailable" still counts as success, such as when
                // the remote file is missing, so the row can be marked Deleted. Other errors are
                // logged and return false.
                if (ex.Message.Contains("File unavailable"))
                {
                    Result = true;
                }
                else
                {
                    BaseDAL.LogMessage(ex);
                }
            }

            return Result;
        }

        /// <summary>
        /// Doubles single quotes so a value stays inside the quoted SQL literal; for example, it's
        /// becomes it''s. Convert.ToString turns null into an empty string.
        /// </summary>
        private static string SqlValue(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }
    }
}
