/*
 * Collects startup programs from the registry Run keys and from the user's and common Startup
 * folders into one list of string dictionaries keyed Name, Caption, Command, Description and DIV.
 * GetStartupProgramsFromRegistry first fills _disabledPrograms from the StartupApproved keys, and
 * both populate methods skip any name found there, so that list must be built before either runs.
 * Registry commands are parsed down to a file path whose product name becomes the caption, while
 * shortcuts take their caption from the file name. A failing entry or folder is logged and
 * skipped.
 */
using Evritra.Vantage.Snapshot.Core;
using Evritra.Vantage.Snapshot.Core.Helper;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Evritra.Vantage.Snapshot.StartupPrograms
{
    class StartupPrograms : IStartupPrograms
    {
        private const string LinkExt = ".lnk";
        private const string Name = "Name";
        private const string Command = "Command";
        private const string Caption = "Caption";
        private const string Description = "Description";
        private const string Div = "DIV";
        /// <summary>
        /// Names of programs switched off in StartupApproved. The list is rebuilt on every
        /// GetStartupProgramsFromRegistry call and matched with List.Contains, which compares
        /// case-sensitively.
        /// </summary>
        private List<string> _disabledPrograms;

        public List<Dictionary<string, string>> GetStartupProgramsFromRegistry()
        {
            var listSoftwares = new List<Dictionary<string, string>>();
            _disabledPrograms = GetDisabledPrograms();

            // A null key is skipped below, and each non-null key is disposed after it is read.
            var runKeys = new List<RegistryKey>();
            runKeys.Add(Core.Security.RegistryClass.GetRegistry(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run"));
            runKeys.Add(Core.Security.RegistryClass.GetRegistry(@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Run"));
            runKeys.Add(RegistryUtil.GetKeyInCurrentUser(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run"));
            runKeys.Add(RegistryUtil.GetKeyInCurrentUser(@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Run"));

            foreach (var runKey in runKeys)
            {
                if (runKey != null)
                {
                    PopulateListWithRegistry(runKey, listSoftwares);
                    runKey.Dispose();
                }
            }

            // Shortcut entries are appended after all registry entries.
            PopulateListWithFiles(listSoftwares);

            return listSoftwares;
        }

        private void PopulateListWithFiles(List<Dictionary<string, string>> listSoftwares)
        {
            // Slot 0 is the current user's Startup folder. Slot 1 stays null, and is then skipped,
            // unless that path contains \Microsoft.
            string[] startupFolders = new string[2];
            startupFolders[0] = Environment.GetFolderPath(Environment.SpecialFolder.Startup);

            // Determine position of "\Microsoft"
            var idx = startupFolders[0].IndexOf(@"\Microsoft", StringComparison.InvariantCultureIgnoreCase);
            if (idx >= 0)
            {                   
                // The common folder is CommonApplicationData plus the user path from \Microsoft
                // on. For example, ...\AppData\Roaming\Microsoft\Windows\Start
                // Menu\Programs\Startup becomes C:\ProgramData\Microsoft\Windows\Start
                // Menu\Programs\Startup when CommonApplicationData is C:\ProgramData.
                startupFolders[1] = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                    startupFolders[0].Substring(idx);
            }

            foreach (var folder in startupFolders)
            {
                if (!string.IsNullOrEmpty(folder))
                {
                    try
                    {
                        foreach (var file in Directory.GetFiles(folder))
                        {
                            // Only files whose extension is exactly .lnk, compared
                            // case-sensitively, are read. The disabled check uses the file name
                            // with its extension.
                            if (Path.GetExtension(file) == LinkExt && !_disabledPrograms.Contains(Path.GetFileName(file)))
                            {
                                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                                // The COM object created from this CLSID supplies CreateShortcut.
                                // Here Command is the shortcut's TargetPath, whereas registry
                                // entries store a command line.
                                dynamic shell = Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")));
                                dynamic shortcut = shell.CreateShortcut(file);
                                var name = Path.GetFileNameWithoutExtension(file);
                                dictionary.Add(Name, name);
                                dictionary.Add(Command, shortcut.TargetPath);
                                dictionary.Add(Caption, name);
                                dictionary.Add(Description, name);
                                dictionary.Add(Div, Div);

                                listSoftwares.Add(dictionary);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An error in one folder abandons the rest of that folder but not the
                        // other folder.
                        ErrorHandler.GetInstance().Handle(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Each named, non-disabled value yields one entry, unless parsing or version reading
        /// throws or its path cannot be expanded. The command is reduced to a file path. For
        /// example, rundll32.exe C:\x\y.dll,Run starts at the first C:\, giving C:\x\y.dll,Run, and
        /// is then cut after .dll to C:\x\y.dll.
        /// </summary>
        private void PopulateListWithRegistry(RegistryKey registry, List<Dictionary<string, string>> listSoftwares)
        {
            foreach (string name in registry.GetValueNames())
            {
                if (!string.IsNullOrEmpty(name) && !_disabledPrograms.Contains(name))
                {
                    var value = registry.GetValue(name);
                    if (!string.IsNullOrEmpty(value.ToString()))
                    {
                        try
                        {
                            Dictionary<string, string> dictionary = new Dictionary<string, string>();
                            string parameters = string.Empty;
                            string commandString = value.ToString();
                            if (commandString.IndexOf(" ") > 0)
                            {
                                parameters = commandString.Substring(commandString.IndexOf(" ")).Trim();
                            }
                            // firstIndex becomes the earliest drive prefix of the form X:\ for the
                            // upper-case letters A to Z. With no such prefix, the whole string is
                            // kept.
                            int firstIndex = commandString.Length;
                            for (int i = 'A'; i < 91; i++)
                            {
                                if (commandString.IndexOf(((char) i).ToString() + ":\\") >= 0)
                                {
                                    firstIndex = Math.Min(firstIndex, commandString.IndexOf(((char) i).ToString() + ":\\"));
                                }
                            }
                            commandString = commandString.Substring(firstIndex == commandString.Length ? 0 : firstIndex);

                            // Example: "C:\Program Files\App\app.exe" /min has already lost its
                            // leading quote by starting at C:\, and is cut at the next quote to
                            // C:\Program Files\App\app.exe.
                            if (commandString.Substring(commandString.Length - 1) == "\"")
                            {
                                commandString = commandString.Substring(0, commandString.Length - 1);
                            }
                            if (commandString.Substring(0, 1) == "\"")
                            {
                                commandString = commandString.Substring(1);
                            }
                            if (commandString.IndexOf("\"") > 0)
                            {
                                commandString = commandString.Substring(0, commandString.IndexOf("\""));
                            }
                            // Matching is case-insensitive through ToLower. Since each cut ends
                            // the string at its extension, whichever of .dll and .exe comes first
                            // decides the path.
                            if (commandString.ToLower().IndexOf(".dll") > 0)
                            {
                                commandString = commandString.Substring(0, commandString.ToLower().IndexOf(".dll") + 4);
                            }
                            if (commandString.ToLower().IndexOf(".exe") > 0)
                            {
                                commandString = commandString.Substring(0, commandString.ToLower().IndexOf(".exe") + 4);
                            }

                            // check file exists
                            if (!System.IO.File.Exists(commandString))
                            {
                                // This branch runs only for a path that does not exist as written.
                                // The entry's Command then becomes the expanded path plus the
                                // original arguments, while an existing path keeps the raw
                                // registry value, quotes and all, as Command.
                                var replacedCommandString = PathHelper.ExpandFilePath(commandString);
                                // we can't determine the fullname of the file, ignore it
                                if (string.IsNullOrEmpty(replacedCommandString))
                                {
                                    continue;
                                }

                                // the parameters follow the file's path (and its closing quote); use the replaced path for the next steps
                                parameters = value.ToString().Substring(value.ToString().IndexOf(commandString) + commandString.Length).TrimStart('"').Trim();
                                commandString = replacedCommandString;
                                value = commandString;

                                // re-attach the command line parameteres
                                if (!string.IsNullOrEmpty(parameters))
                                {
                                    value = value.ToString() + " " + parameters;
                                }
                            }

                            FileVersionInfo fileInfo = null;
                            // GetVersionInfo throws for a missing file, and the catch turns that
                            // into a skipped entry. A blank ProductName falls back to the value
                            // name for Caption.
                            fileInfo = FileVersionInfo.GetVersionInfo(commandString);
                            dictionary.Add(Name, name);
                            if (fileInfo != null && !string.IsNullOrEmpty(fileInfo.ProductName))
                            {
                                dictionary.Add(Caption, fileInfo.ProductName);
                            }
                            else
                            {
                                dictionary.Add(Caption, name.ToString());
                            }
                            dictionary.Add(Command, value.ToString());
                            dictionary.Add(Description, name);
                            dictionary.Add(Div, Div);

                            listSoftwares.Add(dictionary);
                        }
                        catch (Exception ex)
                        {
                            ErrorHandler.GetInstance().Handle(ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gathers value names from every subkey of four StartupApproved keys into one flat list. A
        /// name disabled in any location therefore filters same-named entries from every Run key
        /// and startup folder. On Windows 7 the list is empty and nothing is filtered.
        /// </summary>
        private List<string> GetDisabledPrograms()
        {
            var disabledPrograms = new List<string>();
            if (Core.Windows.Version.OSVersion != Core.Windows.Version.WinVersion.WIN_7)
            {
                var runKeys = new List<RegistryKey>();
                runKeys.Add(Core.Security.RegistryClass.GetRegistry(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved"));
                runKeys.Add(Core.Security.RegistryClass.GetRegistry(@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved"));
                runKeys.Add(RegistryUtil.GetKeyInCurrentUser(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved"));
                runKeys.Add(RegistryUtil.GetKeyInCurrentUser(@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved"));
                foreach (var runKey in runKeys)
                {
                    if (runKey != null)
                    {
                        foreach (var startupLocationName in runKey.GetSubKeyNames())
                        {
                            // The using block disposes each subkey, and the parent key is disposed
                            // after its subkeys are read.
                            using (RegistryKey startupLocation = runKey.OpenSubKey(startupLocationName))
                            {
                                if (startupLocation != null)
                                {
                                    foreach (string backupKeyValueName in startupLocation.GetValueNames())
                                    {
                                        object objKeyValue = startupLocation.GetValue(backupKeyValueName);
                                        if (!IsEnabled(objKeyValue))
                                        {
                                            disabledPrograms.Add(backupKeyValueName);
                                        }
                                    }
                                }
                            }
                        }
                        runKey.Dispose();
                    }
                }
            }
            return disabledPrograms;
        }

        /// <summary>
        /// With the macros of the registry key (win run key)
        /// </summary>
        private bool IsEnabled(object objValue)
        {
            // A program counts as enabled when bit 0 of the first byte is clear, so 0x02 reads as
            // enabled and 0x03 as disabled. A null or empty array counts as disabled.
            byte[] data = (byte[])objValue;
            bool isEnabled = false;
            if (data != null && data.Length > 0)
            {
                isEnabled = (0x01 & data[0]) == 0;
            }
            return isEnabled;
        }
    }
}
