/*
 * Reads field values from item event properties and rewrites a list item's permissions. GetValues
 * parses a multi-column field string into its entries, GetOthers splits a semicolon-separated
 * string into entries, and SetListItemPermissions replaces an item's role assignments through a
 * site opened by a security helper. The methods share no state and can be called in any order.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;

namespace de.solrevik.rz.campus.sputils.ItemEventReceiverHelper
{
    public class ItemEventReceiverHelper
    {
        /// <summary>
        /// Parses the text form of the value as a multi-column field value and copies each entry in
        /// order; null or empty text gives an empty list.
        /// </summary>
        public static List<string> GetValues(object afterProperties)
        {
            List<string> values = new List<string>();

            if (afterProperties != null && !String.IsNullOrEmpty(afterProperties.ToString()))
            {
                // If parsing throws ArgumentException, the entries added so far are returned,
                // usually none, instead of the exception reaching the caller.
                try
                {
                    SPFieldMultiColumnValue col = new SPFieldMultiColumnValue(afterProperties.ToString());
                    for (int i = 0; i < col.Count; i++)
                    {
                        values.Add(col[i]);
                    }
                }
                catch (ArgumentException)
                {
                    // do nothing
                }
            }

            return values;

        }

        /// <summary>
        /// Removes every space, even inside an entry, splits on ';' and skips empty pieces; for
        /// example "a; b;;" becomes ["a", "b"]. Null or empty text gives an empty list.
        /// </summary>
        public static List<string> GetOthers(object afterProperties)
        {
            List<string> values = new List<string>();

            if (afterProperties != null && !String.IsNullOrEmpty(afterProperties.ToString()))
            {
                string addresses = afterProperties.ToString().Replace(" ", String.Empty);
                string[] entries = addresses.Split(';');
                foreach (string entry in entries)
                {
                    if (!String.IsNullOrEmpty(entry))
                        values.Add(entry);
                }
            }
            return values;
        }

        /// <summary>
        /// Leaves the item with Reader for each group, Administrator for the user, and
        /// Administrator for the web's owner group when one is associated; an empty group list
        /// leaves just those last two.
        /// </summary>
        public static void SetListItemPermissions(SPListItem item, List<SPGroup> groups, SPUser user)
        {
            using (SPSite site = Security.SPSiteSecurity.GetElevatedSite(item.Web.Site))
            {
                using (SPWeb web = site.OpenWeb(item.Web.ID))
                {
                    // first break permissions and remove existing assignments
                    // Fetch the item again through the elevated web, because the item passed in
                    // carries the caller's rights.
                    SPListItem listItem = web.Lists[item.ParentList.ID].Items[item.UniqueId];
                    // Resetting and then breaking again with false restarts from the parent
                    // without copying its assignments; bindings of any assignments still present
                    // are then stripped so only the ones added below grant access.
                    if (listItem.HasUniqueRoleAssignments)
                    {
                        listItem.ResetRoleInheritance();
                        listItem.BreakRoleInheritance(false);
                        if (listItem.RoleAssignments.Count > 0)
                        {
                            foreach (SPRoleAssignment role in listItem.RoleAssignments)
                            {
                                role.RoleDefinitionBindings.RemoveAll();
                                role.Update();
                            }
                        }
                    }
                    else
                    {
                        // Passing false means the inherited assignments are not copied, so the
                        // item starts without them.
                        listItem.BreakRoleInheritance(false);
                    }

                    // add new permissions
                    foreach (SPGroup group in groups)
                    {
                        SPRoleAssignment newRole = new SPRoleAssignment(group);
                        // The Reader definition is looked up from the web opened through the
                        // elevated site, once for each group.
                        SPRoleDefinition definition = web.RoleDefinitions.GetByType(SPRoleType.Reader);
                        newRole.RoleDefinitionBindings.Add(definition);
                        listItem.RoleAssignments.Add(newRole);
                    }

                    // Add full control permissions to uploader
                    SPRoleAssignment userRole = new SPRoleAssignment(user);
                    SPRoleDefinition userDefinition = web.RoleDefinitions.GetByType(SPRoleType.Administrator);
                    userRole.RoleDefinitionBindings.Add(userDefinition);
                    listItem.RoleAssignments.Add(userRole);

                    // Add permissions to "Eigentuemer" group
                    if (web.AssociatedOwnerGroup != null)
                    {
                        SPRoleAssignment ownerRole = new SPRoleAssignment(web.AssociatedOwnerGroup);
                        SPRoleDefinition ownerDefinition = web.RoleDefinitions.GetByType(SPRoleType.Administrator);
                        ownerRole.RoleDefinitionBindings.Add(ownerDefinition);
                        listItem.RoleAssignments.Add(ownerRole);
                    }
                }
            }
        }
    }
}
