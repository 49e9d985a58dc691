// Stand-in for SharePoint 2010's Microsoft.SharePoint.WebControls: field controls built from
// rendering templates in ~/_controltemplates/*.ascx, input controls and layouts pages.
using System;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebControls
{
    public enum SPControlMode { Invalid, Display, Edit, New }

    public class SPControl : Control
    {
        /// <summary>
        /// This stub ignores the context argument and always returns SPContext.Current.Web;
        /// SharePoint returns the web of the context that is passed in.
        /// </summary>
        public static SPWeb GetContextWeb(HttpContext context) { return SPContext.Current.Web; }
    }

    [ParseChildren(true)]
    public class RenderingTemplate : Control
    {
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(TemplateContainer))]
        public ITemplate Template { get; set; }

        /// <summary>The template of that ID in the .ascx files of ~/_controltemplates/.</summary>
        internal static RenderingTemplate Find(Page page, string id)
        {
            foreach (string file in Directory.GetFiles(page.Server.MapPath("~/_controltemplates"), "*.ascx"))
            {
                Control templates = page.LoadControl("~/_controltemplates/" + Path.GetFileName(file));
                foreach (Control control in templates.Controls)
                    if (control is RenderingTemplate && control.ID == id) return (RenderingTemplate)control;
            }
            return null;
        }
    }

    public class TemplateContainer : Control, INamingContainer
    {
    }

    /// <summary>A control that edits one field of a list item, through its rendering template.</summary>
    public class BaseFieldControl : Control, INamingContainer, IValidator
    {
        public BaseFieldControl()
        {
            IsValid = true;
        }

        public string FieldName { get; set; }
        public Guid ListId { get; set; }
        public int ItemId { get; set; }
        public SPControlMode ControlMode { get; set; }
        public bool IsValid { get; set; }
        public string ErrorMessage { get; set; }
        protected TemplateContainer TemplateContainer { get; private set; }
        protected virtual string DefaultTemplateName { get { return null; } }

        public SPField Field
        {
            get { return FieldName == null ? null : SPContext.Current.Web.Lists[ListId].Fields.GetFieldByInternalName(FieldName); }
        }

        /// <summary>The item's stored value, typed by the field.</summary>
        public object ItemFieldValue
        {
            get
            {
                if (ItemId == 0) return null;
                object value = SPContext.Current.Web.Lists[ListId].Items.GetItemById(ItemId)[FieldName];
                return Field.GetFieldValue(value == null ? null : value.ToString());
            }
        }

        public virtual object Value { get; set; }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            TemplateContainer = new TemplateContainer();
            RenderingTemplate template = RenderingTemplate.Find(Page, DefaultTemplateName);
            if (template != null) template.Template.InstantiateIn(TemplateContainer);
            Controls.Add(TemplateContainer);
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Page.Validators.Add(this);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (Page.IsPostBack || ControlMode != SPControlMode.Edit) return;
            object value = ItemFieldValue;
            if (value != null) Value = value;
        }

        /// <summary>Checks a required value and the field's own rules.</summary>
        public virtual void Validate()
        {
            object value = Value;
            if (Field.Required && (value == null || value.ToString().Length == 0))
            {
                IsValid = false;
                ErrorMessage = SPResource.GetString("MissingRequiredField");
                return;
            }
            try
            {
                Field.GetValidatedString(value ?? String.Empty);
            }
            catch (SPFieldValidationException ex)
            {
                IsValid = false;
                ErrorMessage = ex.Message;
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            if (!IsValid)
                writer.Write("<br/><span class=\"ms-formvalidation\">" + HttpUtility.HtmlEncode(ErrorMessage) + "</span>");
        }
    }

    /// <summary>The plain control of Text and Note fields: a text box.</summary>
    public class TextField : BaseFieldControl
    {
        private TextBox textBox;

        public override object Value
        {
            get { EnsureChildControls(); return textBox.Text; }
            set { EnsureChildControls(); textBox.Text = (string)value; }
        }

        /// <summary>
        /// SharePoint's TextField takes its text box from the TextField rendering template. This
        /// stub builds the box itself and never calls the base method, so no template is looked up.
        /// </summary>
        protected override void CreateChildControls()
        {
            textBox = new TextBox { ID = "TextField", Columns = 60 };
            if (Field.TypeAsString == "Note") textBox.TextMode = TextBoxMode.MultiLine;
            Controls.Add(textBox);
        }
    }

    public class InputFormTextBox : TextBox { }

    public class InputFormCheckBoxList : CheckBoxList { }

    public class InputFormRadioButton : RadioButton { }

    public class LayoutsPageBase : Page
    {
        public virtual string PageToRedirectOnCancel { get { return null; } }
    }
}
