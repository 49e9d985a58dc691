using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Net.Mime;
using System.Text;
using System.Text.RegularExpressions;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace de.solrevik.rz.campus.sharepointutils.EMail
{
    using Properties;

    /// <summary>
    /// This class builds and sends one message over SMTP. Each call to SendMail opens its own
    /// SmtpClient, using smtpServerAddress and smtpServerPort, with port 25 by default.
    /// </summary>
    public class EMail
    {
        // from : The address to send the message from
        private MailAddress from = null;
        // toList : The address and display name to send the messages to
        private List<MailAddress> toList = new List<MailAddress>();
        // ccList : The address and display name to copy the messages to
        private List<MailAddress> ccList = new List<MailAddress>();
        // bccList : The address and display name to blind copy the messages to
        private List<MailAddress> bccList = new List<MailAddress>();
        // isHTML : Allow the msg to be sent in HTML
        private bool isHTML = true;
        // subject : The subject of the message
        private string subject = String.Empty;
        // message : The message text
        private string message = String.Empty;
        // smtpServerAddress : The address of the SMTP server
        private string smtpServerAddress = String.Empty;
        // smtpServerPort : The port number of the SMTP server
        private int smtpServerPort = 25;
        // priority : The priority of this message
        private MailPriority priority = MailPriority.Normal;

        public EMail()
        {
            // none
        }

        /// <summary>
        /// Get or Set the priority of this message.
        /// </summary>
        public MailPriority Priority
        {
            get { return this.priority; }
            set { this.priority = value; }
        }

        /// <summary>
        /// The address to send the message from
        /// </summary>
        public MailAddress From
        {
            get { return this.from; }
            set { this.from = value; }
        }

        /// <summary>
        /// The addresses and display names to send the messages to
        /// </summary>
        public List<MailAddress> ToList
        {
            get { return this.toList; }
            set { this.toList = value; }
        }

        /// <summary>
        /// The addresses and display names to copy the message to
        /// </summary>
        public List<MailAddress> CCList
        {
            get { return this.ccList; }
            set { this.ccList = value; }
        }

        /// <summary>
        /// The addresses and display names to blind copy the message to
        /// </summary>
        public List<MailAddress> BCCList
        {
            get { return this.bccList; }
            set { this.bccList = value; }
        }

        /// <summary>
        /// Allow/Disallow HTML in the message
        /// </summary>
        public bool IsHTML
        {
            get { return this.isHTML; }
            set { this.isHTML = value; }
        }

        /// <summary>
        /// The subject of the message
        /// </summary>
        public string Subject
        {
            get { return this.subject; }
            set { this.subject = value; }
        }

        /// <summary>
        /// The message text
        /// </summary>
        public string Message
        {
            get { return this.message; }
            set { this.message = value; }
        }

        /// <summary>
        /// The SMTP server address
        /// </summary>
        public string SMTPServerAddress
        {
            get { return this.smtpServerAddress; }
            set { this.smtpServerAddress = value; }
        }

        /// <summary>
        /// The SMTP server port number
        /// </summary>
        public int SMTPServerPort
        {
            get { return this.smtpServerPort; }
            set { this.smtpServerPort = value; }
        }

        /// <summary>
        /// Adds another 'to' recipient.
        /// </summary>
        /// <param name="eMailAddress">The e-mail address.</param>
        /// <param name="name">The name that the recipeint should display.</param>
        public void AddToReciever(string eMailAddress, string name)
        {
            // Empty and invalid addresses are dropped without notice, so the recipient list can
            // stay empty. This applies to the CC and BCC adders as well.
            if (!String.IsNullOrEmpty(eMailAddress))
            {
                if (EMail.IsValidEMailAddress(eMailAddress))
                {
                    if (String.IsNullOrEmpty(name))
                    {
                        this.toList.Add(new MailAddress(eMailAddress));
                    }
                    else
                    {
                        this.toList.Add(new MailAddress(eMailAddress, name));
                    }
                }
            }
        }

        /// <summary>
        /// Adds another 'cc' recipient.
        /// </summary>
        /// <param name="eMailAddress">The e-mail address.</param>
        /// <param name="name">The name that the recipeint should display.</param>
        public void AddCCReciever(string eMailAddress, string name)
        {
            if (!String.IsNullOrEmpty(eMailAddress))
            {
                if (EMail.IsValidEMailAddress(eMailAddress))
                {
                    if (String.IsNullOrEmpty(name))
                    {
                        this.ccList.Add(new MailAddress(eMailAddress));
                    }
                    else
                    {
                        this.ccList.Add(new MailAddress(eMailAddress, name));
                    }
                }
            }
        }

        /// <summary>
        /// Adds another 'bcc' recipient.
        /// </summary>
        /// <param name="eMailAddress">The e-mail address.</param>
        /// <param name="name">The name that the recipeint should display.</param>
        public void AddBCCReciever(string eMailAddress, string name)
        {
            if (!String.IsNullOrEmpty(eMailAddress))
            {
                if (EMail.IsValidEMailAddress(eMailAddress))
                {
                    if (String.IsNullOrEmpty(name))
                    {
                        this.bccList.Add(new MailAddress(eMailAddress));
                    }
                    else
                    {
                        this.bccList.Add(new MailAddress(eMailAddress, name));
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether the specified e-mail address is valid.
        /// </summary>
        /// <param name="eMailAddress">The e-mail address.</param>
        /// <returns><c>true</c> if the specified e-mail address is valid; otherwise, <c>false</c>.</returns>
        public static bool IsValidEMailAddress(string eMailAddress)
        {
            if (String.IsNullOrEmpty(eMailAddress))
            {
                return false;
            }
            else
            {
                // have a look here: http://www.regexlib.com/Search.aspx?k=e-mail
                Regex emailRegEx = new Regex("(?<user>[^@]+)@(?<host>.+)");
                return emailRegEx.Match(eMailAddress).Success;
            }
        }

        /// <summary>
        /// Sets the SMTP server based on the outgoing mail settings of the given SPWebApplicationCollection.
        /// </summary>
        /// <param name="spWebApplicationCollection">The SPWebApplicationCollection.</param>
        /// <returns><c>true</c> if it was possibel to set the server; otherwise <c>false</c>.</returns>
        public bool SetSPSMTPServer(SPWebApplicationCollection spWebApplicationCollection)
        {
            string serverName = null;

            if (spWebApplicationCollection != null)
            {
                // The first web application whose outbound mail service has a non-empty server
                // address wins, and the loop stops there. If none has one, smtpServerAddress is
                // left unchanged and false is returned.
                foreach (SPWebApplication webApplication in spWebApplicationCollection)
                {
                    SPOutboundMailServiceInstance spOutboundMailServiceInstance = webApplication.OutboundMailServiceInstance;
                    serverName = (spOutboundMailServiceInstance != null && spOutboundMailServiceInstance.Server != null)
                        ? spOutboundMailServiceInstance.Server.Address
                        : null;

                    if (!String.IsNullOrEmpty(serverName))
                    {
                        // we found what we wanted. Everything that comes now is only an try to find a more valid server
                        this.smtpServerAddress = serverName;
                        break;
                    }
                }
            } // if

            // serverName holds the value from the last web application checked. It is non-empty
            // only when the loop stopped on a match.
            return !String.IsNullOrEmpty(serverName);
        }

        /// <summary>
        /// Sends this e-mail message.
        /// </summary>
        public void SendMail()
        {
            // Create the client that will be used to send the message through
            SmtpClient eMailClient = new SmtpClient(this.smtpServerAddress, this.smtpServerPort);

            // Create the message
            MailMessage eMailMessage = new MailMessage();

            // When From is not set, MailMessage falls back to the From given in the application's
            // mail configuration, if any.
            if (this.from != null)
            {
                eMailMessage.From = this.from;
            }

            // No recipient check is made here. With empty lists, SmtpClient.Send rejects the
            // message and the exception goes to the caller.
            foreach (MailAddress receiver in this.toList)
            {
                eMailMessage.To.Add(receiver);
            }

            foreach (MailAddress receiver in this.ccList)
            {
                eMailMessage.CC.Add(receiver);
            }

            foreach (MailAddress receiver in this.bccList)
            {
                eMailMessage.Bcc.Add(receiver);
            }

            eMailMessage.Subject = this.subject;
            eMailMessage.IsBodyHtml = this.isHTML;
            eMailMessage.Body = this.message;
            eMailMessage.Priority = this.priority;

            // Throws exceptions if message could not be delivered, these should be handled
            // by caller; the message and the connection are released either way
            try
            {
                eMailClient.Send(eMailMessage);
            }
            finally
            {
                eMailMessage.Dispose();
                eMailClient.Dispose();
            }
        }
        
    }

    /// <summary>
    /// This class sends a separate mail to each distinct member of the added groups and to each
    /// extra address. That way, recipients never see one another's addresses.
    /// </summary>
    public class GroupMail
    {
        // from : The address to send the message from
        private MailAddress from = null;
        // spGroup : group to send the mail to
        private List<SPGroup> spGroups = new List<SPGroup>();
        // isHTML : Allow the msg to be sent in HTML
        private bool isHTML = true;
        // subject : The subject of the message
        private string subject = String.Empty;
        // message : The message text
        private string message = String.Empty;
        // smtpServerAddress : The address of the SMTP server
        private string smtpServerAddress = String.Empty;
        // smtpServerPort : The port number of the SMTP server
        private int smtpServerPort = 25;
        // priority : The priority of this message
        private MailPriority priority = MailPriority.Normal;
        // log messages 
        private List<string> logMessages = new List<string>();
        // the useres with non valid mail address
        private List<string> userWithNonValidMail = new List<string>();
        // other mail addresses
        private List<string> otherMailAddresses = new List<string>();

        private int mailsSent = 0;
        private int mailsWithError = 0;


        /// <summary>
        /// Initializes a new instance of the <see cref="GroupMail"/> class.
        /// </summary>
        /// <param name="spUser">The user.</param>
        public GroupMail(SPUser spUser)
        {
            String userDisplayName = String.Empty;
            String machineName = "localhost";

            try
            {
                // If the machine name cannot be read, the sender falls back to
                // "noreply@localhost".
                machineName = System.Environment.MachineName;
            }
            catch (System.InvalidOperationException)
            {
                // the machine name could not be determined
            }

            // This fallback sender is used when there is no user or the user's Email fails
            // IsValidEMailAddress. The display name is set only when the user's Name is non-empty.
            string mailAddress = "noreply@" + machineName;

            if (spUser != null)
            {
                if (EMail.IsValidEMailAddress(spUser.Email))
                {
                    mailAddress = spUser.Email;
                }

                if (!String.IsNullOrEmpty(spUser.Name))
                {
                    userDisplayName = spUser.Name;
                }
            }

            if (!String.IsNullOrEmpty(userDisplayName))
            {
                this.from = new MailAddress(mailAddress, userDisplayName);
            }
            else
            {
                this.from = new MailAddress(mailAddress);
            }
        }

        /// <summary>
        /// The address to send the message from
        /// </summary>
        public MailAddress From
        {
            get { return this.from; }
            set { this.from = value; }
        }

        /// <summary>
        /// Gets the log messages.
        /// </summary>
        /// <value>The log messages.</value>
        public List<string> LogMessages
        {
            get { return this.logMessages; }
        }

        /// <summary>
        /// Allow/Disallow HTML in the message
        /// </summary>
        public bool IsHTML
        {
            get { return this.isHTML; }
            set { this.isHTML = value; }
        }

        /// <summary>
        /// The subject of the message
        /// </summary>
        public string Subject
        {
            get { return this.subject; }
            set { this.subject = value; }
        }

        /// <summary>
        /// The message text
        /// </summary>
        public string Message
        {
            get { return this.message; }
            set { this.message = value; }
        }

        /// <summary>
        /// The SMTP server address
        /// </summary>
        public string SMTPServerAddress
        {
            get { return this.smtpServerAddress; }
            set { this.smtpServerAddress = value; }
        }

        /// <summary>
        /// The SMTP server port number
        /// </summary>
        public int SMTPServerPort
        {
            get { return this.smtpServerPort; }
            set { this.smtpServerPort = value; }
        }

        /// <summary>
        /// Get or Set the priority of this message.
        /// </summary>
        public MailPriority Priority
        {
            get { return this.priority; }
            set { this.priority = value; }
        }

        /// <summary>
        /// Sets the SMTP server based on the outgoing mail settings of the given SPWebApplicationCollection.
        /// </summary>
        /// <param name="spWebApplicationCollection">The SPWebApplicationCollection.</param>
        /// <returns><c>true</c> if it was possibel to set the server; otherwise <c>false</c>.</returns>
        public bool SetSPSMTPServer(SPWebApplicationCollection spWebApplicationCollection)
        {
            string serverName = null;

            if (spWebApplicationCollection != null)
            {
                // The first web application with a non-empty outbound server address sets
                // smtpServerAddress. Without one, the field keeps its old value, which starts as
                // String.Empty.
                foreach (SPWebApplication webApplication in spWebApplicationCollection)
                {
                    SPOutboundMailServiceInstance spOutboundMailServiceInstance = webApplication.OutboundMailServiceInstance;
                    serverName = (spOutboundMailServiceInstance != null && spOutboundMailServiceInstance.Server != null)
                        ? spOutboundMailServiceInstance.Server.Address
                        : null;

                    if (!String.IsNullOrEmpty(serverName))
                    {
                        // we found what we wanted. Everything that comes now is only an try to find a more valid server
                        this.smtpServerAddress = serverName;
                        break;
                    }
                }
            } // if

            return !String.IsNullOrEmpty(serverName);
        }

        /// <summary>
        /// Adds the group.
        /// </summary>
        /// <param name="spGroup">The sp group.</param>
        public void AddGroup(SPGroup spGroup)
        {
            // Groups are not de-duplicated here. Adding a group twice does not send duplicate
            // mails, since users are made distinct before sending, but GROUP_COUNT and
            // USER_COUNT_ALL count it twice.
            this.spGroups.Add(spGroup);
        }

        /// <summary>
        /// Gets the added groups.
        /// </summary>
        /// <returns>a list of the SPGroups</returns>
        public List<SPGroup> GetAddedGroups()
        {
            return this.spGroups;
        }


        /// <summary>
        /// Adds another recipient by mail address.
        /// </summary>
        /// <param name="eMailAddress">The e mail address.</param>
        public void AddOther(string eMailAddress)
        {
            this.otherMailAddresses.Add(eMailAddress);
        }


        /// <summary>
        /// gets the other mail addresses.
        /// </summary>
        /// <returns>a list of mail addresses</returns>
        public List<string> GetOthers()
        {
            return this.otherMailAddresses;
        }

        /// <summary>
        /// Total amount of sent mails.
        /// </summary>
        /// <value>Total amount of sent mails.</value>
        public int MailsSent
        {
            get { return this.mailsSent; }
        }

        /// <summary>
        /// Total amount of mails with error.
        /// </summary>
        /// <value>Total amount of mails with error.</value>
        public int MailsWithError
        {
            get { return this.mailsWithError; }
        }

        /// <summary>
        /// Sends the group mail.
        /// </summary>
        /// <param name="website">The website</param>
        public string SendGroupMail(SPWeb website)
        {
            // The local count covers only this call and goes into the SENT_MAIL log line.
            // mailsSent is a field, so it keeps adding up over repeated calls on the same
            // instance, as do mailsWithError, logMessages and userWithNonValidMail.
            int sent = 0; //variable is for this method not for the class!
            bool everythingIsFine = true;

            List<SPUser> allSPUsers = new List<SPUser>();

            AddLogEntry(Resources.GROUP_COUNT + ": " + this.spGroups.Count);

            // determine users of this group
            foreach (SPGroup spGroup in this.spGroups)
            {
                // A null from GetUsersBy is treated as an empty group, so that group adds nothing
                // to the counts.
                List<SPUser> groupUsers = UsersAndGroups.Groups.GetUsersBy(spGroup, website);
                if (groupUsers != null) allSPUsers.AddRange(groupUsers);
            }

            AddLogEntry(Resources.USER_COUNT_ALL + ": " + allSPUsers.Count);
            AddLogEntry(Resources.USER_COUNT_DISTINCT + ": " + allSPUsers.Distinct(new UsersAndGroups.SPUserComparer()).Count());

            // other mail addresses
            AddLogEntry(Resources.USER_COUNT_OTHERS + ": " + this.otherMailAddresses.Count);

            // Group members are mailed first and the extra addresses after them, and the log lines
            // follow that order. Both helpers update sent and everythingIsFine through ref, so the
            // totals cover both passes.
            SendMailToSPUsers(ref sent, ref everythingIsFine, allSPUsers);

            SendMailToOtherUsers(ref sent, ref everythingIsFine);

            StringBuilder usersWithoutValidMail;
            // This gives "2 [ (Name)<> <x> ]" for two entries and just "0" when the list is empty.
            // Each entry is written with a space on either side.
            if (userWithNonValidMail.Count > 0)
            {
                usersWithoutValidMail = new StringBuilder(userWithNonValidMail.Count.ToString() + " [");
                foreach (string user in userWithNonValidMail)
                {
                    usersWithoutValidMail.Append(" ");
                    usersWithoutValidMail.Append(user);
                    usersWithoutValidMail.Append(" ");
                }
                usersWithoutValidMail.Append("]");
            }
            else
            {
                usersWithoutValidMail = new StringBuilder(userWithNonValidMail.Count.ToString());
            }

            AddLogEntry(Resources.WITHOUT_VALID_MAIL_COUNT + ": " + usersWithoutValidMail.ToString());
            AddLogEntry(Resources.SENT_MAIL + ": " + sent);

            StringBuilder logMessageBuilder =new StringBuilder(String.Empty);
            // logMessages is never cleared, so calling this again on the same instance returns the
            // earlier runs' lines as well.
            foreach (string logMessage in this.logMessages)
            {
                logMessageBuilder.AppendLine(logMessage);
            }

            // Only now is the failure thrown, after every mail has been tried and the log built.
            // So one bad send does not stop the rest, but the log text in logMessageBuilder is
            // lost to the caller. It stays readable through LogMessages on this instance.
            if (!everythingIsFine) throw new Exception(Resources.NOT_EVERY_MAIL_SEND);

            return logMessageBuilder.ToString();
        } // SendGroupMail()



        /// <summary>
        /// Sends the mail to other users.
        /// </summary>
        /// <param name="sent">The variable to count the sent mails.</param>
        /// <param name="everythingIsFine">if set to <c>false</c> something went wrong.</param>
        private void SendMailToOtherUsers(ref int sent, ref bool everythingIsFine)
        {
            // The extra addresses are not de-duplicated, neither among themselves nor against the
            // group members. Each entry gets its own mail, so an address that appears twice, or
            // also belongs to a group member, is mailed more than once.
            foreach (string otherEMail in this.otherMailAddresses)
            {
                EMail mail = new EMail();

                if (EMail.IsValidEMailAddress(otherEMail))
                {
                    try
                    {
                        mail.AddToReciever(otherEMail, null);
                        if (this.from != null) mail.From = this.from;
                        mail.IsHTML = this.isHTML;
                        mail.Message = this.message;
                        mail.SMTPServerAddress = this.smtpServerAddress;
                        mail.SMTPServerPort = this.smtpServerPort;
                        mail.Subject = this.subject;
                        mail.Priority = this.priority;
                        mail.SendMail();
                        sent++;
                        this.mailsSent++;
                    }
                    catch (Exception ex)
                    {
                        this.mailsWithError++;
                        AddLogEntry(Resources.ERROR + " <" + otherEMail + ">: " + ex.Message);
                        everythingIsFine = false;
                    }
                }
                else
                {
                    // As with group members, an invalid extra address is counted in mailsWithError
                    // and listed in the log, but it does not make SendGroupMail throw.
                    this.mailsWithError++;
                    this.userWithNonValidMail.Add("<" + otherEMail + ">");
                }
            }
        }


        /// <summary>
        /// Sends the mail to every sp user.
        /// </summary>
        /// <param name="sent">The variable to count the sent mails.</param>
        /// <param name="everythingIsFine">if set to <c>false</c> something went wrong.</param>
        /// <param name="allUsers">all users to send mail.</param>
        private void SendMailToSPUsers(ref int sent, ref bool everythingIsFine, List<SPUser> allUsers)
        {
            // Users are de-duplicated with SPUserComparer, so a member of several added groups
            // gets one mail. USER_COUNT_ALL counts them with duplicates and USER_COUNT_DISTINCT
            // without, so with the same comparer the distinct figure matches the number of users
            // tried here.
            foreach (SPUser spUser in allUsers.Distinct(new UsersAndGroups.SPUserComparer()))
            {
                EMail mail = new EMail();

                if (EMail.IsValidEMailAddress(spUser.Email))
                {
                    // The try also covers AddToReciever, so a MailAddress that rejects an address
                    // that got past the pattern counts as a send error. It does not end the loop.
                    try
                    {
                        mail.AddToReciever(spUser.Email, spUser.Name);
                        if (this.from != null) mail.From = this.from;
                        mail.IsHTML = this.isHTML;
                        mail.Message = this.message;
                        mail.SMTPServerAddress = this.smtpServerAddress;
                        mail.SMTPServerPort = this.smtpServerPort;
                        mail.Subject = this.subject;
                        mail.Priority = this.priority;
                        mail.SendMail();
                        sent++;
                        this.mailsSent++;
                    }
                    catch (Exception ex)
                    {
                        this.mailsWithError++;
                        AddLogEntry(Resources.ERROR + " <" + spUser.Email + ">: " + ex.Message);
                        everythingIsFine = false;
                    }
                }
                else
                {
                    // A user without a valid address also raises mailsWithError, so MailsWithError
                    // counts both skipped users and failed sends. Skipped users do not clear
                    // everythingIsFine, so they never cause the final exception on their own.
                    this.mailsWithError++;
                    // The entry takes the form "(Name)<Email>", with either part left empty when
                    // it is missing. For example, a user named Ann with no address gives
                    // "(Ann)<>".
                    StringBuilder nonValidMailUser = new StringBuilder(String.Empty);
                    nonValidMailUser.Append("(");
                    if (!String.IsNullOrEmpty(spUser.Name)) nonValidMailUser.Append(spUser.Name);
                    nonValidMailUser.Append(")");
                    nonValidMailUser.Append("<");
                    if (!String.IsNullOrEmpty(spUser.Email)) nonValidMailUser.Append(spUser.Email);
                    nonValidMailUser.Append(">");
                    this.userWithNonValidMail.Add(nonValidMailUser.ToString());
                }
            }
        }



        /// <summary>
        /// Adds the log entry.
        /// </summary>
        /// <param name="message">The log message.</param>
        private void AddLogEntry(string message)
        {
            this.logMessages.Add(message);
        }
        
        
    } // class GroupMail
}
