/*
 * Defines a text field that holds a semicolon-separated list of e-mail addresses. On save it
 * rejects the value if any non-blank entry fails an address pattern, and it renders itself with
 * CarbonCopyFieldControl.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System;
using System.Text.RegularExpressions;
using System.Web.UI.WebControls;

namespace de.solrevik.rz.campus.Mailer
{
    [CLSCompliant(false)]
    public class CarbonCopyField : SPFieldText
    {
        /// <summary>
        /// The pattern needs word characters, an @, and a dotted host ending in word characters.
        /// IsMatch looks for it anywhere in the tested string.
        /// </summary>
        private static Regex regex =
            new Regex(@"\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*", RegexOptions.IgnoreCase);

        public CarbonCopyField(SPFieldCollection fields, string fieldName)
            : base(fields, fieldName)
        { }

        public CarbonCopyField(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, typeName, displayName)
        { }

        public override string GetValidatedString(object value)
        {
            if (value != null && !String.IsNullOrEmpty(value.ToString()))
            {
                String[] mailAddresses = value.ToString().Split(';');

                foreach (String mail in mailAddresses)
                {
                    if ((!String.IsNullOrEmpty(mail.Trim())) && (!regex.IsMatch(mail.Trim())))
                    {
                        throw new SPFieldValidationException("Dieses Feld enthält mindestens eine ungültige E-Mailadresse.");
                    }
                }
            }

            return base.GetValidatedString(value);
        }

        public override BaseFieldControl FieldRenderingControl
        {
            get
            {
                BaseFieldControl fieldControl = new CarbonCopyFieldControl();

                // Binds the new control to this field by internal name. A fresh control is built
                // on every get.
                fieldControl.FieldName = this.InternalName;

                return fieldControl;
            }
        }
    }
}
