/*
 * Adapts the POP3 client to IMailReader. POP3 has no folders, so MoveSupported is false and the
 * move and folder methods do nothing. GetMail yields every message on the server, identified by
 * its UID string.
 */
using System.Collections.Generic;
using Lesnikowski.Client;

namespace SelriRix.ApplicationService.Processing
{
    public class Pop3MailReader : IMailReader
    {
        private Pop3 _pop3;

        public Pop3MailReader()
        {
            _pop3 = new Pop3();
        }

        public void Connect(string server, int port, bool useSSL)
        {
            _pop3.Connect(server, port, useSSL);
        }

        public void Login(string username, string password)
        {
            _pop3.Login(username, password);
        }

        public void Close()
        {
            _pop3.Close(false);
        }

        public bool MoveSupported
        {
            get { return false; }
        }

        public void DestinationFolder(string folder)
        {
            
        }

        public void MoveEmail(string ID)
        {
        }

        /// <summary>
        /// The UID given here is the same string that GetMail put in Email.ID.
        /// </summary>
        public void DeleteEmail(string ID)
        {
            _pop3.DeleteMessageByUID(ID);
        }

        public IEnumerable<Email> GetMail()
        {
            // No unseen filter is applied, so under EmailProcessor's None action, messages left on
            // the server are read and processed again on every poll.
            List<string> uidList = _pop3.GetAll();

            foreach (string uid in uidList)
            {
                Lesnikowski.Mail.IMail email = new Lesnikowski.Mail.MailBuilder()
                    .CreateFromEml(_pop3.GetMessageByUID(uid));

                yield return MailHelper.ProcessMessage(email, uid);
            }
        }
    }

}
