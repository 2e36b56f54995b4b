using System;
using System.Configuration;

namespace CYRINO.CORE.Utilities
{
    /// <summary>
    /// Utility methods for reading app.config settings. If ADO.NET related settings are read, the
    /// System.Data namespace must also be added to the application.
    /// </summary>
    public class AppConfig
    {
        /// <summary>
        /// Returns the connectionstring
        /// </summary>
        /// <returns></returns>
        public static string GetConnectionString()
        {
            return AppConfig.GetConnectionString("DefaultConnection");
        }

        /// <summary>
        /// Returns the connectionstring
        /// </summary>
        /// <returns></returns>
        public static string GetConnectionString(string connectionStringName)
        {
            // The argument is an appSettings key whose value names the connection string entry,
            // not the name itself. A missing entry makes the indexer return null, and reading it
            // then throws.
            return ConfigurationManager.ConnectionStrings[AppConfig.ReadConfig(connectionStringName)].ConnectionString;
        }

        /// <summary>
        /// Returns the key's contained app.config. If key doesn't exist, String.Empty is returned.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string ReadConfig(string key)
        {
            try
            {
                //Reverted to force a read from the web.config at all times
                ConfigurationManager.RefreshSection("appSettings");

                string result = ConfigurationManager.AppSettings[key];

                return result == null ? string.Empty : result;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// Returns the key's int equivalent contained in app.config. If key doesn't exist, 0 is returned.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static int ReadConfigInt32(string key)
        {
            return LTConversions.ToInt32(ReadConfig(key));
        }

        /// <summary>
        /// Writes the value to the app.config based on key.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void WriteConfig(string key, string value)
        {
            try
            {
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                // A key not yet present is added.
                if (config.AppSettings.Settings[key] == null)
                    config.AppSettings.Settings.Add(key, value);
                else
                    config.AppSettings.Settings[key].Value = value;
                // This opens the executable's config file, which differs from the web.config a web
                // application reads through ConfigurationManager.
                config.Save(ConfigurationSaveMode.Modified, false);
                ConfigurationManager.RefreshSection("appSettings");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
