using System;

namespace FolderColorPicker
{
    /// <summary>
    /// Where a folder's icon comes from: an .ico file, or a .dll/.exe and the icon's index in it
    /// (a negative index names the icon's resource id).
    /// </summary>
    public struct FolderInfo : IEquatable<FolderInfo>
    {
        public FolderInfo(string iconFile, int iconIndex)
        {
            IconFile = iconFile;
            IconIndex = iconIndex;
        }

        public string IconFile { get; }

        public int IconIndex { get; }

        /// <summary>Paths compare as Windows compares them, ignoring case.</summary>
        public bool Equals(FolderInfo other)
        {
            return string.Equals(IconFile, other.IconFile, StringComparison.OrdinalIgnoreCase) && IconIndex == other.IconIndex;
        }

        public override bool Equals(object obj)
        {
            return obj is FolderInfo && Equals((FolderInfo)obj);
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(IconFile ?? string.Empty) ^ IconIndex;
        }

        public static bool operator ==(FolderInfo left, FolderInfo right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(FolderInfo left, FolderInfo right)
        {
            return !left.Equals(right);
        }
    }
}
