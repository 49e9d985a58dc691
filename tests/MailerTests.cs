/*
 * Tests the Mailer feature end to end on the in-memory farm. Activation schedules a timer job, and
 * RunDueJobs runs it, which copies Mailer.resx into the web application's App_GlobalResources and
 * then removes the job. Items are saved the way the list form saves them. The item event receiver
 * then sends the mails, writes the counters and log back onto the item, sets the item's
 * permissions and refuses any later edit. Each test loads a fresh farm and empties the SMTP sink
 * first.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using SharePointHost;
using Xunit;

namespace Backend.Tests
{
    /// <summary>The Mailer feature activated as the host does it; items saved as the list form does.</summary>
    public class MailerTests
    {
        /// <summary>
        /// This is a content type ID prefix. Save fills MailHtml for this prefix and MailText for
        /// any other one.
        /// </summary>
        private const string Html = "0x01009AD118F216DE41D181E0A33C501B59AF";
        private readonly Guid siteId;
        private readonly SPWebApplication webApplication;
        private readonly string resources;

        public MailerTests()
        {
            siteId = TestFarm.Load();
            webApplication = SPWebService.ContentService.WebApplications.Single();
            resources = Path.Combine(webApplication.IisSettings[SPUrlZone.Default].Path.FullName, "App_GlobalResources", "Mailer.resx");
            SmtpSink.Instance.Clear();
        }

        /// <summary>
        /// The list is opened on a new site as the signed-in user, after the activation's job has
        /// run.
        /// </summary>
        private SPList ActivatedList()
        {
            Features.Activate(siteId, "Mailer");
            Features.RunDueJobs();
            return new SPSite(siteId).OpenWeb().Lists["Mailer"];
        }

        private static SPListItem Save(SPList list, string contentTypeId, string groups, string subject, string message, string priority)
        {
            SPListItem item = list.Items.Add();
            // The content type is picked by ID prefix. Single throws if the prefix matches no
            // content type or more than one.
            item["ContentTypeId"] = list.ContentTypes.Cast<SPContentType>().Single(c => c.Id.ToString().StartsWith(contentTypeId)).Id.ToString();
            item["MailTo"] = groups;
            item["MailOthers"] = "extern@example.org";
            item["MailSubject"] = subject;
            item[contentTypeId == Html ? "MailHtml" : "MailText"] = message;
            item["MailPriority"] = priority;
            // Update runs the event receiver. The item is then reread by ID, so the returned copy
            // carries what the receiver wrote, such as MailSent and MailLog.
            item.Update();
            return list.Items.GetItemById(item.ID);
        }

        [Fact]
        public void TimerJobCopiesTheResourcesIntoAppGlobalResources()
        {
            File.Delete(resources);
            ActivatedList();
            Assert.True(File.Exists(resources));
            // The job removes itself once it has run.
            Assert.Equal(0, webApplication.JobDefinitions.Count);
        }

        [Fact]
        public void ActivationSchedulesOneJobAndDeactivationRemovesIt()
        {
            Features.Activate(siteId, "Mailer");
            // Activating twice still leaves exactly one job.
            Features.Activate(siteId, "Mailer");
            Assert.Equal("Deploy Global Resources", webApplication.JobDefinitions.Single().Title);
            Features.Deactivate(siteId, "Mailer");
            Assert.Equal(0, webApplication.JobDefinitions.Count);
        }

        [Fact]
        public void HtmlItemIsMailedToEachDistinctMemberWithFooterAndPriority()
        {
            SPList list = ActivatedList();
            int openWebs = SPWeb.OpenWebs;
            SPListItem item = Save(list, Html, ";#Portal Mitglieder;#Unbekannt;#Portal Besitzer;#Lehrer & Tutoren;#", "Treffen", "<b>Hallo</b>", "Hoch");

            // An unchanged count means the receiver disposed every web it opened while saving.
            Assert.Equal(openWebs, SPWeb.OpenWebs);

            var mails = SmtpSink.Instance.Mails(3);
            Assert.Equal(new[] { "bernd@campus.test", "dieter@campus.test", "extern@example.org" }, mails.SelectMany(m => m.Recipients).OrderBy(r => r));
            Mail mail = mails[0];
            Assert.Equal("\"Anna Albers\" <anna@campus.test>", mail.Headers["From"]);
            Assert.Equal("Treffen", mail.Headers["Subject"]);
            // The priority "Hoch" maps to X-Priority 1.
            Assert.Equal("1", mail.Headers["X-Priority"]);
            Assert.StartsWith("text/html", mail.Headers["Content-Type"]);
            Assert.Contains("<b>Hallo</b>", mail.Body);
            // The unknown group Unbekannt is skipped, so the footer names only the three groups
            // that exist, with & HTML-escaped.
            Assert.Contains("Diese Nachricht wurde über die Website <a href=\"http://localhost:8080\">Campus Portal</a> an die Mitglieder der Gruppen \"Portal Mitglieder\", \"Portal Besitzer\", \"Lehrer &amp; Tutoren\" gesendet.", mail.Body);
            Assert.Equal("3", item["MailSent"]);
            // Three mails went out and one member without an address counts as the single error.
            Assert.Equal("1", item["MailError"]);
            Assert.Contains("Versendete E-Mails: 3", (string)item["MailLog"]);
        }

        [Fact]
        public void TextItemGetsThePlainFooterAndMappedPriority()
        {
            Save(ActivatedList(), "0x0100C2E8", ";#Fachschaft;#", "Info", "Hallo", "Niedrig");

            Mail mail = SmtpSink.Instance.Mails(3).First(m => m.Recipients.Contains("eva@campus.test"));
            Assert.StartsWith("text/plain", mail.Headers["Content-Type"]);
            // The priority "Niedrig" maps to X-Priority 5.
            Assert.Equal("5", mail.Headers["X-Priority"]);
            // The plain footer follows a "-- " separator line and gives the site's URL in angle
            // brackets.
            Assert.Contains(String.Join(Environment.NewLine, "Hallo", "", "-- ",
                "Diese Nachricht wurde über die Website Campus Portal <http://localhost:8080> an die Mitglieder der Gruppe \"Fachschaft\" gesendet."), mail.Body);
        }

        [Fact]
        public void MissingSubjectEndsInTheLogWithoutAMail()
        {
            SPListItem item = Save(ActivatedList(), Html, ";#Fachschaft;#", null, "x", "Normal");

            // With no subject, nothing is sent; the reason ends up only in the log.
            Assert.Equal("0", item["MailSent"]);
            Assert.False(String.IsNullOrEmpty((string)item["MailLog"]));
            Assert.Empty(SmtpSink.Instance.Mails(0));
        }

        [Fact]
        public void AddedItemIsReadableByTheGroupsAndOwnedBySenderAndOwners()
        {
            SPListItem item = Save(ActivatedList(), Html, ";#Fachschaft;#", "Rechte", "x", "Normal");

            Assert.True(item.HasUniqueRoleAssignments);
            // The receiver gives the chosen groups Read, and gives the sender and the owner group
            // Full Control.
            Assert.Equal(new[] { "Fachschaft: Read", "Anna Albers: Full Control", "Portal Besitzer: Full Control" },
                item.RoleAssignments.Select(r => r.Member.Name + ": " + String.Join(",", r.RoleDefinitionBindings.Select(d => d.Name))));
        }

        [Fact]
        public void EditingAStoredItemIsRefused()
        {
            SPList list = ActivatedList();
            SPListItem item = Save(list, Html, ";#Fachschaft;#", "Alt", "x", "Normal");
            item["MailSubject"] = "Neu";

            SPException ex = Assert.Throws<SPException>(() => item.Update());

            Assert.Equal("Eine gesendete Nachricht kann nicht mehr geändert werden.", ex.Message);
            // The refused update leaves the stored subject as it was.
            Assert.Equal("Alt", list.Items.GetItemById(item.ID)["MailSubject"]);
        }
    }
}
