/*
 * Builds the list of installed browsers as string dictionaries with "Name", "isDefaultBrowser"
 * and, when known, "Version" keys, which the web browser loader matches by name. Entries come from
 * the StartMenuInternet registry keys of the registry views present, and then a legacy Edge entry
 * found under the Windows SystemApps folder is appended. The default browser is then marked from
 * the current user's http UserChoice ProgId, and the entry taken as Internet Explorer gets its
 * version from that browser's own registry key. The two static fields carry the list between these
 * steps, so the private helpers only work after GetWebBrowsers has rebuilt those fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

using Evritra.Vantage.Snapshot.Core;
using Evritra.Vantage.Snapshot.Core.Helper;
using Evritra.Vantage.Snapshot.Core.Security;
using Evritra.VantageService.Utilities;

using Microsoft.Win32;

namespace Evritra.Vantage.Snapshot.WebBrowsers
{
    /// <summary>
    /// This class gathers the web browser information.
    /// </summary>
    internal class WebBrowsers : IWebBrowsers
    {
        #region Constants

        /// <summary>
        /// Directory search pattern built from this namespace; the trailing * matches every
        /// SystemApps folder whose name starts with it, whatever suffix follows.
        /// </summary>
        private static readonly string EdgeNamespace = "Microsoft.MicrosoftEdge";

        private static readonly string EdgeDirName = EdgeNamespace + "*";

        private static readonly string EdgeExeName = "MicrosoftEdge.exe";

        private static readonly string EdgeManifestName = "AppxManifest.xml";

        /// <summary>
        /// Value read under HKEY_CLASSES_ROOT\&lt;ProgId&gt; to tell a legacy Edge ProgId apart
        /// from other ProgIds.
        /// </summary>
        private static readonly string RegistryAppName = "FriendlyTypeName";

        /// <summary>
        /// These three keys must equal the constants the web browser loader reads: it indexes
        /// "Name" and "isDefaultBrowser" directly and checks "Version" with ContainsKey.
        /// </summary>
        private static readonly string PropertyName = "Name";

        private static readonly string PropertyVersion = "Version";

        private static readonly string PropertyDefault = "isDefaultBrowser";

        #endregion

        #region Attributes

        //Attributes

        /// <summary>
        /// This attribute contains the web browsers list to be saved on the file.
        /// </summary>
        private static List<Dictionary<string, string>> browsersList;

        /// <summary>
        /// This attribute specifies if the current available browser is the internet explorer.
        /// </summary>
        private static Dictionary<string, string> ieBrowser;

        #endregion

        #region IWebBrowsers Implementation

        /// <summary>
        /// Method to get Web browsers install on device
        /// </summary>
        /// <returns>webBrowasers list</returns>
        public List<Dictionary<string, string>> GetWebBrowsers()
        {
            // Rebuilt on every call. GetLegacyMicrosoftEdgeInfo, SetDefaultBrowser and
            // SetInternetExplorerVersion read or change this same static list and the ieBrowser
            // entry taken from it.
            browsersList = new List<Dictionary<string, string>>();
            Dictionary<string, string> browserProperties = new Dictionary<string, string>();

            //For 64 bits devices
            using (RegistryKey clientKey64 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Clients\StartMenuInternet"))
            //For 32 bits devices
            using (RegistryKey clientKey86 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Clients\StartMenuInternet"))
            {
                // The WOW6432Node view is used as the base when it exists; where it is absent,
                // only the native view is read.
                RegistryKey baseRegistryKey = (clientKey64 != null) ? clientKey64 : clientKey86;

                if (baseRegistryKey != null)
                {
                    // The browsers of both views; one registered in both is read from the first.
                    string[] subKeys = baseRegistryKey.GetSubKeyNames().Union(clientKey86?.GetSubKeyNames() ?? new string[0], StringComparer.OrdinalIgnoreCase).ToArray();
                    // Collects the found names as "a; b; " for a single log line after the loop.
                    string browsersListForLog = string.Empty;

                    for (int i = 0; i < subKeys.Length; i++)
                    {
                        browserProperties = new Dictionary<string, string>();
                        string name;
                        string informationPath = string.Empty;

                        // A name listed only in the native view is not found under the base key,
                        // so it is opened from clientKey86 instead.
                        using (RegistryKey subkey = baseRegistryKey.OpenSubKey(subKeys[i]) ?? clientKey86?.OpenSubKey(subKeys[i]))
                        {
                            if (subkey != null)
                            {
                                // The key's default value is the display name; when the key has
                                // none, the subkey name itself is used.
                                name = (string)subkey.GetValue(null, subKeys[i]);
                                using (RegistryKey nestedSubKey = subkey.OpenSubKey(@"shell\open\command"))
                                {
                                    if (nestedSubKey != null)
                                    {
                                        informationPath = (string)nestedSubKey.GetValue(null, string.Empty);

                                        if (!string.IsNullOrEmpty(informationPath))
                                        {
                                            // Strips the quote marks so that a quoted executable
                                            // path in the open command can be passed to the file
                                            // version reader.
                                            informationPath = informationPath.Replace("\"", string.Empty);
                                        }
                                    }
                                }

                                browserProperties[PropertyName] = name;
                                // Every entry starts as not default; SetDefaultBrowser later
                                // writes "True" on the matched entry.
                                browserProperties[PropertyDefault] = false.ToString();

                                if (!string.IsNullOrEmpty(informationPath))
                                {
                                    // Version is left out when there is no open command path, and
                                    // the loader then stores an empty version.
                                    browserProperties[PropertyVersion] = FileHelper.GetVersionFromFile(informationPath);
                                    LogUtil.Logger.Info("WebBrowsers:: Browser version:" + browserProperties[PropertyVersion]);
                                }

                                browsersListForLog = browsersListForLog + name + "; ";
                                browsersList.Add(browserProperties);
                            }
                        }
                    }

                    // Captured before the legacy Edge entry is appended, and used by both
                    // SetDefaultBrowser and SetInternetExplorerVersion. It is null when no name
                    // contains EXPLORER.
                    ieBrowser = browsersList.FirstOrDefault(p => p["Name"].ToUpper().Contains("EXPLORER"));

                    // The calls below run in a fixed order. The legacy Edge entry must be in the
                    // list before the default is marked, so that it can be chosen. The Internet
                    // Explorer version is set last, so its registry value replaces the one read
                    // from the executable.
                    LogUtil.Logger.Info("WebBrowsers:: Browser list: " + browsersListForLog);

                    // Detect the Microsoft Edge (Legacy) browser and add it to the Browser List.
                    GetLegacyMicrosoftEdgeInfo();

                    //Set the default browser
                    SetDefaultBrowser();

                    //Set the internet explorer version
                    SetInternetExplorerVersion();

                    baseRegistryKey.Close();
                }
            }

            LogUtil.Logger.Info("Return browsers list");
            // The list is empty when neither StartMenuInternet key exists; the legacy Edge search
            // and the default marking are skipped in that case.
            return browsersList;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Set the Default Browser
        /// </summary>
        private static void SetDefaultBrowser()
        {
            try
            {
                LogUtil.Logger.Info("Set the default browser");
                string appId;
                // The user's choice is read through HKEY_USERS under the SID returned here, not
                // through this process's current-user hive.
                string keyValue = UserHelper.GetCurrentUserSIDAsService();

                using (RegistryKey defBrowserKey = Registry.Users.OpenSubKey(keyValue + @"\Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice"))
                {
                    if (defBrowserKey != null)
                    {
                        // Keeps the ProgId text before its first dot, so "IE.HTTP" becomes "IE"
                        // and a ProgId without a dot is kept whole. A missing Progid value makes
                        // ToString throw; the catch below handles it, so no browser is marked and
                        // the single-browser rule is skipped.
                        appId = defBrowserKey.GetValue("Progid").ToString().Split(".".ToCharArray())[0];

                        Dictionary<string, string> browser = null;

                        // Each known ProgId maps to an uppercase substring searched in the entry
                        // names, and the first match is taken. An unknown ProgId falls through to
                        // the legacy Edge check.
                        switch (appId)
                        {
                            case "IE":
                                browser = browsersList.FirstOrDefault(p => p["Name"].ToUpper().Contains("EXPLORER"));
                                break;
                            case "FirefoxURL":
                                browser = browsersList.FirstOrDefault(p => p["Name"].ToUpper().Contains("FIREFOX"));
                                break;
                            case "ChromeHTML":
                                browser = browsersList.FirstOrDefault(p => p["Name"].ToUpper().Contains("CHROME"));
                                break;
                            case "OperaStable":
                                browser = browsersList.FirstOrDefault(p => p["Name"].ToUpper().Contains("OPERA"));
                                break;

                            case "SafariURL":
                                browser = browsersList.FirstOrDefault(p => p["Name"].ToUpper().Contains("SAFARI"));
                                break;

                            case "ChromiumHTM":
                                browser = browsersList.FirstOrDefault(p => p["Name"].ToUpper().Contains("CHROMIUM"));
                                break;

                            // FirstOrDefault returns a registry entry here, since the legacy Edge
                            // entry is appended after all of them.
                            case "MSEdgeHTM":
                                browser = browsersList.FirstOrDefault(p => p["Name"].ToUpper().Contains("EDGE")); // "Microsoft Edge"
                                break;

                            default:
                                // Detect if the current Appid is the Microsoft Edge (Legacy) browser.
                                if (IsLegacyEdgeBrowser(appId))
                                {
                                    // LastOrDefault picks the appended legacy entry when it is
                                    // present, rather than a registry entry whose name also
                                    // contains EDGE.
                                    browser = browsersList.LastOrDefault(p => p["Name"].ToUpper().Contains("EDGE")); // The new Microsoft Edge uses the same EDGE key for identification.
                                }

                                break;
                        }

                        // With no match, no entry is marked and every isDefaultBrowser stays
                        // "False".
                        if (browser != null)
                        {
                            browser[PropertyDefault] = true.ToString();
                            LogUtil.Logger.Info("Default browser is: " + browser[PropertyName]);
                        }
                    }
                }

                // In case of one only browser is installed and it is the IE then set default browser to IE also
                if ((browsersList.Count == 1) && (ieBrowser != null))
                {
                    // Runs even when no UserChoice key exists; with one entry in total, that entry
                    // is the Internet Explorer one.
                    ieBrowser[PropertyDefault] = true.ToString();
                }
            }
            catch (Exception ex)
            {
                // Any failure in this method goes to the shared error handler, and GetWebBrowsers
                // still returns the list.
                ErrorHandler.GetInstance().Handle(ex);
            }
        }

        /// <summary>
        /// Set the Internet Explorer Version
        /// </summary>
        private static void SetInternetExplorerVersion()
        {
            try
            {
                LogUtil.Logger.Info("Retrieves the version for Internet Explorer");

                string version = string.Empty;

                // Does nothing unless an Internet Explorer entry was captured in GetWebBrowsers.
                if (ieBrowser != null)
                {
                    LogUtil.Logger.Info("IE Browser is present.");

                    using (RegistryKey ieKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Internet Explorer"))
                    {
                        if (ieKey != null)
                        {
                            // svcVersion is tried first, and Version is read only when svcVersion
                            // is empty or absent. When both are empty, the version read from the
                            // executable stays.
                            version = ieKey.GetValue("svcVersion", string.Empty).ToString();
                            if (!string.IsNullOrEmpty(version))
                            {
                                ieBrowser[PropertyVersion] = version;

                                LogUtil.Logger.Info("WebBrowsers:: IE browser version set to " + ieBrowser[PropertyVersion]);
                            }
                            else
                            {
                                version = ieKey.GetValue("Version", string.Empty).ToString();
                                if (!string.IsNullOrEmpty(version))
                                {
                                    ieBrowser[PropertyVersion] = version;

                                    LogUtil.Logger.Info("WebBrowsers:: IE browser version set to " + ieBrowser[PropertyVersion]);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.GetInstance().Handle(ex);
            }
        }

        /// <summary>
        /// Populate the Microsoft Edge (Legacy) information.
        /// </summary>
        private static void GetLegacyMicrosoftEdgeInfo()
        {
            // Both paths stay empty strings when no folder holds both files. File.Exists returns
            // false for an empty path, so no entry is added then.
            ValueTuple<string, string> edgePaths = FindLegacyEdgePath();

            if (File.Exists(edgePaths.Item1) && File.Exists(edgePaths.Item2))
            {
                // Added with a fixed name, and its version comes from the manifest rather than
                // from the executable.
                Dictionary<string, string> edgeProperties = new Dictionary<string, string>()
                {
                    [PropertyName] = "Microsoft Edge (Legacy)",
                    [PropertyVersion] = GetLegacyEdgeVersion(edgePaths.Item2),
                    [PropertyDefault] = false.ToString(),
                };

                browsersList.Add(edgeProperties);
            }
        }

        /// <summary>
        /// Get the Microsoft Edge (Legacy) version information.
        /// </summary>
        /// <param name="manifestFile">The name for the Microsoft Edge (Legacy) basic manifest file.</param>
        /// <returns>The Microsoft Edge (Legacy) version string.</returns>
        private static string GetLegacyEdgeVersion(string manifestFile)
        {
            string version = string.Empty;
            XmlDocument xmldoc = new XmlDocument();
            // A null resolver keeps the document from fetching external resources such as DTDs
            // while it loads.
            xmldoc.XmlResolver = null;

            if (File.Exists(manifestFile))
            {
                try
                {
                    xmldoc.Load(manifestFile);
                    // Reads the Version attribute of the root element's Identity child; any
                    // missing element or attribute yields an empty string instead of throwing.
                    version = xmldoc.DocumentElement?["Identity"]?.Attributes?["Version"]?.InnerText ?? string.Empty;
                }
                catch (Exception ex)
                {
                    // A manifest that fails to load or parse is logged, and an empty version is
                    // returned.
                    LogUtil.Logger.Error("It was not possible to get Microsoft Edge Legacy Version: " + ex.Message);
                }
            }

            return version;
        }

        /// <summary>
        /// Find the Microsoft Edge (Legacy) paths in the current machine. Return both paths for the .exe file and the .xml manifest files.
        /// </summary>
        /// <returns>A tuple containing the paths for Microsoft Edge (Legacy) executable and basic manifest files.</returns>
        private static ValueTuple<string, string> FindLegacyEdgePath()
        {
            ValueTuple<string, string> edgePaths = new ValueTuple<string, string>(string.Empty, string.Empty);

            string windowsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            if (!string.IsNullOrEmpty(windowsFolder))
            {
                string systemAppsFolder = Path.Combine(windowsFolder, "SystemApps");
                if (Directory.Exists(systemAppsFolder))
                {
                    // GetDirectories returns full paths, so the Path.Combine below returns dir
                    // unchanged.
                    foreach (string dir in Directory.GetDirectories(systemAppsFolder, EdgeDirName))
                    {
                        string edgeBaseDir = Path.Combine(systemAppsFolder, dir);
                        string[] edgeExecutablePaths = Directory.GetFiles(edgeBaseDir, EdgeExeName); // Find the executable in the base directory.
                        string[] edgeManifestPaths = Directory.GetFiles(edgeBaseDir, EdgeManifestName); // Find the manifest file in the base directory.
                        if ((edgeExecutablePaths != null && edgeExecutablePaths.Length > 0) && (edgeManifestPaths != null && edgeManifestPaths.Length > 0))
                        {
                            // GetFiles also returns full paths. The first folder holding both the
                            // executable and the manifest wins, and the search stops there.
                            edgePaths = new ValueTuple<string, string>(Path.Combine(edgeBaseDir, edgeExecutablePaths[0]), Path.Combine(edgeBaseDir, edgeManifestPaths[0]));
                            break;
                        }
                    }

                    // Item1 and Item2 are only set together, so both checks log not-found on the
                    // same runs; these checks only log.
                    if (string.IsNullOrEmpty(edgePaths.Item1))
                    {
                        LogUtil.Logger.Warn("Microsoft Edge Browser was not found");
                    }
                    else
                    {
                        LogUtil.Logger.Info("Microsoft Edge was found at: " + edgePaths.Item1);
                    }

                    if (string.IsNullOrEmpty(edgePaths.Item2))
                    {
                        LogUtil.Logger.Warn("Microsoft Edge Browser has no manifest file");
                    }
                    else
                    {
                        LogUtil.Logger.Info("Microsoft Edge manifest file was found at: " + edgePaths.Item2);
                    }
                }
                else
                {
                    LogUtil.Logger.Error("SystemApps path does not exist: " + systemAppsFolder);
                }
            }
            else
            {
                LogUtil.Logger.Error("WindowsPath could be not found:" + windowsFolder);
            }

            return edgePaths;
        }

        /// <summary>
        /// Detect if the current Appid is for Microsoft Edge (Legacy) browser calling the registry information.
        /// </summary>
        /// <param name="appId">The application ID for Microsoft Edge. It can be "MSEdgeHTM", "MSEdgePDF", "MSEdgePDF".</param>
        /// <returns>True if the current Appid is for Microsoft Edge (Legacy) and false otherwise.</returns>
        private static bool IsLegacyEdgeBrowser(string appId)
        {
            bool result = false;
            RegistryKey regKey = null;
            try
            {
                string name = string.Empty;

                // The ProgId is looked up as a key directly under HKEY_CLASSES_ROOT.
                regKey = Registry.ClassesRoot.OpenSubKey(appId);

                if (regKey != null)
                {
                    name = regKey.GetValue(RegistryAppName, string.Empty).ToString(); // Get the "Application" Friendly Name value (not the protocol default value)
                }
                else
                {
                    LogUtil.Logger.Warn("Could not load " + appId + " information under HKEY_CLASSES_ROOT");
                }

                // Tests case-insensitively whether the friendly name contains
                // "microsoft.microsoftedge". A missing key leaves the name empty, so the result is
                // false.
                result = name.ToLower().Contains(EdgeNamespace.ToLower());
            }
            catch (Exception ex)
            {
                // Errors go to the shared handler, and the method returns false.
                ErrorHandler.GetInstance().Handle(ex);
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Close();
                    regKey.Dispose();
                }
            }

            return result;
        }

        #endregion
    }
}
