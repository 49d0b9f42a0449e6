/*
 * Adapts the IMAP client to IMailReader. It connects, logs in, yields the unseen inbox messages as
 * Email objects keyed by UID, and moves or deletes messages by UID. Moved messages go to
 * "Processed" unless DestinationFolder names another folder.
 */
using System;
using System.Collections.Generic;
using Lesnikowski.Client.IMAP;

namespace SelriRix.ApplicationService.Processing
{
    public class IMAPMailReader : IMailReader
    {
        private Imap _imap;
        private string _destinationFolder = "Processed";

        public IMAPMailReader()
        {
            _imap = new Imap();            
        }

        public void Connect(string server, int port, bool useSSL)
        {
            _imap.Connect(server, port, useSSL);
        }

        public void Login(string username, string password)
        {
            _imap.Login(username, password);
        }

        public void Close()
        {
            _imap.Close(false);
        }

        public bool MoveSupported
        {
            get { return true; }
        }

        /// <summary>
        /// Selecting the folder serves as an existence test: a failure is taken to mean the folder
        /// is missing, so it is created. GetMail selects the inbox again before reading.
        /// </summary>
        public void DestinationFolder(string folder)
        {
            _destinationFolder = folder;
            
            try
            {
                _imap.Select(_destinationFolder);
            }
            catch // Create IMAP Folder
            {
                _imap.CreateFolder(_destinationFolder);
            }
        }

        public void MoveEmail(string ID)
        {
            // MailHelper stores the UID as text, so it is converted back to a number here.
            long lid = Convert.ToInt64(ID);

            _imap.MoveByUID(lid, _destinationFolder);
        }

        public void DeleteEmail(string ID)
        {
            long lid = Convert.ToInt64(ID);

            _imap.DeleteMessageByUID(lid);
        }

        /// <summary>
        /// Only messages flagged Unseen are returned. As an iterator, it fetches each message only
        /// when the caller advances.
        /// </summary>
        public IEnumerable<Email> GetMail()
        {
            _imap.SelectInbox();

            List<long> uidList = _imap.SearchFlag(Flag.Unseen);

            foreach (long uid in uidList)
            {
                Lesnikowski.Mail.IMail email = new Lesnikowski.Mail.MailBuilder()
                    .CreateFromEml(_imap.GetMessageByUID(uid));

                yield return MailHelper.ProcessMessage(email, uid);
            }
        }
    }
}
