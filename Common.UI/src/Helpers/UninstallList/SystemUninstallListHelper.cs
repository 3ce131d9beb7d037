/*
 * Finds the registry keys that hold per-program uninstall entries for a requested scope, and uses
 * them to judge whether a given browser is installed. GetUninstallListScopeRegKeys opens the
 * native and Wow6432Node Uninstall keys for each scope flag that is set, under HKEY_LOCAL_MACHINE,
 * HKEY_CURRENT_USER or each other user hive, and keeps only the keys that open. IsBrowserInstalled
 * builds a browser-specific filter from combined value expressions. It then asks
 * RegistryHelper.FindSubKey to search those keys in order until one has a matching subkey. The
 * keys are opened with a read-only permission check and only query-value and enumerate-subkey
 * rights.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Security.AccessControl;

using Common.Core.Comparison;
using Common.Helpers;
using Common.WinInterop.Helpers;

namespace Common.Helpers.UninstallList
{
    public sealed class SystemUninstallListHelper
    {
        #region Methods

        /// <summary>
        /// Returns the keys in a fixed order: HKLM native, HKLM Wow6432Node, HKCU native, HKCU
        /// Wow6432Node, then a native and Wow6432Node pair for each other user hive in
        /// GetSubKeyNames order. The list is empty when no flag is set or nothing opens. For
        /// example, LocalMachine|CurrentUser yields up to four keys.
        /// </summary>
        public static List<RegistryKey> GetUninstallListScopeRegKeys(UninstallListScopeType uninstallListScope)
        {
            List<RegistryKey> scopesRegKeys = new List<RegistryKey>();

            // One variable is reused for every open attempt, and each result is checked before the
            // next attempt overwrites it.
            RegistryKey scopeRegKey = null;
            // Each scope flag is tested on its own, so any combination of flags adds the keys of
            // every matching branch.
            if ((uninstallListScope & UninstallListScopeType.LocalMachine) != 0)
            {
                // A null result means the key could not be opened. It is skipped so that the other
                // locations are still searched.
                scopeRegKey = RegistryHelper.SafeOpenSubKey(
                                                Registry.LocalMachine,
                                                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
                                                RegistryKeyPermissionCheck.ReadSubTree,
                                                RegistryRights.QueryValues | RegistryRights.EnumerateSubKeys);
                if (scopeRegKey != null)
                {
                    scopesRegKeys.Add(scopeRegKey);
                }

                // On 64-bit Windows, the Wow6432Node path holds the uninstall entries of 32-bit
                // programs, so both views are searched.
                scopeRegKey = RegistryHelper.SafeOpenSubKey(
                                                Registry.LocalMachine,
                                                @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall",
                                                RegistryKeyPermissionCheck.ReadSubTree,
                                                RegistryRights.QueryValues | RegistryRights.EnumerateSubKeys);
                if (scopeRegKey != null)
                {
                    scopesRegKeys.Add(scopeRegKey);
                }
            }

            if ((uninstallListScope & UninstallListScopeType.CurrentUser) != 0)
            {
                scopeRegKey = RegistryHelper.SafeOpenSubKey(
                                                Registry.CurrentUser,
                                                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
                                                RegistryKeyPermissionCheck.ReadSubTree,
                                                RegistryRights.QueryValues | RegistryRights.EnumerateSubKeys);
                if (scopeRegKey != null)
                {
                    scopesRegKeys.Add(scopeRegKey);
                }

                scopeRegKey = RegistryHelper.SafeOpenSubKey(
                                                Registry.CurrentUser,
                                                @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall",
                                                RegistryKeyPermissionCheck.ReadSubTree,
                                                RegistryRights.QueryValues | RegistryRights.EnumerateSubKeys);
                if (scopeRegKey != null)
                {
                    scopesRegKeys.Add(scopeRegKey);
                }
            }

            if ((uninstallListScope & UninstallListScopeType.UsersExceptCurrent) != 0)
            {
                // Names are compared in lowercase. ".default" is always excluded, and the current
                // user's SID is excluded when one is available, because the CurrentUser flag
                // covers that hive.
                List<string> excludeUsersKeys = new List<string>() { ".default" };

                // When no SID comes back, only ".default" is excluded, and the current user's hive
                // is searched here as well.
                string currUserSid = WindowsUsersHelper.GetCurrentUserSid();
                if (currUserSid != null)
                {
                    excludeUsersKeys.Add(currUserSid.ToLower());
                }

                // Every listed hive name except the excluded ones is tried, and only the paths
                // that open are kept.
                string[] usersSubKeyNames = Registry.Users.GetSubKeyNames();
                for (int userKeyIndex = 0; userKeyIndex < usersSubKeyNames.Length; userKeyIndex++)
                {
                    string userRegKeyName = usersSubKeyNames[userKeyIndex];
                    // Example: for names ".DEFAULT", "S-1-5-18" and the current SID, ".DEFAULT"
                    // matches after lowercasing and the current SID matches, so only "S-1-5-18" is
                    // opened.
                    if (!excludeUsersKeys.Contains(userRegKeyName.ToLower()))
                    {
                        scopeRegKey = RegistryHelper.SafeOpenSubKey(
                                                        Registry.Users,
                                                        userRegKeyName + @"\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
                                                        RegistryKeyPermissionCheck.ReadSubTree,
                                                        RegistryRights.QueryValues | RegistryRights.EnumerateSubKeys);
                        if (scopeRegKey != null)
                        {
                            scopesRegKeys.Add(scopeRegKey);
                        }

                        scopeRegKey = RegistryHelper.SafeOpenSubKey(
                                                        Registry.Users,
                                                        userRegKeyName + @"\SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall",
                                                        RegistryKeyPermissionCheck.ReadSubTree,
                                                        RegistryRights.QueryValues | RegistryRights.EnumerateSubKeys);
                        if (scopeRegKey != null)
                        {
                            scopesRegKeys.Add(scopeRegKey);
                        }
                    }
                }
            }

            return scopesRegKeys;
        }

        /// <summary>
        /// Returns true as soon as any scope key has a subkey that passes the browser's filter. A
        /// browser value with no case here leaves the filter null and returns false without reading
        /// the registry.
        /// </summary>
        public static bool IsBrowserInstalled(BrowserName browser, UninstallListScopeType searchScope = UninstallListScopeType.LocalMachineAndCurrentUser)
        {
            bool isBrowserInstalled = false;

            // A null filter after the switch means no registry search is made.
            CompareExpression filter = null;
            switch (browser)
            {
                case BrowserName.InternetExplorer:
                    {
                        // This case reports true unconditionally and builds no filter, so the
                        // registry is never consulted for it.
                        isBrowserInstalled = true;
                    }
                    break;
                case BrowserName.Firefox:
                    {
                        // The three terms are joined with the & operator defined for these
                        // expressions. The first term checks the value key "This|>Default" with no
                        // location set, the second requires DisplayName to start with the text,
                        // and the third compares Publisher for equality.
                        filter =
                            new ContainsAsStringFilterExpression
                            {
                                ValueToContain = "Mozilla Firefox",
                                ComparisonType = StringComparison.OrdinalIgnoreCase,
                                ValueKey = "This|>Default"
                            } &
                            new ContainsAsStringFilterExpression
                            {
                                ValueToContain = "Mozilla Firefox",
                                ComparisonType = StringComparison.OrdinalIgnoreCase,
                                ValueKey = UninstallListValueNames.DisplayName,
                                ContainingValueLocation = ContainsAsStringFilterExpression.SubstringLocation.StartsWith
                            } &
                            new EqualsFilterExpression
                            {
                                // The equality terms set no ComparisonType, unlike the contains
                                // terms, which ignore case.
                                EtalonValue = "Mozilla",
                                ValueKey = UninstallListValueNames.Publisher
                            };
                    }
                    break;
                case BrowserName.Chrome:
                    {
                        // Unlike the two cases on either side of it, the first term here uses
                        // EndsWith, and DisplayName must equal the text exactly rather than start
                        // with it.
                        filter =
                            new ContainsAsStringFilterExpression
                            {
                                ValueToContain = "Google Chrome",
                                ComparisonType = StringComparison.OrdinalIgnoreCase,
                                ValueKey = "This|>Default",
                                ContainingValueLocation = ContainsAsStringFilterExpression.SubstringLocation.EndsWith
                            } &
                            new EqualsFilterExpression
                            {
                                EtalonValue = "Google Chrome",
                                ValueKey = UninstallListValueNames.DisplayName
                            } &
                            new EqualsFilterExpression
                            {
                                EtalonValue = "Google Inc.",
                                ValueKey = UninstallListValueNames.Publisher
                            };
                    }
                    break;
                case BrowserName.Opera:
                    {
                        // This case follows the same three-term shape as the first filter case:
                        // "This|>Default" contains the text, DisplayName starts with it, and
                        // Publisher equals a fixed value.
                        filter =
                            new ContainsAsStringFilterExpression
                            {
                                ValueToContain = "Opera",
                                ComparisonType = StringComparison.OrdinalIgnoreCase,
                                ValueKey = "This|>Default",
                            } &
                            new ContainsAsStringFilterExpression
                            {
                                ValueToContain = "Opera",
                                ComparisonType = StringComparison.OrdinalIgnoreCase,
                                ValueKey = UninstallListValueNames.DisplayName,
                                ContainingValueLocation = ContainsAsStringFilterExpression.SubstringLocation.StartsWith
                            } &
                            new EqualsFilterExpression
                            {
                                EtalonValue = "Opera Software ASA",
                                ValueKey = UninstallListValueNames.Publisher
                            };
                    }
                    break;
                case BrowserName.Safari:
                    {
                        // This case has only two terms and no "This|>Default" check.
                        filter =
                            new ContainsAsStringFilterExpression
                            {
                                ValueToContain = "Safari",
                                ComparisonType = StringComparison.OrdinalIgnoreCase,
                                ValueKey = UninstallListValueNames.DisplayName,
                                ContainingValueLocation = ContainsAsStringFilterExpression.SubstringLocation.StartsWith
                            } &
                            new EqualsFilterExpression
                            {
                                EtalonValue = "Apple Inc.",
                                ValueKey = UninstallListValueNames.Publisher
                            };
                    }
                    break;
            }

            if (filter != null)
            {
                // The scope keys are opened again on every call, so the result reflects the
                // registry at call time.
                List<RegistryKey> searchRegKeys = GetUninstallListScopeRegKeys(searchScope);
                for (int regKeyIndex = 0; regKeyIndex < searchRegKeys.Count; regKeyIndex++)
                {
                    // The loop stops at the first key with a match, so later scopes are not
                    // searched once a match is found.
                    if (RegistryHelper.FindSubKey(searchRegKeys[regKeyIndex], false, filter) != null)
                    {
                        isBrowserInstalled = true;

                        break;
                    }
                }
            }

            return isBrowserInstalled;
        }

        #endregion
    }
}
