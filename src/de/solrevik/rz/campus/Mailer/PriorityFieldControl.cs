/*
 * Renders the priority field as a drop-down with id PrioritySelector from its rendering template.
 * On the first request it is filled with localized labels for high, normal and low priority, with
 * normal preselected. Value is the selected string.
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

namespace de.solrevik.rz.campus.Mailer
{
    [CLSCompliant(false)]
    public class PriorityFieldControl : BaseFieldControl
    {
        protected DropDownList PriorityDrpDwn;

        protected override string DefaultTemplateName
        {
            get { return "PriorityFieldControl"; }
        }

        public override object Value
        {
            get
            {
                EnsureChildControls();
                return this.PriorityDrpDwn.SelectedValue;
            }
            set
            {
                EnsureChildControls();
                // The string must equal one of the item values, which are the localized labels, or
                // the drop-down throws.
                this.PriorityDrpDwn.SelectedValue = (string)value;
            }
        }

        protected override void CreateChildControls()
        {
            if (Field == null || ControlMode == SPControlMode.Invalid) return;

            base.CreateChildControls();

            this.PriorityDrpDwn = (DropDownList)this.TemplateContainer.FindControl("PrioritySelector");

            if (this.PriorityDrpDwn == null) throw new ConfigurationErrorsException("Corrupted Controltemplate file.");

            if (!this.Page.IsPostBack)
            {
                // Uses the current web's language, or a fixed language id when there is no web.
                uint language = SPContext.Current.Web != null ? SPContext.Current.Web.Language : 1031;
                // Text and value are both the localized label, so the stored value is the label in
                // the web's language rather than a fixed key.
                this.PriorityDrpDwn.Items.AddRange(new ListItem[] { 
                    new ListItem(SPUtility.GetLocalizedString("$Resources:Mailer,MailPriority_High", "Mailer", language), 
                        SPUtility.GetLocalizedString("$Resources:Mailer,MailPriority_High", "Mailer", language)),
                    new ListItem(SPUtility.GetLocalizedString("$Resources:Mailer,MailPriority_Normal", "Mailer", language), 
                        SPUtility.GetLocalizedString("$Resources:Mailer,MailPriority_Normal", "Mailer", language)),
                    new ListItem(SPUtility.GetLocalizedString("$Resources:Mailer,MailPriority_Low", "Mailer", language), 
                        SPUtility.GetLocalizedString("$Resources:Mailer,MailPriority_Low", "Mailer", language)),
                });
                // Index 1 is the normal entry, the middle of the three added above.
                PriorityDrpDwn.Items[1].Selected = true;
            }
        }
    }
}
