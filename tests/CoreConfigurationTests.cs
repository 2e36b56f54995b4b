using System;
using System.Linq;
using CYRINO.CORE.BLL;
using CYRINO.CORE.DAL;
using Npgsql;
using Xunit;

namespace CYRINO.CORE.Tests
{
    /// <summary>
    /// J6: configuration rules through ConfigurationDAL and ConfigurationBLL; J26: decryption in the database.
    /// </summary>
    public class CoreConfigurationTests
    {
        [Fact]
        public void RuleValuesAreReadByProcedureAndBySql()
        {
            string key = Core.Key(), application = "A" + key, company = "C" + key;
            Core.AddRule(application, company, "Mail", key + ".Mode", "Test 'quoted'", "Operating mode");
            Core.AddRule(application, company, "Mail", key + ".Flag", "Yes");
            Core.AddRule(application, company, "Limits", key + ".Int", "42");
            Core.AddRule(application, company, "Limits", key + ".Dec", "12.75");
            Core.AddRule(application, company, "Limits", key + ".Empty", "");
            Core.AddRule(application, "other", "Mail", key + ".Other", key);
            try
            {
                Assert.Equal("Test 'quoted'", ConfigurationDAL.GetConfigurationRuleValue(application, company, key + ".Mode"));
                Assert.Equal("Test 'quoted'", ConfigurationDAL.GetConfigurationRuleValue(application, company, key + ".Mode", false, "user"));
                Assert.Equal("", ConfigurationDAL.GetConfigurationRuleValue(application, company, key + ".Missing", false));
                Assert.StartsWith("***Incorrect Setting*** Rule: " + key + ".Missing Company: " + company + " Application: " + application + ". Error: ",
                    ConfigurationDAL.GetConfigurationRuleValue(application, company, key + ".Missing"));
                Assert.Equal("", ConfigurationDAL.GetConfigurationRuleValue(application, company, key + ".Empty"));

                Assert.True(ConfigurationDAL.GetConfigurationRuleValueBoolean(application, company, key + ".Flag"));
                Assert.False(ConfigurationDAL.GetConfigurationRuleValueBoolean(application, company, key + ".Mode"));
                Assert.False(ConfigurationDAL.GetConfigurationRuleValueBoolean(application, company, key + ".Missing"));
                Assert.Equal(42m, ConfigurationDAL.GetConfigurationRuleValueINT(application, company, key + ".Int"));
                Assert.Equal(0m, ConfigurationDAL.GetConfigurationRuleValueINT(application, company, key + ".Empty"));
                Assert.Equal(12.75m, ConfigurationDAL.GetConfigurationRuleValueDecimal(application, company, key + ".Dec"));
                Assert.Equal(0m, ConfigurationDAL.GetConfigurationRuleValueDecimal(application, company, key + ".Missing"));
                Assert.ThrowsAny<Exception>(() => ConfigurationDAL.GetConfigurationRuleValueINT(application, "other", key + ".Other"));

                Assert.Equal(new[] { ".Dec=12.75", ".Empty=", ".Flag=Yes", ".Int=42", ".Mode=Test 'quoted'" },
                    ConfigurationDAL.GetConfigurationList(application, company).Select(f => f.Flag.Substring(key.Length) + "=" + f.Value));
                var mail = ConfigurationDAL.GetConfigurationList(application, company, key + ".M").Single();
                Assert.Equal(company + "|" + key + ".Mode|Operating mode|Test 'quoted'|Mail|TextBox",
                    string.Join("|", mail.CompanyID, mail.Flag, mail.Description, mail.Value, mail.Module, mail.ControlType));
                Assert.Empty(ConfigurationDAL.GetConfigurationList(application, company, "%"));
                Assert.Equal(new[] { key + ".Dec", key + ".Mode" }, ConfigurationDAL.GetConfigurationListFlagLike(application, company, key + ".%e%").Select(c => c.Flag));
            }
            finally
            {
                Core.DeleteRules(key);
                TestDb.Execute("DELETE FROM LT_SYS_Log WHERE Message LIKE '%' || @p0 || '%'", key);
            }
        }

        [Fact]
        public void ModuleIntegrationMenuAndAgentSettings()
        {
            string key = Core.Key(), application = "A" + key, company = "C" + key;
            Guid rule = Core.AddRule(application, company, "Backup", key + ".FTP", "Y", "Custom FTP");
            TestDb.Execute("INSERT INTO LT_SYS_ModuleConfiguration (ApplicationName, ModuleName, SourceID, Flag, Description, Value, ProcessOrder) VALUES "
                + "(@p0, 'System.DatabaseBackup', @p1, 'CustomFTP.Address', 'Address', 'ftp://127.0.0.1', 2), (@p0, 'System.DatabaseBackup', @p1, 'CustomFTP.Username', 'User', 'o''neil', 1)", application, rule);
            Guid menu = (Guid)TestDb.Scalar("INSERT INTO LT_SYS_Menu (ApplicationName, MenuCode) VALUES (@p0, @p1) RETURNING ID", application, key + "'M");
            TestDb.Execute("INSERT INTO LT_SYS_ModuleConfiguration (ApplicationName, ModuleName, SourceID, Flag, Value) VALUES (@p0, 'Framework.MenuMaintenance', @p1, 'Show''Notes', 'Y')", application, menu);
            TestDb.Execute("INSERT INTO LT_SYS_IntegrationRules (CompanyID, IntegrationCode, ApplicationName, RuleCode, RuleDescription, Value, ValueType) "
                + "VALUES (@p0, @p1, 'LinkWeb', 'Host', 'FTP host', '127.0.0.1', 'Text'), (@p0, 'other', 'LinkWeb', 'Host', '', '', '')", company, "FTP" + key);
            try
            {
                var modules = ConfigurationDAL.GetModuleConfiguration(key + ".FTP");
                Assert.Equal(new[] { "CustomFTP.Username=o'neil", "CustomFTP.Address=ftp://127.0.0.1" }, modules.Select(m => m.ModuleFlag + "=" + m.ModuleValue));
                Assert.Equal(company + "|Custom FTP|Y|User|1", string.Join("|", modules[0].CompanyID, modules[0].RuleDescription, modules[0].RuleValue, modules[0].ModuleFlagDescription, modules[0].ProcessOrder));
                Assert.Equal(2, ConfigurationDAL.GetModuleConfiguration(key + ".F%", "user", company).Count);
                Assert.Empty(ConfigurationDAL.GetModuleConfiguration(key + ".FTP", null, "other"));

                Assert.Equal("Y", ConfigurationDAL.GetMenuMaintenanceModuleConfigurationValue(application, "Show'Notes", key + "'M"));
                Assert.Equal("", ConfigurationDAL.GetMenuMaintenanceModuleConfigurationValue(application, "Other", key + "'M"));

                var integration = ConfigurationDAL.GetIntegrationRuleList(company, "FTP" + key).Single();
                Assert.Equal(company + "|Host|FTP host|127.0.0.1|LinkWeb|Text", string.Join("|", integration.CompanyID, integration.Flag, integration.Description, integration.Value, integration.Module, integration.ControlType));

                Assert.Equal("Stopped", ConfigurationDAL.GetSQLServerAgentStatus());
                using (var agent = new NpgsqlConnection(TestDb.ConnectionString + ";Application Name=SQLAgent - Generic Refresher"))
                {
                    agent.Open();
                    Assert.Equal("Running", ConfigurationDAL.GetSQLServerAgentStatus());
                }
            }
            finally
            {
                TestDb.Execute("DELETE FROM LT_SYS_ModuleConfiguration WHERE ApplicationName = @p0", application);
                TestDb.Execute("DELETE FROM LT_SYS_Menu WHERE ApplicationName = @p0", application);
                TestDb.Execute("DELETE FROM LT_SYS_IntegrationRules WHERE CompanyID = @p0", company);
                Core.DeleteRules(key);
            }
        }

        [Fact]
        public void BllReadsTheRulesOfTheConfiguredApplicationAndDefaultCompany()
        {
            string key = Core.Key();
            Core.AddRule("LinkWeb", "1001", "Core", key + ".Limit", "25");
            Core.AddRule("LinkWeb", "1001", "Core", key + ".Rate", "2.5");
            Core.AddRule("LinkWeb", "1002", "Core", key + ".Text", "other company");
            try
            {
                Assert.Equal("25", ConfigurationBLL.GetConfigurationValue(key + ".Limit", false));
                Assert.Equal(25, ConfigurationBLL.GetConfigurationValueInt32(key + ".Limit"));
                Assert.Equal(2.5m, ConfigurationBLL.GetConfigurationValueDecimal(key + ".Rate"));
                Assert.StartsWith("***Incorrect Setting*** Rule: " + key + ".Text Company: 1001 Application: LinkWeb.", ConfigurationBLL.GetConfigurationValue(key + ".Text"));
                Assert.Equal(0, ConfigurationBLL.GetConfigurationValueInt32(key + ".Text"));
            }
            finally
            {
                Core.DeleteRules(key);
            }
        }

        [Fact]
        public void DatabaseDecryptsPassphraseDataAndChecksVarbinaryText()
        {
            string encrypted = (string)TestDb.Scalar("SELECT '0x' || encode(pgp_sym_encrypt(@p0, @p1), 'hex')", "Secret 'text'", "core key");
            Assert.Equal("Secret 'text'", SecurityDAL.DecryptSQL(encrypted, "core key"));
            Assert.Equal("", SecurityDAL.DecryptSQL(encrypted, "wrong key"));
            Assert.Equal("", SecurityDAL.DecryptSQL(encrypted));
            string withDatabaseKey = (string)TestDb.Scalar("SELECT '0x' || encode(pgp_sym_encrypt('held key', '<ENCRYPTION_KEY>'), 'hex')");
            Assert.Equal("held key", SecurityDAL.DecryptSQL(withDatabaseKey));

            Assert.True(SecurityDAL.IsValidVarBinary(encrypted));
            Assert.True(SecurityDAL.IsValidVarBinary("0x"));
            Assert.False(SecurityDAL.IsValidVarBinary("0x0A1"));
            Assert.False(SecurityDAL.IsValidVarBinary("0A1B"));
            Assert.False(SecurityDAL.IsValidVarBinary(null));
        }
    }
}
