/*
 * Plain holder for one e-mail: subject, sender, To, CC and BCC recipients as strings, body, and
 * two reference strings, with no logic or checks.
 */
namespace CYRINO.CORE.Entities
{
    public class EmailValueEntity
    {
        public string ID { get; set; }
        public string Username { get; set; }
        public string EmailSubject { get; set; }
        public string EmailFrom { get; set; }
        public string EmailTo { get; set; }
        public string EmailCC { get; set; }
        public string EmailBCC { get; set; }
        public string EmailBody { get; set; }
        public string EmailSourceReference { get; set; }
        public string EmailRecipientReference { get; set; }
    }
}
