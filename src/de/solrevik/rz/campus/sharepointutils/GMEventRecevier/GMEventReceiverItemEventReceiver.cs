/*
 * Sends a group e-mail whenever an item is added to a list, then locks the item. While an item is
 * being added, ItemAdding finds the list's fields by fixed GUIDs and builds a GroupMail from the
 * new values: target groups, other addresses, subject, an HTML or plain body chosen by content
 * type, priority and a localized footer. It sends the mail and writes the send log and the sent
 * and error counts back into the item before it is saved. ItemAdded then sets the saved item's
 * permissions for the addressed groups and the current user. ItemUpdating rejects every later
 * edit, so the permission update in ItemAdded runs with event firing disabled.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using de.solrevik.rz.campus.sharepointutils;
using de.solrevik.rz.campus.sharepointutils.UsersAndGroups;
using de.solrevik.rz.campus.sharepointutils.EMail;
using System.Net.Mail;
using System.Text;
using System.Web;
using de.solrevik.rz.campus.sputils.ItemEventReceiverHelper;
using VSeWSS;

namespace de.solrevik.rz.campus.sharepointutils.GMEventRecevier {
    /// <summary>
    /// Item Event Receiver
    /// </summary>
    [CLSCompliant(false)]
    [Guid("49222163-6d38-4230-8e03-7ace34910563")]
    public class GMEventReceiverItemEventReceiver : SPItemEventReceiver {
        /// <summary>
        /// Field IDs that fix which list columns this receiver reads and writes. ItemAdding maps
        /// each one to the list's internal field name, because AfterProperties is keyed by internal
        /// name.
        /// </summary>
        static Guid logField = new Guid("{9da97a8a-1da5-4a77-98d3-4bc10456e700}");
        static Guid toField = new Guid("{1666D8EA-D8B8-4db9-A32F-8F72B6EBF58B}"); // Group
        static Guid othersField = new Guid("{15F259A2-3EE8-439f-8BEE-F4280B5B2EE7}");
        static Guid subjectField = new Guid("{fa564e0f-0c70-4ab9-b863-0177e6ddd247}");
        static Guid messageHTMLField = new Guid("{7662cd2c-f069-4dba-9e35-082cf976e170}");
        static Guid messageTextField = new Guid("{fc2e188e-ba91-48c9-9dd3-16431afddd50}");
        static Guid priorityField = new Guid("{A33B83F4-E29B-4b15-9253-111266B7745B}");
        /// <summary>
        /// Parent content type; a list content type derived from it marks a message as HTML.
        /// </summary>
        static SPContentTypeId htmlContentType = new SPContentTypeId("0x01009AD118F216DE41D181E0A33C501B59AF");
        static Guid sentField = new Guid("{6ca7bd7f-b490-402e-af1b-2813cf087b1e}");
        static Guid errorField = new Guid("{c4e0f350-52cc-4ede-904c-dd71a3d11f7d}");

        
        /// <summary>
        /// Runs after the item is saved. It looks up every group named in the recipient column,
        /// skips names that match no group, and sets item permissions for the groups it found and
        /// the current user.
        /// </summary>
        public override void ItemAdded(SPItemEventProperties properties) {
            SPListItem newListItem = properties.ListItem;
            if (newListItem != null) {
                var toGroupValues = ItemEventReceiverHelper.GetValues(newListItem[toField]);
                List<SPGroup> groups = new List<SPGroup>();
                using (SPWeb web = properties.OpenWeb()) {
                    foreach (string groupName in toGroupValues) {
                        SPGroup group = Groups.FindGroup(web, groupName);
                        if (group != null) groups.Add(group);
                    }
                    ItemEventReceiverHelper.SetListItemPermissions(newListItem, groups, web.CurrentUser);
                }
                // Event firing is switched off around Update because ItemUpdating would otherwise
                // cancel this save with its error.
                this.DisableEventFiring();
                newListItem.Update();
                this.EnableEventFiring();
            }
        }

        /// <summary>
        /// Runs before the item exists, so values are read from and written to AfterProperties
        /// rather than to the item.
        /// </summary>
        public override void ItemAdding(SPItemEventProperties properties) {

            String toInternalName = String.Empty;
            String othersInternalName = String.Empty;
            String subjectInternalName = String.Empty;
            String messageHTMLInternalName = String.Empty;
            String messageTextInternalName = String.Empty;
            String priorityInternalName = String.Empty;
            String logInternalName = String.Empty;
            String sentInternalName = String.Empty;
            String errorInternalName = String.Empty;
            SPContentType htmlType = null;

            UInt32 webLCID;
            String currentWebTitle = String.Empty;
            String currentWebUrl = String.Empty;


            // Everything needed from the web is copied out inside this block, since the web is
            // disposed at its end while the language, title and URL are still needed for
            // localization and the footer.
            using (SPWeb web = properties.OpenWeb()) {
                webLCID = web.Language;
                currentWebTitle = web.Title;
                currentWebUrl = web.Url;
                toInternalName = web.Lists[properties.ListId].Fields[toField].InternalName;
                othersInternalName = web.Lists[properties.ListId].Fields[othersField].InternalName;
                subjectInternalName = web.Lists[properties.ListId].Fields[subjectField].InternalName;
                // If several list content types derive from the HTML parent, the last one in the
                // collection is kept.
                foreach (SPContentType contentType in web.Lists[properties.ListId].ContentTypes) {
                    if (contentType.Id.IsChildOf(htmlContentType)) {
                        htmlType = contentType;
                    }
                }
                messageHTMLInternalName = web.Lists[properties.ListId].Fields[messageHTMLField].InternalName;
                messageTextInternalName = web.Lists[properties.ListId].Fields[messageTextField].InternalName;
                priorityInternalName = web.Lists[properties.ListId].Fields[priorityField].InternalName;
                logInternalName = web.Lists[properties.ListId].Fields[logField].InternalName;
                sentInternalName = web.Lists[properties.ListId].Fields[sentField].InternalName;
                errorInternalName = web.Lists[properties.ListId].Fields[errorField].InternalName;
            }
            // The user's web for the sender, the group lookup and the send; disposed in finally.
            SPWeb currentWeb = properties.OpenWeb();
            GroupMail gm = new GroupMail(currentWeb.CurrentUser);
            // Any exception below is caught and written to the log column instead of being
            // rethrown, so the item is still added.
            try {
                gm.SetSPSMTPServer(SPWebService.ContentService.WebApplications);

                // Group names that match no group are skipped without a message.
                foreach (string group in ItemEventReceiverHelper.GetValues(properties.AfterProperties[toInternalName])) {
                    SPGroup spGroup = Groups.FindGroup(currentWeb, group);
                    if (spGroup != null) {
                        gm.AddGroup(spGroup);
                    }
                }

                foreach (string email in ItemEventReceiverHelper.GetOthers(properties.AfterProperties[othersInternalName])) {
                    gm.AddOther(email);
                }
                gm.Subject = properties.AfterProperties[subjectInternalName].ToString();
                // The item's content type name picks the body source: the HTML field for the HTML
                // type, the plain text field otherwise. A null body leaves Message unset.
                if ((string)properties.AfterProperties["ContentType"] == htmlType.Name) {
                    gm.IsHTML = true;
                    if (properties.AfterProperties[messageHTMLInternalName] != null) {
                        gm.Message = properties.AfterProperties[messageHTMLInternalName].ToString();
                    }
                } else {
                    gm.IsHTML = false;
                    if (properties.AfterProperties[messageTextInternalName] != null) {
                        gm.Message = properties.AfterProperties[messageTextInternalName].ToString();
                    }
                }
                // Must come after IsHTML and the body are set, since the footer chooses its format
                // from IsHTML and is appended to Message.
                GenerateFooter(gm, webLCID, currentWebTitle, currentWebUrl);

                // Priority is compared against these labels in the web's language. A value equal
                // to the localized low label gives Low, equal to the high label gives High, any
                // other non-null value gives Normal, and a null value leaves Priority as GroupMail
                // set it.
                string priorityValueLow= SPUtility.GetLocalizedString("$Resources:Mailer,MailPriority_Low", "Mailer", webLCID);
                string priorityValueHigh = SPUtility.GetLocalizedString("$Resources:Mailer,MailPriority_High", "Mailer", webLCID);

                

                if (properties.AfterProperties[priorityInternalName] != null) {
                    gm.Priority = MailPriority.Normal;
                    if (properties.AfterProperties[priorityInternalName].ToString() == priorityValueLow) {
                        gm.Priority = MailPriority.Low;
                    } else if (properties.AfterProperties[priorityInternalName].ToString() == priorityValueHigh) {
                        gm.Priority = MailPriority.High;
                    }
                }
                // The text returned by the send becomes the item's log.
                properties.AfterProperties[logInternalName] = gm.SendGroupMail(currentWeb);
            } catch (Exception exc) {
                // On failure the log is the exception message followed by GroupMail's collected
                // log messages.
                StringBuilder log = new StringBuilder(exc.Message);
                foreach (string error in gm.LogMessages) {
                    log.AppendLine(error);
                }
                properties.AfterProperties[logInternalName] = log.ToString();
            } finally {
                // Counts are written in finally, so they reach the item whether or not sending
                // succeeded.
                properties.AfterProperties[sentInternalName] = gm.MailsSent.ToString();
                properties.AfterProperties[errorInternalName] = gm.MailsWithError.ToString();
                currentWeb.Dispose();
            }
        }
        /// <summary>
        /// Appends a signature with a localized line naming the web and the addressed groups. In
        /// HTML mode it is a small-font paragraph with a link; in plain mode the URL follows the
        /// web name in angle brackets.
        /// </summary>
        private static void GenerateFooter(GroupMail gm, UInt32 lang, String webname, String weburl) {


            StringBuilder footer = new StringBuilder(String.Empty);
            if (gm.IsHTML) {
                footer.AppendLine();
                footer.AppendLine("<p style=\"font-size:0.7em;\">");
                footer.AppendLine("-- ");
                footer.AppendLine("<br />");
                footer.Append(SPUtility.GetLocalizedString("$Resources:Mailer,Footer_Part1", "Mailer", lang));
                footer.Append(" ");
                footer.Append("<a href=\"" + weburl + "\">" + webname + "</a>");
                footer.Append(" ");
                footer.Append(SPUtility.GetLocalizedString("$Resources:Mailer,Footer_Part2", "Mailer", lang));
                footer.Append(" ");

                // Part3 is used for exactly one group and Part4 for any other count, including
                // zero.
                if (gm.GetAddedGroups().Count == 1) {
                    footer.Append(SPUtility.GetLocalizedString("$Resources:Mailer,Footer_Part3", "Mailer", lang));
                } else {
                    footer.Append(SPUtility.GetLocalizedString("$Resources:Mailer,Footer_Part4", "Mailer", lang));
                }
                footer.Append(" ");
                foreach (SPGroup item in gm.GetAddedGroups()) {
                    footer.Append("\"");
                    // Group names are HTML-encoded in this branch only; the plain text branch
                    // writes them as they are.
                    footer.Append(HttpUtility.HtmlEncode(item.Name));
                    footer.Append("\"");
                    footer.Append(", ");
                }
                // Each name is followed by a comma and a space; removing the character at Length-2
                // drops the last comma and keeps the space, so "A", "B", becomes "A", "B" followed
                // by Part6. With no groups nothing was appended, so nothing is removed.
                if (gm.GetAddedGroups().Count > 0) {
                    footer.Remove(footer.Length - 2, 1);
                }
                footer.Append(SPUtility.GetLocalizedString("$Resources:Mailer,Footer_Part6", "Mailer", lang));
                footer.AppendLine(".");

                footer.AppendLine("</p>");

            } else {
                footer.AppendLine();
                footer.AppendLine();
                footer.AppendLine("-- ");
                footer.Append(SPUtility.GetLocalizedString("$Resources:Mailer,Footer_Part1", "Mailer", lang));
                footer.Append(" ");
                footer.Append(webname + " <" + weburl + ">");
                footer.Append(" ");
                footer.Append(SPUtility.GetLocalizedString("$Resources:Mailer,Footer_Part2", "Mailer", lang));
                footer.Append(" ");
                if (gm.GetAddedGroups().Count == 1) {
                    footer.Append(SPUtility.GetLocalizedString("$Resources:Mailer,Footer_Part3", "Mailer", lang));
                } else {
                    footer.Append(SPUtility.GetLocalizedString("$Resources:Mailer,Footer_Part4", "Mailer", lang));
                }
                footer.Append(" ");
                foreach (SPGroup item in gm.GetAddedGroups()) {
                    footer.Append("\"");
                    footer.Append(item.Name);
                    footer.Append("\"");
                    footer.Append(", ");
                }
                if (gm.GetAddedGroups().Count > 0) {
                    footer.Remove(footer.Length - 2, 1);
                }
                footer.Append(SPUtility.GetLocalizedString("$Resources:Mailer,Footer_Part6", "Mailer", lang));
                footer.AppendLine(".");
            }
            gm.Message += footer.ToString();
        }
        /// <summary>
        /// Rejects every edit of an existing item with a localized error in the web's language, so
        /// a sent message stays as it was recorded.
        /// </summary>
        public override void ItemUpdating(SPItemEventProperties properties) {
            properties.Status = SPEventReceiverStatus.CancelWithError;
            using (SPWeb web = properties.OpenWeb()) {
                UInt32 webLCID = web.Language;
                properties.ErrorMessage = SPUtility.GetLocalizedString("$Resources:Mailer,ErrorMsg", "Mailer", webLCID);
            }
            properties.Cancel = true;
        }
    }
}
