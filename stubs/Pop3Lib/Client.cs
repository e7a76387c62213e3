// Stand-in for the outside POP3 library Pop3Lib that Mailer uses, which no registry serves: only
// the members that Mailer calls, with the POP3 work handed to MailKit.
using System.Linq;
using MailKit.Net.Pop3;
using MailKit.Security;
using MimeKit;

namespace Pop3Lib
{
    /// <summary>
    /// A POP3 session on port 110 (STARTTLS where the server offers it) that walks the mailbox.
    /// </summary>
    public class Client
    {
        private readonly Pop3Client pop3 = new Pop3Client();
        private int iNext;

        public Client(string sServer, string sUser, string sPassword)
        {
            pop3.Connect(sServer, 110, SecureSocketOptions.StartTlsWhenAvailable);
            pop3.Authenticate(sUser, sPassword);
        }

        /// <summary>
        /// The next message of the mailbox; false when all are read.
        /// </summary>
        public bool NextMail(out MailItem mail)
        {
            mail = null;
            if (iNext >= pop3.Count)
            {
                return false;
            }
            mail = new MailItem(pop3.GetMessage(iNext));
            iNext++;
            return true;
        }

        /// <summary>
        /// Marks the message NextMail gave last for deletion; Close deletes it.
        /// </summary>
        public void Delete()
        {
            pop3.DeleteMessage(iNext - 1);
        }

        public void Close()
        {
            pop3.Disconnect(true);
        }
    }

    public class MailItem
    {
        public string Subject;
        public object Data;
        public MailboxAddress ReturnPath;

        public MailItem(MimeMessage message)
        {
            Subject = message.Subject;
            Data = message.TextBody ?? "";
            string sReturnPath = message.Headers[HeaderId.ReturnPath];
            ReturnPath = sReturnPath != null ? MailboxAddress.Parse(sReturnPath.Trim('<', '>', ' ')) : message.From.Mailboxes.FirstOrDefault();
        }
    }
}
