// Stand-in for ActiveUp.Net.Mail's IMAP client (Imap4Client, Mailbox, MessageCollection, Message):
// hands every call on to MailKit's ImapClient.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using MimeKit;

namespace ActiveUp.Net.Mail
{
    public class Imap4Client
    {
        private readonly ImapClient client = new ImapClient();

        public void Connect(string host, int port)
        {
            client.Connect(host, port, SecureSocketOptions.None);
        }

        // A self-signed certificate is accepted only from a loopback server.
        public void ConnectSsl(string host, int port)
        {
            IPAddress address;
            bool loopback = host == "localhost" || (IPAddress.TryParse(host, out address) && IPAddress.IsLoopback(address));
            client.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => errors == SslPolicyErrors.None || loopback;
            client.Connect(host, port, SecureSocketOptions.SslOnConnect);
        }

        public void Login(string username, string password)
        {
            client.Authenticate(username, password);
        }

        public Mailbox SelectMailbox(string mailboxName)
        {
            ImapFolder folder = (ImapFolder)client.GetFolder(mailboxName);
            folder.Open(FolderAccess.ReadWrite);
            return new Mailbox(folder);
        }
    }

    public class Mailbox
    {
        private readonly ImapFolder folder;

        internal Mailbox(ImapFolder folder)
        {
            this.folder = folder;
        }

        // query is an IMAP SEARCH criterion such as "ALL" or "UNSEEN", sent to the server as given.
        public MessageCollection SearchParse(string query)
        {
            MessageCollection messages = new MessageCollection();
            foreach (UniqueId uid in folder.Search(query).UniqueIds)
            {
                messages.Add(new Message(folder.GetMessage(uid)));
            }
            return messages;
        }
    }

    public class MessageCollection : List<Message>
    {
    }

    public class Message
    {
        internal Message(MimeMessage message)
        {
            // From keeps only the first sender's address as text and To joins the addresses with
            // ", " into one string, where ActiveUp.Net.Mail's Message gives address objects
            // (Address and AddressCollection).
            Subject = message.Subject ?? string.Empty;
            From = message.From.Mailboxes.Select(m => m.Address).FirstOrDefault() ?? string.Empty;
            To = string.Join(", ", message.To.Mailboxes.Select(m => m.Address));
            Date = message.Date.LocalDateTime;
            BodyText = message.TextBody ?? string.Empty;
        }

        public string Subject { get; private set; }
        public string From { get; private set; }
        public string To { get; private set; }
        public DateTime Date { get; private set; }
        public string BodyText { get; private set; }
    }
}
