/*
 * Exercises the licence checks, the licence portal tables and the licence service client against
 * the PostgreSQL test database, and asserts that every check refuses. Each row a test writes
 * carries the per-instance key in a name or ID column, and xUnit makes a new instance for each
 * test, so Dispose removes only that test's rows afterwards. UserWithMenus and LicenceRow build a
 * user with menu access per licence group and a licence row for a group. Check reaches the
 * non-public per-licence check through reflection, fed with entities built by Licence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CYRINO.CORE.BLL;
using CYRINO.CORE.DAL;
using CYRINO.CORE.Entities;
using Newtonsoft.Json;
using Npgsql;
using Xunit;

namespace CYRINO.CORE.Tests
{
    /// <summary>
    /// Licence validation (J9), the licence portal (J10) and the licence web service client (J11).
    /// The checks stay in force: no test stores a licence key that was computed or calls a key generator,
    /// and every check shown refuses (the one application key stored is a future date).
    /// SecurityDAL.GetApplicationLicence reads through SqlClient, which cannot reach PostgreSQL, so the
    /// checks that use it answer as for a missing licence row; the per-licence check is driven behind
    /// it with the entity that read would fill. Tests writing every LT_SYS_Control row share the collection.
    /// </summary>
    [Collection("ApplicationKey")]
    public class LicenceTests : IDisposable
    {
        /// <summary>
        /// Ten hex characters of a fresh GUID, used as a suffix or as the whole value in every row
        /// written, so Dispose can match this instance's rows with LIKE '%' + key or with equality.
        /// </summary>
        private readonly string key = Guid.NewGuid().ToString("N").Substring(0, 10);
        /// <summary>
        /// Expected refusal messages end in one or two platform newlines, so comparisons build them
        /// from this value rather than a literal.
        /// </summary>
        private readonly string nl = Environment.NewLine;

        /// <summary>
        /// Runs after every test and deletes anything the test may have added; a table the test
        /// left untouched simply deletes nothing. Price quote lines and backup log rows hold the
        /// key itself, so they are matched by equality.
        /// </summary>
        public void Dispose()
        {
            TestDb.Execute("DELETE FROM aspnet_Users WHERE UserName LIKE @p0", "%" + key);
            TestDb.Execute("DELETE FROM aspnet_Roles WHERE RoleName LIKE @p0", "%" + key);
            TestDb.Execute("DELETE FROM LT_SYS_RoleMenuAccess WHERE ROLE_NAME LIKE @p0", "%" + key);
            TestDb.Execute("DELETE FROM LT_SYS_Menu WHERE MenuCode LIKE @p0", "%" + key);
            TestDb.Execute("DELETE FROM LT_SYS_ApplicationLicence WHERE LicenceGroup LIKE @p0", "%" + key);
            TestDb.Execute("DELETE FROM LT_SYS_Company WHERE CompanyID LIKE @p0", "%" + key);
            TestDb.Execute("DELETE FROM HR_EMPLOYEE WHERE EMP_ID LIKE @p0", "%" + key);
            TestDb.Execute("DELETE FROM LT_SYS_StationConfiguration WHERE MachineName LIKE @p0", "%" + key);
            TestDb.Execute("DELETE FROM LT_LIC_Licence WHERE COMPANY_NAME LIKE @p0", "%" + key);
            TestDb.Execute("DELETE FROM LT_LIC_ModuleLicence WHERE ClientName LIKE @p0", "%" + key);
            TestDb.Execute("DELETE FROM LT_LIC_ModuleLicenceRequest WHERE ClientName LIKE @p0", "%" + key);
            TestDb.Execute("DELETE FROM LT_LIC_PriceQuoteDetail WHERE PriceQuoteID = @p0", key);
            TestDb.Execute("DELETE FROM LT_SYS_DatabaseBackupLog WHERE ProcessSource = @p0", key);
            // Limited to the GENERATELICENCE module so only the denial notes written by the
            // licence request test are matched.
            TestDb.Execute("DELETE FROM LT_SYS_Notes WHERE ModuleName = 'GENERATELICENCE' AND Notes LIKE @p0", "%" + key);
        }

        // A user of the LinkWeb application whose role opens one menu of each given group. Each menu is
        // added with its group before Grant, whose own AddMenu then leaves it as it is.
        private Guid UserWithMenus(params string[] groups)
        {
            // One user per instance, named "u" + key, which is also the name the login test hands
            // to WebHost.
            Guid user = SecurityTests.AddUser("u" + key, null);
            foreach (string group in groups)
            {
                // Every menu code is "m" + group, and all of them go to the single role "r" + key
                // with Grant's numeric arguments as given.
                SecurityTests.AddMenu("m" + group, group);
                SecurityTests.Grant(user, "r" + key, "m" + group, 1, 0, 0, 0);
            }
            return user;
        }

        /// <summary>
        /// Makes the group count as licensed for a user who works in it. The stored key is not a
        /// valid licence key, so any check that reads the row still refuses.
        /// </summary>
        private void LicenceRow(string group)
        {
            // Version '15.00' and patch '012' are the values that the listing test shows joined as
            // "15.00.012".
            TestDb.Execute("INSERT INTO LT_SYS_ApplicationLicence (LicenceGroup, CompanyName, MaxUsers, MaxEmployees, ExpiryDate, LicenceKey, Version, PatchNumber) "
                + "VALUES (@p0, @p1, 5, 10, localtimestamp + interval '30 days', 'NOT-A-KEY', '15.00', '012')", group, "Co " + key);
        }

        [Fact]
        public void LoginLicenceCheckRedirectsToLoginWithTheRefusal()
        {
            string group = "A" + key;
            Guid user = UserWithMenus(group);
            LicenceRow(group);
            var web = new WebHost("u" + key, user);
            // The lambda's return value proves that ValidateLicence came back normally, recording
            // a redirect rather than throwing.
            Assert.Equal("ran", web.Run(() => { LTBaseWebBLL.ValidateLicence(); return "ran"; }));
            Assert.Equal(302, web.Status);
            Assert.Equal("/Account/login.aspx", web.Location);
            // The same refusal text, ending in two newlines, is stored under both session keys.
            Assert.Equal("Invalid licence " + nl + nl + "|Invalid licence " + nl + nl, web.Run(() =>
                LTBaseWebBLL.SessionGetString("SystemErrorMessageText") + "|" + LTBaseWebBLL.SessionGetString("NorvoTixLicenceIsValid")));
        }

        [Fact]
        public void LicenceChecksRefuseWithoutAReadableLicence()
        {
            // Licensed groups the user works in: active access, group in the licence table.
            string licensed = "B" + key, unlicensed = "C" + key;
            // The user has menu access in both groups, but only the first group has a licence row.
            Guid user = UserWithMenus(licensed, unlicensed);
            LicenceRow(licensed);
            // GetActiveModuleList returns only groups that have both active access and a licence
            // row, so the unlicensed group is left out.
            Assert.Equal(new[] { licensed }, SecurityDAL.GetActiveModuleList(user.ToString()).Select(m => m.Module));
            // The per-user answer ends in two newlines, while the per-module answer at the next
            // check ends in one.
            Assert.Equal("Invalid licence " + nl + nl, System2018BLL.ValidateLicenceByUser(user.ToString()));
            Assert.False(System2018BLL.IsLicenceValid(user.ToString()));

            Assert.Equal("Invalid licence " + nl, System2018BLL.ValidateLicenceByModule("POS", BaseDAL.GetConnectionString()));
            // The POS licence read gives an empty licence, on which the POS check fails.
            Assert.Throws<NullReferenceException>(() => System2018BLL.GETModuleLicenceForPOS());
        }

        [Fact]
        public void ApplicationKeyIsRefusedWhenEmptyOrFutureDated()
        {
            // ValidateApplicationKey reads every LT_SYS_Control row: they are set, then put back as they were.
            var saved = new List<object[]>();
            // The rows are read with Npgsql directly so each ID and key is kept as an object pair,
            // in the order TestDb.Execute binds to @p0 and @p1 when restoring.
            using (var conn = new NpgsqlConnection(TestDb.ConnectionString))
            {
                conn.Open();
                using (var reader = new NpgsqlCommand("SELECT ID, ApplicationKey FROM LT_SYS_Control", conn).ExecuteReader())
                    while (reader.Read())
                        saved.Add(new[] { reader[0], reader[1] });
            }
            // The extra row guarantees at least one LT_SYS_Control row exists, even on an empty
            // table, and it is the row whose key is checked afterwards.
            TestDb.Execute("INSERT INTO LT_SYS_Control (ID) VALUES (@p0)", "K" + key);
            try
            {
                // Every row gets an empty key, and the check answers with the date refusal.
                TestDb.Execute("UPDATE LT_SYS_Control SET ApplicationKey = ''");
                Assert.Equal("Invalid Application Date", System2018BLL.ValidateApplicationKey());

                // The encrypted date lies 30 days ahead in yyyyMMdd form, which the check also
                // refuses.
                string future = CryptorEngineBLL.Encrypt(DateTime.Today.AddDays(30).ToString("yyyyMMdd"));
                TestDb.Execute("UPDATE LT_SYS_Control SET ApplicationKey = @p0", future);
                Assert.Equal("Invalid Application Date", System2018BLL.ValidateApplicationKey());
                // The check leaves the stored key exactly as written.
                Assert.Equal(future, TestDb.Scalar("SELECT ApplicationKey FROM LT_SYS_Control WHERE ID = @p0", "K" + key));
                // A user working in no licensed group gets the application key's answer.
                Assert.Equal("Invalid Application Date", System2018BLL.ValidateLicenceByUser(UserWithMenus().ToString()));
            }
            finally
            {
                // The added row is removed first, because it is not among the saved rows and the
                // restore loop would not touch it.
                TestDb.Execute("DELETE FROM LT_SYS_Control WHERE ID = @p0", "K" + key);
                // Each saved pair binds its ID to @p0 and its original key to @p1.
                foreach (object[] row in saved)
                    TestDb.Execute("UPDATE LT_SYS_Control SET ApplicationKey = @p1 WHERE ID = @p0", row);
            }
        }

        /// <summary>
        /// The lookup uses the exact parameter types to pick the non-public static overload. An
        /// exception thrown inside would arrive wrapped in TargetInvocationException, so these
        /// asserts rely on the check returning a message.
        /// </summary>
        private static string Check(LinkLicenceEntity licence, string connectionString)
        {
            MethodInfo check = typeof(System2018BLL).GetMethod("ValidateLicenceByLicenceGroup", BindingFlags.NonPublic | BindingFlags.Static,
                null, new[] { typeof(LinkLicenceEntity), typeof(string) }, null);
            return (string)check.Invoke(null, new object[] { licence, connectionString });
        }

        private LinkLicenceEntity Licence(string group, int maxUsers, int maxEmployees, int expiresInDays)
        {
            return new LinkLicenceEntity { LicenceGroup = group, CompanyName = "Co " + key, ServerName = "127.0.0.1", DatabaseName = "cyrino",
                MaxUsers = maxUsers, MaximumEmployees = maxEmployees, ExpiryDate = DateTime.Today.AddDays(expiresInDays), MajorVersion = 15,
                RequestID = "not the request ID", LicenceKey = "NOT-A-KEY", ExistingLicence = "NOT-A-KEY" };
        }

        [Fact]
        public void LicenceCheckRefusesWhatTheLicenceReadWouldGive()
        {
            string conn = BaseDAL.GetConnectionString();
            // A null entity and an entity holding only a group both get the generic one-newline
            // refusal.
            Assert.Equal("Invalid licence " + nl, Check(null, conn));
            Assert.Equal("Invalid licence " + nl, Check(new LinkLicenceEntity { LicenceGroup = "SYS" }, conn));
            // An empty connection string gets its own message, even for a complete licence.
            Assert.Equal("Invalid connection string " + nl, Check(Licence("SYS", 5, 0, 30), ""));

            // Wrong code, with the company name not valid, another request ID, expired, usage over the limit.
            Assert.Equal("Module: SYS. Licence code is invalid " + nl, Check(Licence("SYS", 0, 0, -1), conn));
            // HRM with more employees than allowed; POS; any other group, expired.
            TestDb.Execute("INSERT INTO HR_EMPLOYEE (EMP_ID, EMP_STATUS) VALUES (@p0, 'A'), (@p1, 'L')", "E1" + key, "E2" + key);
            Assert.Equal("Module: HRM. Licence code is invalid " + nl, Check(Licence("HRM", 0, 1, 30), conn));
            Assert.Equal("Module: POS. Licence code is invalid " + nl, Check(Licence("POS", 0, 0, 30), conn));
            Assert.Equal("Module: PAY. Licence code is invalid " + nl, Check(Licence("PAY", 0, 0, -1), conn));
            // A group too short for the key: the check fails and logs.
            Assert.Equal("Invalid Licence", Check(Licence("X", 5, 0, 30), conn));
        }

        [Fact]
        public void UsageCountsTheChecksCompareWithTheLimits()
        {
            string conn = BaseDAL.GetConnectionString();
            // HRM employee limit: active and on-leave employees count, terminated ones do not.
            int employees = SecurityDAL.GetActiveEmployeeCount(conn);
            TestDb.Execute("INSERT INTO HR_EMPLOYEE (EMP_ID, EMP_STATUS) VALUES (@p0, 'A'), (@p1, 'L'), (@p2, 'T')", "E1" + key, "E2" + key, "E3" + key);
            // The active and on-leave rows count, and the 'T' row does not, so the count rises by
            // 2.
            Assert.Equal(employees + 2, SecurityDAL.GetActiveEmployeeCount(conn));

            // HRM station usage: stations with the HRM station licence switched on.
            int stations = SecurityDAL.GetApplicationLicenceUsageCount("HRM", conn);
            // Three stations are added, but only the two with Value 'Y' count, giving the baseline
            // plus 2.
            TestDb.Execute("INSERT INTO LT_SYS_StationConfiguration (MachineName, ModuleID, Flag, Value) VALUES (@p0, 'HRM', 'HRMStationLicence_Active', 'Y'), "
                + "(@p1, 'HRM', 'HRMStationLicence_Active', 'Y'), (@p2, 'HRM', 'HRMStationLicence_Active', 'N')", "S1" + key, "S2" + key, "S3" + key);
            Assert.Equal(stations + 2, SecurityDAL.GetApplicationLicenceUsageCount("HRM", conn));
            // SYS always counts as used; an unknown group has no usage query.
            Assert.Equal(1, SecurityDAL.GetApplicationLicenceUsageCount("SYS", conn));
            // TNA is in use once an employee is mapped for the timesheet import.
            TestDb.Execute("INSERT INTO LT_ESS_TimesheetImport_EmployeeMapping (EMP_ID) VALUES (@p0)", "E1" + key);
            // One mapped employee is enough for TNA to answer 1.
            Assert.Equal(1, SecurityDAL.GetApplicationLicenceUsageCount("TNA", conn));
            // A group with no usage query throws rather than returning 0.
            Assert.ThrowsAny<Exception>(() => SecurityDAL.GetApplicationLicenceUsageCount("NONE", conn));

            // POS users: the hosts with a point-of-sale session open on this database.
            Assert.Equal(0, SecurityDAL.GetConcurrentPOSUserCount(conn));
            // The connection carries the point-of-sale application name and has pooling off, so
            // disposing it ends the server session. While it is open, the count is 1.
            using (var pos = new NpgsqlConnection(TestDb.ConnectionString + ";Pooling=false;Application Name=DraviZo - Point of Sales"))
            {
                pos.Open();
                Assert.Equal(1, SecurityDAL.GetConcurrentPOSUserCount(conn));
            }
        }

        [Fact]
        public void CompanyNameOnTheLicenceIsRefusedUnlessACompanyHasIt()
        {
            // The company exists but is flagged deleted, and the check below rejects its name.
            TestDb.Execute("INSERT INTO LT_SYS_Company (CompanyID, CompanyName, Deleted) VALUES (@p0, @p1, 1)", "D" + key, "Gone " + key);
            Assert.False(SecurityDAL.IsCompanyNameValid("Nobody " + key));
            Assert.False(SecurityDAL.IsCompanyNameValid("Gone " + key));
            Assert.False(SecurityDAL.IsCompanyNameValid(""));
            // A null name is rejected through the overload that takes a connection string.
            Assert.False(SecurityDAL.IsCompanyNameValid(null, BaseDAL.GetConnectionString()));
        }

        [Fact]
        public void LicenceRequestIsRefusedWhenTheDemoIsUsedAndTheOldLicenceExpired()
        {
            string client = "Client " + key;
            // Stores an expired version-14 SYS licence for the client under an older request ID.
            System2018DAL.ModuleLicence_UPDATE(new LinkLicenceEntity { CompanyName = client, ServerName = "SRV", DatabaseName = "db", MajorVersion = 14,
                RequestID = "old" + key, LicenceGroup = "SYS", MaxUsers = 1, ExpiryDate = DateTime.Today.AddDays(-1), LicenceKey = "OLD-NOT-A-KEY" });
            // A version-15 request for SYS and HRM under a new request ID, serialised as a JSON
            // list as the service receives it.
            var request = new[] { "SYS", "HRM" }.Select(g => new LinkLicenceEntity { LicenceGroup = g, CompanyName = client, ServerName = "SRV",
                DatabaseName = "db", MajorVersion = 15, Version = "15.00", RequestID = "new" + key, Username = "jdoe" }).ToList();

            string answer = SystemSecurityServiceBLL.ProcessLicenceRequest2018(JsonConvert.SerializeObject(request));
            // The refusal reason comes back in each entity's LicenceKey, one per requested group.
            Assert.Equal(new[] { "Cannot Issue Licence. Reason: Used", "Cannot Issue Licence. Reason: Used" },
                JsonConvert.DeserializeObject<List<LinkLicenceEntity>>(answer).Select(l => l.LicenceKey));
            // No new module licence is stored; the one row is the old licence.
            Assert.Equal(1L, TestDb.Scalar("SELECT count(*) FROM LT_LIC_ModuleLicence WHERE ClientName = @p0", client));
            // The request itself is still recorded, once, with its requester.
            Assert.Equal(1L, TestDb.Scalar("SELECT count(*) FROM LT_LIC_ModuleLicenceRequest WHERE ClientName = @p0 AND RequestedBy = 'jdoe'", client));
            // The denial note joins the reason, version, requester and request ID into one text.
            Assert.Equal("Licence request was denied. Reason: Used. <b>Version:</b> 15.00. <br>jdoe <br><b>RequestID:</b> new" + key,
                TestDb.Scalar("SELECT Notes FROM LT_SYS_Notes WHERE ModuleName = 'GENERATELICENCE' AND Notes LIKE @p0", "%new" + key));
        }

        [Fact]
        public void PortalCarriesOnlyUnexpiredLicencesToANewRequest()
        {
            string client = "Client " + key;
            // Builds one portal row for the client, varying only the group, major version, request
            // ID and days until expiry.
            Func<string, int, string, int, LinkLicenceEntity> row = (group, version, request, days) => new LinkLicenceEntity { CompanyName = client,
                ServerName = "SRV", DatabaseName = "db", MajorVersion = version, RequestID = request, LicenceGroup = group, MaxUsers = 2,
                MaximumEmployees = 9, ExpiryDate = DateTime.Today.AddDays(days), LicenceKey = "OLD-NOT-A-KEY", Username = "jdoe" };
            // A SYS request that expires today.
            LinkLicenceEntity sys = row("SYS", 15, "new" + key, 0);
            // A demo can be issued while the client has no earlier licence.
            Assert.True(System2018DAL.CanIssueDemoLicence(sys));
            System2018DAL.ModuleLicence_UPDATE(row("SYS", 14, "old" + key, 30));
            // The previous version holds a SYS licence valid for 30 more days and an HRM licence
            // that expired yesterday.
            System2018DAL.ModuleLicence_UPDATE(row("HRM", 14, "old" + key, -1));
            Assert.False(System2018DAL.CanIssueDemoLicence(sys));
            // Trailing spaces do not make another client database, as on SQL Server.
            sys.CompanyName = client + " ";
            Assert.False(System2018DAL.CanIssueDemoLicence(sys));
            sys.CompanyName = client;

            // A request ID that is already set comes back unchanged, and an empty one is replaced
            // with a generated value.
            Assert.Equal("new" + key, System2018DAL.LT_LIC_ModuleLicence_PrepareRequest(sys));
            Assert.NotEqual("", System2018DAL.LT_LIC_ModuleLicence_PrepareRequest(row("SYS", 15, "", 0)));
            Assert.Empty(System2018DAL.LT_LIC_ModuleLicence_SELECT(sys));
            // Calling this twice must not duplicate rows: Single below proves only one migrated
            // row exists.
            System2018DAL.MigratePreviousLicence(sys);
            System2018DAL.MigratePreviousLicence(sys);
            LinkLicenceEntity moved = System2018DAL.LT_LIC_ModuleLicence_SELECT(sys).Single();
            // Only the unexpired SYS licence moves to version 15 under the new request ID. It
            // keeps limits 2 and 9 and the 30-days-ahead expiry, and its licence key is emptied.
            Assert.Equal("SYS|15|new" + key + "|2|9||" + DateTime.Today.AddDays(30).ToString("yyyyMMdd"), string.Join("|", moved.LicenceGroup,
                moved.MajorVersion, moved.RequestID, moved.MaxUsers, moved.MaximumEmployees, moved.LicenceKey, moved.ExpiryDate.ToString("yyyyMMdd")));
        }

        [Fact]
        public void PortalLicenceWrittenToTheApplicationIsListedAndStillRefused()
        {
            string group = "P" + key;
            var licence = new LinkLicenceEntity { LicenceGroup = group, CompanyName = "Co " + key, MaxUsers = 3, MaximumEmployees = 7,
                ExpiryDate = new DateTime(2030, 1, 31), LicenceKey = "NOT-A-KEY", RequestID = "req" + key, DetailHTML = "<b>x</b>", LoggedInUserID = "uid" };
            System2018DAL.ApplicationLicence_UPDATE(licence);
            licence.MaxUsers = 4;
            // The second write updates the same group's row rather than adding one, so the listing
            // finds exactly one row with MaxUsers 4.
            System2018DAL.ApplicationLicence_UPDATE(licence);
            // Version and patch are set directly because ApplicationLicence_UPDATE is not shown to
            // write them. The listing joins them as "15.00.012" and reports major version 15.
            TestDb.Execute("UPDATE LT_SYS_ApplicationLicence SET Version = '15.00', PatchNumber = '012' WHERE LicenceGroup = @p0", group);
            LinkLicenceEntity l = System2018DAL.GetAllLicences("LinkWeb", "jdoe", "uid").Single(x => x.LicenceGroup == group);
            // The server, machine and database values come from the test connection rather than
            // the entity, and the username and user ID are echoed from the call's arguments.
            Assert.Equal("127.0.0.1|127.0.0.1|cyrino|Co " + key + "|4|7|20300131|NOT-A-KEY|req" + key + "|15.00.012|15|jdoe|uid", string.Join("|", l.ServerName,
                l.MachineName, l.DatabaseName, l.CompanyName, l.MaxUsers, l.MaximumEmployees, l.ExpiryDate.ToString("yyyyMMdd"), l.LicenceKey, l.RequestID,
                l.Version, l.MajorVersion, l.Username, l.LoggedInUserID));
            // The stored key is not valid, so the module check still refuses.
            Assert.Equal("Invalid licence " + nl, System2018BLL.ValidateLicenceByModule(group));
        }

        [Fact]
        public void RequestIDIdentifiesThisServerAndDatabase()
        {
            Assert.Equal("127.0.0.1|cyrino", System2018DAL.GetServerDatabaseIdentifier());
            string identifier = System2018DAL.GetServiceBrokerServerAndDatabaseIdentifier();
            // The identifier is a GUID followed by the server and the database, separated by '|'.
            Assert.Matches("^[0-9a-f-]{36}\\|127\\.0\\.0\\.1\\|cyrino$", identifier);
            string requestID = System2018DAL.GetRequestID();
            // The request ID is the first 50 characters of the encrypted identifier.
            Assert.Equal(CryptorEngineBLL.Encrypt(identifier).Substring(0, 50), requestID);
            LicenceRow("R" + key);
            // The request ID is written into licence rows, including the one just added.
            System2018DAL.UpdateRequestID();
            Assert.Equal(requestID, TestDb.Scalar("SELECT RequestID FROM LT_SYS_ApplicationLicence WHERE LicenceGroup = @p0", "R" + key));
        }

        [Fact]
        public void IssuedLicencesAreFoundByIDAndByTheirTerms()
        {
            string company = "Co " + key;
            Guid id = Guid.NewGuid();
            var licence = new LTLicence { ID = id.ToString(), CompanyName = company, Database = "db", Server = "SRV", ModuleName = "V3", LicenceKey = "NOT-A-KEY",
                NumberOfUsers = 5, NumberOfEmployees = 10, MajorVersion = "15", ExpiryDate = new DateTime(2030, 1, 31, 13, 0, 0), UserGenerated = "jdoe",
                Notes = "first", Email = "jdoe@example.test" };
            // Saving with an existing ID returns that ID.
            Assert.Equal(id, SecurityDAL.LT_LICENCE_UPDATE(licence));
            LTLicence back = SecurityDAL.GetLicenceByID(id.ToString());
            Assert.Equal(company + "|db|SRV|5|10|15|20300131 13:00|NOT-A-KEY|first|jdoe@example.test", string.Join("|", back.CompanyName, back.Database,
                back.Server, back.NumberOfUsers, back.NumberOfEmployees, back.MajorVersion, back.ExpiryDate.ToString("yyyyMMdd HH:mm"), back.LicenceKey, back.Notes, back.Email));
            // The stored expiry is 13:00, and a lookup with midnight of the same day still matches
            // it.
            Assert.Equal(id.ToString(), SecurityDAL.GetActiveLicence(company, "db", "SRV", 5, 10, new DateTime(2030, 1, 31)).ID);

            // A licence without ID is added (the ID given, none, comes back); the newest one matching is the active one.
            licence.ID = null;
            licence.LicenceKey = "NEWER-NOT-A-KEY";
            Assert.Equal(Guid.Empty, SecurityDAL.LT_LICENCE_UPDATE(licence));
            // Of the two matching licences, the one saved last is returned.
            Assert.Equal("NEWER-NOT-A-KEY", SecurityDAL.GetActiveLicence(company, "db", "SRV", 5, 10, new DateTime(2030, 1, 31, 8, 0, 0)).LicenceKey);
            // A different expiry day, or a different user count on the next check, matches nothing
            // and gives an entity whose ID is null rather than a null entity.
            Assert.Null(SecurityDAL.GetActiveLicence(company, "db", "SRV", 5, 10, new DateTime(2030, 2, 1)).ID);
            Assert.Null(SecurityDAL.GetActiveLicence(company, "db", "SRV", 6, 10, new DateTime(2030, 1, 31)).ID);
        }

        [Fact]
        public void DiscountIsAppliedToAPriceQuoteLineAndTokensAreRefused()
        {
            // 3 × 250 = 750, and 10% of that is the 75.00 asserted below.
            Guid line = (Guid)TestDb.Scalar("INSERT INTO LT_LIC_PriceQuoteDetail (PriceQuoteID, Quantity, UnitPrice, DiscountPercent) VALUES (@p0, 3, 250, 10) RETURNING ID", key);
            // A line with no discount percent, for which ApplyDiscount reports that there is
            // nothing to apply.
            Guid none = (Guid)TestDb.Scalar("INSERT INTO LT_LIC_PriceQuoteDetail (PriceQuoteID, Quantity, UnitPrice) VALUES (@p0, 1, 99) RETURNING ID", key);
            Assert.Equal("Discount of 10% applied: 75.00", System2018DAL.ApplyDiscount("jdoe", line.ToString()));
            Assert.Equal("75.00|jdoe", TestDb.Scalar("SELECT DiscountAmount || '|' || ModifiedBy FROM LT_LIC_PriceQuoteDetail WHERE ID = @p0", line));
            Assert.Equal("No valid discount to apply.", System2018DAL.ApplyDiscount("jdoe", none.ToString()));
            // An ID that is not a GUID is reported as not found rather than throwing.
            Assert.Equal("Price quote line not found.", System2018DAL.ApplyDiscount("jdoe", "no such line"));

            // Null, empty and the placeholder token are all refused.
            Assert.False(SystemSecurityServiceBLL.IsTokenValid(null));
            Assert.False(SystemSecurityServiceBLL.IsTokenValid(""));
            Assert.False(SystemSecurityServiceBLL.IsTokenValid("your_security_token"));
        }

        private Guid BackupRow(string status, int ftpUpload)
        {
            // ProcessSource holds the key, so the batch run with this key sees only these rows and
            // Dispose removes them.
            return (Guid)TestDb.Scalar("INSERT INTO LT_SYS_DatabaseBackupLog (CompanyID, ServerName, Filename, FullFilename, Status, FTPUpload, ProcessSource) "
                + "VALUES ('1001', 'SRV', @p0, @p1, @p2, @p3, @p4) RETURNING ID", key + ".bak", "/tmp/" + key + ".bak", status, ftpUpload, key);
        }

        [Fact]
        public void LicenceServiceRefusesAndTheCentralBackupBatchStops()
        {
            // The fault goes on as a plain exception: Mono cannot serialise a FaultException for the log.
            Exception fault = Assert.Throws<Exception>(() => WEBServicesBLL.GetFTPIntegrationRules("1001", "Co " + key, "FTPUpload"));
            Assert.Equal("Licence service stand-in: request refused", fault.Message);

            // The server's time is taken before the run, so the log count below sees only entries
            // written from here on.
            object start = TestDb.Scalar("SELECT localtimestamp");
            Guid upload = BackupRow("Waiting for FTP Upload", 1);
            Guid delete = BackupRow("Waiting for FTP Delete", 0);
            FTPManagerBLL.ProcessDatabaseBackupFTPJob(key);
            // Both rows keep their status and FTP flag, because the batch stops when the licence
            // service refuses.
            Assert.Equal("Waiting for FTP Upload|1", TestDb.Scalar("SELECT Status || '|' || FTPUpload FROM LT_SYS_DatabaseBackupLog WHERE ID = @p0", upload));
            Assert.Equal("Waiting for FTP Delete|0", TestDb.Scalar("SELECT Status || '|' || FTPUpload FROM LT_SYS_DatabaseBackupLog WHERE ID = @p0", delete));
            // The refusal is logged as an Error with the same message.
            Assert.NotEqual(0L, TestDb.Scalar("SELECT count(*) FROM LT_SYS_Log WHERE Message = @p0 AND Status = 'Error' AND LogDate >= @p1", fault.Message, start));
        }
    }
}
