using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Globalization;
using System.IO;
using Common.Core.Collections;

namespace FolderColorPicker
{
    /// <summary>
    /// The palette: colours keyed by name, raising CollectionChanged on add and remove. Its file
    /// (colors.txt) holds one colour a line as "name;AARRGGBB".
    /// </summary>
    public sealed class ColorDataCollection : KeyedCollectionExtended<string, ColorData>, INotifyCollectionChanged
    {
        public static readonly ColorDataCollection Instance = new ColorDataCollection();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        protected override string GetKeyForItem(ColorData item)
        {
            return item.Name;
        }

        protected override void InsertItem(int index, ColorData item)
        {
            base.InsertItem(index, item);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        }

        /// <summary>
        /// Adds the colours of the file to the palette (names already present are skipped). Answers
        /// false, adding nothing, when the file is missing or a line cannot be read.
        /// </summary>
        public bool Load(string path)
        {
            var loaded = new List<ColorData>();
            try
            {
                foreach (var line in File.ReadAllLines(path))
                {
                    if (line.Trim().Length == 0) continue;
                    var separator = line.LastIndexOf(';');
                    loaded.Add(new ColorData
                    {
                        Name = line.Substring(0, separator),
                        AssignedColor = Color.FromArgb(int.Parse(line.Substring(separator + 1), NumberStyles.HexNumber, CultureInfo.InvariantCulture))
                    });
                }
            }
            catch (Exception)
            {
                return false;
            }

            foreach (var colorData in loaded)
            {
                if (!Contains(colorData.Name)) Add(colorData);
            }
            return true;
        }

        public void Save(string path)
        {
            var lines = new List<string>();
            foreach (var colorData in this)
            {
                lines.Add(colorData.Name + ";" + colorData.AssignedColor.ToArgb().ToString("X8", CultureInfo.InvariantCulture));
            }
            File.WriteAllLines(path, lines);
        }
    }
}
