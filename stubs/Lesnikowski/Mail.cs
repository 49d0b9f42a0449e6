// Stand-in for the Lesnikowski Mail.dll message types (Lesnikowski.Mail, .Headers, .Fluent):
// only the members 006's mail files call, holding a MimeKit MimeMessage.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Lesnikowski.Mail.Headers;
using MimeKit;

namespace Lesnikowski.Mail
{
    /// <summary>
    /// A parsed or built e-mail message.
    /// </summary>
    public interface IMail
    {
        string Subject { get; }
        IMailBoxList From { get; }
        IMailBoxList To { get; }
        IMailBoxList Cc { get; }
        IMailBoxList Bcc { get; }

        /// <summary>
        /// The plain text body ("" when the message has none).
        /// </summary>
        string TextDataString { get; }
    }

    /// <summary>
    /// Builds IMail instances from raw EML text.
    /// </summary>
    public class MailBuilder
    {
        public IMail CreateFromEml(string eml)
        {
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(eml)))
            {
                return new MimeMail(MimeMessage.Load(stream));
            }
        }
    }

    internal class MimeMail : IMail
    {
        public MimeMail(MimeMessage message)
        {
            Message = message;
        }

        public MimeMessage Message { get; private set; }

        public string Subject { get { return Message.Subject; } }
        public IMailBoxList From { get { return MailBoxList.Create(Message.From); } }
        public IMailBoxList To { get { return MailBoxList.Create(Message.To); } }
        public IMailBoxList Cc { get { return MailBoxList.Create(Message.Cc); } }
        public IMailBoxList Bcc { get { return MailBoxList.Create(Message.Bcc); } }
        public string TextDataString { get { return Message.TextBody ?? string.Empty; } }

        internal static string ToEml(MimeMessage message)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                message.WriteTo(stream);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}

namespace Lesnikowski.Mail.Headers
{
    /// <summary>
    /// A mailbox: display name and address.
    /// </summary>
    public class MailBox
    {
        public MailBox(string address) : this(address, string.Empty)
        {
        }

        public MailBox(string address, string name)
        {
            Address = address;
            Name = name;
        }

        public string Address { get; private set; }
        public string Name { get; private set; }
    }

    /// <summary>
    /// A list of mailboxes (From, To, Cc, Bcc).
    /// </summary>
    public interface IMailBoxList
    {
        int Count { get; }
        MailBox this[int index] { get; }
        List<TOutput> ConvertAll<TOutput>(Converter<MailBox, TOutput> converter);
    }

    internal class MailBoxList : List<MailBox>, IMailBoxList
    {
        internal static MailBoxList Create(InternetAddressList addresses)
        {
            MailBoxList list = new MailBoxList();
            list.AddRange(addresses.Mailboxes.Select(m => new MailBox(m.Address, m.Name ?? string.Empty)));
            return list;
        }
    }
}

namespace Lesnikowski.Mail.Fluent
{
    /// <summary>
    /// Entry point of the fluent message builder: Mail.Text(..).Subject(..).From(..).To(..).Create().
    /// </summary>
    public static class Mail
    {
        public static FluentMail Text(string text)
        {
            return new FluentMail().Text(text);
        }
    }

    public class FluentMail
    {
        private readonly MimeMessage _message = new MimeMessage();

        public FluentMail Text(string text)
        {
            _message.Body = new TextPart("plain") { Text = text };
            return this;
        }

        public FluentMail Subject(string subject)
        {
            _message.Subject = subject;
            return this;
        }

        public FluentMail From(MailBox mailBox)
        {
            _message.From.Add(new MailboxAddress(mailBox.Name, mailBox.Address));
            return this;
        }

        public FluentMail To(MailBox mailBox)
        {
            _message.To.Add(new MailboxAddress(mailBox.Name, mailBox.Address));
            return this;
        }

        public IMail Create()
        {
            return new MimeMail(_message);
        }
    }
}
