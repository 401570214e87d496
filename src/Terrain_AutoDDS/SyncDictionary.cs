// A dictionary behind a lock: the tile loader threads of the pool add to it while the main thread reads and removes.
using System.Collections.Generic;

namespace Terrain_AutoDDS
{
    public class SyncDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> mDict;

        public SyncDictionary(int capacity)
        {
            mDict = new Dictionary<TKey, TValue>(capacity);
        }

        public TValue this[TKey key]
        {
            get
            {
                lock (mDict)
                {
                    return mDict[key];
                }
            }
        }

        public void Add(TKey key, TValue value)
        {
            lock (mDict)
            {
                mDict.Add(key, value);
            }
        }

        public bool Remove(TKey key)
        {
            lock (mDict)
            {
                return mDict.Remove(key);
            }
        }

        public bool ContainsKey(TKey key)
        {
            lock (mDict)
            {
                return mDict.ContainsKey(key);
            }
        }
    }
}
