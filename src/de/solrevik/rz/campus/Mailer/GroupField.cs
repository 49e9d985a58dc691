/*
 * Multi-column field whose values are group names, edited through GroupFieldControl. The rendering
 * property builds a new control on each read and links it to this field by internal name, and
 * validation adds nothing beyond the base class.
 */
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint;
using System;

namespace de.solrevik.rz.campus.Mailer
{
    /// <summary>
    /// Multi-column field that stores the names of the chosen groups.
    /// </summary>
    [CLSCompliant(false)]
    public class GroupField : SPFieldMultiColumn
    {
        public GroupField(SPFieldCollection fields, string fieldName)
            : base(fields, fieldName)
        { }

        public GroupField(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, typeName, displayName)
        { }

        public override BaseFieldControl FieldRenderingControl
        {
            get
            {
                BaseFieldControl fieldControl = new GroupFieldControl();

                fieldControl.FieldName = this.InternalName;

                return fieldControl;
            }
        }

        /// <summary>
        /// Only forwards to the base; the check that a required field has a web group ticked is
        /// done in GroupFieldControl.Validate.
        /// </summary>
        public override string GetValidatedString(object value)
        {
            return base.GetValidatedString(value);
        }
    }
}
