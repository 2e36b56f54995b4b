using System;
using System.Management;
using System.Diagnostics;

namespace CYRINO.CORE.Utilities
{
    /// <summary>
    /// Utility for machine level actions i.e. unique hardware identifiers etc.
    /// </summary>
    public class MachineHelper
    {
        /// <summary>
        /// Get CPU ID
        /// </summary>
        /// <returns></returns>
        public static string GetCPUID()
        {
            string cpuid = string.Empty;

            // Only the first processor's ID is used. The result is empty when WMI returns no rows.
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                "Select ProcessorId From Win32_processor"))
            using (ManagementObjectCollection results = searcher.Get())
            foreach (ManagementObject mo in results)
            {
                // Throws if ProcessorId is null on the first row.
                cpuid = mo["ProcessorId"].ToString();
                break;
            }

             return cpuid;
        }

        /// <summary>
        /// Execute DOS commands from an application
        /// </summary>
        /// <param name="sCMD"></param>
        public static void ExecuteDOSCMD(string sCMD)
        {
            try
            {
                // The command line runs through the command interpreter, so it may carry arguments
                // or be a shell built-in command.
                ProcessStartInfo cmdsi = new ProcessStartInfo("cmd.exe", "/c " + sCMD);
                cmdsi.WindowStyle = ProcessWindowStyle.Hidden;
                cmdsi.UseShellExecute = false;

                Process.Start(cmdsi).Dispose();
            }
            catch (Exception ex)
            {                
                // Rethrowing with "throw ex" resets the stack trace to this point.
                throw ex;
            }
        }

        /// <summary>
        /// Returns the Environment information
        /// </summary>
        /// <returns></returns>
        public static string GetEnvironmentDetails(string NorvoTixUserName)
        {
            // The output is HTML markup. The user name is inserted as given, with no encoding.
            return "<b>LinkUser:</b> " + NorvoTixUserName + " " +
                   "<b>Domain User:</b>  " + System.Environment.UserDomainName + "/" + System.Environment.UserName + " " +
                   "<b>Machine:</b> " + System.Environment.MachineName + " " +
                   string.Format("<b>OSVersion:</b> {0} ", System.Environment.OSVersion) +
                   string.Format("<b>CLR Version:</b> {0}", System.Environment.Version);
        }

    }
}
