// The scheduler host's part: a real Quartz scheduler runs ReportEmailSchedulerBLL and then
// ScheduledMaintenanceJob once each, with the job settings of App.config, and prints what they did.
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using CYRINO.CORE.BLL;
using CYRINO.CORE.DAL;
using CYRINO.CORE.Entities;
using Quartz;
using Quartz.Impl;

namespace CYRINO.Example
{
    internal static class Program
    {
        /// <summary>
        /// Key of the report schedule that Main loads and makes due now, before the report job is
        /// started.
        /// </summary>
        private const string DemoScheduleID = "00000000-0000-0000-0000-00000000e003";

        /// <summary>
        /// Folders under the site path whose files are counted before and after the maintenance
        /// job; the drop in that count is what gets printed as removed files.
        /// </summary>
        private static readonly string[] TempFolders = { "App_Data/Attachments", "App_Data/UploadTemp", "Content/Attachments", "Content/Temp", "Content/Logs" };

        private static void Main()
        {
            string site = Setting("ApplicationStartupPath"), reports = Setting("ReportPath"), attachments = Setting("AttachmentPath");
            // Pickup directory of the system.net smtp section; the .eml files written there during
            // this run are listed after the report job.
            string mail = ((System.Net.Configuration.SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp")).SpecifiedPickupDirectory.PickupDirectoryLocation;
            // Directory.GetFiles below throws for a missing folder, so all three are created
            // first; CreateDirectory leaves an existing folder untouched.
            foreach (string folder in new[] { reports, attachments, mail })
                Directory.CreateDirectory(folder);
            // The Crystal Reports stand-in renders no design, so an empty file stands for Example.rpt.
            if (!File.Exists(Path.Combine(reports, "Example.rpt")))
                File.WriteAllText(Path.Combine(reports, "Example.rpt"), "");
            // Make the demo schedule (db/40_email_reports.sql) due now, as its "run now" does.
            ReportScheduleEntity schedule = ReporterDAL.GetReportScheduleEntity(DemoScheduleID);
            schedule.NextRunDate = DateTime.Now;
            ReporterDAL.ReportSchedule_Update(new ReportParameterValuesEntity { FieldValues = schedule.FieldValues }, schedule);

            // Main is synchronous, so the task-returning Quartz calls are blocked on with Result
            // and Wait().
            IScheduler scheduler = new StdSchedulerFactory().GetScheduler().Result;
            scheduler.Start().Wait();

            // Only files last written at or after this moment count as output of this run, so PDFs
            // and .eml files from earlier runs are left out.
            DateTime start = DateTime.Now;
            RunOnce(scheduler, JobBuilder.Create<ReportEmailSchedulerBLL>().UsingJobData("ReportPath", reports).UsingJobData("AttachmentPath", attachments)
                .UsingJobData("ApplicationName", Setting("ApplicationName")).UsingJobData("ProcessSource", Setting("ProcessSource")).Build());
            Console.WriteLine("ReportEmailSchedulerBLL ran:");
            foreach (string pdf in Directory.GetFiles(attachments, "*.pdf").Where(f => File.GetLastWriteTime(f) >= start))
                Console.WriteLine("  PDF written: " + pdf);
            foreach (string eml in Directory.GetFiles(mail, "*.eml").Where(f => File.GetLastWriteTime(f) >= start))
                Console.WriteLine("  e-mail sent: " + eml + " (" + string.Join(", ", File.ReadLines(eml).Where(l => l.StartsWith("To: ") || l.StartsWith("Subject: "))) + ")");

            // Counted just before the maintenance job, so the printed difference is what it
            // removed, e.g. 12 before and 9 after prints 3; files added meanwhile would lower it.
            int before = TempFiles(site);
            RunOnce(scheduler, JobBuilder.Create<ScheduledMaintenanceJob>().UsingJobData("ApplicationStartupPath", site)
                .UsingJobData("ProcessSource", Setting("ProcessSource")).UsingJobData("ApplicationName", Setting("ApplicationName")).Build());
            Console.WriteLine("ScheduledMaintenanceJob ran:");
            Console.WriteLine("  temporary files older than a day removed under " + site + ": " + (before - TempFiles(site)));

            // Shutdown(true) waits for jobs still executing before it returns.
            scheduler.Shutdown(true).Wait();
        }

        private static string Setting(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }

        // Schedules the job with a trigger that fires once, now, and waits until it has run.
        private static void RunOnce(IScheduler scheduler, IJobDetail job)
        {
            scheduler.ScheduleJob(job, TriggerBuilder.Create().StartNow().Build()).Wait();
            // JobBuilder makes a non-durable job by default, and Quartz deletes such a job once
            // its only trigger has completed, so CheckExists turning false means the job has
            // finished.
            while (scheduler.CheckExists(job.Key).Result)
                System.Threading.Thread.Sleep(100);
        }

        private static int TempFiles(string site)
        {
            // Counts only files directly inside each existing folder, not subfolders; a missing
            // folder adds 0, e.g. folders with 2 and 5 files and the rest missing give 7.
            return TempFolders.Select(f => Path.Combine(site, f)).Where(Directory.Exists).Sum(f => Directory.GetFiles(f).Length);
        }
    }
}
