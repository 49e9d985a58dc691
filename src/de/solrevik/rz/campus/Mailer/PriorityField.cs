/*
 * Choice field for the mail priority whose editing UI is PriorityFieldControl. Validation is left
 * to the base choice field.
 */
using System;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint;

namespace de.solrevik.rz.campus.Mailer
{
    [CLSCompliant(false)]
    public class PriorityField : SPFieldChoice
    {
        public PriorityField(SPFieldCollection fields, string fieldName)
            : base(fields, fieldName)
        { }

        public PriorityField(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, typeName, displayName)
        { }

        public override BaseFieldControl FieldRenderingControl
        {
            get
            {
                BaseFieldControl fieldControl = new PriorityFieldControl();

                // Binds the control to this field by internal name. A new control is built on
                // every get.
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
