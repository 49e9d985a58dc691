// Stand-in for SharePoint 2010's Microsoft.SharePoint.Utilities: localized strings from the
// web application's App_GlobalResources, the setup folder and URL joining.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint.Utilities
{
    public static class SPUtility
    {
        /// <summary>
        /// Resolves "$Resources:File,Key" from File.culture.resx, else File.resx, in the
        /// App_GlobalResources folders of the web applications' zones; unresolved text is returned as is.
        /// </summary>
        public static string GetLocalizedString(string source, string defaultResourceFile, uint language)
        {
            Match match = Regex.Match(source ?? String.Empty, @"^\$Resources:(?:(?<file>[^,]+),)?(?<key>.+)$");
            if (!match.Success) return source;
            string file = match.Groups["file"].Success ? match.Groups["file"].Value : defaultResourceFile;
            string culture = new CultureInfo((int)language).Name;
            foreach (SPIisSettings iis in SPFarm.WebApplications.SelectMany(w => w.IisSettings.Values))
            {
                foreach (string name in new[] { file + "." + culture + ".resx", file + ".resx" })
                {
                    string path = Path.Combine(iis.Path.FullName, "App_GlobalResources", name);
                    if (!File.Exists(path)) continue;
                    XElement data = XDocument.Load(path).Root.Elements("data")
                        .FirstOrDefault(d => (string)d.Attribute("name") == match.Groups["key"].Value);
                    if (data != null) return (string)data.Element("value");
                }
            }
            return source;
        }

        /// <summary>A folder below the setup folder; each name is matched case-insensitively, as on Windows.</summary>
        public static string GetGenericSetupPath(string subDirectory)
        {
            string path = SPFarm.SetupPath;
            foreach (string part in subDirectory.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string found = Directory.GetDirectories(path)
                    .FirstOrDefault(d => String.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase));
                path = found ?? Path.Combine(path, part);
            }
            return path;
        }
    }

    public static class SPUrlUtility
    {
        public static string CombineUrl(string baseUrlPath, string additionalNodes)
        {
            return baseUrlPath.TrimEnd('/') + "/" + additionalNodes.TrimStart('/');
        }
    }
}
