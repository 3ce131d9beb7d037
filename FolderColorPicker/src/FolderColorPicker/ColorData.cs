using System.Drawing;

namespace FolderColorPicker
{
    /// <summary>
    /// One palette entry: the name shown and used on the command line (/c:name) and its colour.
    /// </summary>
    public sealed class ColorData
    {
        public string Name { get; set; }

        public Color AssignedColor { get; set; }
    }
}
