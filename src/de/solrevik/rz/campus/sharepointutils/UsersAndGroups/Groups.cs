using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using System.Collections;

namespace de.solrevik.rz.campus.sharepointutils.UsersAndGroups
{
    public class Groups
    {
        /// <summary>
        /// Get all Groups from Websites
        /// </summary>
        /// <param name="spWebSite">current web</param>
        /// <returns></returns>
        public static List<SPGroup> GetAllGroups(SPWeb spWebSite)
        {
            List<SPGroup> spGroups = new List<SPGroup>();
            if (spWebSite != null)
            {
                foreach (SPGroup spGroup in spWebSite.Groups)
                    spGroups.Add(spGroup);
            }
            return spGroups;
        }

        /// <summary>
        /// Find group by name.
        /// </summary>
        /// <param name="spWebSite">Current web site</param>
        /// <param name="groupName">Name of group</param>
        /// <returns></returns>
        public static SPGroup FindGroup(SPWeb spWebSite, String groupName)
        {
            SPGroup spGroup = null;
            if (spWebSite != null)
            {
                // Reads the groups under an elevated site opened for the same web, so the lookup
                // does not depend on the caller's own rights.
                using (SPSite site = de.solrevik.rz.campus.sputils.Security.SPSiteSecurity.GetElevatedSite(spWebSite.Site))
                {
                    using (SPWeb web = site.OpenWeb(spWebSite.ID))
                    {
                        // Groups on the web are searched first, so a web group wins over a
                        // site-wide group with the same name. The first exact, case-sensitive
                        // match is returned, fetched by ID through the caller's web, since the
                        // elevated web is disposed on return.
                        foreach (SPGroup grp in web.Groups)
                        {
                            if (grp.Name == groupName)
                            {
                                spGroup = spWebSite.SiteGroups.GetByID(grp.ID);
                                return spGroup;
                            }
                        }
                        // Falls back to all site-wide groups when no group on the web has that
                        // name; returns null when neither matches.
                        foreach (SPGroup grp in web.SiteGroups)
                        {
                            if (grp.Name == groupName)
                            {
                                spGroup = spWebSite.SiteGroups.GetByID(grp.ID);
                                return spGroup;
                            }
                        }
                    }
                }
            }
            return spGroup;
        }

        /// <summary>
        /// Get users from group. AD groups are not expanded.
        /// </summary>
        /// <param name="spGroup"></param>
        /// <returns></returns>
        public static List<SPUser> GetUsersBy(SPGroup spGroup)
        {
            List<SPUser> spUsers = new List<SPUser>();
            if (spGroup != null)
            {
                foreach (SPUser user in spGroup.Users)
                    spUsers.Add(user);
            }
            return spUsers;
        }

        /// <summary>
        /// Get users from group. Current user will be removed from list. AD groups are not expanded.
        /// </summary>
        /// <param name="spGroup"></param>
        /// <returns></returns>
        public static List<SPUser> GetUsersBy(SPGroup spGroup, SPWeb webSite)
        {
            List<SPUser> spUsers = new List<SPUser>();
            if (spGroup != null)
            {
                // The group is fetched again by ID through the elevated web, so its members are
                // read with elevated rights.
                using (SPSite site = de.solrevik.rz.campus.sputils.Security.SPSiteSecurity.GetElevatedSite(webSite.Site))
                {
                    using (SPWeb web = site.OpenWeb(webSite.ID))
                    {
                        SPGroup elevatedGroup = web.SiteGroups.GetByID(spGroup.ID);
                        foreach (SPUser user in elevatedGroup.Users)
                        {
                            // The current user is compared by user token, not by name or e-mail,
                            // so only the caller's own account is left out.
                            if (!user.UserToken.CompareUser(webSite.CurrentUser.UserToken))
                                spUsers.Add(user);
                        }
                    }
                }
            }
            return spUsers;
        }
    }

    public class SPUserComparer : IEqualityComparer<SPUser>
    {
        public bool Equals(SPUser x, SPUser y)
        {
            // Two users count as equal only when both their e-mail and their name match exactly.
            return x.Email == y.Email && x.Name == y.Name;
        }

        public int GetHashCode(SPUser obj)
        {
            return base.GetHashCode();   
        }
    }
}
