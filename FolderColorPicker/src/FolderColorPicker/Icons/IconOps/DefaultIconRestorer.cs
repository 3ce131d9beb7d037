using System.IO;

namespace FolderColorPicker.IconOps
{
    public static class DefaultIconRestorer
    {
        /// <summary>
        /// Clears the folder's read-only attribute, the mark that makes Explorer read its
        /// desktop.ini, so the folder shows the default icon again.
        /// </summary>
        public static void RemoveAttribute(string folder)
        {
            File.SetAttributes(folder, File.GetAttributes(folder) & ~FileAttributes.ReadOnly);
        }
    }
}
