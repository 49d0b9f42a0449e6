/*
 * Polls a mailbox on a background thread and turns qualifying messages into wake-on-LAN commands
 * or help replies. Start launches a worker only when the ProcessEmails setting is true. The worker
 * waits ProcessEmailInterval minutes on an AutoResetEvent, opens an IMAP or POP3 reader, handles
 * each message it yields, and closes the reader. For each message, a secure code in the body is
 * checked and the subject picks the action. The rest of the body is split into computer names, and
 * the command runs locally or is forwarded through an active client in the first named computer's
 * groups. Afterwards the message is deleted, moved or left, per the action chosen when the reader
 * was opened.
 */
using System;
using SelriRix.Messaging;
using SelriRix.ApplicationService.Share;
using SelriRix.ApplicationService.Share.Settings;
using SelriRix.Messaging.Commands;
using System.Reflection;
using System.Threading;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using log4net;

namespace SelriRix.ApplicationService.Processing
{
    public class EmailProcessor
    {
        // Get a logger instance using the declaring type of the current method.
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// What happens to a message once it has been handled. GetMailReader sets it from the
        /// protocol's own settings, and PostProcess reads it.
        /// </summary>
        private enum ProcessedAction
        {
            None,
            Move,
            Delete
        }

        /// <summary>
        /// Chosen by GetRequest from the subject line. Help and Invalid never reach
        /// CreateWOLCommand, and Invalid messages are only logged.
        /// </summary>
        private enum RequestAction
        {
            Help,
            WOL_BROADCAST,
            WOL_IP_DIRECTED,
            WOL_SUBNET_DIRECTED,
            Invalid
        }

        /// <summary>
        /// The characters on which BuildComputerList splits the body into computer names. Because
        /// '.' is among them, a dotted name is cut into its parts.
        /// </summary>
        private char[] separators = { ' ', ',', '.', ':', '\t', '\r', '\n', '\\', '/', '*', '?', '"', '<', '>', '|' };
        /// <summary>
        /// Acknowledgement body that SendResponse sends after each message that passes the secure
        /// code check, whatever action the subject selected.
        /// </summary>
        private string RESPONSE_BODY = "Request Processed\r\n\r\n" +
                                       "Utopia Power Manager\r\n" +
                                       "http://www.vendor.example";

        /// <summary>
        /// Reply body for HELP subjects. It describes the subject keywords matched by GetRequest
        /// and GetPort, and the body layout read by SecureIDValid and BuildComputerList.
        /// </summary>
        private string HELP_RESPONSE_BODY = "Utopia Power Manager Remote WOL\r\n\r\n" +
                                            "Emails must be formated as follows:\r\n\r\n" +
                                            "Subject: HELP|WOL Broadcast|WOL IP Directed|WOL Subnet Directed|Port 123\r\n" +
                                            "Body:\r\n" +
                                            "[Secure ID] \r\n" +
                                            "[Computer name List]\r\n\r\n" +
                                            "Valid separtors are: ' ', ',', '.', ':', '\\t', '\\r',  '\\n', '\\\\', '/', '*', '?', '<', '>', '|'\r\n\r\n" +
                                            "Example:\r\n\r\n" + 
                                            "To: upm@yourcompany.example\r\n" +
                                            "Subject: WOL IP Directed Port 9\r\n" +
                                            "Body\r\n" +
                                            "SecureIDCode\r\n" +
                                            "Computer1\r\n" +
                                            "Computer2\r\n" +
                                            "Computer3\r\n" +
                                            "Computer4\r\n" +
                                            "Computer5\r\n\r\n" +
                                            "Utopia Power Manager\r\n" +
                                            "http://www.vendor.example";
        
        /// <summary>
        /// Valid only for the reader opened by the latest GetMailReader call, since each poll sets
        /// it again.
        /// </summary>
        private ProcessedAction _processedAction;
        /// <summary>
        /// Loop flag for the worker. Start sets it and Stop clears it; SettingsUpdated reads it to
        /// avoid starting a second worker.
        /// </summary>
        private bool _active;
        /// <summary>
        /// Auto-reset, so a Set made while the worker is busy stays signalled. The next WaitOne
        /// then returns at once and the loop rechecks _active.
        /// </summary>
        private AutoResetEvent _areProcessEmail;
        private Thread _processEmailThread;
        /// <summary>
        /// Replaced by a new IMAP or POP3 reader on every poll.
        /// </summary>
        private IMailReader _mailReader;
        /// <summary>
        /// Created at the start of each ProcessAllEmail pass when replies are enabled, and set to
        /// null when its connection fails.
        /// </summary>
        private SmtpSend _smtpSend;
        
        public EmailProcessor()
        {
            _active = false;
            _areProcessEmail = new AutoResetEvent(false);

            // Starting from the constructor means a new instance begins polling at once if
            // ProcessEmails is on.
            Start();
        }

        public bool Running
        {
            get { return _active; }
        }

        /// <summary>
        /// Brings the worker in line with ProcessEmails: it starts a stopped worker or stops a
        /// running one, and does nothing when they already agree. Interval changes need no call
        /// here, because the worker rereads the interval on every loop.
        /// </summary>
        public void SettingsUpdated()
        {
            Setting processEmails = ApplicationStatic.SettingManager["ProcessEmails"];
            bool use = Convert.ToBoolean(processEmails.Value);

            if (use && !_active)
            {
                Start();
            }

            if (!use && _active)
            {
                Stop();
            }
        }

        public void Start()
        {
            Setting processEmails = ApplicationStatic.SettingManager["ProcessEmails"];
            bool use = Convert.ToBoolean(processEmails.Value);

            if (use)
            {
                log.Info("EmailProcessor starting...");
                _active = true;
                // A background thread does not keep the process alive on shutdown.
                _processEmailThread = new Thread(ProcessEmailWorker);
                _processEmailThread.IsBackground = true;
                _processEmailThread.Name = "ProcessEmailThread";
                _processEmailThread.Start();
                log.Info("EmailProcessor started");
            }
        }

        public void Stop()
        {
            log.Info("EmailProcessor stopping");
            Setting checkFrequency = ApplicationStatic.SettingManager["ProcessEmailInterval"];
            // The join timeout is the polling interval in minutes, so 5 gives 300000 ms. If a poll
            // is still running after that, Stop returns while the worker continues.
            int interval = Convert.ToInt32(checkFrequency.Value);

            _active = false;
            // Wakes the worker from its wait so it sees _active as false without sitting out the
            // rest of the interval.
            _areProcessEmail.Set();
            if (_processEmailThread != null) _processEmailThread.Join(interval * 60000);

            log.Info("EmailProcessor stopped");
        }

        private void ProcessEmailWorker()
        {
            while (_active)
            {
                try
                {
                    // Read on every iteration, so a changed interval applies from the next wait.
                    Setting checkFrequency = ApplicationStatic.SettingManager["ProcessEmailInterval"];
                    int interval = Convert.ToInt32(checkFrequency.Value);
                    // WaitOne returns true when Stop signalled and false on timeout. With an
                    // interval of 2 it waits 120000 ms, then polls; a signal skips the poll and
                    // loops back to the _active check.
                    if (_areProcessEmail.WaitOne(interval * 60000)) continue; // woken by Stop
                    
                    log.Debug("Checking for Emails to Process...");
                    // The reader is closed here only after a successful open; GetMailReader closes
                    // it itself on failure.
                    if (GetMailReader())
                    {
                        ProcessAllEmail();
                        CloseMailReader();
                    }
                }
                catch (Exception e)
                {
                    // Logging instead of rethrowing keeps the worker alive, and the next iteration
                    // waits a full interval again.
                    log.ErrorFormat("Error processing email: {0}", e.ToString());
                }
            }
        }

        /// <summary>
        /// Builds a fresh reader for each poll. Any EmailProtocol value other than "IMAP" selects
        /// POP3. For IMAP, "Move" selects Move and anything else Delete; for POP3 the choice is
        /// only Delete or None, so POP3 messages are never moved. Stored passwords pass through
        /// PasswordHelper.DecryptPassword before login. Returns false after any connect or login
        /// failure.
        /// </summary>
        private bool GetMailReader()
        {
            Setting emailProtocol = ApplicationStatic.SettingManager["EmailProtocol"];

            try
            {
                if (emailProtocol.Value.ToString() == "IMAP")
                {
                    _mailReader = new IMAPMailReader();
                    
                    Setting imapServer = ApplicationStatic.SettingManager["IMapServer"];
                    Setting imapUsername = ApplicationStatic.SettingManager["IMapUsername"];
                    Setting imapPassword = ApplicationStatic.SettingManager["IMapPassword"];
                    Setting imapPort = ApplicationStatic.SettingManager["IMapPort"];
                    Setting imapUseSSL = ApplicationStatic.SettingManager["IMapUseSSL"];                    
                    Setting processedMoveDelete = ApplicationStatic.SettingManager["IMapProcessedAction"];

                    if (processedMoveDelete.Value == "Move")
                    {
                        _processedAction = ProcessedAction.Move;
                    }
                    else
                    {
                        _processedAction = ProcessedAction.Delete;
                    }

                    _mailReader.Connect(imapServer.Value.ToString(), Convert.ToInt32(imapPort.Value), Convert.ToBoolean(imapUseSSL.Value));
                    _mailReader.Login(imapUsername.Value.ToString(), ApplicationStatic.PasswordHelper.DecryptPassword(imapPassword.Value));
                }
                else
                {
                    _mailReader = new Pop3MailReader();

                    Setting pop3Server = ApplicationStatic.SettingManager["POP3Server"];
                    Setting pop3Username = ApplicationStatic.SettingManager["POP3Username"];
                    Setting pop3Password = ApplicationStatic.SettingManager["POP3Password"];
                    Setting pop3Port = ApplicationStatic.SettingManager["POP3Port"];
                    Setting pop3UseSSL = ApplicationStatic.SettingManager["POP3UseSSL"];
                    Setting pop3DeleteAll = ApplicationStatic.SettingManager["POP3DeleteProcessed"];

                    if (Convert.ToBoolean(pop3DeleteAll.Value))
                    {
                        _processedAction = ProcessedAction.Delete;
                    }
                    else
                    {
                        _processedAction = ProcessedAction.None;
                    }

                    _mailReader.Connect(pop3Server.Value.ToString(), Convert.ToInt32(pop3Port.Value), Convert.ToBoolean(pop3UseSSL.Value));
                    _mailReader.Login(pop3Username.Value.ToString(), ApplicationStatic.PasswordHelper.DecryptPassword(pop3Password.Value));
                }
            }
            catch (Exception e)
            {
                log.DebugFormat("Unable to connect to the mail server: {0}", e.ToString());
                // Closes the half-opened reader; the worker then skips this poll and tries again
                // after the next interval.
                CloseMailReader();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Opens an SMTP session from the SMTP settings. The settings and the password decryption
        /// sit outside the try, so a failure there is handled by the worker loop's catch rather
        /// than here. On a connect or login failure, _smtpSend ends up null. Later sends in that
        /// pass then throw inside SendResponse or SendHelpResponse, where the error is logged.
        /// </summary>
        private bool GetMailSender()
        {            
            Setting smtpServer = ApplicationStatic.SettingManager["SMTPServer"];
            Setting smtpUsername = ApplicationStatic.SettingManager["SMTPUsername"];
            Setting smtpPassword = ApplicationStatic.SettingManager["SMTPPassword"];
            Setting smtpPort = ApplicationStatic.SettingManager["SMTPPort"];
            Setting smtpUseSSL = ApplicationStatic.SettingManager["SMTPUseSSL"];

            string server = smtpServer.Value.ToString();
            string username = smtpUsername.Value.ToString();
            string password = ApplicationStatic.PasswordHelper.DecryptPassword(smtpPassword.Value.ToString());
            int port = Convert.ToInt32(smtpPort.Value);
            bool useSSL = Convert.ToBoolean(smtpUseSSL.Value);

            _smtpSend = new SmtpSend();

            try
            {
                _smtpSend.Connect(server, port, useSSL);
                _smtpSend.Login(username, password);
            }
            catch (Exception e)
            {
                _smtpSend.Close();
                _smtpSend = null;
                log.ErrorFormat("Unable to initalise SMTP Mail Sender: {0}", e.ToString());
                return false;
            }

            return true;
        }

        private void CloseSMTPSender()
        {
            // The null check covers a pass in which GetMailSender failed.
            if (_smtpSend != null) _smtpSend.Close();
        }

        private void CloseMailReader()
        {
            _mailReader.Close();
        }

        /// <summary>
        /// Reads the secure code and reply settings once per pass. GetMail is enumerated lazily, so
        /// each message is fetched as the loop reaches it. An exception from the enumeration ends
        /// the pass, and the remaining messages wait for the next poll.
        /// </summary>
        private void ProcessAllEmail()
        {
            Setting secureIDEnabled = ApplicationStatic.SettingManager["SecureIDEnabled"];
            Setting secureIDCode = ApplicationStatic.SettingManager["SecureID"];
            Setting smtpResponse = ApplicationStatic.SettingManager["SMTPResponse"];

            bool secureIDRequired = Convert.ToBoolean(secureIDEnabled.Value);
            string secureID = secureIDCode.Value.ToString();
            bool responseRequired = Convert.ToBoolean(smtpResponse.Value);

            // Help replies also go through _smtpSend, which is opened here only when SMTPResponse
            // is on.
            if (responseRequired) GetMailSender();

            try
            {
                foreach (Email email in _mailReader.GetMail())
                {
                    if (SecureIDValid(secureIDRequired, secureID, email))
                    {
                        RequestAction requestAction = GetRequest(email.Subject);

                        switch (requestAction)
                        {
                            case RequestAction.Invalid:
                                log.DebugFormat("Email is not a valid request and will be ignored: {0}", email.Subject);
                                break;
                            case RequestAction.Help:
                                SendHelpResponse(email);
                                break;
                            case RequestAction.WOL_BROADCAST:
                                ProcessWOLEmail(email, requestAction);
                                break;
                            case RequestAction.WOL_IP_DIRECTED:
                                ProcessWOLEmail(email, requestAction);
                                break;
                            case RequestAction.WOL_SUBNET_DIRECTED:
                                ProcessWOLEmail(email, requestAction);
                                break;                            
                        }
                        
                        // Runs after every action, Help and Invalid included, so a help request
                        // with replies enabled gets both the help text and this acknowledgement.
                        SendResponse(responseRequired, email);
                    } 
                    else
                    {
                        log.Debug("SecureID not found in Email.");
                    }

                    // Called whether or not the secure code matched, so rejected messages are
                    // deleted or moved just like accepted ones.
                    PostProcess(email);
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error processing all email: {0}", e.ToString());
            }

            if (responseRequired) CloseSMTPSender();
        }
        
        /// <summary>
        /// Returns true for every message when the check is disabled. Otherwise the code must occur
        /// as an exact, case-sensitive substring anywhere in the body. A null body throws inside
        /// the try, is logged, and counts as a failed check.
        /// </summary>
        private bool SecureIDValid(bool secureIDEnabled, string secureID, Email email)
        {
            try
            {
                if (!secureIDEnabled)
                    return true;

                if (email.Text.IndexOf(secureID) >= 0)
                {
                    // Every occurrence of the code is removed from the body, so BuildComputerList
                    // later does not take the code for a computer name.
                    email.Text = email.Text.Replace(secureID, "");
                    return true;
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error verifying secureID: {0}", e.ToString());
            }

            return false;
        }

        private void ProcessWOLEmail(Email email, RequestAction requestAction)
        {
            log.DebugFormat("Attempting to parse email ID: {0}, Subject: {1}", email.ID, email.Subject);

            // The body read here has already had the secure code stripped by SecureIDValid.
            List<string> computerList = BuildComputerList(email.Text);
            int port = GetPort(email.Subject);

            WakeOnLANCommand wolCommand = CreateWOLCommand(computerList, requestAction, port);
            // The relay is chosen from the groups of the first listed name only; the other names
            // still receive the command.
            Client targetClient = FindActiveClient(computerList);
            
            if (targetClient == null)
            {
                log.Debug("No active clients found in member groups. Sending WOL request directly");
                // No relay was found, so this service sends the packets itself.
                wolCommand.Execute();
            }
            else
            {
                log.DebugFormat("Active client found in member groups. WOL request will be sent from: {0}", targetClient.ClientID);
                // The command is wrapped in a message addressed to the relay client's ID, so that
                // client sends the packets instead.
                Header header = new Header("EmailProcessor", targetClient.ClientID);
                Message msg = new Message(header, wolCommand);
                ApplicationStatic.SendMessageToDesktopService(msg);
            }
        }

        /// <summary>
        /// Splits the body on the separators and keeps only tokens of at least two characters,
        /// uppercased. Duplicates are kept. For example, "pc1.corp, x\r\npc2" gives PC1, CORP and
        /// PC2: the empty tokens between adjacent separators are dropped, and so is the one-letter
        /// "x".
        /// </summary>
        private List<string> BuildComputerList(string emailBody)
        {
            List<string> computerList = new List<string>();
            string[] emailArray = emailBody.Split(separators);
            
            foreach (string s in emailArray)
            {
                if (s != string.Empty && s != "" && s.Length > 1)
                {
                    computerList.Add(s.ToUpper());
                }
            }

            return computerList;
        }

        /// <summary>
        /// Maps the request type to a WOLRequest and applies the port. It adds the active NIC
        /// address, mask and MAC of each name found in ApplicationStatic.Clients; names not found
        /// are skipped. If an exception occurs, the command is returned with only the clients added
        /// before it, and the caller still sends it.
        /// </summary>
        private WakeOnLANCommand CreateWOLCommand(List<string> computerList, RequestAction requestAction, int port)
        {
            WakeOnLANCommand wolCommand = new WakeOnLANCommand();

            try
            {
                if (requestAction == RequestAction.WOL_BROADCAST)
                {
                    wolCommand.WolRequest = SelriRix.Commands.Management.WOL.WOLRequest.Broadcast;
                }
                else if (requestAction == RequestAction.WOL_IP_DIRECTED)
                {
                    wolCommand.WolRequest = SelriRix.Commands.Management.WOL.WOLRequest.DirectedIP;
                }
                else if (requestAction == RequestAction.WOL_SUBNET_DIRECTED)
                {
                    wolCommand.WolRequest = SelriRix.Commands.Management.WOL.WOLRequest.DirectedSubnet;
                }

                wolCommand.Port = port;
                wolCommand.ExecutionTargetEnum = ExecutionTargetEnum.Auto;
                wolCommand.ClientsLoaded = true;

                foreach (string computerName in computerList)
                {
                    if (computerName != string.Empty && computerName.Length > 0 && ApplicationStatic.Clients.Contains(computerName))
                    {
                        Client client = ApplicationStatic.Clients[computerName];
                        NIC activeNIC = client.ActiveNIC;
                        wolCommand.AddClient(activeNIC.IPAddress, activeNIC.SubnetMask, activeNIC.MAC);
                    }
                }
            }
            catch (Exception e)
            {
                log.DebugFormat("Error creating and sending WOL Command: {0}", e.ToString());
            }

            return wolCommand;
        }

        /// <summary>
        /// Finds a relay: it looks up the groups of the first name, gathers the clients in those
        /// groups, and takes the first whose IsActive(HeartbeatInterval) is true. The result is
        /// null for an empty list, when no client is active, or when GetGroups returns null. In
        /// that last case clientList stays null, the loop throws, and the catch logs it.
        /// </summary>
        private Client FindActiveClient(List<string> computerList)
        {
            Clients clientList = null;
            Client targetClient = null;

            Setting heartbeatInterval = ApplicationStatic.SettingManager["HeartbeatInterval"];
            int timeout = Convert.ToInt32(heartbeatInterval.Value);

            try
            {                
                if (computerList != null && computerList.Count > 0)
                {
                    string computerName = computerList[0];
                    List<int> groupList = ApplicationStatic.GroupsClients.GetGroups(computerName);

                    if (groupList != null)
                    {
                        clientList = ApplicationStatic.GetClientsInGroups(groupList);
                    }

                    foreach (Client client in clientList)
                    {
                        if (client.IsActive(timeout))
                        {
                            targetClient = client;
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error finding active client: {0}", e.ToString());
            }

            return targetClient;
        }

        /// <summary>
        /// Replies from the first To address of the incoming message to its first From address,
        /// with the original subject prefixed by "RE: ". Errors are logged rather than thrown, so
        /// PostProcess still runs for the message.
        /// </summary>
        private void SendResponse(bool responseRequired, Email email)
        {
            try
            {
                if (responseRequired)
                {
                    _smtpSend.SendEmail(email.ToAddress, "Utopia Power Manager", email.FromAddress, "RE: " + email.Subject, RESPONSE_BODY);                
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error sending email reponse: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Sent whenever a HELP subject arrives, whatever SMTPResponse says, through whichever
        /// sender this pass holds.
        /// </summary>
        private void SendHelpResponse(Email email)
        {
            try
            {
                _smtpSend.SendEmail(email.ToAddress, "Utopia Power Manager", email.FromAddress, "RE: " + email.Subject, HELP_RESPONSE_BODY);
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error sending email Help reponse: {0}", e.ToString());
            }
        }
        
        /// <summary>
        /// With None, nothing is done. Errors are logged so that one message failing to delete or
        /// move does not stop the rest.
        /// </summary>
        private void PostProcess(Email email)
        {
            try
            {
                switch (_processedAction)
                {
                    case ProcessedAction.Delete:
                        _mailReader.DeleteEmail(email.ID);
                        break;
                    case ProcessedAction.Move:
                        _mailReader.MoveEmail(email.ID);
                        break;
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error trying to {0} email: {1}", _processedAction.ToString(), e.ToString());
            }
        }
        
        /// <summary>
        /// Matches uppercase substrings, so the test is case-insensitive, and the order of the
        /// checks decides. "wol help" is Help, because HELP is tested first. Within WOL, BROADCAST
        /// comes before IP and IP before SUB, and a WOL subject with none of them defaults to
        /// IP-directed. For example, "WOL Subnet Directed Port 9" contains no "IP", so it reaches
        /// SUB.
        /// </summary>
        private RequestAction GetRequest(string subject)
        {
            string value = subject.ToUpper();

            if (value.Contains("HELP")) return RequestAction.Help;

            if (value.Contains("WOL"))
            {
                if (value.Contains("BROADCAST")) return RequestAction.WOL_BROADCAST;
                if (value.Contains("IP")) return RequestAction.WOL_IP_DIRECTED;
                if (value.Contains("SUB")) return RequestAction.WOL_SUBNET_DIRECTED;
                return RequestAction.WOL_IP_DIRECTED;
            }

            return RequestAction.Invalid;
        }

        /// <summary>
        /// Takes the digits after "PORT" and any spaces, ignoring case: "WOL IP Directed Port 9"
        /// and "port9" both give 9. With no match, or a number too large for an int (such as "Port
        /// 99999999999", whose conversion throws and is logged), it returns DEFAULT_WOL_PORT.
        /// </summary>
        private int GetPort(string subject)
        {
            try
            {
                Match match = Regex.Match(subject, "PORT *([0-9]+)", RegexOptions.IgnoreCase);

                if (match.Success)
                {
                    return Convert.ToInt32(match.Groups[1].Value);
                }
                else
                {
                    return SelriRix.Share.Share.DEFAULT_WOL_PORT;
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error parsing Port number: {0}", e.ToString());
            }

            return SelriRix.Share.Share.DEFAULT_WOL_PORT;
        }
    }
}
