/*
 * Timer job that copies every .resx file from a feature's folder under the SharePoint template
 * directory into the App_GlobalResources folder of each IIS zone of its web application,
 * overwriting existing copies. The source path is worked out at construction and persisted, so
 * Execute, which runs later in the timer service, still has it.
 */
using Microsoft.SharePoint.Administration;
using System;
using Microsoft.SharePoint.Utilities;
using System.Runtime.InteropServices;
using System.IO;
using System.Diagnostics;

namespace de.solrevik.rz.campus.Mailer
{
    class DeployGlobalResources : SPJobDefinition
    {
        [Persisted]
        private String sourcePath;

        /// <summary>
        /// Parameterless constructor used when the persisted job is loaded again.
        /// </summary>
        public DeployGlobalResources()
            : base()
        { }

        /// <summary>
        /// The web application becomes the job's parent, which Execute reads back. With
        /// SPJobLockType.None the job is not locked to a single server.
        /// </summary>
        public DeployGlobalResources(
            String jobName,
            SPWebApplication webApp, String featureName)
            : base(jobName, webApp, null, SPJobLockType.None)
        {
            this.sourcePath = String.Format("{0}\\FEATURES\\{1}\\",
                    SPUtility.GetGenericSetupPath("Template"),
                    featureName);
        }

        public override void Execute(Guid targetInstanceId)
        {
            try
            {
                SPWebApplication webApp = this.Parent as SPWebApplication;
                foreach (SPUrlZone zone in webApp.IisSettings.Keys)
                {
                    SPIisSettings iis = webApp.IisSettings[zone];

                    String globalResourcesPath =
                        Path.Combine(iis.Path.ToString(), "App_GlobalResources");

                    // The source list is read again for each zone. A missing source folder throws
                    // and ends the whole run.
                    String[] sourceFiles =
                        Directory.GetFiles(sourcePath, "*.resx");

                    foreach (String sourceFile in sourceFiles)
                    {
                        String resxFilename =
                            Path.GetFileName(sourceFile);
                        File.Copy(sourceFile,
                            Path.Combine(globalResourcesPath, resxFilename),
                            true);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine("Failed to copy global resources");
                Debug.WriteLine(e);
                // Rethrows after logging so the failure still reaches the timer service.
                throw;
            }
        }
    }
}
