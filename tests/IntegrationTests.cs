/*
 * Runs the integration data layer and the OAuth helper against the test database. Each test
 * inserts its own rows tagged with a fresh random key and calls the DAL methods in the order a
 * scheduler or page would: list, process, then finalise or record an error. It then reads the
 * stored columns back with concat_ws or string_agg, so one assertion covers several fields. The
 * OAuth tests rebuild the expected signature base string by hand and sign it with the local Encode
 * and Digest helpers. The helper's output is thus compared with an independent calculation, not a
 * stored value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using CYRINO.CORE.BLL;
using CYRINO.CORE.DAL;
using CYRINO.CORE.Entities;
using Xunit;

namespace CYRINO.CORE.Tests
{
    /// <summary>
    /// Integration (J18): process maintenance, the link API, web API calls, file exports, AR submit,
    /// API authorisation, FTP upload rules and the OAuth 1.0 signature.
    /// </summary>
    public class IntegrationTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own twelve-hex-digit
        /// key for the rows it inserts and deletes.
        /// </summary>
        private readonly string key = Guid.NewGuid().ToString("N").Substring(0, 12);

        // RFC 5849 3.6: every byte but the unreserved characters as %XX, upper case.
        private static string Encode(string value)
        {
            // && binds before ||, so a byte stays as-is only when it is an ASCII letter or digit
            // or one of - . _ ~. Every other byte, including each byte of a multi-byte UTF-8
            // character, becomes %XX: "@" is %40 and a space is %20.
            return string.Concat(Encoding.UTF8.GetBytes(value).Select(b => char.IsLetterOrDigit((char)b) && b < 128 || "-._~".IndexOf((char)b) >= 0 ? ((char)b).ToString() : "%" + b.ToString("X2")));
        }

        // RFC 5849 3.4.2 with the HMAC the code names in oauth_signature_method (HMAC-SHA256): the
        // base64 digest of the base string under "consumer secret&token secret".
        private static string Digest(string baseString, string consumerSecret, string tokenSecret)
        {
            // The key joins the encoded consumer and token secrets with "&". Reading the base
            // string as ASCII works because, once encoded, it holds only ASCII characters.
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.ASCII.GetBytes(Encode(consumerSecret) + "&" + Encode(tokenSecret))))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString)));
        }

        [Fact]
        public void OAuthSignatureMatchesTheWorkedExample()
        {
            // RFC 5849 3.4.1: method, base URI and the sorted, encoded parameters (query and oauth_*).
            const string baseString = "GET&http%3A%2F%2Fphotos.example.net%2Fphotos&file%3Dvacation.jpg%26oauth_consumer_key%3Ddpf43f3p2l4k3l03"
                + "%26oauth_nonce%3Dkllo9940pd9333jh%26oauth_signature_method%3DHMAC-SHA256%26oauth_timestamp%3D1191242096"
                + "%26oauth_token%3Dnnch734d00sl2jdk%26oauth_version%3D1.0%26size%3Doriginal";
            // The method is given in lower case while the base string begins GET, so the helper
            // must upper-case it; the query's two parameters are sorted in among the oauth_* ones.
            string signature = OAuthHelper.GenerateSignature(new Uri("http://photos.example.net/photos?size=original&file=vacation.jpg"), "get",
                "dpf43f3p2l4k3l03", "kd94hf93k423kf44", "kllo9940pd9333jh", "1191242096", "nnch734d00sl2jdk", "pfsferu6ol9j7j98", "1.0");
            // The helper returns the signature already percent-encoded, hence Encode around the
            // expected digest.
            Assert.Equal(Encode(Digest(baseString, "kd94hf93k423kf44", "pfsferu6ol9j7j98")), signature);

            // The header signs with its own timestamp and nonce; a non-default port stays in the base URI.
            var item = new IntegrationWebAPIEntity { APIURL = "https://api.example.com:8443/v1/items?q=1", RequestMethod = "POST", AuthorizationRealm = "ACCT1",
                AuthorizationConsumerKey = "ck", AuthorizationConsumerSecret = "cs", AuthorizationAccessToken = "at", AuthorizationTokenSecret = "ts" };
            string header = OAuthHelper.GenerateAuthorisationHeader(item);
            // Pulls the quoted value of one header field, such as oauth_nonce, or an empty string
            // when the field is absent.
            Func<string, string> field = name => Regex.Match(header, name + "=\"([^\"]*)\"").Groups[1].Value;
            Assert.StartsWith("OAuth realm=\"ACCT1\",oauth_consumer_key=\"ck\",oauth_token=\"at\",oauth_signature_method=\"HMAC-SHA256\"", header);
            // Rebuilt from the header's own nonce and timestamp; the port stays in the base URI
            // while the query moves into the sorted parameters as q=1.
            string expected = "POST&" + Encode("https://api.example.com:8443/v1/items") + "&" + Encode("oauth_consumer_key=ck&oauth_nonce=" + field("oauth_nonce")
                + "&oauth_signature_method=HMAC-SHA256&oauth_timestamp=" + field("oauth_timestamp") + "&oauth_token=at&oauth_version=1.0&q=1");
            // The header carries the signature encoded, so it is unescaped before it is compared
            // with the raw base64 digest.
            Assert.Equal(Digest(expected, "cs", "ts"), Uri.UnescapeDataString(field("oauth_signature")));
            // The timestamp must be Unix seconds taken during this test: at most 60 seconds old
            // and at most one second ahead.
            Assert.InRange(long.Parse(field("oauth_timestamp")), DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60, DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 1);

            string nonce = OAuthHelper.GenerateNonce();
            // The nonce must be base64 of 20 bytes, and two calls must differ.
            Assert.Equal(20, Convert.FromBase64String(nonce).Length);
            Assert.NotEqual(nonce, OAuthHelper.GenerateNonce());
        }

        [Fact]
        public void OAuthSignatureEncodesDecodedParametersInByteOrder()
        {
            // RFC 5849 3.4.1.3: query names and values are decoded (a value may hold "="), then every
            // name, value and secret is encoded from its first character and sorted in byte order.
            string signature = OAuthHelper.GenerateSignature(new Uri("https://api.test/v1/people?Region=EU&page=2&fields=id,name&email=ann@x.test&q=a=b+c!&limit=10"), "GET",
                "ck", "/Qx8+secret=", "n0nce", "1700000000");
            // Each parameter is encoded once when paired, and the joined list is encoded again, so
            // "@" in the e-mail becomes %40 and then %2540. "+" in q is decoded to a space before
            // becoming %20. "Region" sorts first because upper-case R comes before every
            // lower-case letter in byte order.
            string baseString = "GET&" + Encode("https://api.test/v1/people") + "&" + Encode("Region=EU&email=ann%40x.test&fields=id%2Cname&limit=10&oauth_consumer_key=ck"
                + "&oauth_nonce=n0nce&oauth_signature_method=HMAC-SHA256&oauth_timestamp=1700000000&page=2&q=a%3Db%20c%21");
            // No token, token secret or version was passed, so the base string has no oauth_token
            // or oauth_version, and the key holds only the consumer secret and the separator.
            Assert.Equal(Encode(Digest(baseString, "/Qx8+secret=", "")), signature);
        }

        [Fact]
        public void ProcessesStartOnceUntilStopped()
        {
            // Three processes under this test's key: one enabled with no end, one disabled, and
            // one enabled whose end passed a day ago; only the first may start.
            TestDb.Execute("INSERT INTO LT_SYS_ProcessMaintenance (ProcessSource, Code, FrequencyInSeconds, EndingAt, Enabled) VALUES "
                + "(@p0, 'Import', 30, NULL, 1), (@p0, 'Off', 30, NULL, 0), (@p0, 'Ended', 30, localtimestamp - interval '1 day', 1)", key);
            ProcessMaintenanceEntity process = IntegrationDAL.LT_SYS_ProcessMaintenance_GetProcessesToStart(key).Single();
            // A NULL EndingAt is read back as DateTime.MinValue.
            Assert.Equal(new object[] { "Import", 30, true, DateTime.MinValue }, new object[] { process.Code, process.FrequencyInSeconds, process.Enabled, process.EndingAt });

            // After Start none of the source's processes are offered again until Stop, and a
            // status such as Pause throws.
            IntegrationDAL.ProcessMaintenance_StatusUpdate("Start", key);
            Assert.Empty(IntegrationDAL.LT_SYS_ProcessMaintenance_GetProcessesToStart(key));
            IntegrationDAL.ProcessMaintenance_StatusUpdate("Stop", key);
            Assert.Single(IntegrationDAL.LT_SYS_ProcessMaintenance_GetProcessesToStart(key));
            Assert.ThrowsAny<Exception>(() => IntegrationDAL.ProcessMaintenance_StatusUpdate("Pause", key));
            TestDb.Execute("DELETE FROM LT_SYS_ProcessMaintenance WHERE ProcessSource = @p0", key);
        }

        [Fact]
        public void LinkApiAnswersJsonAndFailuresKeepStatusFalse()
        {
            string app = "App" + key;
            // Two integrations for one application, one active and one inactive, both on
            // maintenance code Nightly.
            TestDb.Execute("INSERT INTO LT_SYS_Integration (CompanyID, ApplicationName, IntegrationCode, Description, Module, ModuleGroup, ProcessMaintenanceCode, Active) VALUES "
                + "('1001', @p0, 'XERO', 'Xero', 'Accounts', 'Finance', 'Nightly', 1), ('1001', @p0, 'OLD', 'Old', 'Accounts', 'Finance', 'Nightly', 0)", app);
            // The request is a JSON object with Action and ApplicationName; a successful Lookup
            // returns Status true and the list as JSON text in data.
            APIRootEntity ok = IntegrationDAL.ImplementLinkAPI("{\"Action\":\"Lookup\",\"ApplicationName\":\"" + app + "\"}");
            Assert.True(ok.Status);
            var lookup = Newtonsoft.Json.JsonConvert.DeserializeObject<APIRootLookupEntity>(ok.data).Lookup;
            // Lookup lists inactive integrations too, here ordered by Description, with Active
            // carrying each flag.
            Assert.Equal(new[] { "Old", "Xero" }, lookup.Select(l => l.Description));
            Assert.Equal(new[] { false, true }, lookup.Select(l => l.Active));

            // Only the active integration matches; its Module comes back as InterfaceType, and
            // ProcessSource echoes the argument since the inserted row sets none.
            IntegrationSetupEntity active = IntegrationDAL.GetAllActiveIntegrations(app, "Scheduler", "Nightly").Single();
            Assert.Equal(new[] { "1001", "XERO", "Accounts", "Finance", "Scheduler" }, new[] { active.CompanyID, active.IntegrationCode, active.InterfaceType, active.ModuleGroup, active.ProcessSource });
            Assert.True(active.Active);
            // A different maintenance code matches nothing.
            Assert.Empty(IntegrationDAL.GetAllActiveIntegrations(app, "Scheduler", "Hourly"));

            // Failures do not throw: an unknown action and text that is not JSON both come back
            // with Status false and the reason in data.
            APIRootEntity unknown = IntegrationDAL.ImplementLinkAPI("{\"Action\":\"Drop\"}");
            Assert.False(unknown.Status);
            Assert.Contains("Unknown Action: Drop", unknown.data);
            APIRootEntity bad = IntegrationDAL.ImplementLinkAPI("not json");
            Assert.False(bad.Status);
            Assert.Contains("json", bad.data);
            TestDb.Execute("DELETE FROM LT_SYS_Integration WHERE ApplicationName = @p0", app);
        }

        [Fact]
        public void WebApiCallsAreListedThenFinalisedOrFailed()
        {
            // Two pending calls and one already completed, and only the pending ones are listed.
            // The first stores its request headers as a JSON array of Flag/Value pairs; the second
            // has none.
            TestDb.Execute("INSERT INTO LT_SYS_Integration_WebAPI (CompanyID, ProcessSource, ApplicationName, RecordID, RuleCode, APIURL, Timeout, RequestMethod, RequestHeader, Status) VALUES "
                + "(@p0, 'Scheduler', 'LinkWeb', 'R1', 'A', 'https://a.test/1', 20, 'GET', '[{\"Flag\":\"Accept\",\"Value\":\"application/json\"}]', 'Pending'), "
                + "(@p0, 'Scheduler', 'LinkWeb', 'R2', 'B', 'https://a.test/2', 20, 'POST', NULL, 'Pending'), "
                + "(@p0, 'Scheduler', 'LinkWeb', 'R3', 'C', 'https://a.test/3', 20, 'GET', NULL, 'Completed')", key);
            var setup = new IntegrationSetupEntity { CompanyID = key, ProcessSource = "Scheduler", ApplicationName = "LinkWeb" };
            List<IntegrationWebAPIEntity> calls = IntegrationDAL.GetWebAPIList(setup);
            Assert.Equal(new[] { "R1", "R2" }, calls.Select(c => c.RecordID));
            Assert.Equal("application/json", calls[0].RequestHeaders.Single().Value);
            Assert.Equal(new object[] { "https://a.test/1", 20, "Scheduler" }, new object[] { calls[0].APIURL, calls[0].Timeout, calls[0].ProcessSource });
            // A NULL header column gives a null list, not an empty one.
            Assert.Null(calls[1].RequestHeaders);

            calls[0].Response = "OK";
            calls[0].ResponseContent = "{\"id\":7}";
            // Finalising stores status Completed, the response, the content as Data and the
            // processing time as given.
            IntegrationDAL.WebAPI_Finalize(calls[0], 1.25);
            calls[1].Response = "BadRequest";
            calls[1].ResponseContent = "missing field";
            calls[1].AuthorizationConsumerKey = "ck-shown";
            // The error log serialises the entity; LogData may show the consumer key, but the
            // checks below require the three secret-bearing fields to be left out.
            calls[1].AuthorizationConsumerSecret = calls[1].AuthorizationAccessToken = calls[1].AuthorizationTokenSecret = "kept-out";
            // Recording the error stores status Error with the response content as Message.
            IntegrationDAL.WebAPI_Error(calls[1]);
            // Neither finalised nor failed calls are listed again.
            Assert.Empty(IntegrationDAL.GetWebAPIList(setup));
            Assert.Equal("Completed|OK|{\"id\":7}|1.25", TestDb.Scalar("SELECT concat_ws('|', Status, Response, Data, APIProcessingTime) FROM LT_SYS_Integration_WebAPI WHERE CompanyID = @p0 AND RecordID = 'R1'", key));
            Assert.Equal("Error|BadRequest|missing field", TestDb.Scalar("SELECT concat_ws('|', Status, Response, Message) FROM LT_SYS_Integration_WebAPI WHERE CompanyID = @p0 AND RecordID = 'R2'", key));
            string logData = (string)TestDb.Scalar("SELECT LogData FROM LT_SYS_Integration_WebAPI WHERE CompanyID = @p0 AND RecordID = 'R2'", key);
            Assert.Contains("\"RecordID\":\"R2\"", logData);
            Assert.Contains("ck-shown", logData);
            Assert.DoesNotContain("kept-out", logData);
            TestDb.Execute("DELETE FROM LT_SYS_Integration_WebAPI WHERE CompanyID = @p0", key);
        }

        [Fact]
        public void FileExportGetsItsContentFromTheNamedProcedure()
        {
            // Two payment detail rows whose submission ID is the key; the export's content
            // procedure turns them into CSV lines.
            TestDb.Execute("INSERT INTO LT_PAY_BankPaySubmissionDetail (ID, BankPaySubmissionID, BankCode, AccountNumber, AccountName, Amount) VALUES "
                + "(@p0 || '-1', @p0, 'BNK', '111', 'Ann', 10.5), (@p0 || '-2', @p0, 'BNK', '222', 'Bob', 20)", key);
            // One export names a procedure that exists and the other one that does not.
            TestDb.Execute("INSERT INTO LT_SYS_Integration_FileExport (RecordID, IntegrationRuleID, CompanyID, ApplicationName, Reference, FileName, FileExtension, FileDataProcedureName) VALUES "
                + "(@p0, 'Bank', @p0, 'LinkWeb', 'A', 'pay', 'csv', 'LT_PAY_BankPaySubmission_FileData'), (@p0, 'Broken', @p0, 'LinkWeb', 'B', 'x', 'csv', 'LT_NoSuchProcedure')", key);
            List<IntegrationFileExportEntity> exports = IntegrationDAL.GetIntegrationFileExportList(key, "LinkWeb");
            Assert.Equal(new[] { "Bank", "Broken" }, exports.Select(e => e.IntegrationRuleID));
            Assert.Equal(new[] { "pay", "csv" }, new[] { exports[0].FileName, exports[0].FileExtension });

            IntegrationFileExportEntity export = exports[0];
            export.FileData = IntegrationDAL.GetIntegrationFileContent(export);
            // One line per detail row, joined by a newline, with amounts to two decimals: 10.5
            // becomes 10.50 and 20 becomes 20.00.
            Assert.Equal("BNK,111,Ann,10.50\nBNK,222,Bob,20.00", export.FileData);
            // The export, its FTP step and its file save are finalised separately;
            // FileSaveCompleted stays 0 because only the save message was set.
            IntegrationDAL.FinaliseIntegrationFileExportProcess(export);
            export.FTPCompleted = true;
            export.FTPMessage = "Uploaded";
            IntegrationDAL.LT_SYS_Integration_FileExport_FinaliseFTP(export);
            export.FileSaveMessage = "Access denied";
            IntegrationDAL.LT_SYS_Integration_FileExport_FinaliseFileSave(export);
            Assert.Equal("Completed|1|Uploaded|0|Access denied", TestDb.Scalar("SELECT concat_ws('|', Status, FTPCompleted, FTPMessage, FileSaveCompleted, FileSaveMessage) FROM LT_SYS_Integration_FileExport WHERE RecordID = @p0 AND IntegrationRuleID = 'Bank'", key));
            Assert.Equal(export.FileData, TestDb.Scalar("SELECT Data FROM LT_SYS_Integration_FileExport WHERE RecordID = @p0 AND IntegrationRuleID = 'Bank'", key));

            // A procedure that does not exist fails; the error is recorded against the export.
            Exception failure = Assert.ThrowsAny<Exception>(() => IntegrationDAL.GetIntegrationFileContent(exports[1]));
            // Status becomes Error and Message holds the exception's message.
            IntegrationDAL.LT_SYS_Integration_FileExport_Error(exports[1], failure);
            Assert.Equal("Error|" + failure.Message, TestDb.Scalar("SELECT Status || '|' || Message FROM LT_SYS_Integration_FileExport WHERE RecordID = @p0 AND IntegrationRuleID = 'Broken'", key));
            // Completed and failed exports both drop out of the list.
            Assert.Empty(IntegrationDAL.GetIntegrationFileExportList(key, "LinkWeb"));
            TestDb.Execute("DELETE FROM LT_SYS_Integration_FileExport WHERE RecordID = @p0", key);
            TestDb.Execute("DELETE FROM LT_PAY_BankPaySubmissionDetail WHERE BankPaySubmissionID = @p0", key);
        }

        [Fact]
        public void ARTransactionIsSubmittedOnceAndAFailedSubmitIsLoggedAndThrown()
        {
            TestDb.Execute("INSERT INTO LT_SYS_AccountsReceivableTransaction (ID, Amount) VALUES (@p0, 99)", key);
            // Submitting a draft records status Submitted and the submitting user.
            IntegrationDAL.IntegrationARTransactionSubmit(key, "clerk");
            Assert.Equal("Submitted|clerk", TestDb.Scalar("SELECT Status || '|' || SubmittedBy FROM LT_SYS_AccountsReceivableTransaction WHERE ID = @p0", key));

            // A second submit throws, leaves SubmittedBy unchanged and writes exactly one log
            // message naming the ID as not a draft; count(*) returns a bigint, hence 1L.
            Assert.ThrowsAny<Exception>(() => IntegrationDAL.IntegrationARTransactionSubmit(key, "other"));
            Assert.Equal("clerk", TestDb.Scalar("SELECT SubmittedBy FROM LT_SYS_AccountsReceivableTransaction WHERE ID = @p0", key));
            Assert.Equal(1L, TestDb.Scalar("SELECT count(*) FROM LT_SYS_Log WHERE Message LIKE '%' || @p0 || ' is not a draft%'", key));
            TestDb.Execute("DELETE FROM LT_SYS_AccountsReceivableTransaction WHERE ID = @p0", key);
        }

        [Fact]
        public void ApiAuthorisationAndFTPRulesComeFromTheIntegrationRules()
        {
            // The apostrophe in the company ID checks that such a character reaches every query
            // intact.
            string company = "O'" + key;
            // The integration's ID comes back as text, the form UpdateAPIAuthorisationCode takes.
            string id = TestDb.Scalar("INSERT INTO LT_SYS_Integration (CompanyID, ApplicationName, IntegrationCode) VALUES (@p0, 'LinkWeb', 'MYOB') RETURNING ID::text", company).ToString();
            TestDb.Execute("INSERT INTO LT_SYS_Company (CompanyID, CompanyName) VALUES (@p0, 'Acme')", company);
            TestDb.Execute("INSERT INTO LT_SYS_IntegrationRules (CompanyID, IntegrationCode, RuleCode, Value) VALUES "
                + "(@p0, 'MYOB', 'AuthorisationURL', 'https://auth.test/authorize'), (@p0, 'MYOB', 'ClientID', 'abc'), (@p0, 'MYOB', 'RedirectURL', 'https://app.test/cb?company=1001&integration=MYOB')", company);
            // The rule AuthorisationURL is followed by response_type=code, client_id from ClientID
            // and the percent-encoded RedirectURL, whose :, /, ?, = and & become %3A, %2F, %3F,
            // %3D and %26.
            Assert.Equal("https://auth.test/authorize?response_type=code&client_id=abc&redirect_uri=https%3A%2F%2Fapp.test%2Fcb%3Fcompany%3D1001%26integration%3DMYOB",
                IntegrationDAL.GetAPIAuthorisationUrl(company, "MYOB"));
            // An integration code without rules yields an empty string rather than throwing.
            Assert.Equal("", IntegrationDAL.GetAPIAuthorisationUrl(company, "XERO"));

            // Saving twice keeps a single AccessCode rule holding the latest code, and an
            // integration ID belonging to another company throws.
            IntegrationDAL.UpdateAPIAuthorisationCode(company, id, "code-1", "admin");
            IntegrationDAL.UpdateAPIAuthorisationCode(company, id, "code-2", "admin");
            Assert.Equal("code-2", TestDb.Scalar("SELECT string_agg(Value, ',') FROM LT_SYS_IntegrationRules WHERE CompanyID = @p0 AND RuleCode = 'AccessCode'", company));
            Assert.ThrowsAny<Exception>(() => IntegrationDAL.UpdateAPIAuthorisationCode("1001", id, "code-3", "admin"));

            // Lists every rule of the integration in RuleCode order, the saved AccessCode
            // included, but only when the company name matches the company row; another name
            // yields none.
            List<IntegrationRulesListEntity> rules = IntegrationDAL.FTPUploadIntegrationRuleList(company, "Acme", "MYOB");
            Assert.Equal(new[] { "AccessCode=code-2", "AuthorisationURL=https://auth.test/authorize", "ClientID=abc", "RedirectURL=https://app.test/cb?company=1001&integration=MYOB" }, rules.Select(r => r.RuleCode + "=" + r.Value));
            Assert.Empty(IntegrationDAL.FTPUploadIntegrationRuleList(company, "Other name", "MYOB"));
            TestDb.Execute("DELETE FROM LT_SYS_IntegrationRules WHERE CompanyID = @p0", company);
            TestDb.Execute("DELETE FROM LT_SYS_Company WHERE CompanyID = @p0", company);
            TestDb.Execute("DELETE FROM LT_SYS_Integration WHERE CompanyID = @p0", company);
        }
    }
}
