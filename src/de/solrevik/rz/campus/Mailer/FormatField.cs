/*
 * Choice field for the mail format whose editing UI is FormatFieldControl. Validation is left
 * entirely to the base choice field.
 */
using System;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint;

namespace de.solrevik.rz.campus.Mailer
{
    [CLSCompliant(false)]
    public class FormatField : SPFieldChoice
    {
        public FormatField(SPFieldCollection fields, string fieldName)
            : base(fields, fieldName)
        { }

        public FormatField(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, typeName, displayName)
        { }

        public override BaseFieldControl FieldRenderingControl
        {
            get
            {
                BaseFieldControl fieldControl = new FormatFieldControl();
                // Ties the control to this field by internal name so it loads and saves this
                // field's value.
                fieldControl.FieldName = this.InternalName;
                return fieldControl;
            }
        }

        public override string GetValidatedString(object value)
        {
            return base.GetValidatedString(value);
        }
    }
}
