/*
 * Site-collection feature receiver that manages the DeployGlobalResources timer job. Activation
 * removes any earlier job of the same name in the web application and schedules a new one to run
 * once right away, passing the feature's display name as the source folder. Deactivation removes
 * the job. Both run with elevated privileges.
 */
using System;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;

namespace de.solrevik.rz.campus.Mailer
{
    class GlobalResourcesEventReceiver : SPFeatureReceiver
    {
        private const String JOB_TITLE = "Deploy Global Resources";
        private const String JOB_NAME = "job-deploy-global-resources";

        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                // The site is opened again by ID inside the elevated delegate so it carries the
                // elevated rights. The feature's parent must be an SPSite or the cast throws.
                using (SPSite site = new SPSite(((SPSite)properties.Feature.Parent).ID))
                {
                    // Removing the earlier job first lets the new one be created under the same
                    // name.
                    foreach (SPJobDefinition job in site.WebApplication.JobDefinitions)
                    {
                        if (job.Name == JOB_NAME &&
                            job.WebApplication.Name == site.WebApplication.Name)
                            job.Delete();
                    }

                    DeployGlobalResources thisJob =
                        new DeployGlobalResources(JOB_NAME, site.WebApplication, properties.Definition.DisplayName);
                    thisJob.Title = JOB_TITLE;
                    // A one-time schedule at the current time has the timer service run the copy
                    // once, soon after activation.
                    thisJob.Schedule = new SPOneTimeSchedule(DateTime.Now);
                    // Update saves the job; until then it is not scheduled.
                    thisJob.Update();
                }
            });
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite site = new SPSite(((SPSite)properties.Feature.Parent).ID))
                {
                    foreach (SPJobDefinition job in site.WebApplication.JobDefinitions)
                    {
                        if (job.Name == JOB_NAME &&
                            job.WebApplication.Name == site.WebApplication.Name)
                        {
                            job.Delete();
                        }
                    }
                }
            });
        }

        public override void FeatureInstalled(SPFeatureReceiverProperties properties) { }

        public override void FeatureUninstalling(SPFeatureReceiverProperties properties) { }
    }
}
