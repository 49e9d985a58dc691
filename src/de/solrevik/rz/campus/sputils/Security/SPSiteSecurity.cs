/*
 * Opens a site collection as its system account: GetSystemToken reads the system account's token,
 * falling back to an elevated-privileges block when access is denied, and GetElevatedSite reopens
 * the collection by ID with that token.
 */
namespace de.solrevik.rz.campus.sputils.Security
{
    using Microsoft.SharePoint;

    public class SPSiteSecurity
    {
        public static SPSite GetElevatedSite(SPSite siteCollection)
        {
            SPUserToken elevatedUserToken = GetSystemToken(siteCollection);
            // The caller owns the returned SPSite and must dispose it.
            return new SPSite(siteCollection.ID, elevatedUserToken);
        }

        private static SPUserToken GetSystemToken(SPSite siteCollection)
        {
            SPUserToken sysToken = null;


            // With this off, a denied read throws UnauthorizedAccessException, so the catch below
            // runs.
            siteCollection.CatchAccessDeniedException = false;
            try
            {
                return siteCollection.SystemAccount.UserToken;
            }
            catch (System.UnauthorizedAccessException)
            {
                SPSecurity.RunWithElevatedPrivileges(delegate
                {
                    using (SPSite elevatedSite = new SPSite(siteCollection.ID))
                    {
                        sysToken = elevatedSite.SystemAccount.UserToken;
                    }
                });
                return sysToken;
            }
        }
    }
}
