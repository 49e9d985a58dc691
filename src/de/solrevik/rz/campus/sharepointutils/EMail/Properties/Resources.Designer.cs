namespace de.solrevik.rz.campus.sharepointutils.EMail.Properties
{
    /// <summary>
    /// A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        /// <summary>
        /// Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("de.solrevik.rz.campus.sharepointutils.EMail.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Overrides the current thread's CurrentUICulture property for all
        /// resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string ERROR
        {
            get { return ResourceManager.GetString("ERROR", resourceCulture); }
        }

        internal static string GROUP_COUNT
        {
            get { return ResourceManager.GetString("GROUP_COUNT", resourceCulture); }
        }

        internal static string NOT_EVERY_MAIL_SEND
        {
            get { return ResourceManager.GetString("NOT_EVERY_MAIL_SEND", resourceCulture); }
        }

        internal static string SENT_MAIL
        {
            get { return ResourceManager.GetString("SENT_MAIL", resourceCulture); }
        }

        internal static string USER_COUNT_ALL
        {
            get { return ResourceManager.GetString("USER_COUNT_ALL", resourceCulture); }
        }

        internal static string USER_COUNT_DISTINCT
        {
            get { return ResourceManager.GetString("USER_COUNT_DISTINCT", resourceCulture); }
        }

        internal static string USER_COUNT_OTHERS
        {
            get { return ResourceManager.GetString("USER_COUNT_OTHERS", resourceCulture); }
        }

        internal static string WITHOUT_VALID_MAIL_COUNT
        {
            get { return ResourceManager.GetString("WITHOUT_VALID_MAIL_COUNT", resourceCulture); }
        }
    }
}
