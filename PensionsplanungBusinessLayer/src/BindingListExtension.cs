/*
 * Presents a dictionary as a BindingList of key/value rows for data binding. Each Pair holds only
 * its key and the shared dictionary, so reading or writing Value goes straight to the dictionary.
 * Keys added to or removed from the dictionary later are not reflected until Reset rebuilds the
 * rows.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Pensionsplanung.BusinessLayer {
  static class BindingListExtension {
    #region Public Methods
    public static DictionaryBindingList<TKey, TValue> ToBindingList<TKey, TValue>(
    this IDictionary<TKey, TValue> data) {
      return new DictionaryBindingList<TKey, TValue>(data);
    }
    #endregion

    #region Nested Types
    public sealed class Pair<TKey, TValue> {
      private readonly TKey key;
      private readonly IDictionary<TKey, TValue> data;

      public Pair(TKey key, IDictionary<TKey, TValue> data) {
        this.key = key;
        this.data = data;
      }

      public TKey Key {
        get { return key; }
      }

      /// <summary>
      /// Returns default(TValue) when the key is no longer in the dictionary, because the
      /// TryGetValue result is ignored.
      /// </summary>
      public TValue Value {
        get {
          TValue value;
          data.TryGetValue(key, out value);
          return value;
        }
        // The indexer adds the key if it is missing and overwrites it otherwise.
        set { data[key] = value; }
      }
    }

    public class DictionaryBindingList<TKey, TValue> : BindingList<Pair<TKey, TValue>> {
      private readonly IDictionary<TKey, TValue> data;

      public DictionaryBindingList(IDictionary<TKey, TValue> data) {
        this.data = data;
        Reset();
      }

      /// <summary>
      /// Rebuilds one row per dictionary key with change events suppressed, then restores the
      /// previous setting and raises a single reset notification, even if enumeration throws.
      /// </summary>
      public void Reset() {
        bool oldRaise = RaiseListChangedEvents;
        RaiseListChangedEvents = false;
        try {
          Clear();
          foreach (TKey key in data.Keys) {
            Add(new Pair<TKey, TValue>(key, data));
          }
        } finally {
          RaiseListChangedEvents = oldRaise;
          ResetBindings();
        }
      }
    }
    #endregion
  }
}
