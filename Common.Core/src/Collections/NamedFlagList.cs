/*
 * Holds an ordered list of name/boolean pairs that can be looked up by name, copied and rendered
 * as text, with NamedFlag carrying XML element names so the pairs can go through XmlSerializer.
 * Every lookup scans from the start and compares names with ordinal, case-sensitive equality, so
 * with duplicate names only the first entry is ever found or changed. The list does not keep names
 * unique, and FindOrCreateByName appends only when no entry matches.
 */
namespace Common.Core.Collections
{
    using System.Collections.Generic;
    using System.Text;
    using System.Xml.Serialization;
    using System.Globalization;

    public class NamedFlagList : List<NamedFlag>
    {
        #region Constructors and Destructors

        public NamedFlagList()
        {
        }

        public NamedFlagList(int capacity)
            : base(capacity)
        {
        }

        public NamedFlagList(IEnumerable<NamedFlag> collection)
            : base(collection)
        {
        }

        #endregion

        #region Public Methods and Operators

        public NamedFlagList Clone(NamedFlagList targetList = null)
        {
            // A caller-supplied list is reused and emptied first, so its previous contents are
            // lost; without one, a new list is sized to Count.
            NamedFlagList listRes = targetList ?? new NamedFlagList(Count);
            listRes.Clear();
            foreach (NamedFlag flag in this)
            {
                // Each flag is copied, so changing a flag in the result leaves this list's flags
                // untouched.
                listRes.Add(flag.Clone());
            }

            return listRes;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            var sb = new StringBuilder("\r\n{\r\n");
            foreach (NamedFlag namedFlag in this)
            {
                // A list with one entry Ready set to true renders as a newline, "{", a newline, a
                // tab and "Ready - True", a newline, then "}".
                sb.AppendFormat("\t{0} - {1}\r\n", 
                              namedFlag.Name,                              
                              namedFlag.Flag.ToString(CultureInfo.InvariantCulture));
            }

            sb.Append("}");
            return sb.ToString();
        }

        public NamedFlag FindByName(string name)
        {
            foreach (NamedFlag namedValue in this)
            {
                if (namedValue.Name == name)
                {
                    return namedValue;
                }
            }

            return null;
        }

        /// <summary>
        /// The find or create by name.
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <returns>
        /// The <see cref="NamedFlag"/>.
        /// </returns>
        public NamedFlag FindOrCreateByName(string name)
        {
            foreach (NamedFlag namedValue in this)
            {
                if (namedValue.Name == name)
                {
                    return namedValue;
                }
            }

            // The new entry starts false and goes to the end of the list, so later lookups by this
            // name return it.
            var newFlag = new NamedFlag { Name = name, Flag = false };
            Add(newFlag);
            return newFlag;
        }

        public bool ValueByName(string name)
        {
            foreach (NamedFlag namedValue in this)
            {
                if (namedValue.Name == name)
                {
                    return namedValue.Flag;
                }
            }

            // A missing name reads as false, the same as a stored false; FindByName tells the two
            // apart by returning null.
            return false;
        }

        #endregion
    }

    [XmlRoot("NamedFlag")]
    public class NamedFlag
    {
        #region Constants and Fields

        private bool flag;

        /// <summary>
        /// Entries made without a Name, including ones deserialized without a Name element, keep
        /// this value.
        /// </summary>
        private string name = "Unknown";

        #endregion

        #region Public Properties

        [XmlElement("Flag")]
        public bool Flag
        {
            get
            {
                return this.flag;
            }

            set
            {
                this.flag = value;
            }
        }

        [XmlElement("Name")]
        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                this.name = value;
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Make a clone of current instance.
        /// </summary>
        /// <returns>
        /// The <see cref="NamedFlag"/>.
        /// </returns>
        public NamedFlag Clone()
        {
            return new NamedFlag { Name = name, Flag = flag };
        }
        #endregion
    }
}
