/*
 * Lets a user pick recipient groups from checkbox lists. The first list holds the groups of the
 * current web; a second holds the remaining site-collection groups when the per-list setting
 * written by GroupMailerSettings is on. The lists are filled from an elevated copy of the web on
 * the first request, and Value turns checked entries into a multi-column value of group names and
 * back.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System;
using System.Web.UI.WebControls;
using System.Configuration;
using System.Collections.Generic;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint.Administration.Claims;
using System.Web;
using System.Web.UI;
using de.solrevik.rz.campus.sputils.Security;

namespace de.solrevik.rz.campus.Mailer
{
    [CLSCompliant(false)]
    public class GroupFieldControl : BaseFieldControl
    {
        public GroupFieldControl()
        {
            // Hooking PreRender in the constructor registers the script for every instance,
            // whether or not child controls were built.
            this.PreRender += new EventHandler(ClientScript_PreRender);
        }


        private const string IncludeScriptKey = "includeScript";
        /// <summary>
        /// DoCheck takes the id of a list's container and copies the checked state of its first
        /// input to all later inputs.
        /// </summary>
        private const string EmbeddedScript = "<script language=\"javascript\" type=\"text/javascript\">function DoCheck(chkListId){  var chk = document.getElementById(chkListId);  var box = chk.getElementsByTagName('input');  var ischecked =  box[0].checked;  for(i = 1; i < box.length; i++){  box[i].checked = ischecked; }}</script>";

        protected InputFormCheckBoxList GroupSelector;
        protected InputFormCheckBoxList SiteGroupSelector;

        private void ClientScript_PreRender(object sender, EventArgs e)
        {
            // The key check keeps the block to one copy when several of these controls sit on the
            // same page.
            if (!Page.ClientScript.IsClientScriptBlockRegistered(IncludeScriptKey))
                Page.ClientScript.RegisterClientScriptBlock(
                    this.GetType(),
                    IncludeScriptKey,
                    EmbeddedScript);
        }

        protected override string DefaultTemplateName
        {
            get { return "GroupFieldControl"; }
        }

        public override void Validate()
        {
            // Skipped in display mode or when already invalid. Only GroupSelector is counted, so a
            // required field needs at least one web group checked even when site groups are shown.
            if (this.ControlMode != SPControlMode.Display && this.IsValid)
            {
                base.Validate();

                if (this.Field.Required && GroupSelector.SelectedIndex == -1)
                {
                    this.IsValid = false;
                    // Uses SharePoint's standard text for a missing required value.
                    this.ErrorMessage = SPResource.GetString("MissingRequiredField");
                }
            }
        }

        public override object Value
        {
            get
            {
                EnsureChildControls();

                // Web groups come first, then site groups when the second list is shown. Each
                // entry is the bare group name from the item value, and with nothing checked the
                // value is empty.
                SPFieldMultiColumnValue colValue = new SPFieldMultiColumnValue();

                for (int i = 0; i < GroupSelector.Items.Count; i++)
                {
                    if (GroupSelector.Items[i].Selected)
                    {
                        colValue.Add(GroupSelector.Items[i].Value);
                    }
                }

                if (ShowSiteGroupSelector)
                {
                    for (int i = 0; i < SiteGroupSelector.Items.Count; i++)
                    {
                        if (SiteGroupSelector.Items[i].Selected)
                        {
                            colValue.Add(SiteGroupSelector.Items[i].Value);
                        }
                    }
                }

                return colValue;
            }
            set
            {
                EnsureChildControls();

                // Both lists are cleared so only the names in the new value stay checked.
                GroupSelector.ClearSelection();
                SiteGroupSelector.ClearSelection();

                // The cast throws if value is not an SPFieldMultiColumnValue.
                SPFieldMultiColumnValue colValue = (SPFieldMultiColumnValue)value;

                for (int i = 0; i < colValue.Count; i++)
                {
                    // Each name is looked for first among web groups, then among site groups if
                    // they are shown; a name found in neither is dropped. Example: with web group
                    // A and site group C shown, value A;C;X checks A and C.
                    if (GroupSelector.Items.FindByValue(colValue[i]) != null)
                        GroupSelector.Items.FindByValue(colValue[i]).Selected = true;

                    else if (ShowSiteGroupSelector && SiteGroupSelector.Items.FindByValue(colValue[i]) != null)
                        SiteGroupSelector.Items.FindByValue(colValue[i]).Selected = true;
                }
            }
        }

        /// <summary>
        /// Read anew from the web's property bag on each access, under the same key
        /// GroupMailerSettings writes. Only the exact string True turns the list on; a missing key
        /// reads as empty.
        /// </summary>
        private Boolean ShowSiteGroupSelector
        {
            get
            {
                SPProperties websettings = new SPProperties(SPContext.Current.Web);
                if (websettings["_" + this.ListId + "sHOW"] == bool.TrueString)
                    return true;
                else
                    return false;
            }
        }

        protected override void CreateChildControls()
        {
            if (Field == null || ControlMode == SPControlMode.Invalid) return;

            base.CreateChildControls();

            this.GroupSelector = (InputFormCheckBoxList)TemplateContainer.FindControl("GroupSelector");
            if (this.GroupSelector == null) throw new ConfigurationErrorsException("Corrupted Controltemplate file.");

            // The site-group list and its header row are always looked up, then shown or hidden
            // through Visible and the display style.
            SiteGroupSelector = (InputFormCheckBoxList)TemplateContainer.FindControl("SiteGroupSelector");

            if (ShowSiteGroupSelector)
            {
                SiteGroupSelector.Visible = true;
                ((HtmlControl)TemplateContainer.FindControl("trheader")).Style["display"] = "";
            }
            else
            {
                SiteGroupSelector.Visible = false;
                ((HtmlControl)TemplateContainer.FindControl("trheader")).Style["display"] = "none";
            }


            if (!this.Page.IsPostBack)
            {
                // Holds IDs of web groups already listed so the site-group pass can skip them.
                // Example: web groups A and B plus site groups A, B and C leave only C in the
                // second list.
                List<int> addedGroupIDs = new List<int>();

                // Group lists and member counts are read through the elevated site opened at the
                // current web. Both objects are disposed when the block ends.
                using (SPSite site = SPSiteSecurity.GetElevatedSite(SPContext.Current.Site))
                using (SPWeb web = site.OpenWeb(SPContext.Current.Web.ID))
                {
                    foreach (SPGroup gr in web.Groups)
                    {
                        // The current user is left out of the count. Example: 5 members including
                        // the user shows "(4)". Membership is asked through the user's own web,
                        // since the current user of the elevated web is the system account.
                        int countUsers = gr.Users.Count;
                        if (SPContext.Current.Web.SiteGroups.GetByID(gr.ID).ContainsCurrentUser)
                            countUsers--;

                        // The text closes the table cell so the count lands in its own cell; the
                        // name is HTML-encoded there, and the value is the bare group name.
                        ListItem item = new ListItem(HttpUtility.HtmlEncode(gr.Name) + "</td><td>(" + countUsers + ")", gr.Name);
                        item.Attributes["class"] = "ms-RadioText";
                        this.GroupSelector.Items.Add(item);
                        addedGroupIDs.Add(gr.ID);
                    }

                    if (ShowSiteGroupSelector)
                    {

                        foreach (SPGroup gr in web.SiteGroups)
                        {
                            if (!addedGroupIDs.Contains(gr.ID))
                            {
                                int countUsers = gr.Users.Count;
                                if (SPContext.Current.Web.SiteGroups.GetByID(gr.ID).ContainsCurrentUser)
                                    countUsers--;

                                ListItem item = new ListItem(HttpUtility.HtmlEncode(gr.Name) + "</td><td>(" + countUsers + ")", gr.Name);
                                item.Attributes["class"] = "ms-RadioText";
                                this.SiteGroupSelector.Items.Add(item);
                            }
                        }
                    }
                }
            }
        }
    }
}
