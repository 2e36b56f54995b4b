/*
 * Checks what the version helpers return for a module code, how version strings, the report footer
 * and the licensed company are read from LT_SYS_ApplicationLicence, when an upgrade script may be
 * applied, and where the application title comes from. Core builds short random keys and inserts
 * configuration master, detail and rule chains through TestDb. Each test inserts rows tagged with
 * its own key and deletes them in a finally block, so the shared database is left as it was even
 * when an assertion fails.
 */
using System;
using Xunit;

namespace CYRINO.CORE.Tests
{
    // For the core tests: unique keys, and configuration rules (master, detail, rule) to set up and delete.
    internal static class Core
    {
        public static string Key()
        {
            // Takes the first 12 hex characters of a GUID in "N" format (32 hex digits, no
            // hyphens), short enough to prefix names and to use in LIKE patterns.
            return Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        public static Guid AddRule(string application, string company, string ruleCode, string value, string module = "Core")
        {
            // One statement with data-modifying CTEs: the master row is inserted first, its ID
            // feeds the detail row, and the detail ID feeds the rule. The rule's ID is returned,
            // cast to Guid. Each call creates a new master, so two calls for one company give two
            // separate chains.
            return (Guid)TestDb.Scalar("WITH m AS (INSERT INTO LT_SYS_ConfigurationMaster (ApplicationName, CompanyID) VALUES (@p0, @p1) RETURNING ID), "
                + "d AS (INSERT INTO LT_SYS_ConfigurationDetail (ConfigurationMasterID, ModuleID) SELECT ID, @p4 FROM m RETURNING ID) "
                + "INSERT INTO LT_SYS_ConfigurationRule (ConfigurationDetailID, RuleCode, Value, Description, ControlType) "
                + "SELECT ID, @p2, @p3, 'About ' || @p2, 'TextBox' FROM d RETURNING ID", application, company, ruleCode, value, module);
        }

        public static void DeleteRules(string key)
        {
            // Finds the detail rows whose rules have a RuleCode starting with key, and deletes the
            // masters that own them, so the rules must have been created with codes prefixed by
            // that key.
            TestDb.Execute("DELETE FROM LT_SYS_ConfigurationMaster WHERE ID IN (SELECT d.ConfigurationMasterID FROM LT_SYS_ConfigurationDetail d "
                + "JOIN LT_SYS_ConfigurationRule r ON r.ConfigurationDetailID = d.ID WHERE r.RuleCode LIKE @p0 || '%')", key);
            // Also removes log rows whose message mentions the key anywhere in its text.
            TestDb.Execute("DELETE FROM LT_SYS_Log WHERE Message LIKE '%' || @p0 || '%'", key);
        }
    }

    // J1: version and application info, from the module code and from the database. The licence tests change
    // LT_SYS_ApplicationLicence rows, whose first row is read here: they do not run at the same time.
    [Collection("ApplicationKey")]
    public class CoreVersionTests
    {
        /// <summary>
        /// Lower-case "pos" gives the same name as a known upper-case code. AYW and XYZ both get
        /// the invalid version and name, yet only AYW still yields a build type, so the build type
        /// is looked up apart from the other three values.
        /// </summary>
        [Theory]
        [InlineData("pos", "GA", "15.00", "15", "Contoso Systems - Point of Sales")]
        [InlineData("LIC", "GA ", "15.00", "15", "Contoso Systems - Licence Portal")]
        [InlineData("ARV", "GA", "15.00", "15", "Branelin Portal")]
        [InlineData("AYW", "GA", "0.0.0.0", "0", "Invalid Module")]
        [InlineData("XYZ", "", "0.0.0.0", "0", "Invalid Module")]
        public void BuildTypeVersionsAndNameFollowTheModule(string module, string buildType, string uiVersion, string major, string name)
        {
            Assert.Equal(buildType, AssemblyVersion.GetBuildType(module));
            Assert.Equal(uiVersion, AssemblyVersion.GetUIVersion(module));
            Assert.Equal(major, AssemblyVersion.GetMajorVersion(module));
            Assert.Equal(name, AssemblyVersion.GetApplicationName(module));
        }

        [Fact]
        public void VersionFooterAndLicencedCompanyComeFromTheLicenceTable()
        {
            // The "T" prefix plus a random key gives a licence group no other row is expected to
            // use, so the finally block deletes only this row.
            string group = "T" + Core.Key();
            // The doubled quote stores an apostrophe in the company name, so the code that builds
            // the footer must cope with a quote.
            TestDb.Execute("INSERT INTO LT_SYS_ApplicationLicence (LicenceGroup, CompanyName, Version, PatchNumber) VALUES (@p0, 'Core O''Test', '15.00', '012')", group);
            // ON CONFLICT DO NOTHING reports 0 affected rows when a SYS row already exists, so sys
            // is true only when this test created it, and only that row is removed afterwards.
            bool sys = TestDb.Execute("INSERT INTO LT_SYS_ApplicationLicence (LicenceGroup, CompanyName) VALUES ('SYS', 'Core Sys') ON CONFLICT DO NOTHING") == 1;
            try
            {
                // The code reads the first row (TOP(1), no order): the row LIMIT 1 gives here.
                string[] first = ((string)TestDb.Scalar("SELECT concat_ws('|', Version, PatchNumber, CompanyName) FROM LT_SYS_ApplicationLicence LIMIT 1")).Split('|');
                // The major version comes from the module while the patch number comes from the
                // first licence row. For example, a PatchNumber of 012 gives "15.00.012.GA".
                Assert.Equal("15.00." + first[1] + ".GA", AssemblyVersion.GetApplicationVersion("LBO"));
                Assert.Equal("Contoso Systems - Point of Sales: 15.00." + first[1] + ".GA", AssemblyVersion.GetApplicationTitleAndVersion("POS"));
                // Unlike the version string, the footer takes both Version and PatchNumber from
                // the first row, plus its CompanyName.
                Assert.Equal("Powered by Contoso Systems(" + first[0] + "." + first[1] + "). " + first[2], AssemblyVersion.GetReportFooterNotes());
                // The module counts as valid only when the first row's Version is exactly "15.00".
                Assert.Equal(first[0] == "15.00", AssemblyVersion.ModuleVersionIsValid("LBO"));
                // The licensed company is read from the SYS row, not from the first row.
                Assert.Equal(TestDb.Scalar("SELECT CompanyName FROM LT_SYS_ApplicationLicence WHERE LicenceGroup = 'SYS'"), AssemblyVersion.GetLicencedCompanyName());
            }
            finally
            {
                // The boolean sys is bound as @p1, so the SYS row is deleted only when this test
                // inserted it.
                TestDb.Execute("DELETE FROM LT_SYS_ApplicationLicence WHERE LicenceGroup = @p0 OR (LicenceGroup = 'SYS' AND @p1)", group, sys);
            }
        }

        [Fact]
        public void ScriptCanBeAppliedUntilTheUpgradeLogHoldsIt()
        {
            // The apostrophe in the script name checks that the lookup quotes the name correctly.
            string script = "core_" + Core.Key() + "_o'clock.sql";
            try
            {
                Assert.True(AssemblyVersion.CanApplyScriptFileToDatabase(script));
                TestDb.Execute("INSERT INTO LT_SYS_UpgradeLog (ScriptName) VALUES (@p0)", script);
                // Once the upgrade log holds the name, the same script is refused.
                Assert.False(AssemblyVersion.CanApplyScriptFileToDatabase(script));
            }
            finally
            {
                TestDb.Execute("DELETE FROM LT_SYS_UpgradeLog WHERE ScriptName = @p0", script);
            }
        }

        [Fact]
        public void TitleIsTheTitleRuleElseTheCompanyTradingName()
        {
            // The key serves as the application name and, with a "C" prefix, as the company ID, so
            // each test run has its own rules and company.
            string key = Core.Key(), company = "C" + key;
            TestDb.Execute("INSERT INTO LT_SYS_Company (CompanyID, CompanyName, TradingName) VALUES (@p0, 'Core Pty', 'Core''s Trading')", company);
            try
            {
                // Without the rule the direct SQL finds no row (empty), while the procedure refuses.
                Assert.Equal("Core's Trading", AssemblyVersion.GetApplicationTitle(key, company, false));
                // The procedure's refusal names the rule and the company, so only the start of the
                // message is fixed.
                Assert.StartsWith("***Incorrect Setting*** Rule: Application.Title Company: " + company, AssemblyVersion.GetApplicationTitle(key, company));
                // Adding the Application.Title rule for this application and company makes the
                // rule value win over the trading name.
                Core.AddRule(key, company, "Application.Title", "Core Portal");
                Assert.Equal("Core Portal", AssemblyVersion.GetApplicationTitle(key, company));
            }
            finally
            {
                // The master rows are found by application name, because AddRule above used the
                // key as the application.
                TestDb.Execute("DELETE FROM LT_SYS_ConfigurationMaster WHERE ApplicationName = @p0", key);
                TestDb.Execute("DELETE FROM LT_SYS_Company WHERE CompanyID = @p0", company);
            }
        }
    }
}
