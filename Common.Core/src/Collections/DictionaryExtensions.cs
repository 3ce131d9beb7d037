namespace Common.Core.Collections
{
    using System.Collections.Generic;

    /// <summary>
    /// МетодыРасширения классе Dictionary
    /// </summary>
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Получить значение по ключу. Если ключ не существует - возвращает значение по умолчанию
        /// </summary>
        /// <typeparam name="T">Object key of dictionary</typeparam>
        /// <typeparam name="U">Object value of dictionary</typeparam>
        /// <param name="dic">Dictionary{T,U}</param>
        /// <param name="key">Key</param>
        public static U GetOrDefault<T, U>(this Dictionary<T, U> dic, T key)
        {
            // Two lookups, one for the check and one for the read; a null key makes ContainsKey
            // throw.
            if (dic.ContainsKey(key))
            {
                return dic[key];
            }

            // A missing key gives default(U), so a stored default value and an absent key look the
            // same to the caller.
            return default(U);
        }

        /// <summary>
        /// Get or insert new value.
        /// </summary>
        /// <param name="dic">
        /// The dic.
        /// </param>
        /// <param name="key">
        /// The key.
        /// </param>
        /// <returns>
        /// The value
        /// </returns>
        public static U GetOrInsertNew<T, U>(this Dictionary<T, U> dic, T key) where U : new()
        {
            if (dic.ContainsKey(key))
            {
                return dic[key];
            }

            // A missing key inserts a fresh U, so later calls with the same key return that same
            // instance.
            var value = new U();
            dic[key] = value;

            return value;
        }
    }
}
