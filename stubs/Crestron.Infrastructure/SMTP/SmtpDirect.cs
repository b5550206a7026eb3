// Stand-in for Crestron.Infrastructure.SMTP.SmtpDirect of the platform SDK: sends a mail
// message through the SMTP server set beforehand. Sending comes in a later issue.
using System;

namespace Crestron.Infrastructure.SMTP
{
    public static class SmtpDirect
    {
        public static string SmtpServer;
        public static int SmtpPort;

        public static int Send(MailMessage message)
        {
            throw new NotImplementedException("mail: later issue");
        }
    }
}
