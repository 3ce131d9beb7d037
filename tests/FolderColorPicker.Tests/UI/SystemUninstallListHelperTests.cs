using System;
using Common.Helpers.UninstallList;
using Microsoft.Win32;
using Xunit;

namespace FolderColorPicker.Tests.UI
{
    // Both tests write a Firefox entry under the same Uninstall key, so they stay in this one class
    // (xunit runs a class's tests one after another) and each removes its entry.
    public class SystemUninstallListHelperTests
    {
        const string UninstallPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        static bool IsFirefoxInstalledWith(string publisher)
        {
            var entryPath = UninstallPath + @"\Mozilla Firefox " + Guid.NewGuid().ToString("N");
            try
            {
                using (var entry = Registry.CurrentUser.CreateSubKey(entryPath))
                {
                    entry.SetValue(UninstallListValueNames.DisplayName, "Mozilla Firefox (x64 en-US)");
                    entry.SetValue(UninstallListValueNames.Publisher, publisher);
                }

                return SystemUninstallListHelper.IsBrowserInstalled(BrowserName.Firefox, UninstallListScopeType.CurrentUser);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(entryPath, false);
            }
        }

        [Fact]
        public void IsBrowserInstalled_FindsEntryInCurrentUserUninstallList()
        {
            Assert.True(IsFirefoxInstalledWith("Mozilla"));
        }

        [Fact]
        public void IsBrowserInstalled_IgnoresEntryFromAnotherPublisher()
        {
            Assert.False(IsFirefoxInstalledWith("Mozilla Corporation"));
        }
    }
}
