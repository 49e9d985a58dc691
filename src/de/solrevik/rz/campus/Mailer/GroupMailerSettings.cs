/*
 * Settings page under _layouts for one list, named by the List query value. Two radio buttons
 * choose whether GroupFieldControl offers site-collection groups, stored as True or False in the
 * web's property bag under a key built from the list id. After saving, or on cancel, the user
 * returns to the list settings page.
 */
using System;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Security;
using System.Security.Policy;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using System.Collections.Generic;
using Microsoft.SharePoint.Administration;
using System.Security.Permissions;
using Microsoft.SharePoint.Security;
using System.Web;
using Microsoft.SharePoint.Navigation;
using System.Runtime.InteropServices;

namespace de.solrevik.rz.campus.Mailer
{
    [CLSCompliant(false)]
    public class GroupMailerSettings : LayoutsPageBase
    {
        protected InputFormRadioButton InputFormRadioButton1;
        protected InputFormRadioButton InputFormRadioButton2;
        protected Button SubmitButton;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (!Page.IsPostBack)
            {
                SPProperties properties = new SPProperties(SPControl.GetContextWeb(Context));

                // The List query value must be a GUID; a missing or malformed value makes this
                // constructor throw.
                Guid currentList = new Guid(Request.QueryString["List"]);
                // SPProperties reads a missing key as empty, so both empty and False select the
                // second button. Any other stored value selects the first.
                if (string.IsNullOrEmpty(properties["_" + currentList + "sHOW"]) || properties["_" + currentList + "sHOW"] == bool.FalseString)
                {
                    this.InputFormRadioButton1.Checked = false;
                    this.InputFormRadioButton2.Checked = true;
                }
                else
                {
                    this.InputFormRadioButton2.Checked = false;
                    this.InputFormRadioButton1.Checked = true;
                }
            }
        }

        public override string PageToRedirectOnCancel
        {
            get
            {
                return SPUrlUtility.CombineUrl(SPControl.GetContextWeb(Context).Url,
                 "/_layouts/listedit.aspx?List=" + Request.QueryString["List"]);
            }
        }

        public void SubmitButton_Click(object sender, EventArgs e)
        {
            SPProperties properties = new SPProperties(SPControl.GetContextWeb(Context));
            Guid currentList = new Guid(Request.QueryString["List"]);
            // The key has the form _<list guid>sHOW, with the GUID in its default hyphenated form,
            // matching what GroupFieldControl reads through ListId.
            if (InputFormRadioButton1.Checked)
                properties.SetValue("_" + currentList + "sHOW", bool.TrueString);
            else
                properties.SetValue("_" + currentList + "sHOW", bool.FalseString);

            // SetValue has already saved the property bag, so the redirect does not lose the
            // choice.
            Response.Redirect(SPUrlUtility.CombineUrl(SPControl.GetContextWeb(Context).Url,
                "/_layouts/listedit.aspx?List=" + Request.QueryString["List"]));
        }
    }
}
