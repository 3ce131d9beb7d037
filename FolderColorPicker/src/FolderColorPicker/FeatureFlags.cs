using System;
using Common.WinInterop.Helpers;
using Microsoft.Win32;

namespace FolderColorPicker
{
    /// <summary>
    /// Feature switches, kept as values of the program's registry key (the key App reads the
    /// analytics consent from); a flag is on when its value converts to true.
    /// </summary>
    public static class FeatureFlags
    {
        public const string RegistryPath = "SOFTWARE\\Dratedex\\FC2PRO";

        public static bool IsActivated(string name)
        {
            try
            {
                var regKey = RegistryHelper.SafeOpenSubKey(Registry.LocalMachine, RegistryPath, false);
                return regKey != null && Convert.ToBoolean(RegistryHelper.SafeGetValue(regKey, name, null, RegistryValueOptions.None));
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
