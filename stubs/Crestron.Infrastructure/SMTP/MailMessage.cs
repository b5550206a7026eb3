// Stand-in for Crestron.Infrastructure.SMTP.MailMessage and MailAttachment of the platform SDK:
// a mail message for SmtpDirect. Address lists are "<a@b>;<c@d>" strings.
using System.Collections.Generic;

namespace Crestron.Infrastructure.SMTP
{
    public class MailMessage
    {
        public string UserName;
        public string Password;
        public string From;
        public string To;
        public string Cc;
        public string Subject;
        public string Body;
        private readonly List<MailAttachment> m_attachments = new List<MailAttachment>();

        public List<MailAttachment> Attachments
        {
            get { return m_attachments; }
        }
    }

    public class MailAttachment
    {
        private readonly string m_fileName;

        public MailAttachment(string fileName)
        {
            m_fileName = fileName;
        }

        internal string FileName
        {
            get { return m_fileName; }
        }
    }
}
