// Stand-in for SharePoint Server: feature activation from the feature's XML files, and the
// timer service that runs due one-time jobs.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;

namespace SharePointHost
{
    public static class Features
    {
        private static readonly XNamespace ns = "http://schemas.microsoft.com/sharepoint/";

        /// <summary>
        /// Provisions the feature's Elements.xml (lists with their fields, content types and
        /// receivers; an existing list is kept) and calls its receiver's FeatureActivated.
        /// </summary>
        public static void Activate(Guid siteId, string featureName)
        {
            // Nothing here records that the feature is active, so a second activation runs
            // everything again. SharePoint refuses to activate an already active feature unless
            // forced.
            string folder;
            XElement feature = LoadFeature(featureName, out folder);
            using (SPSite site = new SPSite(siteId))
            using (SPWeb web = site.OpenWeb())
            {
                foreach (XElement manifest in feature.Descendants(ns + "ElementManifest"))
                {
                    XElement elements = XDocument.Load(Path.Combine(folder, (string)manifest.Attribute("Location"))).Root;
                    foreach (XElement instance in elements.Elements(ns + "ListInstance"))
                        ProvisionList(web, elements, instance);
                }
                Receiver(feature).FeatureActivated(Properties(site, featureName));
            }
        }

        /// <summary>Calls the feature receiver's FeatureDeactivating; provisioned lists stay.</summary>
        public static void Deactivate(Guid siteId, string featureName)
        {
            string folder;
            XElement feature = LoadFeature(featureName, out folder);
            using (SPSite site = new SPSite(siteId))
                Receiver(feature).FeatureDeactivating(Properties(site, featureName));
        }

        private static XElement LoadFeature(string featureName, out string folder)
        {
            folder = SPUtility.GetGenericSetupPath("TEMPLATE\\FEATURES\\" + featureName);
            return XDocument.Load(Path.Combine(folder, "Feature.xml")).Root;
        }

        private static void ProvisionList(SPWeb web, XElement elements, XElement instance)
        {
            string title = (string)instance.Attribute("Title"), url = (string)instance.Attribute("Url");
            if (web.Lists.Cast<SPList>().Any(l => l.Title == title)) return;
            SPList list = web.Lists[web.Lists.Add(title)];
            // Every Field element of the manifest is added straight to each new list. SharePoint
            // would create these as site columns of the web instead.
            foreach (XElement field in elements.Elements(ns + "Field"))
                list.Fields.AddFieldAsXml(field.ToString());
            foreach (XElement binding in elements.Elements(ns + "ContentTypeBinding").Where(b => (string)b.Attribute("ListUrl") == url))
            {
                XElement type = elements.Elements(ns + "ContentType").First(c => (string)c.Attribute("ID") == (string)binding.Attribute("ContentTypeId"));
                SPContentType contentType = new SPContentType(new SPContentTypeId((string)type.Attribute("ID")), (string)type.Attribute("Name"));
                foreach (XElement fieldRef in type.Descendants(ns + "FieldRef"))
                    contentType.Fields.Add(list.Fields[new Guid((string)fieldRef.Attribute("ID"))]);
                list.ContentTypes.Add(contentType);
            }
            foreach (XElement receiver in elements.Elements(ns + "Receivers").Where(r => (string)r.Attribute("ListUrl") == url).Elements(ns + "Receiver"))
            {
                list.EventReceivers.Add((SPEventReceiverType)Enum.Parse(typeof(SPEventReceiverType), (string)receiver.Element(ns + "Type")),
                    (string)receiver.Element(ns + "Assembly"), (string)receiver.Element(ns + "Class"));
            }
            Console.WriteLine("Liste \"{0}\" angelegt: {1} Felder, Inhaltstypen {2}", title,
                list.Fields.Cast<SPField>().Count(), String.Join(", ", list.ContentTypes.Cast<SPContentType>().Select(c => c.Name)));
        }

        private static SPFeatureReceiver Receiver(XElement feature)
        {
            Type type = Type.GetType((string)feature.Attribute("ReceiverClass") + ", " + (string)feature.Attribute("ReceiverAssembly"), true);
            return (SPFeatureReceiver)Activator.CreateInstance(type, true);
        }

        private static SPFeatureReceiverProperties Properties(SPSite site, string featureName)
        {
            return new SPFeatureReceiverProperties
            {
                Feature = new SPFeature { Parent = site },
                Definition = new SPFeatureDefinition { DisplayName = featureName },
            };
        }

        /// <summary>Runs and then removes each one-time job whose time has come.</summary>
        public static void RunDueJobs()
        {
            foreach (SPWebApplication webApplication in SPWebService.ContentService.WebApplications)
            {
                foreach (SPJobDefinition job in webApplication.JobDefinitions)
                {
                    SPOneTimeSchedule schedule = job.Schedule as SPOneTimeSchedule;
                    if (schedule == null || schedule.Time > DateTime.Now) continue;
                    job.Execute(Guid.NewGuid());
                    job.Delete();
                    Console.WriteLine("Zeitgeberauftrag \"{0}\" ausgeführt.", job.Title);
                }
            }
        }
    }
}
