/*
 * Wraps the SMTP client for sending replies. Connect sends EHLO right after connecting, so Login
 * must follow Connect. SendEmail builds a plain-text message with one sender and one recipient.
 */
using Lesnikowski.Client;
using Lesnikowski.Mail;
using Lesnikowski.Mail.Headers;
using Lesnikowski.Mail.Fluent;

namespace SelriRix.ApplicationService.Processing
{
    public class SmtpSend
    {
        private Smtp _smtp;

        public SmtpSend()
        {
            _smtp = new Smtp();
        }

        public void Connect(string server, int port, bool useSSL)
        {
            _smtp.Connect(server, port, useSSL);
            _smtp.Ehlo();
        }

        public void Login(string username, string password)
        {
            _smtp.Login(username, password);
        }

        public void Close()
        {
            _smtp.Close(false);
        }

        /// <summary>
        /// The first argument is the sender address and the second its display name. EmailProcessor
        /// passes the incoming message's To address here, so replies come from the address that was
        /// written to.
        /// </summary>
        public void SendEmail(string from, string fromName, string to, string subject, string text)
        {
            IMail mail = Mail
                .Text(text)
                .Subject(subject)
                .From(new MailBox(from, fromName))
                .To(new MailBox(to))
                .Create();

            _smtp.SendMessage(mail);
        }
    }
}
