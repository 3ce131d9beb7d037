/*
 * Lookup by key that returns untyped objects, with existence checks and removal.
 */
namespace Common.Core.Collections
{
    public interface IKeyedCollection<TKey>
    {
        object this[TKey key] { get; }
        bool TryGetValue(TKey key, out object value);
        bool Contains(TKey key);
        bool Remove(TKey key);
    }
}
