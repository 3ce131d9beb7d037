using System;
using Common.Core.Comparison;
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
            Assert.Null(RegistryHelper.SafeOpenSubKey(Registry.CurrentUser, path + @"\Missing", false));

            var handle = RegistryHelper.SafeOpenSubKeyWithView(RegistryHive.CurrentUser, RegistryHelper.RegistryView.Registry64, path, false);
            Assert.Equal("True", RegistryHelper.SafeGetValue(handle, "AllowAnonymousReport", null));
            handle.Close();
            Assert.True(handle.IsInvalid);
            Assert.Null(RegistryHelper.SafeGetValue(handle, "AllowAnonymousReport", null));
        }

        [Fact]
        public void FindSubKeyMatchesSubKeyNameAndValuesAndDescendsOnlyWhenRecursive()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(path + @"\Google Chrome"))
                key.SetValue("DisplayName", "Google Chrome");
            using (var key = Registry.CurrentUser.CreateSubKey(path + @"\Other"))
                key.SetValue("DisplayName", "Google Chrome");
            using (var key = Registry.CurrentUser.CreateSubKey(path + @"\Other\Deep"))
                key.SetValue("DisplayName", "Deep");

            using (var root = RegistryHelper.SafeOpenSubKey(Registry.CurrentUser, path, false))
            {
                var chrome = new ContainsAsStringFilterExpression
                {
                    ValueToContain = "Google Chrome",
                    ComparisonType = StringComparison.OrdinalIgnoreCase,
                    ValueKey = "This|>Default",
                    ContainingValueLocation = ContainsAsStringFilterExpression.SubstringLocation.EndsWith
                } & new EqualsFilterExpression { EtalonValue = "Google Chrome", ValueKey = "DisplayName" };
                Assert.EndsWith(@"\google chrome", RegistryHelper.FindSubKey(root, false, chrome).Name, StringComparison.OrdinalIgnoreCase);

                var deep = new EqualsFilterExpression { EtalonValue = "Deep", ValueKey = "DisplayName" };
                Assert.Null(RegistryHelper.FindSubKey(root, false, deep));
                Assert.EndsWith(@"\deep", RegistryHelper.FindSubKey(root, true, deep).Name, StringComparison.OrdinalIgnoreCase);

                Assert.Equal(2, RegistryHelper.FindAllSubKeys(root, false).Count);
                Assert.Equal(3, RegistryHelper.FindAllSubKeys(root, true).Count);
            }
        }
    }
}
