/*
 * Exercises menu access checks inside simulated web requests, and the security, menu, company,
 * token, lookup and workflow data calls, against a live test database. Each test builds users,
 * roles and menu rights through the static helpers AddUser, Grant and AddMenu. Every row name
 * starts with the test's own random tag, and Dispose calls Cleanup to remove everything matching
 * it. WebHost runs a delegate as one request and keeps its session between runs. The tests use
 * that both to read the refusal message and to show that rights are held per session.
 */
using System;
using System.Linq;
using CYRINO.CORE.DAL;
using CYRINO.CORE.Entities;
using Xunit;
using static CYRINO.CORE.BLL.LTBaseWebBLL;

namespace CYRINO.CORE.Tests
{
    // J8: menu access checks in requests of the ASP.NET host, and the security, menu, organisation,
    // lookup and workflow DAL calls. Rows are named after a per-test tag and removed afterwards.
    public class SecurityTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own tag, such as "s"
        /// followed by eight hex digits. Every name written below starts with it, so Cleanup's
        /// pattern tag + "%" finds it.
        /// </summary>
        private readonly string tag = "s" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public void Dispose()
        {
            // xUnit calls this after each test whether it passed or failed, so rows do not stay
            // behind for later runs.
            Cleanup(tag);
        }

        /// <summary>A membership user of LinkWeb with the given default company (no details row when company is null).</summary>
        internal static Guid AddUser(string name, string company, string email = null)
        {
            Guid id = Guid.NewGuid();
            // The application insert ignores conflicts, so every call shares one row. The user and
            // membership rows take the new id, and @p0 to @p3 are the arguments in order. The
            // ::text casts give the possibly null company a type, and the WHERE clause then skips
            // the details row.
            TestDb.Execute("INSERT INTO aspnet_Applications (ApplicationName) VALUES ('LinkWeb') ON CONFLICT DO NOTHING;" +
                "INSERT INTO aspnet_Users (UserId, ApplicationId, UserName) SELECT @p0, ApplicationId, @p1 FROM aspnet_Applications WHERE ApplicationName = 'LinkWeb';" +
                "INSERT INTO aspnet_Membership (UserId, Email) VALUES (@p0, @p2);" +
                "INSERT INTO LT_SYS_User (ID, Name, DefaultCompanyID) SELECT @p0, @p1, @p3::text WHERE @p3::text IS NOT NULL", id, name, email, company);
            return id;
        }

        /// <summary>Puts the user in the role and gives the role these rights (Active, Add, Edit, Delete as 0/1) on the menu.</summary>
        internal static void Grant(Guid user, string role, string menu, params int[] rights)
        {
            // The menu must exist before rights are given on it. AddMenu ignores an existing code,
            // so granting several roles on one menu only adds it once.
            AddMenu(menu, "SYS");
            // Role and role membership ignore conflicts, so one role can be granted on several
            // menus. Rights must hold at least four values or rights[3] throws, and they fill the
            // last four columns in order.
            TestDb.Execute("INSERT INTO aspnet_Roles (ApplicationId, RoleName) SELECT ApplicationId, @p1 FROM aspnet_Applications WHERE ApplicationName = 'LinkWeb' ON CONFLICT DO NOTHING;" +
                "INSERT INTO aspnet_UsersInRoles SELECT @p0, RoleId FROM aspnet_Roles WHERE RoleName = @p1 ON CONFLICT DO NOTHING;" +
                "INSERT INTO LT_SYS_RoleMenuAccess VALUES ('LinkWeb', @p1, @p2, @p3, @p4, @p5, @p6)", user, role, menu, rights[0], rights[1], rights[2], rights[3]);
        }

        /// <summary>
        /// Its name is the code followed by " menu", which the refusal messages and the menu list
        /// test read back.
        /// </summary>
        internal static void AddMenu(string menu, string group, int order = 0)
        {
            TestDb.Execute("INSERT INTO LT_SYS_Menu (ApplicationName, MenuCode, MenuName, MenuGroup, DisplayOrder) VALUES ('LinkWeb', @p0, @p0 || ' menu', @p1, @p2) ON CONFLICT DO NOTHING", menu, group, order);
        }

        internal static void Cleanup(string tag)
        {
            // Notifications are deleted first because they are found through the user rows that
            // the next statement deletes. Every other table is cleared by matching its own name or
            // code column against the tag pattern.
            TestDb.Execute("DELETE FROM LT_SYS_MSG_Notifications WHERE Reference IN (SELECT UserId::text FROM aspnet_Users WHERE UserName LIKE @p0);" +
                "DELETE FROM aspnet_Users WHERE UserName LIKE @p0; DELETE FROM aspnet_Roles WHERE RoleName LIKE @p0;" +
                "DELETE FROM aspnet_Applications WHERE ApplicationName LIKE @p0;" +
                "DELETE FROM LT_SYS_RoleMenuAccess WHERE ROLE_NAME LIKE @p0; DELETE FROM LT_SYS_Menu WHERE MenuCode LIKE @p0;" +
                "DELETE FROM LT_SYS_Company WHERE CompanyID LIKE @p0; DELETE FROM LT_SYS_Lookup WHERE LookupType LIKE @p0;" +
                "DELETE FROM LT_SYS_SecurityToken WHERE UserName LIKE @p0; DELETE FROM LT_SYS_UserWorkflow WHERE ID LIKE @p0;" +
                "DELETE FROM LT_SYS_Organisation WHERE ID LIKE @p0", tag + "%");
        }

        /// <summary>The message the login page shows after a refusal.</summary>
        private static string Message(WebHost web)
        {
            // Runs a request for the login page with no query and reads the text the refused
            // request left in the session. This only works on the same WebHost, because its
            // session carries over between runs.
            return web.Run(() => SessionGetString("SystemErrorMessageText"), "", "Account/login.aspx");
        }

        [Fact]
        public void UserReachesTheGrantedMenuAndIsRefusedAnother()
        {
            Guid id = AddUser(tag + "u", "1001");
            // Rights 1,1,1,0 give Active, Add and Edit on A but not Delete. B is created below
            // with no rights for this user.
            Grant(id, tag + "R", tag + "A", 1, 1, 1, 0);
            AddMenu(tag + "B", "SYS");
            var web = new WebHost(tag + "u", id);
            string query = "a=" + tag + "A&b=" + tag + "B";
            // Both checks on A pass without redirecting, so the request ends with 200, A reports
            // True and B reports False.
            Assert.Equal("True|False", web.Run(() =>
            {
                CheckUserAccess(GetQueryString("a"));
                CheckUserEditAccess(GetQueryString("a"));
                return UserHasAccessToMenu(GetQueryString("a")) + "|" + UserHasAccessToMenu(GetQueryString("b"), false);
            }, query));
            Assert.Equal(200, web.Status);

            // The refused check redirects with 302 and stores the message that the next request on
            // this session reads.
            web.Run(() => { CheckUserAccess(GetQueryString("b")); return ""; }, query);
            Assert.Equal(302, web.Status);
            // Without any rights row for B, the expected message names only the menu code, unlike
            // the name(code) form in the next test.
            Assert.Equal("Access Denied. User [" + tag + "u] does not have access to menu: [" + tag + "B]", Message(web));
        }

        [Fact]
        public void InactiveMenuAndEditAreRefusedAndRightsAreReadOncePerSession()
        {
            Guid id = AddUser(tag + "u", "1001");
            // Active is 0 here, so the menu is refused even though Add, Edit and Delete are all 1.
            Grant(id, tag + "R1", tag + "I", 0, 1, 1, 1);
            // V is active but its Edit right is 0, so only the edit check fails.
            Grant(id, tag + "R1", tag + "V", 1, 0, 0, 0);
            var web = new WebHost(tag + "u", id);
            web.Run(() => { CheckUserAccess(GetQueryString("m")); return ""; }, "m=" + tag + "I");
            Assert.Equal(302, web.Status);
            Assert.Equal("Access Denied. User [" + tag + "u] does not have access to menu: [" + tag + "I menu(" + tag + "I)]", Message(web));
            web.Run(() => { CheckUserEditAccess(GetQueryString("m")); return ""; }, "m=" + tag + "V");
            Assert.Equal(302, web.Status);
            Assert.Equal("Access Denied. User [" + tag + "u] does not have access to EDIT. Menu: [" + tag + "V menu(" + tag + "V)]", Message(web));

            // A second role adds its rights to the first; a session keeps the list it read first.
            Grant(id, tag + "R2", tag + "V", 0, 0, 1, 0);
            // Reads the rights on the menu named in the query through the session helper and
            // prints Active, Add and Edit.
            Func<string> rights = () => { var e = GetUserAccessEntity(GetQueryString("m")); return e.Active + "," + e.AllowAdd + "," + e.AllowEdit; };
            // The reused session still shows R1's rights alone.
            Assert.Equal("True,False,False", web.Run(rights, "m=" + tag + "V"));
            // A new host reads again and sees both roles combined right by right. R1 gives Active
            // (1,0,0,0) and R2 gives Edit (0,0,1,0), so the result is True,False,True.
            Assert.Equal("True,False,True", new WebHost(tag + "u", id).Run(rights, "m=" + tag + "V"));
            // The DAL call is given the id in upper case and still finds the rights. Delete stays
            // false because neither role grants it.
            UserAccessEntity one = SecurityDAL.GetUserAccess(id.ToString().ToUpper(), tag + "V");
            Assert.True(one.Active && one.AllowEdit && !one.AllowDelete);
        }

        [Fact]
        public void UsersAreCreatedReadUpdatedAlertedAndUnlocked()
        {
            // With a null company no LT_SYS_User row exists yet, so the create call below makes
            // it.
            Guid id = AddUser(tag + "u", null);
            string sid = id.ToString();
            SecurityDAL.LT_SYS_User_CREATE(new LTUser { ID = sid, DefaultCompanyID = tag + "C", Name = "Ann", Email = "ann@cyrino.test", Phone = "555", EnableEmailTFA = true });
            LTUser u = SecurityDAL.LT_SYS_User_SelectByID(sid);
            // The expected values show the new user approved and not locked out, with password
            // format 0 and the primary company equal to the default company.
            Assert.Equal(new object[] { sid, tag + "u", "Ann", "ann@cyrino.test", "555", tag + "C", tag + "C", true, false, true, 0 },
                new object[] { u.ID, u.UserName, u.Name, u.Email, u.Phone, u.DefaultCompanyID, u.PrimaryCompanyID, u.IsApproved, u.IsLockedOut, u.EnableEmailTFA, u.PasswordFormat });

            u.Name = "Ann B";
            u.IsLockedOut = true;
            // ResetPassword is written through the update and is read back below as
            // ForcePasswordChange.
            u.ResetPassword = true;
            u.LoggedInUserID = Guid.NewGuid().ToString();
            // The update returns the id of the user it changed.
            Assert.Equal(sid, new SecurityDAL().LT_SYS_USER_UPDATE(u));
            // The user name is passed upper-cased, so the lookup must ignore case.
            LTUser byName = SecurityDAL.GetUserDetailsByUserName(tag.ToUpper() + "U", "LinkWeb");
            Assert.Equal("Ann B|True|True", byName.Name + "|" + byName.IsLockedOut + "|" + byName.ForcePasswordChange);

            // The lock alert queues a notification that is referenced by the user id and addressed
            // to the user's email.
            SecurityDAL.UserLockedAlert(sid, tag + "C");
            Assert.Equal("ann@cyrino.test", TestDb.Scalar("SELECT ToAddress FROM LT_SYS_MSG_Notifications WHERE Reference = @p0 AND EmailType = 'UserAccountLockedOut'", sid));
            SecurityDAL.LT_SYS_UnlockUser(sid);
            SecurityDAL.RemoveForcePasswordChange(sid);
            // After a salt and hash are stored, the password format reads back as 1.
            SecurityDAL.UpdateASPNETUserPasswordToHashed(sid, "salt", "hash");
            u = SecurityDAL.LT_SYS_User_SelectByID(sid);
            Assert.Equal("False|False|1", u.IsLockedOut + "|" + u.ForcePasswordChange + "|" + u.PasswordFormat);
            // An unknown id gives an entity whose ID is null, not a null entity.
            Assert.Null(SecurityDAL.LT_SYS_User_SelectByID(Guid.NewGuid().ToString()).ID);
        }

        [Fact]
        public void RolesMenusAndUserListsFollowTheActiveRights()
        {
            Guid id = AddUser(tag + "u", "1001");
            // M2 is active only, M1 is active with Add, and M3 is inactive, so M3 must not appear
            // in any list below.
            Grant(id, tag + "R", tag + "M2", 1, 0, 0, 0);
            Grant(id, tag + "R", tag + "M1", 1, 1, 0, 0);
            Grant(id, tag + "R", tag + "M3", 0, 0, 0, 0);
            // M2 moves to DisplayOrder 1 and a group of its own, while M1 keeps order 0, so M1 is
            // listed first.
            TestDb.Execute("UPDATE LT_SYS_Menu SET DisplayOrder = 1, MenuGroup = @p1 WHERE MenuCode = @p0", tag + "M2", tag + "G");

            // The menu name is the code plus " menu", so its first word gives the code back.
            Assert.Equal(new[] { tag + "M1", tag + "M2" }, MenuDAL.LT_SYS_Menu_ListByUserID(id.ToString(), "LinkWeb").Select(m => m.MenuName.Split(' ')[0]));
            // The user appears in the lookup for group G because it holds active rights on M2
            // there. A group with no menus gives an empty list.
            Assert.Contains(SecurityDAL.GetUserLookup(tag + "G"), l => l.ID == id.ToString() && l.Description == tag + "u");
            Assert.Empty(SecurityDAL.GetUserLookup(tag + "X"));
            // Read by user name and menu code. M1 was granted Active and Add only.
            RoleMenuAccessEntity rma = SecurityDAL.LT_SYS_RoleMenuAccess_SELECT(new RoleMenuAccessEntity { ApplicationName = "LinkWeb", UserName = tag + "u", MenuCode = tag + "M1" });
            Assert.True(rma.Active && rma.AllowAdd && !rma.AllowEdit);
            Assert.Equal(tag + "M1 menu", rma.MenuDescription);

            // An application of its own, so no other test's roles and menus get rows.
            TestDb.Execute("INSERT INTO aspnet_Applications (ApplicationName) VALUES (@p0);" +
                "INSERT INTO aspnet_Roles (ApplicationId, RoleName) SELECT ApplicationId, @p0 FROM aspnet_Applications WHERE ApplicationName = @p0;" +
                "INSERT INTO LT_SYS_Menu (ApplicationName, MenuCode) VALUES (@p0, @p0)", tag + "P");
            // Creating role-menu rows for the separate application must add the role's row on its
            // menu with every right 0. The Scalar reads that one row and expects the sum 0.
            Assert.True(new SecurityDAL().LT_ROLEMENU_CREATE(tag + "P"));
            Assert.Equal(0, Convert.ToInt32(TestDb.Scalar("SELECT Active + AllowAdd + AllowEdit + AllowDelete FROM LT_SYS_RoleMenuAccess WHERE APPLICATION_NAME = @p0", tag + "P")));

            // The role id is read as text because the delete call takes strings.
            string role = TestDb.Scalar("SELECT RoleId::text FROM aspnet_Roles WHERE RoleName = @p0", tag + "R").ToString();
            SecurityDAL.LT_SYS_UsersInRole_Delete(id.ToString(), Guid.NewGuid().ToString(), role);
            // With the user out of its only role, no rights remain.
            Assert.Empty(SecurityDAL.GetUserAccess(id.ToString()));
        }

        [Fact]
        public void CompaniesTokensMessagesLookupsAndWorkflow()
        {
            Guid id = AddUser(tag + "u", tag + "C1", "u@cyrino.test");
            // The third company is marked deleted. The user is linked to all three companies and
            // to an organisation that has a message.
            TestDb.Execute("INSERT INTO LT_SYS_Company (CompanyID, CompanyName) VALUES (@p0 || '1', 'One'), (@p0 || '2', 'Two'), (@p0 || '3', 'Gone');" +
                "UPDATE LT_SYS_Company SET Deleted = 1 WHERE CompanyID = @p0 || '3';" +
                "INSERT INTO LT_SYS_UserCompany SELECT @p1, CompanyID FROM LT_SYS_Company WHERE CompanyID LIKE @p0 || '%';" +
                "INSERT INTO LT_SYS_Organisation VALUES (@p0, 'Org', 'Closed on Friday'); UPDATE LT_SYS_User SET OrganisationID = @p0, Phone = '555' WHERE ID = @p1",
                tag + "C", id);
            string user = tag + "u";
            // Only the two companies that are not deleted are listed.
            Assert.Equal("One,Two", string.Join(",", SecurityDAL.GetUserCompanyList(user, "LinkWeb").Select(c => c.CompanyName)));
            Assert.True(SecurityDAL.UserHasAccessToCompany(user, tag + "C2", "LinkWeb"));
            // C9 was never linked, so access is refused.
            Assert.False(SecurityDAL.UserHasAccessToCompany(user, tag + "C9", "LinkWeb"));
            SecurityDAL.UpdateUserCompany(tag + "C2", user, "LinkWeb");
            // The last argument names the column to read, so the default company reads back as the
            // one just set.
            Assert.Equal(tag + "C2", SecurityDAL.GetUserCompany(user, "LinkWeb", "DefaultCompanyID"));
            // Contact details join the user name, email and phone with commas.
            Assert.Equal(user + ", u@cyrino.test, 555", SecurityDAL.GetUserContactDetails(user, "LinkWeb"));
            // Only the start is checked because the database part depends on the connection.
            Assert.StartsWith("Company: Two (" + tag + "C2), Database: ", SecurityDAL.GetEmailAlertIdentifier(tag + "C2"));
            Assert.Equal("Closed on Friday", OrganisationDAL.LT_SYS_Organisation_GetMessage("LinkWeb", user));

            // The token is the id of the new row, which is why the update below casts it to uuid.
            string token = SecurityDAL.GetSecurityToken(user, "reset");
            Assert.True(SecurityDAL.IsSecurityTokenValid(token));
            Assert.False(SecurityDAL.IsSecurityTokenValid(""));
            // An expiry set to the current time already counts as expired.
            TestDb.Execute("UPDATE LT_SYS_SecurityToken SET ExpiryDate = now() WHERE ID = @p0::uuid", token);
            Assert.False(SecurityDAL.IsSecurityTokenValid(token));

            // A and O have no company, and O is inactive. X belongs only to company X.
            TestDb.Execute("INSERT INTO LT_SYS_Lookup (LookupType, ID, Description, CompanyID, Active) VALUES (@p0, 'A', 'Any', NULL, 1), (@p0, 'O', 'Old', NULL, 0), (@p0, 'X', 'Other', 'X', 1)", tag + "L");
            // For company C1 the drop-down gives the rows with no company, including the inactive
            // one with its flag.
            Assert.Equal("A:True,O:False", string.Join(",", CommonDAL.LT_SYS_DropDown_LIST(tag + "C1", id.ToString(), tag + "L").Select(l => l.ID + ":" + l.Active)));
            // The extra true limits the list to active rows.
            Assert.Equal("A", string.Join(",", CommonDAL.LT_SYS_DropDown_LIST(tag + "C1", id.ToString(), tag + "L", true).Select(l => l.ID)));
            // For company X the lookup adds X's own row to the rows with no company.
            Assert.Equal("A,X", string.Join(",", CommonDAL.GetLookup("LinkWeb", "X", tag + "L").Select(l => l.ID)));

            WorkflowDAL.LT_SYS_UserWorkflow_Update(tag + "W", id.ToString(), "WF1");
            // The second update replaces the workflow of the same ID rather than adding a row, so
            // a single WorkflowID, WF2, is read.
            WorkflowDAL.LT_SYS_UserWorkflow_Update(tag + "W", id.ToString(), "WF2");
            Assert.Equal("WF2", TestDb.Scalar("SELECT WorkflowID FROM LT_SYS_UserWorkflow WHERE ID = @p0", tag + "W"));
            WorkflowDAL.LT_SYS_UserWorkflow_DELETE(tag + "W", id.ToString());
            // Scalar gives null once the delete leaves no row.
            Assert.Null(TestDb.Scalar("SELECT WorkflowID FROM LT_SYS_UserWorkflow WHERE ID = @p0", tag + "W"));
        }

        [Fact]
        public void ServerLoginChecksAnswerForTheConfiguredLogin()
        {
            // Both calls use the decrypted connection string that the program itself uses.
            string connection = BaseDAL.GetDecryptedConnectionString();
            // The configured login is expected to lack server admin rights. Creating a login
            // therefore returns the server's error text, containing "permission denied", instead
            // of throwing.
            Assert.False(SecurityDAL.IsUserSYSAdmin(connection));
            Assert.Contains("permission denied", SecurityDAL.CreateSQLLogin(connection));
        }
    }
}
