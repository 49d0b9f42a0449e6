using System.Collections.Generic;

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

    public interface IMailReader
    {
        void Connect(string server, int port, bool useSSL);
        void Login(string username, string password);
        void Close();

        bool MoveSupported { get; }

        void DestinationFolder(string folder);

        void MoveEmail(string ID);
        void DeleteEmail(string ID);
        
        IEnumerable<Email> GetMail();
    }
}
