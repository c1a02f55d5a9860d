/*
 * Wraps a ConcurrentDictionary and, after each successful add, replace, remove or clear, raises
 * CollectionChanged with the affected key-value pairs and then PropertyChanged for Count, Keys and
 * Values. Reads and enumeration go straight to the inner dictionary. Events are raised on
 * whichever thread made the change, so UI observers may need to move them to their own thread.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace SourceTree.Utils
{
    /// <summary>
    /// A thread-safe dictionary that reports additions, replacements and removals to observers.
    /// </summary>
    public class ObservableConcurrentDictionary<TKey, TValue> : IDictionary<TKey, TValue>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        private readonly ConcurrentDictionary<TKey, TValue> _dictionary = new ConcurrentDictionary<TKey, TValue>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public TValue this[TKey key]
        {
            get => _dictionary[key];
            set
            {
                // The old value is looked up first so observers get a Replace carrying the new and
                // old pairs, or an Add when the key was absent.
                var replaced = _dictionary.TryGetValue(key, out var old);
                _dictionary[key] = value;
                Notify(replaced
                    ? new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, new KeyValuePair<TKey, TValue>(key, value), new KeyValuePair<TKey, TValue>(key, old))
                    : new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new KeyValuePair<TKey, TValue>(key, value)));
            }
        }

        /// <summary>
        /// Keys and Values come from ConcurrentDictionary, which returns a snapshot taken at the
        /// time of the call.
        /// </summary>
        public ICollection<TKey> Keys => _dictionary.Keys;

        public ICollection<TValue> Values => _dictionary.Values;

        public int Count => _dictionary.Count;

        public bool IsReadOnly => false;

        /// <summary>
        /// A duplicate key returns false and raises nothing.
        /// </summary>
        public bool TryAdd(TKey key, TValue value)
        {
            if (!_dictionary.TryAdd(key, value))
                return false;

            Notify(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new KeyValuePair<TKey, TValue>(key, value)));
            return true;
        }

        public void Add(TKey key, TValue value)
        {
            // Throws, as IDictionary.Add requires, when the key is already present.
            if (!TryAdd(key, value))
                throw new System.ArgumentException("An item with the same key has already been added.", nameof(key));
        }

        public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);

        public bool TryRemove(TKey key, out TValue value)
        {
            // The removed value is reported in the Remove event; a missing key returns false and
            // raises nothing.
            if (!_dictionary.TryRemove(key, out value))
                return false;

            Notify(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new KeyValuePair<TKey, TValue>(key, value)));
            return true;
        }

        public bool Remove(TKey key) => TryRemove(key, out _);

        /// <summary>
        /// Matches on the key alone; the pair's value is not compared.
        /// </summary>
        public bool Remove(KeyValuePair<TKey, TValue> item) => Remove(item.Key);

        public void Clear()
        {
            _dictionary.Clear();
            // Reset carries no items, so observers must read the whole dictionary again.
            Notify(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public bool ContainsKey(TKey key) => _dictionary.ContainsKey(key);

        public bool Contains(KeyValuePair<TKey, TValue> item) => _dictionary.ContainsKey(item.Key);

        public bool TryGetValue(TKey key, out TValue value) => _dictionary.TryGetValue(key, out value);

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => ((ICollection<KeyValuePair<TKey, TValue>>)_dictionary).CopyTo(array, arrayIndex);

        /// <summary>
        /// ConcurrentDictionary's enumerator does not throw when other threads change the
        /// dictionary while it runs.
        /// </summary>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => _dictionary.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private void Notify(NotifyCollectionChangedEventArgs args)
        {
            CollectionChanged?.Invoke(this, args);
            // Count, Keys and Values are announced after each change, even a replace that leaves
            // Count the same.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Count)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Keys)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Values)));
        }
    }
}
