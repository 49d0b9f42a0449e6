/*
 * Converts a parsed mail message into the Email type shared by both readers. Address lists become
 * comma-joined "Name <address>" strings, while FromAddress and ToAddress hold only the first bare
 * address, which is what replies use.
 */
using Lesnikowski.Client;
using Lesnikowski.Client.IMAP;
using Lesnikowski.Mail;
using Lesnikowski.Mail.Headers;
using System.Linq;

namespace SelriRix.ApplicationService.Processing
{
    public class MailHelper
    {
        public static Email ProcessMessage(IMail email, long uid)
        {
            // IMAP UIDs are numeric; storing them as text gives both readers the same string ID.
            return ProcessMessage(email, uid.ToString());
        }

        public static Email ProcessMessage(IMail email, string uid)
        {
            return new Email
            {
                ID = uid,
                Subject = email.Subject,
                From = JoinAddresses(email.From),
                FromAddress = GetFirstAddress(email.From),
                To = JoinAddresses(email.To),
                ToAddress = GetFirstAddress(email.To),
                Cc = JoinAddresses(email.Cc),
                Bcc = JoinAddresses(email.Bcc),
                Text = email.TextDataString
            };
        }

        private static string JoinAddresses(IMailBoxList addresses)
        {
            // Two recipients become "Name1 <address1>,Name2 <address2>", with no space after the
            // comma.
            return string.Join(",", addresses.ConvertAll<string>(m => string.Format("{0} <{1}>", m.Name, m.Address)).ToArray());
        }

        private static string GetFirstAddress(IMailBoxList addresses)
        {
            // Yields an empty string for a null or empty list, or a null first entry, instead of
            // throwing.
            if (addresses != null && addresses.Count > 0 && addresses[0] != null)
            {
                return addresses[0].Address;
            }

            return string.Empty;
        }

        private static string GetFirstName(IMailBoxList addresses)
        {
            if (addresses != null)
            {
                return addresses[0].Name;
            }

            return string.Empty;
        }
    }
}
