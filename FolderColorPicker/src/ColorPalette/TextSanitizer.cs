using System.Linq;

// ReSharper disable once CheckNamespace
namespace ColorPalette
{
    public static class TextSanitizer
    {
        /// <summary>
        /// The activation key in a piece of text: its letters, digits and dashes, with the other
        /// characters (spaces, line breaks, quotes) dropped; with trim, the dashes at either end go too.
        /// </summary>
        public static string ParseActivationKey(string text, bool trim)
        {
            if (text == null)
                return null;

            var key = new string(text.Where(c => char.IsLetterOrDigit(c) || c == '-').ToArray());
            return trim ? key.Trim('-') : key;
        }
    }
}
