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
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                "Select ProcessorId From Win32_processor");

            foreach (ManagementObject mo in searcher.Get())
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
                // The string is the file to run. Because UseShellExecute is false, it must name an
                // executable and not a document or shell command.
                ProcessStartInfo cmdsi = new ProcessStartInfo(sCMD);
                cmdsi.WindowStyle = ProcessWindowStyle.Hidden;
                cmdsi.UseShellExecute = false;

                Process.Start(cmdsi);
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
            string str = "<b>LinkUser:</b> " + NorvoTixUserName + " " +
                         "<b>Domain User:</b>  " + System.Environment.UserDomainName + "/" + System.Environment.UserName + " " +
                         "<b>Machine:</b> " + System.Environment.MachineName + " " +
                         string.Format("<b>OSVersion:</b> {0} ", System.Environment.OSVersion) +
                         string.Format("<b>CLR Version:</b> {0}", System.Environment.Version);

            return str;
        }

    }
}
