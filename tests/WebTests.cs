/*
 * Tests the list forms and the settings page over real HTTP, against the host program running
 * under Mono. One HostProcess is shared by every test in the class, so saved items and changed
 * settings persist from test to test; only the SMTP sink is emptied before each one. Post first
 * fetches a page and sends back its hidden fields together with the test's own values, the way a
 * browser submits the form.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace Backend.Tests
{
    /// <summary>The host program, started as the README does, for the pages' tests.</summary>
    public sealed class HostProcess : IDisposable
    {
        private readonly Process process;
        public readonly string ListView;

        public HostProcess()
        {
            SmtpSink.Instance.Clear();
            ProcessStartInfo start = new ProcessStartInfo("mono", Path.Combine(TestFarm.Root, "stubs/SharePointHost/site/bin/SharePointHost.exe"))
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true,
            };
            // Mono's IO mapping makes file paths case-insensitive and accepts backslashes for the
            // host's files.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            process = Process.Start(start);
            string line;
            // This waits for the host's ready line, which carries the list view URL. If output
            // ends first, line is null and Substring throws.
            while ((line = process.StandardOutput.ReadLine()) != null && !line.Contains("bereit: ")) { }
            ListView = line.Substring(line.IndexOf("http"));
        }

        /// <summary>
        /// xUnit disposes the fixture after the last test of the class, which ends the host.
        /// </summary>
        public void Dispose() { process.Kill(); }
    }

    /// <summary>The list forms and the settings page over HTTP.</summary>
    public class WebTests : IClassFixture<HostProcess>
    {
        private readonly HostProcess host;

        public WebTests(HostProcess host)
        {
            this.host = host;
            SmtpSink.Instance.Clear();
        }

        private class Answer { public int Status; public string Location, Body; }

        private static Answer Send(string url, string form)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // Redirects are not followed, so a test can assert the 302 status and the Location
            // header itself.
            request.AllowAutoRedirect = false;
            if (form != null)
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                using (Stream body = request.GetRequestStream()) { byte[] data = Encoding.UTF8.GetBytes(form); body.Write(data, 0, data.Length); }
            }
            // GetResponse throws a WebException on 4xx and 5xx statuses, so only success and
            // redirect answers reach Answer.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                return new Answer { Status = (int)response.StatusCode, Location = response.Headers["Location"], Body = reader.ReadToEnd() };
        }

        /// <summary>Posts the page's form with its hidden fields and the given values.</summary>
        private static Answer Post(string url, params string[] values)
        {
            string page = Send(url, null).Body;
            // The pattern expects the attributes in the order type, name, id, value. Values are
            // HTML-decoded before they are sent back, and the given values are appended after the
            // hidden fields.
            IEnumerable<string> fields = Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\"")
                .Cast<Match>().Select(m => m.Groups[1].Value + "=" + HttpUtility.HtmlDecode(m.Groups[2].Value))
                .Concat(values);
            // Each field is split at its first "=", so "a=b=c" sends the name a and the value b=c.
            // The name and the value are URL-encoded separately.
            return Send(url, String.Join("&", fields.Select(f => HttpUtility.UrlEncode(f.Substring(0, f.IndexOf('='))) + "=" + HttpUtility.UrlEncode(f.Substring(f.IndexOf('=') + 1)))));
        }

        /// <summary>
        /// The other pages' URLs differ from the list view only in this file name.
        /// </summary>
        private string Url(string page) { return host.ListView.Replace("listview.aspx", page); }

        private string NewForm
        {
            // This finds the new-item link for the content type whose ID starts with the same
            // prefix MailerTests uses for HTML mails. The link is HTML-decoded and resolved
            // against the list view URL.
            get { return new Uri(new Uri(host.ListView), HttpUtility.HtmlDecode(Regex.Match(Send(host.ListView, null).Body, "href=\"([^\"]*ContentTypeId=0x01009AD1[^\"]*)\"").Groups[1].Value)).ToString(); }
        }

        /// <summary>
        /// Each group is passed as a checkbox value such as
        /// "Field_MailTo$ctl00$GroupSelector$1=name".
        /// </summary>
        private Answer PostNewMail(string cc, params string[] groups)
        {
            return Post(NewForm, groups.Concat(new[]
            {
                "Field_MailOthers$ctl00$CarbonCopy=" + cc, "Field_MailFrom$ctl00$FromBox=anna@campus.test", "Field_MailSubject$TextField=Web",
                "Field_MailHtml$TextField=<p>Hallo</p>", "Field_MailFormat$ctl00$FormatSelector=HTML",
                "Field_MailPriority$ctl00$PrioritySelector=Normal", "SaveButton=Speichern",
            }).ToArray());
        }

        [Fact]
        public void NewFormShowsEachCustomFieldControl()
        {
            string page = Send(NewForm, null).Body;
            Assert.Contains("Mehrere Adressen durch ; trennen", page);
            Assert.Matches("name=\"Field_MailFrom\\$ctl00\\$FromBox\"[^>]*value=\"anna@campus.test\"|value=\"anna@campus.test\"[^>]*name=\"Field_MailFrom", page);
            Assert.Contains("<option value=\"HTML\">HTML</option>", page);
            Assert.Contains("<option value=\"TEXT\">TEXT</option>", page);
            Assert.Matches("<option selected=\"selected\" value=\"Normal\">Normal</option>", page);
            Assert.Contains("<option value=\"Hoch\">Hoch</option>", page);
            // The numbers in brackets are the groups' member counts.
            Assert.Contains("Portal Mitglieder</td><td>(3)", page);
            Assert.Contains("Portal Besitzer</td><td>(1)", page);
            Assert.Contains("Lehrer &amp; Tutoren</td><td>(1)", page);
            Assert.Contains("DoCheck('GroupSelectAllList')", page);
        }

        [Fact]
        public void SavedMailIsSentAndShownInTheList()
        {
            Answer answer = PostNewMail("gast@example.org", "Field_MailTo$ctl00$GroupSelector$1=Portal Mitglieder");

            // A 302 means the item was saved and the browser redirected.
            Assert.Equal(302, answer.Status);
            Assert.Equal(new[] { "bernd@campus.test", "dieter@campus.test", "gast@example.org" },
                SmtpSink.Instance.Mails(3).SelectMany(m => m.Recipients).OrderBy(r => r));
            string list = Send(host.ListView, null).Body;
            Assert.Contains(";#Portal Mitglieder;#", list);
            Assert.Contains("Versendete E-Mails: 3", list);
            Assert.Contains("Portal Mitglieder: Read<br/>Anna Albers: Full Control", list);
        }

        [Fact]
        public void InvalidCcAndNoGroupAreRefused()
        {
            Answer answer = PostNewMail("gast@example.org; kaputt");

            Assert.Equal(200, answer.Status);
            // The form is shown again with status 200 and both errors rendered: the missing group
            // and the invalid CC entry.
            Assert.Contains("Sie m&#252;ssen einen Wert f&#252;r dieses erforderliche Feld angeben.", answer.Body);
            Assert.Contains("Dieses Feld enth&#228;lt mindestens eine ung&#252;ltige E-Mailadresse.", answer.Body);
            Assert.Empty(SmtpSink.Instance.Mails(0));
        }

        [Fact]
        public void EditFormRefusesToSave()
        {
            PostNewMail("", "Field_MailTo$ctl00$GroupSelector$0=Portal Besitzer");
            // The host is shared, so the last edit link on the page belongs to the item just
            // saved.
            string id = Regex.Matches(Send(host.ListView, null).Body, "ID=(\\d+)\">Bearbeiten").Cast<Match>().Last().Groups[1].Value;

            Answer answer = Post(Url("listform.aspx") + "&ID=" + id, "Field_MailSubject$TextField=Neu",
                "Field_MailTo$ctl00$GroupSelector$0=Portal Besitzer", "SaveButton=Speichern");

            Assert.Equal(200, answer.Status);
            Assert.Contains("Eine gesendete Nachricht kann nicht mehr ge&#228;ndert werden.", answer.Body);
        }

        [Fact]
        public void SettingsPageSwitchesTheSiteGroupsOn()
        {
            string settings = Url("Mailer/GroupMailerSettings.aspx");
            string page = Send(settings, null).Body;
            Assert.Contains("<meta charset=\"utf-8\"/>", page);
            // The second radio button is checked by default, and that setting keeps the site
            // groups out of the new form.
            Assert.Matches("value=\"InputFormRadioButton2\" checked=\"checked\"", page);
            Assert.Contains("href=\"" + Url("listedit.aspx") + "\">Abbrechen", page);
            Assert.DoesNotContain("Fachschaft", Send(NewForm, null).Body);

            Answer answer = Post(settings, "ShowSiteGroups=InputFormRadioButton1", "SubmitButton=OK");

            Assert.Equal(302, answer.Status);
            Assert.Equal(Url("listedit.aspx"), answer.Location);
            Assert.Contains("Fachschaft</td><td>(2)", Send(NewForm, null).Body);
            Assert.Matches("value=\"InputFormRadioButton1\" checked=\"checked\"", Send(settings, null).Body);
            // This restores the default, because later tests use the same host.
            Post(settings, "ShowSiteGroups=InputFormRadioButton2", "SubmitButton=OK");
        }
    }
}
