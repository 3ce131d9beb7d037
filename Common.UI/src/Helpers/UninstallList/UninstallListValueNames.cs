/*
 * Lists the value names that subkeys of an Uninstall key can hold, and collects the names actually
 * present on this machine. DumpOnCurrentMachine gets the open scope keys from
 * SystemUninstallListHelper.GetUninstallListScopeRegKeys, which hands their ownership to it. For
 * each scope key it reads every subkey's value names into one list, skipping names already held.
 * It closes each subkey after reading it and each scope key after its subkeys, then sorts the
 * list. The constants are plain strings that can be used as value keys in filters, as the browser
 * checks use DisplayName and Publisher.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Common.WinInterop.Helpers;

namespace Common.Helpers.UninstallList
{
    /// <summary>
    /// Value names read from the subkeys of an Uninstall key; DisplayName and Publisher are the
    /// ones the browser filters use.
    /// </summary>
    public sealed class UninstallListValueNames
    {
        #region Constants

        public const string CacheLocation = "CacheLocation";
        public const string Comments = "Comments";
        public const string Contact = "Contact";
        public const string DisplayIcon = "DisplayIcon";
        public const string DisplayName = "DisplayName";
        public const string DisplayVersion = "DisplayVersion";
        public const string Emitter = "Emitter";
        public const string EstimatedSize = "EstimatedSize";
        public const string HelpLink = "HelpLink";
        public const string HelpTelephone = "HelpTelephone";
        public const string InstallDate = "InstallDate";
        public const string InstallerType = "InstallerType";
        public const string InstallLocation = "InstallLocation";
        public const string InstallSource = "InstallSource";
        public const string Integrated = "Integrated";
        public const string Language = "Language";
        public const string LogFile = "LogFile";
        public const string LogMode = "LogMode";
        public const string MajorVersion = "MajorVersion";
        public const string MinorVersion = "MinorVersion";
        public const string ModifyPath = "ModifyPath";
        public const string NoModify = "NoModify";
        public const string NoRemove = "NoRemove";
        public const string NoRepair = "NoRepair";
        public const string ParentDisplayName = "ParentDisplayName";
        public const string ParentKeyName = "ParentKeyName";
        public const string PartnerCode = "PartnerCode";
        public const string ProductID = "ProductID";
        public const string ProductCodes = "ProductCodes";
        public const string ProductGuid = "ProductGuid";
        public const string Publisher = "Publisher";
        public const string QuietUninstallString = "QuietUninstallString";
        public const string Readme = "Readme";
        public const string RegCompany = "RegCompany";
        public const string RegOwner = "RegOwner";
        public const string RequiresIESysFile = "RequiresIESysFile";
        public const string Size = "Size";
        public const string SystemComponent = "SystemComponent";
        public const string UninstallPath = "UninstallPath";
        public const string UninstallString = "UninstallString";
        public const string URLInfoAbout = "URLInfoAbout";
        public const string URLUpdateInfo = "URLUpdateInfo";
        public const string Version = "Version";
        public const string VersionMajor = "VersionMajor";
        public const string VersionMinor = "VersionMinor";
        public const string WindowsInstaller = "WindowsInstaller";

        #endregion

        #region Methods

        /// <summary>
        /// Gathers every value name found in the subkeys of all scopes, including other users'
        /// hives. Each name is kept once, ignoring case, and the first spelling seen wins:
        /// "DisplayName" followed by "displayname" keeps "DisplayName". The result is empty when no
        /// scope key opens.
        /// </summary>
        public static List<string> DumpOnCurrentMachine()
        {
            List<string> dump = new List<string>();

            // AllScopes takes in the machine, the current user and every other loaded user hive,
            // so each Uninstall path can show up in several of these keys.
            List<RegistryKey> scopesRegKeys = SystemUninstallListHelper.GetUninstallListScopeRegKeys(UninstallListScopeType.AllScopes);
            for (int scopeRegKeyIndex = 0; scopeRegKeyIndex < scopesRegKeys.Count; scopeRegKeyIndex++)
            {
                // Every subkey in this list is opened for this loop and closed at the end of its
                // own pass.
                List<RegistryKey> subKeys = RegistryHelper.FindAllSubKeys(scopesRegKeys[scopeRegKeyIndex], false);
                foreach (RegistryKey subKey in subKeys)
                {
                    string[] valNames = subKey.GetValueNames();
                    for (int valNameIndex = 0; valNameIndex < valNames.Length; valNameIndex++)
                    {
                        // The duplicate check is a linear scan of the names gathered so far,
                        // ignoring case. With dump holding only "DisplayName", an incoming
                        // "Publisher" gives -1 and is added, while "DISPLAYNAME" gives 0 and is
                        // skipped.
                        if (dump.FindIndex(name => valNames[valNameIndex].Equals(name, StringComparison.OrdinalIgnoreCase)) < 0)
                        {
                            dump.Add(valNames[valNameIndex]);
                        }
                    }
                    subKey.Close();
                }
                // The scope key is closed only after all of its subkeys have been read, because
                // this method owns the keys it was handed.
                scopesRegKeys[scopeRegKeyIndex].Close();
            }

            // Sort uses the default string comparer, which is culture-sensitive, so the order can
            // differ from an ordinal sort.
            dump.Sort();

            // The caller gets a new list on every call, so changing it does not affect later
            // calls.
            return dump;
        }

        #endregion
    }
}
