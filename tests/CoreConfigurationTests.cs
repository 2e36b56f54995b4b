/*
 * Exercises configuration reads against a live database, with each test inserting its own rows
 * under names built from a fresh key and removing them in a finally block. The first two tests
 * call ConfigurationDAL directly for typed rule values, filtered rule lists, module and menu
 * settings, integration rules and the agent status. The third goes through ConfigurationBLL, which
 * takes application and company from configuration instead of from its arguments. The last checks
 * that the database decrypts hex text produced by pgp_sym_encrypt, and how SecurityDAL checks hex
 * text.
 */
using System;
using System.Linq;
using CYRINO.CORE.BLL;
using CYRINO.CORE.DAL;
using Npgsql;
using Xunit;

namespace CYRINO.CORE.Tests
{
    // J6: configuration rules through ConfigurationDAL and ConfigurationBLL; J26: decryption in the database.
    public class CoreConfigurationTests
    {
        [Fact]
        public void RuleValuesAreReadByProcedureAndBySql()
        {
            // Deriving application and company from the key keeps these rules apart from every
            // other row, so the list assertions below see only what this test added.
            string key = Core.Key(), app = "A" + key, co = "C" + key;
            Core.AddRule(app, co, key + ".Mode", "Test 'quoted'", "Mail");
            Core.AddRule(app, co, key + ".Flag", "Yes");
            Core.AddRule(app, co, key + ".Int", "42");
            Core.AddRule(app, co, key + ".Dec", "12.75");
            // Sits under a different company and holds the non-numeric key as its value, so the
            // INT read below has text it cannot convert.
            Core.AddRule(app, "other", key + ".Other", key);
            try
            {
                Assert.Equal("Test 'quoted'", ConfigurationDAL.GetConfigurationRuleValue(app, co, key + ".Mode"));
                Assert.Equal("Test 'quoted'", ConfigurationDAL.GetConfigurationRuleValue(app, co, key + ".Mode", false, "user"));
                // With the extra false argument a missing rule reads as an empty string; without
                // it the call returns the error text checked next.
                Assert.Equal("", ConfigurationDAL.GetConfigurationRuleValue(app, co, key + ".Missing", false));
                Assert.StartsWith("***Incorrect Setting*** Rule: " + key + ".Missing Company: " + co + " Application: " + app + ". Error: ",
                    ConfigurationDAL.GetConfigurationRuleValue(app, co, key + ".Missing"));

                Assert.True(ConfigurationDAL.GetConfigurationRuleValueBoolean(app, co, key + ".Flag"));
                Assert.False(ConfigurationDAL.GetConfigurationRuleValueBoolean(app, co, key + ".Missing"));
                Assert.Equal(42m, ConfigurationDAL.GetConfigurationRuleValueINT(app, co, key + ".Int"));
                Assert.ThrowsAny<Exception>(() => ConfigurationDAL.GetConfigurationRuleValueINT(app, "other", key + ".Other"));
                Assert.Equal(12.75m, ConfigurationDAL.GetConfigurationRuleValueDecimal(app, co, key + ".Dec"));
                Assert.Equal(0m, ConfigurationDAL.GetConfigurationRuleValueDecimal(app, co, key + ".Missing"));

                // Only company co's rules come back, sorted by flag: the rule under "other" is
                // left out, and stripping the key prefix leaves the four suffixes in order.
                Assert.Equal(new[] { ".Dec=12.75", ".Flag=Yes", ".Int=42", ".Mode=Test 'quoted'" },
                    ConfigurationDAL.GetConfigurationList(app, co).Select(f => f.Flag.Substring(key.Length) + "=" + f.Value));
                // The filter matches by prefix, so ".M" picks Mode out of Dec, Flag, Int and Mode.
                var mail = ConfigurationDAL.GetConfigurationList(app, co, key + ".M").Single();
                Assert.Equal(co + "|About " + key + ".Mode|Mail|TextBox", string.Join("|", mail.CompanyID, mail.Description, mail.Module, mail.ControlType));
                // A percent sign in this filter is not a wildcard here and matches nothing, unlike
                // the LIKE pattern of GetConfigurationListFlagLike below.
                Assert.Empty(ConfigurationDAL.GetConfigurationList(app, co, "%"));
                // ".%e%" is a LIKE pattern: Dec and Mode contain an e, Flag and Int do not, and
                // the results come back in flag order.
                Assert.Equal(new[] { key + ".Dec", key + ".Mode" }, ConfigurationDAL.GetConfigurationListFlagLike(app, co, key + ".%e%").Select(c => c.Flag));
            }
            finally
            {
                Core.DeleteRules(key);
            }
        }

        [Fact]
        public void ModuleIntegrationMenuAndAgentSettings()
        {
            string key = Core.Key(), app = "A" + key, co = "C" + key;
            Guid rule = Core.AddRule(app, co, key + ".FTP", "Y");
            // The quote inside the menu code makes the menu lookup below handle a quoted value.
            Guid menu = (Guid)TestDb.Scalar("INSERT INTO LT_SYS_Menu (ApplicationName, MenuCode) VALUES (@p0, @p1) RETURNING ID", app, key + "'M");
            // The two backup rows hang off the rule's ID with ProcessOrder 2 and 1; the doubled
            // quote in 'o''neil' is SQL escaping and is stored as o'neil.
            TestDb.Execute("INSERT INTO LT_SYS_ModuleConfiguration (ApplicationName, ModuleName, SourceID, Flag, Description, Value, ProcessOrder) VALUES "
                + "(@p0, 'System.DatabaseBackup', @p1, 'CustomFTP.Address', 'Address', 'ftp://127.0.0.1', 2), (@p0, 'System.DatabaseBackup', @p1, 'CustomFTP.Username', 'User', 'o''neil', 1), "
                + "(@p0, 'Framework.MenuMaintenance', @p2, 'Show''Notes', NULL, 'Y', NULL)", app, rule, menu);
            TestDb.Execute("INSERT INTO LT_SYS_IntegrationRules (CompanyID, IntegrationCode, ApplicationName, RuleCode, RuleDescription, Value, ValueType) "
                + "VALUES (@p0, @p1, 'LinkWeb', 'Host', 'FTP host', '127.0.0.1', 'Text')", co, "FTP" + key);
            try
            {
                var modules = ConfigurationDAL.GetModuleConfiguration(key + ".FTP");
                // Rows come back by ProcessOrder, so Username (1) comes before Address (2)
                // although it was inserted second.
                Assert.Equal(new[] { "CustomFTP.Username=o'neil", "CustomFTP.Address=ftp://127.0.0.1" }, modules.Select(m => m.ModuleFlag + "=" + m.ModuleValue));
                Assert.Equal(co + "|Y|User|1", string.Join("|", modules[0].CompanyID, modules[0].RuleValue, modules[0].ModuleFlagDescription, modules[0].ProcessOrder));
                // The third argument "other" filters out every row, so no module settings match
                // it.
                Assert.Empty(ConfigurationDAL.GetModuleConfiguration(key + ".FTP", null, "other"));

                Assert.Equal("Y", ConfigurationDAL.GetMenuMaintenanceModuleConfigurationValue(app, "Show'Notes", key + "'M"));
                // A flag with no row gives an empty string rather than an error.
                Assert.Equal("", ConfigurationDAL.GetMenuMaintenanceModuleConfigurationValue(app, "Other", key + "'M"));

                var integration = ConfigurationDAL.GetIntegrationRuleList(co, "FTP" + key).Single();
                Assert.Equal(co + "|Host|FTP host|127.0.0.1|LinkWeb|Text", string.Join("|", integration.CompanyID, integration.Flag, integration.Description, integration.Value, integration.Module, integration.ControlType));

                // The status depends on whether a session with the agent's application name is
                // open, so it reads Stopped until the connection below is opened and Running while
                // it stays open.
                Assert.Equal("Stopped", ConfigurationDAL.GetSQLServerAgentStatus());
                using (var agent = new NpgsqlConnection(TestDb.ConnectionString + ";Application Name=SQLAgent - Generic Refresher"))
                {
                    agent.Open();
                    Assert.Equal("Running", ConfigurationDAL.GetSQLServerAgentStatus());
                }
            }
            finally
            {
                TestDb.Execute("DELETE FROM LT_SYS_ModuleConfiguration WHERE ApplicationName = @p0", app);
                TestDb.Execute("DELETE FROM LT_SYS_Menu WHERE ApplicationName = @p0", app);
                TestDb.Execute("DELETE FROM LT_SYS_IntegrationRules WHERE CompanyID = @p0", co);
                Core.DeleteRules(key);
            }
        }

        [Fact]
        public void BllReadsTheRulesOfTheConfiguredApplicationAndDefaultCompany()
        {
            string key = Core.Key();
            // The BLL reads application LinkWeb and company 1001, so the rules go there under the
            // shared key.
            Core.AddRule("LinkWeb", "1001", key + ".Limit", "25");
            Core.AddRule("LinkWeb", "1001", key + ".Rate", "2.5");
            // Exists only for company 1002, so the BLL's company 1001 cannot see it and gets the
            // error text.
            Core.AddRule("LinkWeb", "1002", key + ".Text", "other company");
            try
            {
                Assert.Equal("25", ConfigurationBLL.GetConfigurationValue(key + ".Limit", false));
                Assert.Equal(25, ConfigurationBLL.GetConfigurationValueInt32(key + ".Limit"));
                Assert.Equal(2.5m, ConfigurationBLL.GetConfigurationValueDecimal(key + ".Rate"));
                Assert.StartsWith("***Incorrect Setting*** Rule: " + key + ".Text Company: 1001 Application: LinkWeb.", ConfigurationBLL.GetConfigurationValue(key + ".Text"));
                // The Int32 read turns that error text into 0 instead of throwing.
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
            // The result is hex text with a 0x prefix, in the form DecryptSQL and IsValidVarBinary
            // take.
            string encrypted = (string)TestDb.Scalar("SELECT '0x' || encode(pgp_sym_encrypt('Secret ''text''', 'core key'), 'hex')");
            Assert.Equal("Secret 'text'", SecurityDAL.DecryptSQL(encrypted, "core key"));
            // A wrong key gives an empty string, not an exception.
            Assert.Equal("", SecurityDAL.DecryptSQL(encrypted, "wrong key"));
            Assert.Equal("", SecurityDAL.DecryptSQL(encrypted));
            // The one-argument overload decrypts with a key it holds, so a value encrypted under
            // that key decrypts without one being passed.
            Assert.Equal("held key", SecurityDAL.DecryptSQL((string)TestDb.Scalar("SELECT '0x' || encode(pgp_sym_encrypt('held key', '<ENCRYPTION_KEY>'), 'hex')")));

            Assert.True(SecurityDAL.IsValidVarBinary(encrypted));
            // A bare 0x prefix with no digits counts as valid, while an odd digit count, a missing
            // prefix or null does not.
            Assert.True(SecurityDAL.IsValidVarBinary("0x"));
            Assert.False(SecurityDAL.IsValidVarBinary("0x0A1"));
            Assert.False(SecurityDAL.IsValidVarBinary("0A1B"));
            Assert.False(SecurityDAL.IsValidVarBinary(null));
        }
    }
}
