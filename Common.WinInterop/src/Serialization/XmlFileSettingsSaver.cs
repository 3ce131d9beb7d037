using System;
using System.IO;
using System.Xml.Serialization;
using Common.Core.Serialization;

namespace Common.WinInterop.Serialization
{
    /// <summary>
    /// Saves a settings object as XML in a file under the user's application-data folder
    /// (%AppData%\FolderName\FileName) and loads it back. When SecureSave is set the bytes pass
    /// through CurrentCryptor.
    /// </summary>
    [Serializable]
    public class XmlFileSettingsSaver : SettingsSaverBase
    {
        private readonly string fileName;
        private readonly string folderName;

        public XmlFileSettingsSaver(string fileName, string folderName)
        {
            this.fileName = fileName;
            this.folderName = folderName;
        }

        /// <summary>
        /// Full path of the settings file; a path given to LoadSettings/SaveSettings is used instead.
        /// </summary>
        private string FilePath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), folderName, fileName); }
        }

        /// <summary>
        /// Null when the file is absent or cannot be read as the given type.
        /// </summary>
        public override object LoadSettings(Type settingsType, string path = null)
        {
            try
            {
                var file = path ?? FilePath;
                if (!File.Exists(file))
                    return null;

                using (var stream = File.OpenRead(file))
                using (var data = SecureSave ? CurrentCryptor.Decrypt(stream) : stream)
                    return new XmlSerializer(settingsType).Deserialize(data);
            }
            catch { return null; }
        }

        public override bool SaveSettings(object settingsObject, string path = null)
        {
            try
            {
                var file = path ?? FilePath;
                Directory.CreateDirectory(Path.GetDirectoryName(file));

                using (var xml = new MemoryStream())
                {
                    new XmlSerializer(settingsObject.GetType()).Serialize(xml, settingsObject);
                    xml.Position = 0;
                    using (var data = SecureSave ? CurrentCryptor.Encrypt(xml) : xml)
                    using (var stream = File.Create(file))
                        data.CopyTo(stream);
                }
                return true;
            }
            catch { return false; }
        }
    }

    public static class SettingsSaverFactory
    {
        public static XmlFileSettingsSaver GetFileSettingsSaver(string fileName, string folderName)
        {
            return new XmlFileSettingsSaver(fileName, folderName);
        }
    }
}
