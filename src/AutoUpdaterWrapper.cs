/*
 * Checks a remote XML version manifest against the entry assembly's version and, when the manifest
 * is newer, replaces the running executable's file in place. UpdateApp fetches the manifest
 * without caching and takes the version and url of the last item that has a version node. It
 * resolves that url through GetURL and calls DownloadAppUpdate only when the manifest version is
 * strictly greater. DownloadAppUpdate downloads into the temp folder, moves the current executable
 * aside with RenameOriginalFile, then copies the download over the original path.
 */
using System;
using System.IO;
using System.Xml;
using System.Net;
using System.Net.Cache;
using System.Reflection;

namespace NativeDsqSignatureApp
{
    public class AutoUpdaterWrapper: IAutoUpdaterWrapper
    {
        public Boolean UpdateApp(String applicationManifestUrl)
        {
            XmlNodeList manifestItems = null;
            Stream responseStream = null;
            Version appManifestCurrentVersion = null;
            Version appManifestLatestVersion = null;
            String url = null;

            Assembly currentAssembly = Assembly.GetEntryAssembly();
            Version appCurrentVersion = null;
            XmlDocument applicationManifest = new XmlDocument();

            appCurrentVersion = currentAssembly.GetName().Version;

            WebRequest appManifestRequest = WebRequest.Create(applicationManifestUrl);
            // NoCacheNoStore forces a fresh manifest on every check, so a cached copy cannot hide
            // a newer version.
            appManifestRequest.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
            WebResponse appManifestResponse = appManifestRequest.GetResponse();
            responseStream = appManifestResponse.GetResponseStream();

            applicationManifest.Load(responseStream);
            manifestItems = applicationManifest.SelectNodes("item");
            if (manifestItems != null)
            {
                // Each item with a version overwrites the previous values, so the last such item
                // decides both the version and the download url; items without a version are
                // ignored.
                foreach (XmlNode item in manifestItems)
                {
                    XmlNode version = item.SelectSingleNode("version");
                    if (version != null)
                    {
                        appManifestLatestVersion = new Version(version.InnerText);
                        XmlNode urlNode = item.SelectSingleNode("url");
                        // ResponseUri is used as the base rather than the requested URL, so
                        // relative urls resolve against the final address after any redirect.
                        url = GetURL(appManifestResponse.ResponseUri, urlNode);
                    }
                }
            }

            // When no item had a version, appManifestLatestVersion stays null and the comparison
            // is false, so nothing is downloaded; equal versions also give false.
            Boolean isUpdateAppCalled = appManifestLatestVersion > appCurrentVersion;
            if (isUpdateAppCalled)
            {
                DownloadAppUpdate(url);
            }

            return isUpdateAppCalled;
        }

        private static void DownloadAppUpdate(String downloadUrl)
        {
            String currentAppLocalFilePath = Assembly.GetEntryAssembly().Location;
            String tempAppLocalFilePath = null;
            Uri uri = new Uri(downloadUrl);
            WebClient client = new WebClient();
            // The download lands in the temp folder under the executable's own file name; the
            // original is only touched after the download finishes, so a failed download leaves it
            // in place.
            tempAppLocalFilePath = Path.Combine(Path.GetTempPath(), Path.GetFileName(currentAppLocalFilePath));
            client.Headers.Add("User-Agent", "request");
            client.DownloadFile(uri, tempAppLocalFilePath);
            RenameOriginalFile(currentAppLocalFilePath);
            // File.Copy without overwrite needs the original path to be free, which is why the
            // rename must come first.
            File.Copy(tempAppLocalFilePath, currentAppLocalFilePath);
        }

        private static String GetURL(Uri baseUri, XmlNode xmlNode)
        {
            // A missing url node or empty text gives an empty string.
            String returnValue = (xmlNode != null) ? xmlNode.InnerText : "";

            if (!String.IsNullOrEmpty(returnValue))
            {
                if (Uri.IsWellFormedUriString(returnValue, UriKind.Relative))
                {
                    Uri uri = new Uri(baseUri, returnValue);
                    if (uri.IsAbsoluteUri)
                    {
                        returnValue = uri.AbsoluteUri;
                    }
                }
            }

            return returnValue;
        }

        private static void RenameOriginalFile(String filePath)
        {
            // Keeps one backup next to the executable, with ".ori" appended to its path.
            String tempFilePath = filePath + ".ori";
            // File.Move fails when the destination exists, so an older backup is deleted first.
            if (File.Exists(tempFilePath))
            {
                File.Delete(tempFilePath);
            }
            File.Move(filePath, tempFilePath);
        }
    }
}
