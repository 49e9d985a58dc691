/*
 * Text field for the sender address. It refuses a null, empty or address-less value on save and
 * renders with FromFieldControl.
 */
using System;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint;
using System.Text.RegularExpressions;

namespace de.solrevik.rz.campus.Mailer
{
    [CLSCompliant(false)]
    public class FromField : SPFieldText
    {
        private static Regex regex =
            new Regex(@"(?<user>[^@]+)@(?<host>.+)",
            RegexOptions.IgnoreCase);

        public FromField(SPFieldCollection fields, string fieldName)
            : base(fields, fieldName)
        { }

        public FromField(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, typeName, displayName)
        { }

        public override string GetValidatedString(object value)
        {
            if (value == null || String.IsNullOrEmpty(value.ToString()) || !regex.IsMatch(value.ToString()))
            {
                // The message points the user to their account, since the value is prefilled from
                // the user's profile address.
                throw new SPFieldValidationException("Ihr Account enthält keine gültige E-Mailadresse. Bitte wenden Sie sich an Ihren Administartor.");
            }

            return base.GetValidatedString(value);
        }

        public override BaseFieldControl FieldRenderingControl
        {
            get
            {
                BaseFieldControl fieldControl = new FromFieldControl();

                fieldControl.FieldName = this.InternalName;

                return fieldControl;
            }
        }
    }
}
