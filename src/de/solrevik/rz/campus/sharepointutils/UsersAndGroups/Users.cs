/*
 * Formats a SharePoint user as display text: the name followed by the email in parentheses, or
 * whichever of the two is present.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.SharePoint;

namespace de.solrevik.rz.campus.sharepointutils.UsersAndGroups
{
    public class Users
    {
        public static string GetUser4FromField(SPUser user)
        {
            StringBuilder user4 = new StringBuilder(string.Empty);
            if (!String.IsNullOrEmpty(user.Name))
            {
                user4.Append(user.Name);
                // This space separates the name from the email in parentheses, and it stays at the
                // end when the user has no email, giving "Ann ".
                user4.Append(" ");
            }
            if (!String.IsNullOrEmpty(user.Email))
            {
                bool nameIsset = false;
                // The builder only holds text if a name was appended, so this checks for a name.
                // For example, name "Ann" with email "a@x" gives "Ann (a@x)".
                if (!String.IsNullOrEmpty(user4.ToString()))
                    nameIsset = true;
                if (nameIsset)
                    user4.Append("(");
                user4.Append(user.Email);
                if (nameIsset)
                    user4.Append(")");
            }

            return user4.ToString();
        }
    }
}
