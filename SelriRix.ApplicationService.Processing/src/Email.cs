/*
 * Holds one email message as plain settable strings (identifier, subject, sender and recipient
 * names and addresses, copy lists and body) with no checks on any of them.
 */
namespace SelriRix.ApplicationService.Processing
{
    public class Email
    {
        public string ID { get; set; }

        public string Subject { get; set; }

        public string From { get; set; }

        public string FromAddress { get; set; }

        public string To { get; set; }

        public string ToAddress { get; set; }

        public string Cc { get; set; }
        public string Bcc { get; set; }

        public string Text { get; set; }
    }
}
