/*
 * Extends the framework's KeyedCollection so keys can be listed and looked up without an
 * exception, whether or not the base class has built its internal lookup dictionary yet. Each
 * public member uses Dictionary when it exists and otherwise scans the items in order with
 * GetKeyForItem and the collection's Comparer. The explicit IKeyedCollection<TKey> members give
 * the same lookups with object-typed values by forwarding to the typed ones.
 */
namespace Common.Core.Collections
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    ///     Extended abstract KeyedCollection implementation with all it public methods defined in KeyedCollection class
    /// </summary>
    public abstract class KeyedCollectionExtended<TKey, TItem>
        : KeyedCollection<TKey, TItem>, IKeyedCollection<TKey>
    {
        #region Constructors and Destructors

        public KeyedCollectionExtended()
        {
        }

        public KeyedCollectionExtended(IEqualityComparer<TKey> comparer)
            : base(comparer)
        {
        }

        public KeyedCollectionExtended(IEqualityComparer<TKey> comparer, int dictionaryCreationThreshold)
            : base(comparer, dictionaryCreationThreshold)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets the <see cref="ICollection{T}" /> containing the keys of the dictionary.
        /// </summary>
        public virtual ICollection<TKey> Keys
        {
            get
            {
                // Dictionary stays null until the item count passes the dictionary creation
                // threshold given to the constructor, so both branches are needed.
                if (Dictionary != null)
                {
                    // This is the dictionary's own key collection, not a copy.
                    return Dictionary.Keys;
                }
                else
                {
                    // Without the dictionary a snapshot is built, so keys of items added or
                    // removed later will not appear in it.
                    List<TKey> list = new List<TKey>();
                    for (int i = 0; i < Count; i++)
                    {
                        list.Add(GetKeyForItem(this[i]));
                    }

                    return list.AsReadOnly();
                }
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>Gets the value associated with the specific key.</summary>
        /// <returns>true if the collection contains an element with the specific key; otherwise, false.</returns>
        /// <param name="key">The key whose value is returned.</param>
        public virtual bool TryGetValue(TKey key, out TItem value)
        {
            if (Dictionary != null)
            {
                return Dictionary.TryGetValue(key, out value);
            }

            // A null key skips the scan and reports false instead of reaching the comparer.
            if (key != null)
            {
                foreach (TItem item in Items)
                {
                    // The first item whose key matches wins, and the scan is linear in Count.
                    if (Comparer.Equals(GetKeyForItem(item), key))
                    {
                        value = item;
                        return true;
                    }
                }
            }

            value = default(TItem);
            return false;
        }

        #endregion

        #region Explicit Interface Methods

        object IKeyedCollection<TKey>.this[TKey key]
        {
            // Uses KeyedCollection's key indexer, which throws when the key is absent, so callers
            // wanting an optional lookup use TryGetValue.
            get { return this[key]; }
        }

        bool IKeyedCollection<TKey>.TryGetValue(TKey key, out object value)
        {
            TItem data;
            bool res = TryGetValue(key, out data);
            if (res)
            {
                value = data;
            }
            else
            {
                // A miss yields null rather than a boxed default(TItem).
                value = null;
            }

            return res;
        }

        bool IKeyedCollection<TKey>.Contains(TKey key)
        {
            return Contains(key);
        }

        bool IKeyedCollection<TKey>.Remove(TKey key)
        {
            return Remove(key);
        }
        #endregion
    }
}
