using System;
using System.Net;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Text.RegularExpressions;

namespace BingDownloader
{
    /// <summary>
    /// A static helper class that checks if there is a new version of the
    /// project available online
    /// </summary>
    static class VersionHelper
    {
        static Version currentVersion;
        public static Version latestVersion;
        public static Uri downloadUri;

        private static string assemblyName;

        static VersionHelper()
        {
            assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
            currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
        }
        /// <summary>
        /// Returns true if the latest version of this assemble (program) is available
        /// </summary>
        /// <param name="strURL">The xml URL to the latest available version</param>
        /// <returns>A flag indicating whether there is a new version or not</returns>
        public static bool CheckForLatestWithURL(string strURL)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(strURL);
            request.Proxy = WebRequest.GetSystemWebProxy();
            request.Proxy.Credentials = CredentialCache.DefaultCredentials;

            HttpWebResponse response = null;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (Exception)
            {
                // A network failure gives false, but malformed XML or a PRODUCT without the needed
                // attributes throws below.
                return false;
            }

            string result = string.Empty;
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                result = reader.ReadToEnd();
            }
            // Unescapes, then re-escapes every ampersand, so bare ones in URLs still parse and
            // escaped ones are not doubled. For example, "a&amp;b&c" becomes "a&amp;b&amp;c".
            // Other entities such as "&lt;" end up as literal text.
            result = result.Replace("&amp;", "&");
            result = result.Replace("&", "&amp;");
            result = Regex.Replace(result, "\\s+", " ");

            XmlDocument doc = new XmlDocument();
            // No external resources the document refers to are fetched.
            doc.XmlResolver = null;

            doc.LoadXml(result);
            XmlNodeList nodes = doc.SelectNodes("//PRODUCT");
            foreach( XmlNode node in nodes)
            {
                // NAME is compared case-sensitively with the assembly's simple name, and the last
                // matching PRODUCT wins.
                if( node.Attributes["NAME"].Value == assemblyName)
                {
                    latestVersion = new Version(node.Attributes["VERSION"].Value);
                    downloadUri = new Uri(node.Attributes["DOWNLOADURL"].Value);
                }
            }
            // With no match, latestVersion stays null or keeps an earlier call's value. A null
            // version compares lower, so the result is false. Missing components also count as
            // lower, so "1.2" is older than 1.2.0.0.
            if (latestVersion > currentVersion)
            {
                return true;
            }
            return false;
        }
    }
}
