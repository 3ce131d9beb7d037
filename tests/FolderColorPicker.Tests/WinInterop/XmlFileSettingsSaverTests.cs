/*
 * Checks the file settings saver from SettingsSaverFactory. Saved settings land as a file in a new
 * folder under the user's application data folder and load back through a second saver, while a
 * missing or non-XML file loads as null. Each test uses a random folder name and deletes that
 * folder afterwards.
 */
using System;
using System.IO;
using Common.WinInterop.Serialization;
using Xunit;

namespace FolderColorPicker.Tests.WinInterop
{
    public class XmlFileSettingsSaverTests
    {
        /// <summary>
        /// A public type with public get/set properties, which the saver writes and reads back;
        /// both values are checked after the round trip.
        /// </summary>
        public class Settings
        {
            public string Type { get; set; }
            public int Count { get; set; }
        }

        static string AppDataFolder(string name)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), name);
        }

        [Fact]
        public void SavesUnderAppDataAndLoadsBack()
        {
            var folder = "FcpTest-" + Guid.NewGuid().ToString("N");
            try
            {
                var saver = SettingsSaverFactory.GetFileSettingsSaver("license.dat", folder);
                Assert.True(saver.SaveSettings(new Settings { Type = "Pro", Count = 3 }));
                Assert.True(File.Exists(Path.Combine(AppDataFolder(folder), "license.dat")));

                // A second saver for the same file name and folder must read back both values.
                var loaded = (Settings)SettingsSaverFactory.GetFileSettingsSaver("license.dat", folder).LoadSettings(typeof(Settings));
                Assert.Equal("Pro", loaded.Type);
                Assert.Equal(3, loaded.Count);
            }
            finally
            {
                Directory.Delete(AppDataFolder(folder), true);
            }
        }

        [Fact]
        public void LoadAnswersNullWhenFileIsMissingOrUnreadable()
        {
            var folder = "FcpTest-" + Guid.NewGuid().ToString("N");
            var saver = SettingsSaverFactory.GetFileSettingsSaver("license.dat", folder);
            // Before the folder exists, loading gives null.
            Assert.Null(saver.LoadSettings(typeof(Settings)));
            try
            {
                Directory.CreateDirectory(AppDataFolder(folder));
                // A file whose text is not XML must also give null rather than throwing.
                File.WriteAllText(Path.Combine(AppDataFolder(folder), "license.dat"), "not xml");
                Assert.Null(saver.LoadSettings(typeof(Settings)));
            }
            finally
            {
                Directory.Delete(AppDataFolder(folder), true);
            }
        }
    }
}
