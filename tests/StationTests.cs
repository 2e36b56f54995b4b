/*
 * Checks the per-machine station flags and the company rule listing against the database. Flags
 * are seeded as module defaults, copied to this machine by BuildStationConfiguration, and then
 * read and updated per machine and module. Each test uses a random module id so its rows stay
 * apart from other data, and it deletes them at the end.
 */
using System;
using System.Data;
using System.Linq;
using CYRINO.CORE.DAL;
using Xunit;

namespace CYRINO.CORE.Tests
{
    /// <summary>
    /// POS station and global configuration (J20).
    /// </summary>
    public class StationTests
    {
        /// <summary>
        /// M followed by twelve hex digits, new for each test. The rule test uses it both as the
        /// module and as the company.
        /// </summary>
        private readonly string module = "M" + Guid.NewGuid().ToString("N").Substring(0, 12);

        private static string Flags(DataTable table)
        {
            // Joins each row's Flag and Value in table order, as "Flag=Value,Flag=Value".
            return string.Join(",", table.Rows.Cast<DataRow>().Select(r => r["Flag"] + "=" + r["Value"]));
        }

        [Fact]
        public void StationFlagIsBuiltUpdatedAndReadBack()
        {
            string machine = Environment.MachineName;
            TestDb.Execute("INSERT INTO LT_SYS_StationConfigurationDefault (ModuleID, Flag, FlagGroup, Value) VALUES (@p0, 'TestDrawer', 'Hardware', 'N'), (@p0, 'TestReceipt', 'Printing', 'Short')", module);
            // Building copies the module's defaults into rows for this machine, which the read
            // below depends on.
            SecurityDAL.BuildStationConfiguration();
            // An empty group returns every flag of the module.
            Assert.Equal("TestDrawer=N,TestReceipt=Short", Flags(POSUtilitiesDAL.GetStationConfiguration(machine, module, "")));

            POSUtilitiesDAL.UpdateStationConfiguration("TestDrawer", "Y", machine, module);
            // Filtering by the Hardware group keeps only TestDrawer.
            Assert.Equal("TestDrawer=Y", Flags(POSUtilitiesDAL.GetStationConfiguration(machine, module, "Hardware")));
            // Building again keeps the machine's values.
            SecurityDAL.BuildStationConfiguration();
            Assert.Equal("TestDrawer=Y,TestReceipt=Short", Flags(POSUtilitiesDAL.GetStationConfiguration(machine, module, null)));

            // Updating a flag that has no default is refused with an exception naming the flag.
            Exception unknown = Assert.ThrowsAny<Exception>(() => POSUtilitiesDAL.UpdateStationConfiguration("TestNoSuchFlag", "Y", machine, module));
            Assert.Contains("Unknown station flag TestNoSuchFlag", unknown.Message);
            // A machine that was never built has no rows.
            Assert.Equal(0, POSUtilitiesDAL.GetStationConfiguration("NoSuchMachine", module, "").Rows.Count);
            TestDb.Execute("DELETE FROM LT_SYS_StationConfiguration WHERE ModuleID = @p0", module);
            TestDb.Execute("DELETE FROM LT_SYS_StationConfigurationDefault WHERE ModuleID = @p0", module);
        }

        [Fact]
        public void GlobalConfigurationListsTheCompanyRulesOfTheModule()
        {
            // Both rules are added for the same company and differ in name and last argument. Only
            // the first must be listed for the module.
            Core.AddRule("LinkPOS", module, module + ".Rule", "Y", module);
            Core.AddRule("LinkPOS", module, "Other.Rule", "Y", "Other");
            Assert.Equal(module + ".Rule=Y", Flags(POSUtilitiesDAL.GetGlobalConfiguration(module, module)));
            // Another company sees neither rule.
            Assert.Equal(0, POSUtilitiesDAL.GetGlobalConfiguration("1001", module).Rows.Count);
            TestDb.Execute("DELETE FROM LT_SYS_ConfigurationMaster WHERE CompanyID = @p0", module);
        }
    }
}
