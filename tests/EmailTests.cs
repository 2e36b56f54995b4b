/*
 * Sends notifications and report e-mails through the real mail path and checks the messages that
 * land as .eml files in Mail.Folder, parsed with MimeKit. Each test makes a key with Mail.NewKey
 * and stores operating-mode rules and notification rows tagged with it. It then calls
 * EmailManagerBLL, finds the written message by the key in its subject, and reads the Status and
 * StatusMessage written back to the row. Mail.Clean deletes the key's rows in a finally block. The
 * attachment files and folders the tests write stay on disk.
 */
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
    /// For the e-mail and report tests: the sent .eml files, a company's operating-mode rules and
    /// notification rows, all under one key (company and process source).
    /// </summary>
    public static class Mail
    {
        /// <summary>
        /// The tests look for sent messages and write their attachment files here.
        /// </summary>
        public const string Folder = "/tmp/cyrino-tests/mail";

        public static string NewKey()
        {
            // Creating the folder first means the attachment files written into it, and the search
            // in Sent, do not fail on a clean machine.
            Directory.CreateDirectory(Folder);
            return Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        public static MimeMessage[] Sent(string subjectPart)
        {
            // Only files written in the last 30 minutes are parsed, which keeps older runs out.
            // The subject match is case-sensitive, and because every subject carries a fresh key,
            // callers can use Single.
            return Directory.GetFiles(Folder, "*.eml").Where(f => File.GetLastWriteTime(f) > DateTime.Now.AddMinutes(-30))
                .Select(f => MimeMessage.Load(f)).Where(m => m.Subject.Contains(subjectPart)).ToArray();
        }

        // Every recipient, BCC included, as the pickup file lists them.
        public static string Receivers(MimeMessage m)
        {
            // Each envelope recipient appears as its own X-Receiver header. Joining them with ";"
            // gives one comparable string that includes BCC addresses, which the To and Cc headers
            // do not show.
            return string.Join(";", m.Headers.Where(h => h.Field == "X-Receiver").Select(h => h.Value.Trim()));
        }

        public static string Text(MimePart part)
        {
            var stream = new MemoryStream();
            // DecodeTo undoes the transfer encoding, such as base64, so the bytes match what was
            // written to disk before they are read as UTF-8 text.
            part.Content.DecodeTo(stream);
            return System.Text.Encoding.UTF8.GetString(stream.ToArray());
        }

        public static void Rules(string company, string mode, string testAddress)
        {
            // Both rules are stored under application LinkWeb and module System, keyed by company:
            // the operating mode and the address used in Test mode.
            Core.AddRule("LinkWeb", company, "System.Operating.Mode", mode, "System");
            Core.AddRule("LinkWeb", company, "System.Test.EmailAddress", testAddress, "System");
        }

        public static string Notification(string key, string to, string cc, string bcc, string from, string subject, string body, string attachmentFilePath = null)
        {
            // The key fills both ProcessSource and CompanyID, which is why ToSend and Clean can
            // find the row by key alone. A null attachment path is bound as a database null.
            return (string)TestDb.Scalar(@"INSERT INTO LT_SYS_MSG_Notifications (ApplicationName, ProcessSource, CompanyID, ToAddress, CopyAddress, BlindAddress,
                FromAddress, EmailSubject, Body, AttachmentFilePath) VALUES ('LinkWeb', @p0, @p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7) RETURNING ID",
                key, to, cc, bcc, from, subject, body, attachmentFilePath);
        }

        public static LinkEmailEntity ToSend(string key)
        {
            // Single throws unless exactly one pending notification exists for the key, so each
            // test must create only one.
            return EmailDAL.GetEmailToSend("LinkWeb", "BusinessIntelligence.EmailLog", key).Single();
        }

        public static string Status(string table, string id)
        {
            // The table name is concatenated into the SQL. A null StatusMessage becomes empty, so
            // a row always reads as "Status|message".
            return (string)TestDb.Scalar("SELECT Status || '|' || COALESCE(StatusMessage, '') FROM " + table + " WHERE ID = @p0", id);
        }

        public static void Clean(string key)
        {
            // Two statements in one command remove the notifications and the configuration masters
            // created by Rules.
            TestDb.Execute("DELETE FROM LT_SYS_MSG_Notifications WHERE ProcessSource = @p0; DELETE FROM LT_SYS_ConfigurationMaster WHERE CompanyID = @p0", key);
        }
    }

    /// <summary>J13: e-mail through the real SmtpClient; operating mode, recipients, attachments, status.</summary>
    public class EmailTests
    {
        [Fact]
        public void NotificationIsSentInLiveModeAndMarkedSent()
        {
            string key = Mail.NewKey();
            string file = Path.Combine(Mail.Folder, "statement-" + key + ".txt");
            File.WriteAllText(file, "statement " + key);
            Mail.Rules(key, "Live", "tester@cyrino.test");
            // TO holds two addresses separated by ";". The sender splits them, and the message
            // header lists them comma-separated.
            string id = Mail.Notification(key, "ann@cyrino.test;bob@cyrino.test", "carl@cyrino.test", "dora@cyrino.test", "sales@cyrino.test",
                "Statement " + key, "<p>Your <b>statement</b></p>", file);
            try
            {
                Assert.True(EmailManagerBLL.SendEmail(Mail.ToSend(key)));

                MimeMessage m = Mail.Sent(key).Single();
                // BCC is not in any header, yet it appears among the receivers checked on the next
                // line.
                Assert.Equal("ann@cyrino.test, bob@cyrino.test|carl@cyrino.test|sales@cyrino.test", m.To + "|" + m.Cc + "|" + m.From);
                Assert.Equal("ann@cyrino.test;bob@cyrino.test;carl@cyrino.test;dora@cyrino.test", Mail.Receivers(m));
                Assert.Equal("Statement " + key, m.Subject);
                Assert.Equal("<p>Your <b>statement</b></p>", m.HtmlBody.Trim());
                MimePart attachment = m.Attachments.OfType<MimePart>().Single();
                Assert.Equal("statement-" + key + ".txt|statement " + key, attachment.FileName + "|" + Mail.Text(attachment));
                string status = Mail.Status("LT_SYS_MSG_Notifications", id);
                Assert.StartsWith("Sent|", status);
                // The start of the status message is not fixed, so only its end is compared after
                // the "Sent|" prefix.
                Assert.EndsWith(" Email sent TO: ann@cyrino.test;bob@cyrino.test CC: carl@cyrino.test BCC: dora@cyrino.test. Subject: Statement " + key, status);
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
                Assert.True(EmailManagerBLL.SendEmail(Mail.ToSend(key)));
                MimeMessage m = Mail.Sent(key).Single();
                // In Test mode the subject gets a "TEST EMAIL - " prefix, and the two test
                // addresses replace TO, CC and BCC completely.
                Assert.Equal("TEST EMAIL - Notice " + key + "|tester@cyrino.test;qa@cyrino.test", m.Subject + "|" + Mail.Receivers(m));
                Assert.Contains("System Operating Mode: Test.", Mail.Status("LT_SYS_MSG_Notifications", id));

                // This overload, called with false, goes to the given address alone even though
                // the company's mode is Test.
                Assert.True(EmailManagerBLL.SendEmail("ann@cyrino.test", "Bypass " + key, "<p>y</p>", key, false));
                Assert.Equal("ann@cyrino.test", Mail.Receivers(Mail.Sent("Bypass " + key).Single()));
            }
            finally
            {
                Mail.Clean(key);
            }
        }

        /// <summary>
        /// The cases show the order of the checks. Subject and body come first, then the need for
        /// at least one address, then TO, CC, BCC and FROM in turn. An empty FROM passes, while
        /// "sales@" fails.
        /// </summary>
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
                Assert.False(EmailManagerBLL.SendEmail(Mail.ToSend(key)));
                // The whole status must equal "Failed|" plus the message, so nothing may be added
                // before or after the text.
                Assert.Equal("Failed|" + message, Mail.Status("LT_SYS_MSG_Notifications", id));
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
            string folder = Directory.CreateDirectory(Path.Combine(Mail.Folder, "att-" + key)).FullName;
            Mail.Rules(key, "Live", "tester@cyrino.test");
            string id = Mail.Notification(key, "ann@cyrino.test", "", "", null, "Invoice " + key, "<p>x</p>");
            // The stored attachment is keyed on the notification ID under module
            // BusinessIntelligence.EmailLog, and its FileData is the 7 ASCII bytes "INV-042".
            TestDb.Execute(@"WITH a AS (INSERT INTO LT_SYS_Attachments (SourcePrimaryKey, ApplicationName, ModuleName)
                VALUES (@p0, 'LinkWeb', 'BusinessIntelligence.EmailLog') RETURNING ID)
                INSERT INTO LT_SYS_AttachmentDetails (AttachmentID, FileName, FileData, FileSize) SELECT ID, 'invoice.txt', @p1, 7 FROM a",
                id, System.Text.Encoding.ASCII.GetBytes("INV-042"));
            try
            {
                LinkEmailEntity email = Mail.ToSend(key);
                // Pointing AttachmentPath at a fresh folder makes the saved file the only one
                // there, so Single on the next lines finds it.
                email.AttachmentPath = folder;
                Assert.True(EmailManagerBLL.SendEmail(email));

                string saved = Path.GetFileName(Directory.GetFiles(folder).Single());
                // The saved name is a 14-digit timestamp, a 3-digit random number and the stored
                // file name, which keeps repeated saves of one name apart.
                Assert.Matches(@"^\d{14}-\d{3}-invoice\.txt$", saved);
                MimePart attachment = Mail.Sent(key).Single().Attachments.OfType<MimePart>().Single();
                // The message's attachment is the file saved to disk, so its name carries the same
                // prefix.
                Assert.Equal(saved + "|INV-042", attachment.FileName + "|" + Mail.Text(attachment));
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
            // WebHost runs the delegate inside a web request with the query string "key=...",
            // which is how GetQueryString and GetAttachmentFilePath get their values. Run returns
            // the delegate's string, hence the comparison with "True".
            Assert.Equal("True", new WebHost("jdoe", Guid.NewGuid()).Run(() =>
            {
                string name = "terms-" + LTBaseWebBLL.GetQueryString("key") + ".txt";
                Directory.CreateDirectory(LTBaseWebBLL.GetAttachmentFilePath());
                File.WriteAllText(Path.Combine(LTBaseWebBLL.GetAttachmentFilePath(), name), "terms");
                // The relative name is resolved against the web attachment folder. The trailing
                // ";" leaves an empty entry after the split, and the send still succeeds with one
                // attachment.
                return EmailManagerBLL.SendEmail(new LinkEmailEntity { EmailTo = "ann@cyrino.test", EmailCopy = "", EmailBCC = "", EmailSubject = name,
                    EmailBody = "<p>x</p>", CheckEmailTestMode = false, AttachmentFilePath = name + ";" }).ToString();
            }, "key=" + key));
            MimePart attachment = Mail.Sent("terms-" + key).Single().Attachments.OfType<MimePart>().Single();
            Assert.Equal("terms-" + key + ".txt|terms", attachment.FileName + "|" + Mail.Text(attachment));
        }

        /// <summary>
        /// The mode is matched without regard to case. Both "live" and "Live" go to every
        /// recipient, while "test" sends only to the test address and adds the subject prefix.
        /// </summary>
        [Theory]
        [InlineData("live", "Sales ", "ann@cyrino.test;carl@cyrino.test;dora@cyrino.test", "Email sent to TO:ann@cyrino.test | CC:carl@cyrino.test | BCC:dora@cyrino.test")]
        [InlineData("Live", "Sales ", "ann@cyrino.test;carl@cyrino.test;dora@cyrino.test", "Email sent to TO:ann@cyrino.test | CC:carl@cyrino.test | BCC:dora@cyrino.test")]
        [InlineData("test", "TEST EMAIL - Sales ", "tester@cyrino.test", "Email sent to TO:tester@cyrino.test.")]
        public void PdfReportMailGoesToItsRecipientsOrTheTestAddress(string mode, string subject, string receivers, string message)
        {
            string key = Mail.NewKey();
            string pdf = Path.Combine(Mail.Folder, "report-" + key + ".pdf");
            File.WriteAllText(pdf, "%PDF-1.4");
            // The company's rule says Test, yet the "live" cases still reach the real recipients,
            // so the ReporterEntity's EmailMode decides for report mail.
            Mail.Rules(key, "Test", "tester@cyrino.test");
            // The control row carries the company, and the report e-mail row points at it. Its ID
            // is where EmailPDFReport writes the status.
            string id = (string)TestDb.Scalar(@"WITH c AS (INSERT INTO LT_SYS_ReportEmailControl (CompanyID) VALUES (@p0) RETURNING ID)
                INSERT INTO LT_SYS_ReportEmail (ReportEmailControlID) SELECT ID FROM c RETURNING ID", key);
            var rpv = new ReportParameterValuesEntity
            {
                ReportEmailID = id, CompanyID = key, UserName = "jdoe", AttachmentValues = new AttachmentValueEntity { AttachmentFilePath = pdf },
                EmailValues = new EmailValueEntity { EmailTo = "ann@cyrino.test", EmailCC = "carl@cyrino.test", EmailBCC = "dora@cyrino.test",
                    EmailFrom = "reports@cyrino.test", EmailSubject = "Sales " + key, EmailBody = "<p>Sales</p>" }
            };
            try
            {
                EmailManagerBLL.EmailPDFReport(new ReporterEntity { EmailMode = mode }, rpv);

                MimeMessage m = Mail.Sent(key).Single();
                // The From address and the PDF attachment stay the same in both modes; only the
                // subject and the receivers change.
                Assert.Equal(subject + key + "|" + receivers + "|reports@cyrino.test|report-" + key + ".pdf",
                    m.Subject + "|" + Mail.Receivers(m) + "|" + m.From + "|" + m.Attachments.Single().ContentDisposition.FileName);
                string status = Mail.Status("LT_SYS_ReportEmail", id);
                Assert.StartsWith("Sent|", status);
                // The status keeps the mode exactly as it was passed, including its case.
                Assert.Contains(" Mode: " + mode + " User: jdoe. " + message, status);
            }
            finally
            {
                TestDb.Execute("DELETE FROM LT_SYS_ReportEmailControl WHERE CompanyID = @p0", key);
                Mail.Clean(key);
            }
        }
    }
}
