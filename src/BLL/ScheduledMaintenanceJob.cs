/*
 * Runs as a Quartz job that clears temporary folders under the application's startup path and then
 * starts the database backup FTP job. Execute reads the startup path, process source and
 * application name from the job data into instance properties. It passes them to
 * ProcessMaintenanceJobs, which does the work. Errors at either level are logged rather than
 * thrown back to Quartz.
 */
#region Libraries 

using System;
using System.Web;
using Quartz;
using CYRINO.CORE.DAL;
using System.Threading.Tasks;

#endregion

namespace CYRINO.CORE.BLL
{
    /// <summary>
    /// Quartz will not start another run of this job detail until the current one returns.
    /// </summary>
    [DisallowConcurrentExecution]
    public class ScheduledMaintenanceJob : IJob
    {
        #region Properties 

        public string _applicationStartupPath { get; set; }
        public string _processSource { get; set; }
        public string _applicationName { get; set; }

        #endregion

        /// <summary>
        /// Reads the job settings and runs the scheduled maintenance:
        /// * remove temporary files like attachments, uploads and logs.
        /// * run the database backup FTP job.
        /// </summary>
        /// <param name="context">The context.</param>
        public Task Execute(IJobExecutionContext context)
        {
            try
            {
                JobDataMap dataMap = context.JobDetail.JobDataMap;

                _applicationStartupPath = dataMap.GetString("ApplicationStartupPath");
                _processSource = dataMap.GetString("ProcessSource");
                _applicationName = dataMap.GetString("ApplicationName");
                
                ProcessMaintenanceJobs(_applicationStartupPath, _processSource, _applicationName);
            }
            catch (Exception ex)
            {
                BaseDAL.LogMessage(ex);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Removes old temporary files and runs the database backup FTP job.
        /// </summary>
        public static void ProcessMaintenanceJobs(string applicationStartupPath, string processSource, string applicationName)
        {
            try
            {
                // Each folder path is the startup path plus a fixed relative folder; for example,
                // C:\Site gives C:\Site\App_Data\Attachments\. Every call passes the same 1440 and
                // notes text.
                const string notes = "Scheduled Maintenance Cleanup job removed temporary unused files.";
                //1.Remove Temporary Attachment Files 
                FileManagerBLL.DeleteFiles(applicationStartupPath + @"\App_Data\Attachments\", 1440, notes);
                FileManagerBLL.DeleteFiles(applicationStartupPath + @"\App_Data\UploadTemp\", 1440, notes);
                FileManagerBLL.DeleteFiles(applicationStartupPath + @"\Content\Attachments\", 1440, notes);
                FileManagerBLL.DeleteFiles(applicationStartupPath + @"\Content\Temp\", 1440, notes);
                FileManagerBLL.DeleteFiles(applicationStartupPath + @"\Content\Logs\", 1440, notes);

                // Runs only after all five deletions return. An exception in any deletion skips
                // the remaining deletions and this FTP job, since one try covers them all.
                FTPManagerBLL.ProcessDatabaseBackupFTPJob(processSource);
            }
            catch (Exception ex)
            {
                BaseDAL.LogMessage(ex);
            }
        }
    }
}
