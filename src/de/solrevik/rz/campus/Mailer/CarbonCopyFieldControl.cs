/*
 * Edits the carbon-copy field through a rendering template that holds a text box with id
 * CarbonCopy and a literal with id carbon_description. Value reads and writes the text box, and
 * the literal shows a localized example text.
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
    public class CarbonCopyFieldControl : BaseFieldControl
    {
        protected InputFormTextBox CarbonCopyField;
        protected Literal literal;
        protected override string DefaultTemplateName
        {
            get { return "CarbonCopyFieldControl"; }
        }

        public override object Value
        {
            get
            {
                // Forces CreateChildControls so the text box is bound before use. If that method
                // returned early, the field stays null.
                this.EnsureChildControls();
                return CarbonCopyField.Text;
            }
            set
            {
                this.EnsureChildControls();
                this.CarbonCopyField.Text = (string)value;
            }
        }

        protected override void CreateChildControls()
        {
            if (Field == null || ControlMode == SPControlMode.Invalid) return;

            base.CreateChildControls();

            this.CarbonCopyField = (InputFormTextBox)this.TemplateContainer.FindControl("CarbonCopy");
            literal = (Literal)this.TemplateContainer.FindControl("carbon_description");

            // A missing text box means the template does not match this control, so rendering
            // stops with a configuration error.
            if (this.CarbonCopyField == null) throw new ConfigurationErrorsException("Corrupted CarbonCopyField.ascx file.");

            if (!this.Page.IsPostBack)
            {
                // Set only on the first request, so it is not rebuilt on postbacks. The string
                // comes from the Mailer resources in the current web's language.
                literal.Text = SPUtility.GetLocalizedString("$Resources:Mailer,CcExample", "Mailer", SPContext.Current.Web.Language);
            }
        }
    }
}
