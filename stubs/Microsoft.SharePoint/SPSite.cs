// Stand-in for SharePoint 2010's object model: sites, webs, users, groups and security.
// All SPSite/SPWeb objects of one site share one in-memory content; they differ only in CurrentUser.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using Microsoft.SharePoint.Administration;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace Microsoft.SharePoint
{
    /// <summary>The content of one site collection, as its content database would hold it.</summary>
    internal class SiteContent
    {
        /// <summary>
        /// Fixed values here, whereas SharePoint reads a site's content from its content database.
        /// </summary>
        public Guid SiteId = Guid.NewGuid(), WebId = Guid.NewGuid();
        public string Title, Url;
        public uint Language;
        public SPWebApplication WebApplication;
        public List<SPUser> Users = new List<SPUser>();
        public List<SPGroup> SiteGroups = new List<SPGroup>();
        public List<SPGroup> WebGroups = new List<SPGroup>();
        public SPGroup OwnerGroup;
        public SPUser SystemAccount, SignedInUser;
        public List<SPList.ListData> Lists = new List<SPList.ListData>();
        public SPPropertyBag Properties = new SPPropertyBag();
        public SPRoleDefinitionCollection RoleDefinitions = new SPRoleDefinitionCollection();
    }

    public class SPSite : IDisposable
    {
        internal readonly SiteContent Content;
        internal readonly SPUser User;

        public SPSite(Guid id)
            : this(id, null) { }

        public SPSite(Guid id, SPUserToken userToken)
        {
            Content = SPFarm.Sites.FirstOrDefault(s => s.SiteId == id);
            if (Content == null) throw new System.IO.FileNotFoundException("Site not found: " + id);
            if (userToken != null)
                User = Content.Users.First(u => u.ID == userToken.UserId);
            else
                User = SPSecurity.Elevated ? Content.SystemAccount : Content.SignedInUser;
        }

        public Guid ID { get { return Content.SiteId; } }
        public SPWebApplication WebApplication { get { return Content.WebApplication; } }
        public SPUser SystemAccount { get { return Content.SystemAccount; } }
        public bool CatchAccessDeniedException { get; set; }
        public SPWeb OpenWeb() { return new SPWeb(this); }

        public SPWeb OpenWeb(Guid webId)
        {
            // This site holds only one web, so any other ID throws, whereas a SharePoint site can
            // hold sub-webs.
            if (webId != Content.WebId) throw new System.IO.FileNotFoundException("Web not found: " + webId);
            return new SPWeb(this);
        }

        /// <summary>
        /// This Dispose does nothing, whereas SharePoint's Dispose releases the site's resources.
        /// Here only SPWeb.Dispose changes any state.
        /// </summary>
        public void Dispose() { }
    }

    public class SPWeb : IDisposable
    {
        private readonly SiteContent content;
        private bool disposed;
        /// <summary>Webs opened and not yet disposed, as SharePoint's leak log would count them.</summary>
        internal static int OpenWebs;

        internal SPWeb(SPSite site)
        {
            Site = site;
            content = site.Content;
            System.Threading.Interlocked.Increment(ref OpenWebs);
        }

        public SPSite Site { get; private set; }
        public Guid ID { get { return content.WebId; } }
        public string Title { get { return content.Title; } }
        public string Url { get { return content.Url; } }
        public uint Language { get { return content.Language; } }
        public SPUser CurrentUser { get { return Site.User; } }
        public SPListCollection Lists { get { return new SPListCollection(this, content.Lists); } }
        public SPGroupCollection Groups { get { return new SPGroupCollection(content.WebGroups); } }
        public SPGroupCollection SiteGroups { get { return new SPGroupCollection(content.SiteGroups); } }
        public SPRoleDefinitionCollection RoleDefinitions { get { return content.RoleDefinitions; } }
        public SPGroup AssociatedOwnerGroup { get { return content.OwnerGroup; } }
        public SPPropertyBag Properties { get { return content.Properties; } }

        public void Dispose()
        {
            if (!disposed) System.Threading.Interlocked.Decrement(ref OpenWebs);
            disposed = true;
        }
    }

    /// <summary>A web's property bag: a string dictionary; Update keeps it (in memory here).</summary>
    public class SPPropertyBag : StringDictionary
    {
        public void Update() { }
    }

    public abstract class SPPrincipal
    {
        public int ID { get; internal set; }
        public string Name { get; internal set; }
        public string LoginName { get; internal set; }
    }

    public class SPUser : SPPrincipal
    {
        public string Email { get; internal set; }
        public SPUserToken UserToken { get { return new SPUserToken(ID); } }
    }

    public sealed class SPUserToken
    {
        internal readonly int UserId;
        internal SPUserToken(int userId) { UserId = userId; }
        public bool CompareUser(SPUserToken userTokenCheck) { return userTokenCheck != null && userTokenCheck.UserId == UserId; }
    }

    public class SPGroup : SPPrincipal
    {
        internal SiteContent Content;
        internal List<SPUser> Members = new List<SPUser>();
        public SPUserCollection Users { get { return new SPUserCollection(Members); } }
        /// <summary>Whether the signed-in user is a member of this group.</summary>
        public bool ContainsCurrentUser { get { return Members.Contains(Content.SignedInUser); } }
    }

    public class SPUserCollection : IEnumerable
    {
        private readonly List<SPUser> users;
        internal SPUserCollection(List<SPUser> users) { this.users = users; }
        public int Count { get { return users.Count; } }
        public IEnumerator GetEnumerator() { return users.GetEnumerator(); }
    }

    public class SPGroupCollection : IEnumerable
    {
        private readonly List<SPGroup> groups;
        internal SPGroupCollection(List<SPGroup> groups) { this.groups = groups; }
        public int Count { get { return groups.Count; } }
        public IEnumerator GetEnumerator() { return groups.GetEnumerator(); }

        public SPGroup GetByID(int id)
        {
            SPGroup group = groups.FirstOrDefault(g => g.ID == id);
            if (group == null) throw new SPException("Group cannot be found: " + id);
            return group;
        }
    }

    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        [ThreadStatic]
        private static bool elevated;
        internal static bool Elevated { get { return elevated; } }

        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            bool before = elevated;
            elevated = true;
            try { secureCode(); }
            finally { elevated = before; }
        }
    }

    public class SPException : Exception
    {
        public SPException(string message) : base(message) { }
    }

    /// <summary>The current request's site and web, opened as the signed-in user.</summary>
    public class SPContext
    {
        public SPSite Site { get; private set; }
        public SPWeb Web { get; private set; }

        public static SPContext Current
        {
            get
            {
                HttpContext http = HttpContext.Current;
                if (http == null) return null;
                SPContext context = http.Items[typeof(SPContext)] as SPContext;
                if (context == null)
                {
                    // This always opens the farm's first site, whatever the request's URL, whereas
                    // SharePoint takes the site and web from the request.
                    context = new SPContext { Site = new SPSite(SPFarm.Sites[0].SiteId) };
                    context.Web = context.Site.OpenWeb();
                    http.Items[typeof(SPContext)] = context;
                }
                return context;
            }
        }
    }

    public static class SPResource
    {
        private static readonly Dictionary<string, string> strings = new Dictionary<string, string>
        {
            { "MissingRequiredField", "Sie müssen einen Wert für dieses erforderliche Feld angeben." },
        };

        public static string GetString(string name, params object[] values)
        {
            return String.Format(strings[name], values);
        }
    }
}

// Namespaces the project only names in using lines; a namespace exists in an assembly only
// through a type in it.
namespace Microsoft.SharePoint.Workflow { internal class NamespaceMarker { } }
namespace Microsoft.SharePoint.Security { internal class NamespaceMarker { } }
namespace Microsoft.SharePoint.Navigation { internal class NamespaceMarker { } }
namespace Microsoft.SharePoint.Administration.Claims { internal class NamespaceMarker { } }
