using System;
using System.IO;
using System.Linq;
using CYRINO.CORE.BLL;
using CYRINO.CORE.DAL;
using CYRINO.CORE.Entities;
using MimeKit;
using Xunit;

namespace CYRINO.CORE.Tests
{
    /// <summary>
    /// Mail helpers for the e-mail and report tests: the SmtpClient's .eml files, the operating-mode
    /// rules of a company and rows of LT_SYS_MSG_Notifications.
    /// </summary>
    public static class Mail
    {
        public const string Folder = "/tmp/cyrino-tests/mail";

        public static string NewKey()
        {
            Directory.CreateDirectory(Folder);
            return Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        /// <summary>The messages whose subject holds the key.</summary>
        public static MimeMessage[] Sent(string key)
        {
            return Directory.GetFiles(Folder, "*.eml").Select(f => MimeMessage.Load(f)).Where(m => m.Subject.Contains(key)).ToArray();
        }

        public static string[] Receivers(MimeMessage m)
        {
            return m.Headers.Where(h => h.Field == "X-Receiver").Select(h => h.Value.Trim()).ToArray();
        }

        public static string Text(MimePart part)
        {
            using (var stream = new MemoryStream())
            {
                part.Content.DecodeTo(stream);
                return System.Text.Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>Sets "System.Operating.Mode" and "System.Test.EmailAddress" for the company in LinkWeb.</summary>
        public static void Rules(string company, string mode, string testAddress)
        {
            TestDb.Execute(@"WITH m AS (INSERT INTO LT_SYS_ConfigurationMaster (ApplicationName, CompanyID) VALUES ('LinkWeb', @p0) RETURNING ID),
                d AS (INSERT INTO LT_SYS_ConfigurationDetail (ConfigurationMasterID, ModuleID) SELECT ID, 'System' FROM m RETURNING ID)
                INSERT INTO LT_SYS_ConfigurationRule (ConfigurationDetailID, RuleCode, Value)
                SELECT ID, 'System.Operating.Mode', @p1 FROM d UNION ALL SELECT ID, 'System.Test.EmailAddress', @p2 FROM d", company, mode, testAddress);
        }

        public static string Notification(string key, string to, string cc, string bcc, string from, string subject, string body, string attachmentFilePath = null)
        {
            return (string)TestDb.Scalar(@"INSERT INTO LT_SYS_MSG_Notifications (ApplicationName, ProcessSource, CompanyID, ToAddress, CopyAddress,
                BlindAddress, FromAddress, EmailSubject, Body, AttachmentFilePath) VALUES ('LinkWeb', @p0, @p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7) RETURNING ID",
                key, to, cc, bcc, from, subject, body, attachmentFilePath);
        }

        public static object Column(string column, string table, string id)
        {
            return TestDb.Scalar("SELECT " + column + " FROM " + table + " WHERE ID = @p0", id);
        }

        public static void Clean(string key)
        {
            TestDb.Execute("DELETE FROM LT_SYS_MSG_Notifications WHERE ProcessSource = @p0; DELETE FROM LT_SYS_ConfigurationMaster WHERE CompanyID = @p0", key);
        }
    }

    /// <summary>
    /// J13: sending e-mail through the real SmtpClient with its operating mode, recipients,
    /// attachments and the status written back.
    /// </summary>
    public class EmailTests
    {
        [Fact]
        public void NotificationIsSentInLiveModeAndMarkedSent()
        {
            string key = Mail.NewKey();
            string file = Path.Combine(Mail.Folder, "statement-" + key + ".txt");
            File.WriteAllText(file, "statement " + key);
            Mail.Rules(key, "Live", "tester@cyrino.test");
            string id = Mail.Notification(key, "ann@cyrino.test;bob@cyrino.test", "carl@cyrino.test", "dora@cyrino.test",
                "sales@cyrino.test", "Statement " + key, "<p>Your <b>statement</b></p>", file);
            try
            {
                LinkEmailEntity email = EmailDAL.GetEmailToSend("LinkWeb", "BusinessIntelligence.EmailLog", key).Single();
                Assert.True(EmailManagerBLL.SendEmail(email));

                MimeMessage m = Mail.Sent(key).Single();
                Assert.Equal(new[] { "ann@cyrino.test", "bob@cyrino.test" }, m.To.Mailboxes.Select(a => a.Address));
                Assert.Equal("carl@cyrino.test", m.Cc.Mailboxes.Single().Address);
                Assert.Contains("dora@cyrino.test", Mail.Receivers(m));
                Assert.Equal("sales@cyrino.test", m.From.Mailboxes.Single().Address);
                Assert.Equal("Statement " + key, m.Subject);
                Assert.Equal("<p>Your <b>statement</b></p>", m.HtmlBody.Trim());
                MimePart attachment = m.Attachments.OfType<MimePart>().Single();
                Assert.Equal("statement-" + key + ".txt", attachment.FileName);
                Assert.Equal("statement " + key, Mail.Text(attachment));

                Assert.Equal("Sent", Mail.Column("Status", "LT_SYS_MSG_Notifications", id));
                Assert.Contains("Email sent TO: ann@cyrino.test;bob@cyrino.test CC: carl@cyrino.test", (string)Mail.Column("StatusMessage", "LT_SYS_MSG_Notifications", id));
                Assert.Empty(EmailDAL.GetEmailToSend("LinkWeb", "BusinessIntelligence.EmailLog", key));
            }
            finally
            {
                Mail.Clean(key);
            }
        }

        [Fact]
        public void TestModeSendsOnlyToTheTestAddressUnlessBypassed()
        {
            string key = Mail.NewKey();
            Mail.Rules(key, "Test", "tester@cyrino.test;qa@cyrino.test");
            string id = Mail.Notification(key, "ann@cyrino.test", "carl@cyrino.test", "dora@cyrino.test", null, "Notice " + key, "<p>x</p>");
            try
            {
                LinkEmailEntity email = EmailDAL.GetEmailToSend("LinkWeb", "BusinessIntelligence.EmailLog", key).Single();
                Assert.True(EmailManagerBLL.SendEmail(email));
                MimeMessage m = Mail.Sent(key).Single();
                Assert.Equal("TEST EMAIL - Notice " + key, m.Subject);
                Assert.Equal(new[] { "tester@cyrino.test", "qa@cyrino.test" }, Mail.Receivers(m));
                Assert.Empty(m.Cc);
                Assert.Contains("System Operating Mode: Test.", (string)Mail.Column("StatusMessage", "LT_SYS_MSG_Notifications", id));

                Assert.True(EmailManagerBLL.SendEmail("ann@cyrino.test", "Bypass " + key, "<p>y</p>", key, false));
                Assert.Equal(new[] { "ann@cyrino.test" }, Mail.Receivers(Mail.Sent("Bypass " + key).Single()));

                // A blank test address leaves no recipient, so the send fails.
                TestDb.Execute("DELETE FROM LT_SYS_ConfigurationMaster WHERE CompanyID = @p0", key);
                Mail.Rules(key, "Test", "");
                string failed = Mail.Notification(key, "ann@cyrino.test", "", "", null, "Nowhere " + key, "<p>z</p>");
                Assert.False(EmailManagerBLL.SendEmail(EmailDAL.GetEmailToSend("LinkWeb", "BusinessIntelligence.EmailLog", key).Single()));
                Assert.Equal("Failed", Mail.Column("Status", "LT_SYS_MSG_Notifications", failed));
                Assert.Empty(Mail.Sent("Nowhere " + key));
            }
            finally
            {
                Mail.Clean(key);
            }
        }

        [Theory]
        [InlineData("ann@cyrino.test", "", "", "", "", "<p>x</p>", "Email not sent. Invalid Subject or Body")]
        [InlineData("ann@cyrino.test", "", "", "", "Hello", "", "Email not sent. Invalid Subject or Body")]
        [InlineData("", "", "", "", "Hello", "<p>x</p>", "Email not sent. At least, one email address is required.")]
        [InlineData("ann@", "", "", "", "Hello", "<p>x</p>", "Email 'TO' has an invalid email address.")]
        [InlineData("ann@cyrino.test", "carl@", "", "", "Hello", "<p>x</p>", "Email 'CC' has an invalid email address.")]
        [InlineData("ann@cyrino.test", "", "@dora", "", "Hello", "<p>x</p>", "Email 'BCC' has an invalid email address.")]
        [InlineData("ann@cyrino.test", "", "", "sales@", "Hello", "<p>x</p>", "Email 'FROM' has an invalid email address.")]
        public void InvalidPackageIsNotSentAndMarkedFailed(string to, string cc, string bcc, string from, string subject, string body, string message)
        {
            string key = Mail.NewKey();
            Mail.Rules(key, "Live", "tester@cyrino.test");
            string id = Mail.Notification(key, to, cc, bcc, from, subject, body);
            try
            {
                Assert.False(EmailManagerBLL.SendEmail(EmailDAL.GetEmailToSend("LinkWeb", "BusinessIntelligence.EmailLog", key).Single()));
                Assert.Equal("Failed", Mail.Column("Status", "LT_SYS_MSG_Notifications", id));
                Assert.Equal(message, Mail.Column("StatusMessage", "LT_SYS_MSG_Notifications", id));
                Assert.DoesNotContain(Directory.GetFiles(Mail.Folder, "*.eml"), f => File.ReadAllText(f).Contains(key));
            }
            finally
            {
                Mail.Clean(key);
            }
        }

        [Fact]
        public void StoredAttachmentsAreSavedToTheAttachmentFolderThenSent()
        {
            string key = Mail.NewKey();
            string folder = Path.Combine(Mail.Folder, "att-" + key);
            Directory.CreateDirectory(folder);
            Mail.Rules(key, "Live", "tester@cyrino.test");
            string id = Mail.Notification(key, "ann@cyrino.test", "", "", null, "Invoice " + key, "<p>x</p>");
            TestDb.Execute(@"WITH a AS (INSERT INTO LT_SYS_Attachments (SourcePrimaryKey, ApplicationName, ModuleName)
                VALUES (@p0, 'LinkWeb', 'BusinessIntelligence.EmailLog') RETURNING ID)
                INSERT INTO LT_SYS_AttachmentDetails (AttachmentID, FileName, FileData, FileSize) SELECT ID, 'invoice.txt', @p1, 7 FROM a",
                id, System.Text.Encoding.ASCII.GetBytes("INV-042"));
            try
            {
                LinkEmailEntity email = EmailDAL.GetEmailToSend("LinkWeb", "BusinessIntelligence.EmailLog", key).Single();
                email.AttachmentPath = folder;
                Assert.True(EmailManagerBLL.SendEmail(email));

                string saved = Directory.GetFiles(folder).Single();
                Assert.Matches(@"^\d{14}-\d{3}-invoice\.txt$", Path.GetFileName(saved));
                MimePart attachment = Mail.Sent(key).Single().Attachments.OfType<MimePart>().Single();
                Assert.Equal(Path.GetFileName(saved), attachment.FileName);
                Assert.Equal("INV-042", Mail.Text(attachment));
            }
            finally
            {
                TestDb.Execute("DELETE FROM LT_SYS_Attachments WHERE SourcePrimaryKey = @p0", id);
                Mail.Clean(key);
            }
        }

        [Fact]
        public void RelativeAttachmentPathIsTakenFromTheWebAttachmentFolder()
        {
            string key = Mail.NewKey();
            var web = new WebHost("jdoe", Guid.NewGuid());
            string sent = web.Run(() =>
            {
                string name = "terms-" + LTBaseWebBLL.GetQueryString("key") + ".txt";
                Directory.CreateDirectory(LTBaseWebBLL.GetAttachmentFilePath());
                File.WriteAllText(Path.Combine(LTBaseWebBLL.GetAttachmentFilePath(), name), "terms");
                var email = new LinkEmailEntity
                {
                    EmailTo = "ann@cyrino.test", EmailCopy = "", EmailBCC = "", EmailSubject = "Terms " + LTBaseWebBLL.GetQueryString("key"),
                    EmailBody = "<p>x</p>", CheckEmailTestMode = false, AttachmentFilePath = name + ";"
                };
                return EmailManagerBLL.SendEmail(email).ToString();
            }, "key=" + key);
            Assert.Equal("True", sent);
            MimePart attachment = Mail.Sent("Terms " + key).Single().Attachments.OfType<MimePart>().Single();
            Assert.Equal("terms-" + key + ".txt", attachment.FileName);
            Assert.Equal("terms", Mail.Text(attachment));
        }

        [Theory]
        [InlineData("live")]
        [InlineData("test")]
        public void PdfReportMailGoesToItsRecipientsOrTheTestAddress(string mode)
        {
            string key = Mail.NewKey();
            string pdf = Path.Combine(Mail.Folder, "report-" + key + ".pdf");
            File.WriteAllText(pdf, "%PDF-1.4 " + key);
            Mail.Rules(key, "Test", "tester@cyrino.test");
            string id = (string)TestDb.Scalar(@"WITH c AS (INSERT INTO LT_SYS_ReportEmailControl (CompanyID, ProcessSource) VALUES (@p0, @p0) RETURNING ID)
                INSERT INTO LT_SYS_ReportEmail (ReportEmailControlID) SELECT ID FROM c RETURNING ID", key);
            var rpv = new ReportParameterValuesEntity
            {
                ReportEmailID = id, CompanyID = key, UserName = "jdoe",
                EmailValues = new EmailValueEntity { EmailTo = "ann@cyrino.test", EmailCC = "carl@cyrino.test", EmailBCC = "dora@cyrino.test", EmailFrom = "reports@cyrino.test", EmailSubject = "Sales " + key, EmailBody = "<p>Sales</p>" },
                AttachmentValues = new AttachmentValueEntity { AttachmentFilePath = pdf }
            };
            try
            {
                EmailManagerBLL.EmailPDFReport(new ReporterEntity { EmailMode = mode }, rpv);

                MimeMessage m = Mail.Sent(key).Single();
                Assert.Equal("reports@cyrino.test", m.From.Mailboxes.Single().Address);
                Assert.Equal("report-" + key + ".pdf", m.Attachments.OfType<MimePart>().Single().FileName);
                Assert.Equal("Sent", Mail.Column("Status", "LT_SYS_ReportEmail", id));
                if (mode == "live")
                {
                    Assert.Equal("Sales " + key, m.Subject);
                    Assert.Equal(new[] { "ann@cyrino.test", "carl@cyrino.test", "dora@cyrino.test" }, Mail.Receivers(m));
                    Assert.Contains("Email sent to TO:ann@cyrino.test | CC:carl@cyrino.test", (string)Mail.Column("StatusMessage", "LT_SYS_ReportEmail", id));
                }
                else
                {
                    Assert.Equal("TEST EMAIL - Sales " + key, m.Subject);
                    Assert.Equal(new[] { "tester@cyrino.test" }, Mail.Receivers(m));
                    Assert.Contains("Email sent to TO:tester@cyrino.test", (string)Mail.Column("StatusMessage", "LT_SYS_ReportEmail", id));
                }
            }
            finally
            {
                TestDb.Execute("DELETE FROM LT_SYS_ReportEmail WHERE ID = @p0; DELETE FROM LT_SYS_ReportEmailControl WHERE CompanyID = @p1", id, key);
                Mail.Clean(key);
            }
        }
    }
}
