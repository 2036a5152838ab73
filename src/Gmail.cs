/*
 * Sends high-priority email through Gmail's SMTP server from one of two fixed sender accounts,
 * authenticating with the sender address and a fixed password. Each method builds a MailMessage,
 * adds the required To recipients and any CC, BCC and attachments, then sends synchronously over
 * an SSL connection. The two methods differ in sender, in port (587 versus 25), and in SendGmail2
 * setting UTF-8 body encoding.
 */
using System.Net;
using System.Net.Mail;
using System.Text;

namespace AT.Helpers
{
    public static class Gmail
    {
        public static void SendGmail(string subject, string text, bool html, MailAddress[] to, MailAddress[] cc, MailAddress[] bcc, Attachment[] attachments)
        {
            var fromAddress = new MailAddress("alerts@mailer.example", "Alert Sender");
            var password = "<password>";
            using var mailMessage = new MailMessage
            {
                Subject = subject,
                Body = text,
                IsBodyHtml = html,
                From = fromAddress,
                Priority = MailPriority.High
            };
            // to must not be null, because it is enumerated without a check; cc, bcc and
            // attachments may be null and are then skipped.
            foreach (var address in to) { mailMessage.To.Add(address); }
            if (cc != null) { foreach (var address in cc) { mailMessage.CC.Add(address); } }
            if (bcc != null) { foreach (var address in bcc) { mailMessage.Bcc.Add(address); } }
            // The message is disposed when the method ends, which also disposes the added
            // attachments, so callers cannot reuse them.
            if (attachments != null) { foreach (var attachment in attachments) { mailMessage.Attachments.Add(attachment); } }
            using var smtpClient = new SmtpClient
            {
                Host = "smtp.gmail.com",
                Port = 587,
                UseDefaultCredentials = false,
                Credentials = new NetworkCredential(fromAddress.Address, password),
                EnableSsl = true,
                DeliveryMethod = SmtpDeliveryMethod.Network
            };
            // Blocks until the send finishes; failures surface as SmtpException.
            smtpClient.Send(mailMessage);
        }

        public static void SendGmail2(string subject, string text, bool html, MailAddress[] to, MailAddress[] cc, MailAddress[] bcc, Attachment[] attachments)
        {
            var fromAddress = new MailAddress("reports@mailer.example", "Report Sender");
            var password = "<password>";
            // Unlike SendGmail, this sets the body encoding to UTF-8 explicitly.
            using var mailMessage = new MailMessage
            {
                Subject = subject,
                Body = text,
                BodyEncoding = Encoding.UTF8,
                IsBodyHtml = html,
                From = fromAddress,
                Priority = MailPriority.High
            };
            foreach (var address in to) { mailMessage.To.Add(address); }
            if (cc != null) { foreach (var address in cc) { mailMessage.CC.Add(address); } }
            if (bcc != null) { foreach (var address in bcc) { mailMessage.Bcc.Add(address); } }
            if (attachments != null) { foreach (var attachment in attachments) { mailMessage.Attachments.Add(attachment); } }
            using var smtpClient = new SmtpClient
            {
                Host = "smtp.gmail.com",
                Port = 25,
                UseDefaultCredentials = false,
                Credentials = new NetworkCredential(fromAddress.Address, password),
                EnableSsl = true,
                DeliveryMethod = SmtpDeliveryMethod.Network
            };
            smtpClient.Send(mailMessage);
        }
    }
}
