/*
 * Describes a mail client that connects to a server, logs in, reads emails, and moves them to a
 * set folder where supported or deletes them.
 */
using System.Collections.Generic;

namespace SelriRix.ApplicationService.Processing
{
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
