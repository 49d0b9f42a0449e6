// Stand-in for the Lesnikowski Mail.dll clients (Lesnikowski.Client Pop3/Smtp, Lesnikowski.Client.IMAP Imap/Flag):
// only the members 006's mail files call, handing on to MailKit.
using System.Collections.Generic;
using System.Linq;
using Lesnikowski.Mail;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Net.Pop3;
using MailKit.Net.Smtp;
using MailKit.Search;
using MailKit.Security;

namespace Lesnikowski.Client
{
    internal static class ClientHelper
    {
        internal static SecureSocketOptions Options(bool ssl)
        {
            return ssl ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None;
        }
    }

    /// <summary>
    /// POP3 client; messages are addressed by their UIDL unique id.
    /// </summary>
    public class Pop3
    {
        private readonly Pop3Client _client = new Pop3Client();
        private List<string> _uids;

        public void Connect(string host, int port, bool ssl)
        {
            _client.Connect(host, port, ClientHelper.Options(ssl));
        }

        public void Login(string user, string password)
        {
            _client.Authenticate(user, password);
        }

        /// <summary>
        /// Ends the session. Without force, QUIT is sent, which commits the deletions.
        /// </summary>
        public void Close(bool forceClose)
        {
            _client.Disconnect(!forceClose);
        }

        public List<string> GetAll()
        {
            _uids = _client.GetMessageUids().ToList();
            return new List<string>(_uids);
        }

        public string GetMessageByUID(string uid)
        {
            return MimeMail.ToEml(_client.GetMessage(IndexOf(uid)));
        }

        public void DeleteMessageByUID(string uid)
        {
            _client.DeleteMessage(IndexOf(uid));
        }

        private int IndexOf(string uid)
        {
            if (_uids == null) GetAll();
            int index = _uids.IndexOf(uid);
            if (index < 0) throw new Pop3CommandException("No message with UID " + uid);
            return index;
        }
    }

    /// <summary>
    /// SMTP client.
    /// </summary>
    public class Smtp
    {
        private readonly SmtpClient _client = new SmtpClient();

        public void Connect(string host, int port, bool ssl)
        {
            _client.Connect(host, port, ClientHelper.Options(ssl));
        }

        /// <summary>
        /// MailKit greets the server with EHLO while connecting; nothing is left to send.
        /// </summary>
        public void Ehlo()
        {
        }

        public void Login(string user, string password)
        {
            _client.Authenticate(user, password);
        }

        public void Close(bool forceClose)
        {
            _client.Disconnect(!forceClose);
        }

        public void SendMessage(IMail mail)
        {
            _client.Send(((MimeMail)mail).Message);
        }
    }
}

namespace Lesnikowski.Client.IMAP
{
    /// <summary>
    /// Message flags that can be searched for.
    /// </summary>
    public enum Flag
    {
        Unseen
    }

    /// <summary>
    /// IMAP client; message operations act on the selected folder.
    /// </summary>
    public class Imap
    {
        private readonly ImapClient _client = new ImapClient();
        private IMailFolder _selected;

        public void Connect(string host, int port, bool ssl)
        {
            _client.Connect(host, port, Lesnikowski.Client.ClientHelper.Options(ssl));
        }

        public void Login(string user, string password)
        {
            _client.Authenticate(user, password);
        }

        /// <summary>
        /// Ends the session. Without force, LOGOUT is sent.
        /// </summary>
        public void Close(bool forceClose)
        {
            _client.Disconnect(!forceClose);
        }

        public void SelectInbox()
        {
            Select(_client.Inbox);
        }

        public void Select(string folder)
        {
            Select(_client.GetFolder(folder));
        }

        public void CreateFolder(string folder)
        {
            _client.GetFolder(_client.PersonalNamespaces[0]).Create(folder, true);
        }

        public List<long> SearchFlag(Flag flag)
        {
            return _selected.Search(SearchQuery.NotSeen).Select(uid => (long)uid.Id).ToList();
        }

        /// <summary>
        /// Downloads the message as EML and marks it seen, as a plain FETCH does.
        /// </summary>
        public string GetMessageByUID(long uid)
        {
            string eml = MimeMail.ToEml(_selected.GetMessage(new UniqueId((uint)uid)));
            _selected.AddFlags(new UniqueId((uint)uid), MessageFlags.Seen, true);
            return eml;
        }

        public void MoveByUID(long uid, string folder)
        {
            _selected.MoveTo(new UniqueId((uint)uid), _client.GetFolder(folder));
        }

        public void DeleteMessageByUID(long uid)
        {
            _selected.AddFlags(new UniqueId((uint)uid), MessageFlags.Deleted, true);
            _selected.Expunge();
        }

        private void Select(IMailFolder folder)
        {
            folder.Open(FolderAccess.ReadWrite);
            _selected = folder;
        }
    }
}
