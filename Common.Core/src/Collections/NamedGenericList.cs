/*
 * Works like NamedFlagList but holds a value of any type T in place of the boolean, again
 * serializable through XmlSerializer via NamedGenericFlag<T>. Lookups scan from the front with
 * ordinal, case-sensitive name comparison and stop at the first match, so duplicates after it are
 * never reached. A missing name gives null from FindByName, default(T) from ValueByName, and a new
 * default(T) entry from FindOrCreateByName.
 */
namespace Common.Core.Collections
{
    using System.Collections.Generic;
    using System.Text;
    using System.Xml.Serialization;

    public class NamedGenericList<T> : List<NamedGenericFlag<T>>
    {
        #region Constructors and Destructors

        public NamedGenericList()
        {
        }

        public NamedGenericList(int capacity)
            : base(capacity)
        {
        }

        public NamedGenericList(IEnumerable<NamedGenericFlag<T>> collection)
            : base(collection)
        {
        }

        #endregion

        #region Public Methods and Operators

        public NamedGenericList<T> Clone(NamedGenericList<T> targetList = null)
        {
            // Reuses and clears the given target list; otherwise allocates one with capacity
            // Count.
            NamedGenericList<T> listRes = targetList ?? new NamedGenericList<T>(Count);
            listRes.Clear();
            foreach (NamedGenericFlag<T> flag in this)
            {
                // Each entry object is new, but NamedGenericFlag<T>.Clone assigns Flag, so for a
                // reference type T both lists refer to the same value object.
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
            StringBuilder sb = new StringBuilder("\r\n{\r\n");
            foreach (NamedGenericFlag<T> namedFlag in this)
            {
                // Flag is formatted under the current culture, and a null Flag prints as nothing,
                // giving a line such as a tab and "Limit - " alone.
                sb.AppendFormat("\t{0} - {1}\r\n",
                              namedFlag.Name,
                              namedFlag.Flag);
            }

            sb.Append("}");
            return sb.ToString();
        }

        public NamedGenericFlag<T> FindByName(string name)
        {
            foreach (NamedGenericFlag<T> namedValue in this)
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
        public NamedGenericFlag<T> FindOrCreateByName(string name)
        {
            foreach (NamedGenericFlag<T> namedValue in this)
            {
                if (namedValue.Name == name)
                {
                    return namedValue;
                }
            }

            // Flag is set to default(T), for example 0 for int or null for a reference type.
            NamedGenericFlag<T> newFlag = new NamedGenericFlag<T> { Name = name, Flag = default(T) };
            this.Add(newFlag);
            return newFlag;
        }

        public T ValueByName(string name)
        {
            foreach (NamedGenericFlag<T> namedValue in this)
            {
                if (namedValue.Name == name)
                {
                    return namedValue.Flag;
                }
            }

            // This default cannot be told apart from a stored default value; FindByName returns
            // null for a missing name instead.
            return default(T);
        }

        #endregion
    }

    [XmlRoot("NamedGenericFlag")]
    public class NamedGenericFlag<T>
    {
        #region Constants and Fields

        private T flag = default(T);

        /// <summary>
        /// Kept when Name is never set, as with XML input lacking a Name element.
        /// </summary>
        private string name = "Unknown";

        #endregion

        #region Public Properties

        [XmlElement("Flag")]
        public T Flag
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
        public NamedGenericFlag<T> Clone()
        {
            // When T is a reference type this copies the reference, not the object.
            return new NamedGenericFlag<T> { Name = this.name, Flag = this.flag };
        }

        #endregion
    }
}
