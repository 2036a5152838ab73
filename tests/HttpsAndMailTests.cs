using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using Newtonsoft.Json;
using Xunit;

namespace AT.Helpers.Tests
{
    /// <summary>
    /// Runs under stubs/up, against the announcements stand-in (HTTPS) and the SMTP stand-in
    /// </summary>
    public class HttpsAndMailTests
    {
        private static readonly string data = Environment.GetEnvironmentVariable("STUBS_DATA");

        /// <summary>
        /// Ids are sorted as strings, so the comparisons ignore order.
        /// </summary>
        private static string[] Ids(IEnumerable<LegacyAnnouncement> announcements)
        {
            return announcements.Select(a => a.Id.ToString()).OrderBy(id => id).ToArray();
        }

        [Fact]
        public void AnnouncementsAreFetchedAndMarkedPerUser()
        {
            var all = JsonConvert.DeserializeObject<List<LegacyAnnouncement>>(File.ReadAllText(Path.Combine(data, "announcements.json")));
            var current = all.Where(a => a.ExpiresAt > DateTime.Now).ToList();
            Assert.NotEqual(all.Count, current.Count);
            string user = "user-" + Guid.NewGuid(), other = "other-" + Guid.NewGuid();

            var fetched = Announcements.Fetch(user);
            Assert.Equal(Ids(current), Ids(fetched));
            Assert.Equal(current[0].Body, fetched.Single(a => a.Id == current[0].Id).Body);

            // Marking an announcement read hides it for that user only; the other user still gets
            // everything.
            Announcements.SetRead(user, current[0].Id, true);
            Assert.Equal(Ids(current.Skip(1)), Ids(Announcements.Fetch(user)));
            Assert.Equal(Ids(current), Ids(Announcements.Fetch(other)));

            // Marking it unread again brings it back.
            Announcements.SetRead(user, current[0].Id, false);
            Assert.Equal(Ids(current), Ids(Announcements.Fetch(user)));
        }

        private static string SentMail(string subject)
        {
            // The mail folder keeps messages from earlier runs, so the Guid in the subject is what
            // picks out exactly one file.
            return Assert.Single(Directory.GetFiles(Path.Combine(data, "mail")).Select(File.ReadAllText), m => m.Contains("Subject: " + subject));
        }

        [Fact]
        public void SendGmailSendsPlainTextToEveryRecipient()
        {
            var subject = "Alert " + Guid.NewGuid();
            var recipients = new[] { "to1@desk.example", "to2@desk.example", "cc@desk.example", "bcc@desk.example" };
            var attachment = new Attachment(new MemoryStream(Encoding.ASCII.GetBytes("report body")), "report.txt");
            Gmail.SendGmail(subject, "plain text", false,
                new[] { new MailAddress(recipients[0]), new MailAddress(recipients[1]) },
                new[] { new MailAddress(recipients[2]) }, new[] { new MailAddress(recipients[3]) }, new[] { attachment });

            var mail = SentMail(subject);
            // SendGmail is expected to send from the alerts address, and SendGmail2 below from the
            // reports address.
            Assert.Contains("X-Envelope-From: <alerts@mailer.example>", mail);
            Assert.All(recipients, r => Assert.Contains("X-Envelope-To: <" + r + ">", mail));
            // HTML is off here, so the message must have a plain text part and no HTML part.
            Assert.Contains("text/plain", mail);
            Assert.DoesNotContain("text/html", mail);
            Assert.Contains("report.txt", mail);
            // The attachment's bytes are expected base64-encoded in the stored message.
            Assert.Contains(Convert.ToBase64String(Encoding.ASCII.GetBytes("report body")), mail);
        }

        [Fact]
        public void SendGmail2SendsHtmlFromTheReportsSender()
        {
            var subject = "Report " + Guid.NewGuid();
            // Null Cc, Bcc and attachment lists must be accepted.
            Gmail.SendGmail2(subject, "<b>report</b>", true, new[] { new MailAddress("desk@desk.example") }, null, null, null);

            var mail = SentMail(subject);
            Assert.Contains("X-Envelope-From: <reports@mailer.example>", mail);
            Assert.Contains("X-Envelope-To: <desk@desk.example>", mail);
            Assert.Contains("text/html", mail);
        }
    }
}
