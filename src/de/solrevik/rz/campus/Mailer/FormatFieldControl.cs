/*
 * Renders the format field as a drop-down with id FormatSelector from its rendering template,
 * filled with the two fixed options HTML and TEXT. Value is the selected option string.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Configuration;

namespace de.solrevik.rz.campus.Mailer
{
    [CLSCompliant(false)]
    public class FormatFieldControl : BaseFieldControl
    {
        protected DropDownList FormatDrpDwn;

        protected override string DefaultTemplateName
        {
            get { return "FormatFieldControl"; }
        }

        public override object Value
        {
            get
            {
                EnsureChildControls();
                return this.FormatDrpDwn.SelectedValue;
            }
            set
            {
                EnsureChildControls();
                // Assigning a string that matches neither option makes the drop-down throw.
                this.FormatDrpDwn.SelectedValue = (string)value;
            }
        }

        protected override void CreateChildControls()
        {
            if (Field == null || ControlMode == SPControlMode.Invalid) return;

            base.CreateChildControls();

            this.FormatDrpDwn = (DropDownList)this.TemplateContainer.FindControl("FormatSelector");

            if (this.FormatDrpDwn == null) throw new ConfigurationErrorsException("Corrupted Controltemplate file.");

            // Items are added only on the first request and are kept across postbacks, so they are
            // not added twice. With no explicit selection, the first item, HTML, is shown.
            if (!this.Page.IsPostBack)
            {
                this.FormatDrpDwn.Items.AddRange(new ListItem[] {
                     new ListItem("HTML","HTML"),
                    new ListItem("TEXT","TEXT")  
                 });
            }
        }
    }
}
