// Stand-in for SharePoint 2010's object model: the farm, web applications and timer jobs,
// loaded from farm.xml, which stands in for SharePoint's configuration and content databases.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>
    /// Load fills the static farm lists with each web application, its sites and the IIS folder of
    /// its Default zone, and the other classes here read those lists. Unlike SharePoint, nothing is
    /// persisted, and a second Load replaces everything loaded before.
    /// </summary>
    public static class SPFarm
    {
        internal static List<SiteContent> Sites = new List<SiteContent>();
        internal static List<SPWebApplication> WebApplications = new List<SPWebApplication>();
        internal static string SetupPath;

        /// <summary>Loads the farm afresh from farm.xml; its paths are relative to that file.</summary>
        public static Guid Load(string farmXmlPath)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(farmXmlPath));
            XElement farm = XDocument.Load(farmXmlPath).Root;
            SetupPath = Path.GetFullPath(Path.Combine(folder, (string)farm.Attribute("setup")));
            Sites = new List<SiteContent>();
            WebApplications = new List<SPWebApplication>();
            foreach (XElement app in farm.Elements("WebApplication"))
            {
                string sitePath = Path.GetFullPath(Path.Combine(folder, (string)app.Attribute("path")));
                Directory.CreateDirectory(Path.Combine(sitePath, "App_GlobalResources"));
                SPWebApplication webApplication = new SPWebApplication
                {
                    Name = (string)app.Attribute("name"),
                    Url = new Uri((string)app.Attribute("url")),
                    OutboundMailServiceInstance = new SPOutboundMailServiceInstance { Server = new SPServer { Address = (string)app.Attribute("smtp") } },
                };
                webApplication.IisSettings[SPUrlZone.Default] = new SPIisSettings { Path = new DirectoryInfo(sitePath) };
                WebApplications.Add(webApplication);
                foreach (XElement site in app.Elements("Site"))
                    Sites.Add(LoadSite(site, webApplication));
            }
            return Sites[0].SiteId;
        }

        private static SiteContent LoadSite(XElement site, SPWebApplication webApplication)
        {
            SiteContent content = new SiteContent
            {
                Title = (string)site.Attribute("title"),
                Url = webApplication.Url.ToString().TrimEnd('/'),
                Language = (uint)site.Attribute("language"),
                WebApplication = webApplication,
            };
            foreach (XElement user in site.Elements("User"))
                content.Users.Add(new SPUser { ID = (int)user.Attribute("id"), LoginName = (string)user.Attribute("login"), Name = (string)user.Attribute("name"), Email = (string)user.Attribute("email") ?? String.Empty });
            content.SystemAccount = content.Users.First(u => u.ID == (int)site.Attribute("system"));
            content.SignedInUser = content.Users.First(u => u.ID == (int)site.Attribute("signedIn"));
            foreach (XElement group in site.Elements("Group"))
            {
                SPGroup spGroup = new SPGroup { ID = (int)group.Attribute("id"), Name = (string)group.Attribute("name"), LoginName = (string)group.Attribute("name"), Content = content };
                foreach (string id in ((string)group.Attribute("members")).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    spGroup.Members.Add(content.Users.First(u => u.ID == int.Parse(id)));
                content.SiteGroups.Add(spGroup);
                if ((bool?)group.Attribute("onWeb") == true) content.WebGroups.Add(spGroup);
                if ((bool?)group.Attribute("owner") == true) content.OwnerGroup = spGroup;
            }
            return content;
        }
    }

    public class SPWebService
    {
        private static readonly SPWebService contentService = new SPWebService();
        public static SPWebService ContentService { get { return contentService; } }
        public SPWebApplicationCollection WebApplications { get { return new SPWebApplicationCollection(); } }
    }

    public class SPWebApplicationCollection : IEnumerable<SPWebApplication>
    {
        public IEnumerator<SPWebApplication> GetEnumerator() { return SPFarm.WebApplications.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public enum SPUrlZone { Default, Intranet, Internet, Custom, Extranet }

    public class SPWebApplication
    {
        internal Uri Url;
        internal List<SPJobDefinition> Jobs = new List<SPJobDefinition>();

        public SPWebApplication()
        {
            IisSettings = new Dictionary<SPUrlZone, SPIisSettings>();
        }

        public string Name { get; internal set; }
        public SPOutboundMailServiceInstance OutboundMailServiceInstance { get; internal set; }
        public Dictionary<SPUrlZone, SPIisSettings> IisSettings { get; private set; }
        public SPJobDefinitionCollection JobDefinitions { get { return new SPJobDefinitionCollection(Jobs); } }
        /// <summary>
        /// The zone is ignored and every zone gives the web application's one URL, unlike
        /// SharePoint, which returns the URL mapped to the given zone.
        /// </summary>
        public Uri GetResponseUri(SPUrlZone zone) { return Url; }
    }

    public class SPIisSettings
    {
        /// <summary>The zone's IIS site folder.</summary>
        public DirectoryInfo Path { get; internal set; }
    }

    public class SPServer
    {
        public string Address { get; internal set; }
    }

    public class SPOutboundMailServiceInstance
    {
        public SPServer Server { get; internal set; }
    }

    /// <summary>Enumerates a copy, so that a job can be deleted inside the loop.</summary>
    public class SPJobDefinitionCollection : IEnumerable<SPJobDefinition>
    {
        private readonly List<SPJobDefinition> jobs;
        internal SPJobDefinitionCollection(List<SPJobDefinition> jobs) { this.jobs = jobs; }
        public int Count { get { return jobs.Count; } }
        public IEnumerator<SPJobDefinition> GetEnumerator() { return jobs.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public enum SPJobLockType { None, ContentDatabase, Job }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class PersistedAttribute : Attribute { }

    public abstract class SPSchedule { }

    public class SPOneTimeSchedule : SPSchedule
    {
        public SPOneTimeSchedule(DateTime time) { Time = time; }
        public DateTime Time { get; set; }
    }

    public class SPJobDefinition
    {
        public SPJobDefinition() { }

        /// <summary>
        /// The server and lock type are dropped, unlike SharePoint, which keeps them with the job;
        /// the stub has no Server or LockType property to read them back.
        /// </summary>
        public SPJobDefinition(string name, SPWebApplication webApplication, SPServer server, SPJobLockType lockType)
        {
            Name = name;
            WebApplication = webApplication;
        }

        public string Name { get; private set; }
        public string Title { get; set; }
        public SPSchedule Schedule { get; set; }
        public SPWebApplication WebApplication { get; private set; }
        public object Parent { get { return WebApplication; } }

        /// <summary>Stores the job with its web application.</summary>
        public void Update()
        {
            if (!WebApplication.Jobs.Contains(this)) WebApplication.Jobs.Add(this);
        }

        public void Delete() { WebApplication.Jobs.Remove(this); }

        public virtual void Execute(Guid targetInstanceId) { }
    }
}
