using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace FolderColorPicker
{
    /// <summary>
    /// Reads and sets folder icons the way Windows Explorer keeps them: a desktop.ini in the folder
    /// ([.ShellClassInfo] IconResource=file,index, or IconFile and IconIndex), honoured only while
    /// the folder is marked read-only or system.
    /// </summary>
    public static class FolderService
    {
        private const string DesktopIni = "desktop.ini";
        private const string ShellClassInfo = "[.ShellClassInfo]";

        /// <summary>The recoloured icon written into each folder.</summary>
        public const string IconFileName = "FolderColor.ico";

        /// <summary>
        /// The icon Explorer shows for the folder, or null when the folder does not exist.
        /// </summary>
        public static FolderInfo? GetFolderInfo(string folder)
        {
            if (!Directory.Exists(folder)) return null;

            var ini = Path.Combine(folder, DesktopIni);
            if ((File.GetAttributes(folder) & (FileAttributes.ReadOnly | FileAttributes.System)) == 0 || !File.Exists(ini))
                return GetDefaultFolderInfo();

            string iconFile = null;
            var iconIndex = 0;
            var lines = ReadIni(ini);
            var resource = FindValue(lines, "IconResource");
            if (resource != null)
            {
                var comma = resource.LastIndexOf(',');
                iconFile = comma < 0 ? resource : resource.Substring(0, comma);
                if (comma >= 0) int.TryParse(resource.Substring(comma + 1).Trim(), out iconIndex);
            }
            else
            {
                iconFile = FindValue(lines, "IconFile");
                int.TryParse(FindValue(lines, "IconIndex"), out iconIndex);
            }

            if (string.IsNullOrEmpty(iconFile)) return GetDefaultFolderInfo();
            // Relative paths are relative to the folder.
            return new FolderInfo(Path.Combine(folder, Environment.ExpandEnvironmentVariables(iconFile.Trim().Trim('"'))), iconIndex);
        }

        /// <summary>The system's folder icon (shell32.dll, icon 3).</summary>
        public static FolderInfo GetDefaultFolderInfo()
        {
            return new FolderInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "shell32.dll"), 3);
        }

        /// <summary>
        /// Every frame of an icon: the whole .ico file, or the index-th icon group of a .dll/.exe
        /// (a negative index is the group's resource id).
        /// </summary>
        public static FolderIcon ExtractIcon(string iconFile, int iconIndex)
        {
            if (string.Equals(Path.GetExtension(iconFile), ".ico", StringComparison.OrdinalIgnoreCase))
                return FolderIcon.FromIco(File.ReadAllBytes(iconFile));
            return ExtractResourceIcon(iconFile, iconIndex);
        }

        /// <summary>
        /// Writes the icon into the folder as a hidden .ico, points desktop.ini at it and marks the
        /// folder read-only so Explorer shows it. original is the icon it was made from.
        /// </summary>
        public static void ApplyIcon(string folder, FolderIcon icon, FolderInfo original)
        {
            var iconPath = Path.Combine(folder, IconFileName);
            WriteHiddenFile(iconPath, icon.ToIco());
            SetIconEntry(folder, IconFileName + ",0");
            File.SetAttributes(folder, File.GetAttributes(folder) | FileAttributes.ReadOnly);
        }

        /// <summary>
        /// Takes the icon described by info off the folder: when desktop.ini points at it, its icon
        /// entries are removed, so the folder is back on the default icon. Answers whether it was.
        /// </summary>
        public static bool RemoveIcon(string folder, FolderInfo info)
        {
            if (GetFolderInfo(folder) != info) return false;
            return SetIconEntry(folder, null);
        }

        /// <summary>
        /// Removes whatever icon entries desktop.ini still holds (for a folder Explorer already
        /// shows with the default icon) and, when deleteIconFile is set, the icon file written here.
        /// </summary>
        public static bool RemoveIconEntries(string folder, bool deleteIconFile)
        {
            var removed = SetIconEntry(folder, null);
            var iconPath = Path.Combine(folder, IconFileName);
            if (deleteIconFile && File.Exists(iconPath))
            {
                File.SetAttributes(iconPath, FileAttributes.Normal);
                File.Delete(iconPath);
            }
            return removed;
        }

        private static List<string> ReadIni(string ini)
        {
            return File.Exists(ini) ? new List<string>(File.ReadAllLines(ini)) : new List<string>();
        }

        /// <summary>The value of a key in the [.ShellClassInfo] section, or null.</summary>
        private static string FindValue(List<string> lines, string key)
        {
            var inSection = false;
            foreach (var line in lines)
            {
                var text = line.Trim();
                if (text.StartsWith("["))
                    inSection = string.Equals(text, ShellClassInfo, StringComparison.OrdinalIgnoreCase);
                else if (inSection && IsKey(text, key))
                    return text.Substring(text.IndexOf('=') + 1).Trim();
            }
            return null;
        }

        private static bool IsKey(string line, string key)
        {
            var equals = line.IndexOf('=');
            return equals > 0 && string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Replaces the icon entries of desktop.ini with IconResource=value (none when value is
        /// null), keeping every other line; a desktop.ini left without entries is deleted. Answers
        /// whether an icon entry was there.
        /// </summary>
        private static bool SetIconEntry(string folder, string value)
        {
            var ini = Path.Combine(folder, DesktopIni);
            var lines = ReadIni(ini);
            var removed = false;
            var section = -1;
            var inSection = false;
            for (var i = 0; i < lines.Count; i++)
            {
                var text = lines[i].Trim();
                if (text.StartsWith("["))
                {
                    inSection = string.Equals(text, ShellClassInfo, StringComparison.OrdinalIgnoreCase);
                    if (inSection) section = i;
                }
                else if (inSection && (IsKey(text, "IconResource") || IsKey(text, "IconFile") || IsKey(text, "IconIndex")))
                {
                    lines.RemoveAt(i--);
                    removed = true;
                }
            }

            if (value == null && !removed) return false;
            if (value != null)
            {
                if (section < 0)
                {
                    lines.Add(ShellClassInfo);
                    section = lines.Count - 1;
                }
                lines.Insert(section + 1, "IconResource=" + value);
            }

            if (File.Exists(ini)) File.SetAttributes(ini, FileAttributes.Normal);
            if (lines.TrueForAll(line => line.Trim().Length == 0 || line.Trim().StartsWith("[")))
            {
                if (File.Exists(ini)) File.Delete(ini);
            }
            else
            {
                // Unicode (with its byte order mark) keeps paths outside the ANSI code page.
                WriteHiddenFile(ini, Encoding.Unicode.GetBytes("\uFEFF" + string.Join("\r\n", lines) + "\r\n"));
            }
            return removed;
        }

        private static void WriteHiddenFile(string path, byte[] contents)
        {
            // Windows refuses to overwrite a hidden or system file.
            if (File.Exists(path)) File.SetAttributes(path, FileAttributes.Normal);
            File.WriteAllBytes(path, contents);
            File.SetAttributes(path, FileAttributes.Hidden | FileAttributes.System);
        }

        #region Icon resources of .dll and .exe files (Windows only)

        private const uint LoadLibraryAsDatafile = 0x2;
        private const int RtIcon = 3;
        private const int RtGroupIcon = 14;

        private delegate bool EnumResNameProc(IntPtr module, IntPtr type, IntPtr name, IntPtr param);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibraryEx(string fileName, IntPtr file, uint flags);

        [DllImport("kernel32.dll")]
        private static extern bool FreeLibrary(IntPtr module);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern bool EnumResourceNames(IntPtr module, IntPtr type, EnumResNameProc callback, IntPtr param);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindResource(IntPtr module, IntPtr name, IntPtr type);

        [DllImport("kernel32.dll")]
        private static extern IntPtr LoadResource(IntPtr module, IntPtr resource);

        [DllImport("kernel32.dll")]
        private static extern IntPtr LockResource(IntPtr data);

        [DllImport("kernel32.dll")]
        private static extern uint SizeofResource(IntPtr module, IntPtr resource);

        private static FolderIcon ExtractResourceIcon(string file, int index)
        {
            var module = LoadLibraryEx(file, IntPtr.Zero, LoadLibraryAsDatafile);
            if (module == IntPtr.Zero) throw new Win32Exception();
            try
            {
                FolderIcon icon = null;
                var position = 0;
                EnumResNameProc callback = (m, type, name, param) =>
                {
                    if (index < 0 ? name != (IntPtr)(-index) : position++ != index) return true;
                    icon = ReadIconGroup(m, name);
                    return false;
                };
                EnumResourceNames(module, (IntPtr)RtGroupIcon, callback, IntPtr.Zero);
                GC.KeepAlive(callback);
                if (icon == null) throw new ArgumentOutOfRangeException("index", index, "No such icon in " + file);
                return icon;
            }
            finally
            {
                FreeLibrary(module);
            }
        }

        /// <summary>
        /// A group is a GRPICONDIR: an ICONDIR whose 14-byte entries end in the RT_ICON id of each
        /// frame; the frames themselves hold the same image data as an .ico file.
        /// </summary>
        private static FolderIcon ReadIconGroup(IntPtr module, IntPtr name)
        {
            var group = ReadResource(module, name, RtGroupIcon);
            var icon = new FolderIcon();
            int count = BitConverter.ToUInt16(group, 4);
            for (var i = 0; i < count; i++)
            {
                icon.Add(new IconFrame(ReadResource(module, (IntPtr)BitConverter.ToUInt16(group, 6 + 14 * i + 12), RtIcon)));
            }
            return icon;
        }

        private static byte[] ReadResource(IntPtr module, IntPtr name, int type)
        {
            var resource = FindResource(module, name, (IntPtr)type);
            if (resource == IntPtr.Zero) throw new Win32Exception();
            var data = new byte[SizeofResource(module, resource)];
            Marshal.Copy(LockResource(LoadResource(module, resource)), data, 0, data.Length);
            return data;
        }

        #endregion
    }
}
