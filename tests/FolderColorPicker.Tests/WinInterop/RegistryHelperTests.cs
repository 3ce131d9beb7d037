/*
 * Writes a value under a random per-instance key in HKEY_CURRENT_USER and reads it back through
 * RegistryHelper's plain and view-based openers. xUnit creates a new instance for each test and
 * calls Dispose afterwards, which deletes that key tree and does not throw if it is already gone.
 */
using System;
using Common.WinInterop.Helpers;
using Microsoft.Win32;
using Xunit;

namespace FolderColorPicker.Tests.WinInterop
{
    public class RegistryHelperTests : IDisposable
    {
        readonly string path = @"Software\FolderColorPickerTests\" + Guid.NewGuid().ToString("N");

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(path, false);
        }

        [Fact]
        public void ReadsWrittenValueAndAnswersDefaultsForMissingOnes()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(path))
                key.SetValue("AllowAnonymousReport", "True");

            var opened = RegistryHelper.SafeOpenSubKey(Registry.CurrentUser, path, false);
            Assert.Equal("True", RegistryHelper.SafeGetValue(opened, "AllowAnonymousReport", null, RegistryValueOptions.None));
            Assert.Equal("none", RegistryHelper.SafeGetValue(opened, "Missing", "none", RegistryValueOptions.None));
            opened.Close();
            // A key that does not exist opens as null.
            Assert.Null(RegistryHelper.SafeOpenSubKey(Registry.CurrentUser, path + @"\Missing", false));

            // The same value comes back through the 64-bit registry view opened directly from the
            // hive.
            var handle = RegistryHelper.SafeOpenSubKeyWithView(RegistryHive.CurrentUser, RegistryHelper.RegistryView.Registry64, path, false);
            Assert.Equal("True", RegistryHelper.SafeGetValue(handle, "AllowAnonymousReport", null));
            handle.Close();
        }
    }
}
