/*
 * Shows the sender field as a text box with id FromBox from its rendering template, and on the
 * first request prefills it with the current user's e-mail address. Value reads and writes that
 * box.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Administration;
using System.Configuration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Administration.Claims;

namespace de.solrevik.rz.campus.Mailer
{
     [CLSCompliant(false)]
    public class FromFieldControl : BaseFieldControl
    {
        protected InputFormTextBox FromField;

        protected override string DefaultTemplateName
        {
            get { return "FromFieldControl"; }
        }

        public override object Value
        {
            get
            {
                EnsureChildControls();
                return FromField.Text;
            }
            set
            {
                EnsureChildControls();
                FromField.Text = (string)value;
            }
        }

        protected override void CreateChildControls()
        {
            if (Field == null || ControlMode == SPControlMode.Invalid) return;

            base.CreateChildControls();

            this.FromField = (InputFormTextBox)TemplateContainer.FindControl("FromBox");

            // Without the box the template does not match this control, so rendering stops with a
            // configuration error.
            if (this.FromField == null) throw new ConfigurationErrorsException("Corrupted FromField.ascx file.");

            if (!this.Page.IsPostBack)
            {
                // This runs only on the first request, so a posted-back value is not overwritten.
                // An empty profile address leaves the box empty, and FromField then rejects it on
                // save.
                FromField.Text = SPContext.Current.Web.CurrentUser.Email;
            }
        }
    }
}
