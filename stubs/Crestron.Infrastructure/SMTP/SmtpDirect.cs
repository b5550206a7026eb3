// Stand-in for Crestron.Infrastructure.SMTP.SmtpDirect of the platform SDK: sends a mail
// message through the SMTP server set beforehand, on System.Net.Mail.
using System;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;

namespace Crestron.Infrastructure.SMTP
{
    public static class SmtpDirect
    {
        public static string SmtpServer;
        public static int SmtpPort;

        /// <summary>
        /// 0 once the server took the message. A server that cannot be reached throws a
        /// SocketException; a refusal by the server or a bad address throws as well.
        /// </summary>
        public static int Send(MailMessage message)
        {
            using (System.Net.Mail.MailMessage mail = new System.Net.Mail.MailMessage())
            using (SmtpClient client = new SmtpClient(SmtpServer, SmtpPort))
            {
                mail.From = new MailAddress(message.From);
                AddAddresses(mail.To, message.To);
                AddAddresses(mail.CC, message.Cc);
                mail.Subject = message.Subject;
                mail.Body = message.Body;
                foreach (MailAttachment attachment in message.Attachments)
                {
                    mail.Attachments.Add(new Attachment(attachment.FileName));
                }
                if (!string.IsNullOrEmpty(message.UserName))
                {
                    client.Credentials = new NetworkCredential(message.UserName, message.Password);
                }
                try
                {
                    client.Send(mail);
                }
                catch (SmtpException e) when (e.InnerException is SocketException)
                {
                    throw e.InnerException;
                }
            }
            return 0;
        }

        /// <summary>
        /// Adds each address of a "&lt;a@b&gt;;&lt;c@d&gt;" list; empty entries are skipped.
        /// </summary>
        private static void AddAddresses(MailAddressCollection collection, string list)
        {
            foreach (string entry in (list ?? string.Empty).Split(';'))
            {
                if (entry.Trim().Trim('<', '>').Length > 0)
                {
                    collection.Add(new MailAddress(entry.Trim()));
                }
            }
        }
    }
}
