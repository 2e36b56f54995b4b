using System;
using System.Configuration;
using System.Reflection;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace CYRINO.CORE.Tests
{
    /// <summary>
    /// Done once when the test assembly loads, for two things Mono does unlike .NET on Windows:
    /// * the first touch of System.Web outside ASP.NET hosting (BaseDAL.LogMessageFile calls
    ///   HostingEnvironment.MapPath) swaps the configuration system for System.Web's, which does not read
    ///   the test assembly's config, so every setting read after the first log line would be lost: let
    ///   System.Web make its swap now, then put the client one back (not inside the ASP.NET host);
    /// * Application.DoEvents (FTPManagerBLL.PublishFile) needs an X display: the one .ci/ftp.sh starts.
    /// </summary>
    internal static class MonoHost
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Prepare()
        {
            FieldInfo field = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
            ConfigurationManager.AppSettings.Get("DefaultConnection");
            object client = field?.GetValue(null);
            System.Web.Hosting.HostingEnvironment.MapPath("~/");
            if (client != null && System.Web.HttpRuntime.AppDomainAppVirtualPath == null)
                field.SetValue(null, client);
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
                Environment.SetEnvironmentVariable("DISPLAY", ":99");
        }
    }
}
