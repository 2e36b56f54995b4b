/*
 * Checks MailRepositoryBLL against a local IMAP server. One test creates a throwaway folder over
 * plain IMAP with MailKit, fills it with one read and one unread message, and reads them back
 * through the repository over SSL; the other shows that the constructor fails on a bad password.
 */
using System;
using System.Linq;
using CYRINO.CORE.BLL;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using MimeKit;
using Xunit;

namespace CYRINO.CORE.Tests
{
    /// <summary>
    /// Reading a mailbox over IMAP (J22) from the Dovecot that .ci/dovecot.sh starts.
    /// </summary>
    public class MailRepositoryTests
    {
        private const string Host = "127.0.0.1";
        /// <summary>
        /// The plain port is used by MailKit for setup, and the SSL port by the repository with ssl
        /// set to true.
        /// </summary>
        private const int Port = 10143;
        private const int SslPort = 10993;
        private const string User = "testuser";
        private const string Password = "testpass";

        private static MimeMessage Mail(string subject)
        {
            MimeMessage message = new MimeMessage();
            message.From.Add(MailboxAddress.Parse("sender@cyrino.test"));
            message.To.Add(MailboxAddress.Parse("testuser@cyrino.test"));
            message.Subject = subject;
            message.Body = new TextPart("plain") { Text = "Body of " + subject };
            return message;
        }

        [Fact]
        public void AllAndUnreadMailsAreReadFromTheMailbox()
        {
            // A unique folder name keeps concurrent or leftover runs from seeing each other's
            // mail.
            string mailBox = "J22-" + Guid.NewGuid().ToString("N");
            using (ImapClient setup = new ImapClient())
            {
                setup.Connect(Host, Port, SecureSocketOptions.None);
                setup.Authenticate(User, Password);
                IMailFolder folder = setup.GetFolder(setup.PersonalNamespaces[0]).Create(mailBox, true);
                try
                {
                    // The Seen flag marks the first message as read, so only the second counts as
                    // unread.
                    folder.Append(Mail("Read mail"), MessageFlags.Seen);
                    folder.Append(Mail("Unread mail"), MessageFlags.None);

                    MailRepositoryBLL repository = new MailRepositoryBLL(Host, SslPort, true, User, Password);
                    // The subjects are sorted because the order in which mails come back is not
                    // asserted.
                    Assert.Equal(new[] { "Read mail", "Unread mail" }, repository.GetAllMails(mailBox).Select(m => m.Subject).OrderBy(s => s));
                    ActiveUp.Net.Mail.Message unread = Assert.Single(repository.GetUnreadMails(mailBox));
                    Assert.Equal("Unread mail", unread.Subject);
                    Assert.Equal("sender@cyrino.test", unread.From);
                    Assert.Equal("Body of Unread mail", unread.BodyText.Trim());
                }
                finally
                {
                    // The folder is deleted in finally, so a failed assert does not leave it
                    // behind.
                    folder.Delete();
                }
            }
        }

        [Fact]
        public void AWrongPasswordThrowsFromTheConstructor()
        {
            // The login happens in the constructor, so a wrong password throws before any mailbox
            // is read.
            Assert.Throws<AuthenticationException>(() => new MailRepositoryBLL(Host, Port, false, User, "wrong"));
        }
    }
}
