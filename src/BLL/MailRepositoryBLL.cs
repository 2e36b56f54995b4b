/*
 * Reads messages from an IMAP mailbox. The constructor connects, over SSL when asked, and logs in
 * at once. Each query selects the named mailbox and runs an IMAP SEARCH with "ALL" or "UNSEEN",
 * returning the parsed messages.
 */
using System.Collections.Generic;
using System.Linq;
using ActiveUp.Net.Mail;

namespace CYRINO.CORE.BLL
{
    public class MailRepositoryBLL
    {
        private Imap4Client client;

        public MailRepositoryBLL(string mailServer, int port, bool ssl, string login, string password)
        {
            if (ssl)
            {
                Client.ConnectSsl(mailServer, port);
            }
            else
                Client.Connect(mailServer, port);

            Client.Login(login, password);
        }

        protected Imap4Client Client
        {
            // The client is created on first use, which happens inside the constructor, so every
            // later call reuses the same logged-in connection.
            get { return (client) ?? (client = new Imap4Client()); }
        }

        public IEnumerable<Message> GetAllMails(string mailBox)
        {
            return GetMails(mailBox, "ALL").Cast<Message>();
        }

        public IEnumerable<Message> GetUnreadMails(string mailBox)
        {
            return GetMails(mailBox, "UNSEEN").Cast<Message>();
        }

        MessageCollection GetMails(string mailBox, string searchPhrase)
        {
            return Client.SelectMailbox(mailBox)
                                      .SearchParse(searchPhrase);
        }
    }
}
