/*
 * Tests the library's mail, group, permission, elevation, property and field calls against the
 * in-memory farm. xUnit builds a new instance for each test, so every test gets a freshly loaded
 * farm and a web opened as the signed-in user. The constructor also empties the SMTP sink, so the
 * mails a test reads are only the ones it sent itself. Each test asks the sink for exactly the
 * number of mails it expects to find.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using de.solrevik.rz.campus.Mailer;
using de.solrevik.rz.campus.sharepointutils.EMail;
using de.solrevik.rz.campus.sharepointutils.UsersAndGroups;
using de.solrevik.rz.campus.sputils.ItemEventReceiverHelper;
using de.solrevik.rz.campus.sputils.Security;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace Backend.Tests
{
    /// <summary>The library calls on the stand-in farm.</summary>
    public class LibraryTests
    {
        private readonly SPWeb web;

        public LibraryTests()
        {
            web = new SPSite(TestFarm.Load()).OpenWeb();
            SmtpSink.Instance.Clear();
        }

        /// <summary>
        /// This searches only the site groups. Single throws when no group has the name, or when
        /// more than one does.
        /// </summary>
        private SPGroup Group(string name) { return web.SiteGroups.Cast<SPGroup>().Single(g => g.Name == name); }

        [Fact]
        public void EMailDeliversToCcAndBccAndDropsInvalidAddresses()
        {
            EMail mail = new EMail { Subject = "Test", Message = "Hallo", IsHTML = false };
            // The server address is taken from the web applications' outgoing mail settings, and
            // the call reports success.
            Assert.True(mail.SetSPSMTPServer(SPWebService.ContentService.WebApplications));
            Assert.Equal("localhost", mail.SMTPServerAddress);
            mail.From = new System.Net.Mail.MailAddress("sender@campus.test");
            mail.AddToReciever("to@campus.test", "To");
            // This address has no @ sign, so it is dropped: the recipient list checked below has
            // only three entries.
            mail.AddToReciever("no-address", null);
            mail.AddCCReciever("cc@campus.test", null);
            mail.AddBCCReciever("bcc@campus.test", null);
            mail.SendMail();

            Mail received = SmtpSink.Instance.Mails(1).Single();
            // Recipients are the envelope recipients, in the order To, Cc, Bcc. Bcc gets into the
            // envelope but never into the headers.
            Assert.Equal(new[] { "to@campus.test", "cc@campus.test", "bcc@campus.test" }, received.Recipients);
            Assert.Equal("\"To\" <to@campus.test>", received.Headers["To"]);
            Assert.Equal("cc@campus.test", received.Headers["Cc"]);
            Assert.False(received.Headers.ContainsKey("Bcc"));
            Assert.StartsWith("Hallo", received.Body);
        }

        [Fact]
        public void GroupMailSendsOncePerDistinctMemberAndLogsTheRest()
        {
            GroupMail groupMail = new GroupMail(web.CurrentUser) { Subject = "Rundmail", Message = "Text", IsHTML = false };
            groupMail.SetSPSMTPServer(SPWebService.ContentService.WebApplications);
            groupMail.AddGroup(Group("Portal Mitglieder"));
            groupMail.AddGroup(Group("Portal Besitzer"));
            groupMail.AddOther("gast@example.org");
            groupMail.AddOther("kaputt");

            string log = groupMail.SendGroupMail(web);

            // Worked numbers: the two groups have 4 memberships between them, covering 3 distinct
            // users. One of those users has no address, and "kaputt" is invalid, which makes 2
            // failures. That leaves 3 mails: 2 members and the one valid extra address.
            Assert.Equal(new[]
            {
                "Anzahl Gruppen: 2", "Anzahl Benutzer: 4", "Anzahl verschiedener Benutzer: 3", "Anzahl weiterer Empfänger: 2",
                "Ohne gültige E-Mail-Adresse: 2 [ (Clara Cordes)<>  <kaputt> ]", "Versendete E-Mails: 3",
            }, groupMail.LogMessages);
            // The returned log is every log line followed by a newline.
            Assert.Equal(String.Join(Environment.NewLine, groupMail.LogMessages) + Environment.NewLine, log);
            Assert.Equal(3, groupMail.MailsSent);
            Assert.Equal(2, groupMail.MailsWithError);
            List<Mail> mails = SmtpSink.Instance.Mails(3);
            Assert.Equal(new[] { "bernd@campus.test", "dieter@campus.test", "gast@example.org" }, mails.SelectMany(m => m.Recipients).OrderBy(r => r));
            Assert.All(mails, m => Assert.Equal("\"Anna Albers\" <anna@campus.test>", m.Headers["From"]));
        }

        [Fact]
        public void GroupMailThrowsAfterTryingEveryMailWhenASendFails()
        {
            // With no sender, From falls back to noreply at the machine name. The server is set
            // directly instead of being read from the farm.
            GroupMail groupMail = new GroupMail(null) { SMTPServerAddress = "localhost" };
            groupMail.AddOther("reject@example.org");
            groupMail.AddOther("ok@example.org");

            // The sink refuses the first recipient, but the second mail still goes out before
            // SendGroupMail throws its general exception.
            Exception ex = Assert.Throws<Exception>(() => groupMail.SendGroupMail(web));

            Assert.Equal("Es konnten nicht alle E-Mails versendet werden.", ex.Message);
            Assert.Contains(groupMail.LogMessages, l => l.StartsWith("Fehler <reject@example.org>: "));
            Assert.Equal(1, groupMail.MailsSent);
            Assert.Equal(1, groupMail.MailsWithError);
            Assert.Equal("noreply@" + Environment.MachineName, SmtpSink.Instance.Mails(1).Single().Headers["From"]);
        }

        [Fact]
        public void GroupsAreFoundOnTheWebThenOnTheSite()
        {
            // GetAllGroups lists the web's groups only, so Fachschaft is missing from it.
            // FindGroup still reaches Fachschaft through the site groups.
            Assert.Equal(new[] { "Portal Besitzer", "Portal Mitglieder", "Lehrer & Tutoren" }, Groups.GetAllGroups(web).Select(g => g.Name));
            Assert.Equal(13, Groups.FindGroup(web, "Fachschaft").ID);
            Assert.Equal(12, Groups.FindGroup(web, "Portal Mitglieder").ID);
            // An unknown name gives null rather than an exception.
            Assert.Null(Groups.FindGroup(web, "Unbekannt"));
        }

        [Fact]
        public void GetUsersByLeavesTheCallerOutOnlyWhenGivenTheWeb()
        {
            SPGroup members = Group("Portal Mitglieder");
            Assert.Equal(new[] { 2, 3, 4, 5 }, Groups.GetUsersBy(members).Select(u => u.ID));
            // Passing the web leaves out its CurrentUser, ID 2 here. Without the web, every member
            // is returned.
            Assert.Equal(new[] { 3, 4, 5 }, Groups.GetUsersBy(members, web).Select(u => u.ID));
        }

        [Fact]
        public void UserForFromFieldNamesTheAddressOnlyWhenThereIsOne()
        {
            SPUser[] users = web.SiteGroups.GetByID(12).Users.Cast<SPUser>().ToArray();
            Assert.Equal("Anna Albers (anna@campus.test)", Users.GetUser4FromField(users[0]));
            // A user with no address gets the name followed by one trailing space and nothing
            // else.
            Assert.Equal("Clara Cordes ", Users.GetUser4FromField(users[2]));
        }

        [Fact]
        public void ItemEventReceiverHelperParsesGroupsAndOtherAddresses()
        {
            Assert.Equal(new[] { "A", "B" }, ItemEventReceiverHelper.GetValues(";#A;#B;#"));
            Assert.Empty(ItemEventReceiverHelper.GetValues("A;B"));
            Assert.Empty(ItemEventReceiverHelper.GetValues(null));
            // GetValues needs the ";#" delimiters; a plain "A;B" or null gives an empty result.
            // GetOthers splits on ";", removes spaces inside an entry ("a b" becomes "ab") and
            // drops empty entries.
            Assert.Equal(new[] { "ab", "c", "d" }, ItemEventReceiverHelper.GetOthers("a b; c;;d"));
        }

        [Fact]
        public void SetListItemPermissionsReplacesEarlierAssignments()
        {
            SPList list = web.Lists[web.Lists.Add("Test")];
            SPListItem item = list.Items.Add();
            item.Update();
            SPUser bernd = web.SiteGroups.GetByID(11).Users.Cast<SPUser>().Last();

            ItemEventReceiverHelper.SetListItemPermissions(item, new List<SPGroup> { Group("Fachschaft") }, bernd);
            // The second call must leave no trace of the first: Fachschaft is absent afterwards.
            // The item's permissions become the given groups with Read, plus the given user and
            // the owner group with Full Control, in that order.
            ItemEventReceiverHelper.SetListItemPermissions(item, new List<SPGroup> { Group("Portal Mitglieder") }, bernd);

            SPListItem stored = list.Items[item.UniqueId];
            Assert.True(stored.HasUniqueRoleAssignments);
            Assert.Equal(new[] { "Portal Mitglieder: Read", "Bernd Brand: Full Control", "Portal Besitzer: Full Control" },
                stored.RoleAssignments.Select(r => r.Member.Name + ": " + String.Join(",", r.RoleDefinitionBindings.Select(d => d.Name))));
        }

        [Fact]
        public void ElevatedSiteRunsAsTheSystemAccount()
        {
            // The elevated site's webs run as the system account, whatever user the site they came
            // from ran as.
            using (SPSite site = SPSiteSecurity.GetElevatedSite(web.Site))
                Assert.Equal("Systemkonto", site.OpenWeb().CurrentUser.Name);
        }

        [Fact]
        public void SPPropertiesReadsSetsAndDeletesKeys()
        {
            SPProperties properties = new SPProperties(web);
            // A missing key reads as an empty string, not null.
            Assert.Equal(String.Empty, properties["key"]);
            properties.SetValue("key", "1");
            properties.SetValue("key", "2");
            // A fresh SPProperties sees "2", so values go into the web's shared property bag and a
            // later SetValue overwrites an earlier one.
            Assert.Equal("2", new SPProperties(web)["key"]);
            properties.DeleteKey("key");
            Assert.False(properties.ExistsKey("key"));
        }

        [Fact]
        public void CarbonCopyFieldAcceptsOnlyValidAddresses()
        {
            CarbonCopyField field = new CarbonCopyField(new SPFieldCollection(), "CarbonCopyField", "Cc");
            // Valid input comes back unchanged, and blank entries between semicolons are allowed.
            // Null gives an empty string. A single invalid entry makes the whole value throw.
            Assert.Equal("a@b.de; ;c@d.org;", field.GetValidatedString("a@b.de; ;c@d.org;"));
            Assert.Equal(String.Empty, field.GetValidatedString(null));
            Assert.Throws<SPFieldValidationException>(() => field.GetValidatedString("a@b.de; kein-mail"));
        }

        [Fact]
        public void FromFieldRefusesAValueWithoutAnAddress()
        {
            FromField field = new FromField(new SPFieldCollection(), "FromField", "Von");
            // "a@b" passes without a dot, but an empty value or one without a local part throws.
            Assert.Equal("a@b", field.GetValidatedString("a@b"));
            Assert.Throws<SPFieldValidationException>(() => field.GetValidatedString(""));
            Assert.Throws<SPFieldValidationException>(() => field.GetValidatedString("@b"));
        }
    }
}
