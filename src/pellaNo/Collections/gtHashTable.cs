/*
 * Hashtable with int keys and values of type T. uint keys are cast to int, so both kinds of key
 * share one set of entries. Reading a missing key returns default(T) instead of throwing, and
 * adding a key that already exists logs Duplicate and overwrites the value. Untyped Add calls
 * whose key is not int or uint, or whose value is not exactly T, log BadData and throw
 * gtException.
 */
using UnityEngine;
using System.Collections;
using pellaNo.Objects;

namespace pellaNo.Collections
{
	[System.Serializable]
    public class gtHashTable<T> : Hashtable
    {
        public gtHashTable() : base()
        {
        }

        public gtHashTable(int capacity) : base(capacity)
        {
        }

        public T this[int key]
        {
            get
            {
                // A missing key gives default(T): null when T is a reference type, 0 when T is
                // int.
                return ContainsKey(key) ? (T)base[key] : default(T);
            }
            set
            {
                if (ContainsKey(key))
                {
                    base[key] = value;
                }
                else
                {
                    Add(key, value);
                }
            }
        }
        
        public T this[uint key]
        {
            get
            {
                // The cast does not check range in an unchecked context, so uint.MaxValue becomes
                // -1 and this[uint.MaxValue] and this[-1] refer to the same entry.
                return this[(int)key];
            }
            set
            {
                this[(int)key] = value;
            }
        }
        
        public override void Add(object key, object value)
        {
            // A null key or value throws NullReferenceException on GetType here. Types must match
            // exactly, so a value whose type is derived from T is rejected.
            if (key.GetType() == typeof(int) || key.GetType() == typeof(uint))
            {
                // Needed because a boxed uint 5 and a boxed int 5 are not equal keys in a
                // Hashtable; after this line both forms find the same entry.
                if (key is uint) key = (int)(uint)key;
                if (value.GetType() == typeof(T))
                {
                    if (!ContainsKey(key))
                    {
                        base.Add(key, value);
                    }
                    else
                    {
						gtLogger.LogError("collections", gtErrorCode.Duplicate);
                        // key is still typed as object, so this line uses Hashtable's object
                        // indexer and writes the value without another type check.
                        this[key] = value;
                    }

                    return;
                }
            }

			gtLogger.LogError("collections", gtErrorCode.BadData);
            throw new gtException( string.Format("The values passed to the hash table are not of the correct type ({0}, {1}).", typeof(int).ToString(), typeof(T).ToString()), gtErrorCode.BadData);
        }
        
        public void Add(int key, T value)
        {
            if (!ContainsKey(key))
            {
                base.Add(key, value);
            }
            else
            {
				gtLogger.LogError("collections", gtErrorCode.Duplicate);
                this[key] = value;
            }
        }
        
        public void Add(uint key, T value)
        {
            if (!ContainsKey((int)key))
            {
                base.Add((int)key, value);
            }
            else
            {
				gtLogger.LogError("collections", gtErrorCode.Duplicate);
                // Goes through the uint indexer, which casts the key to int, so it updates the
                // same entry that ContainsKey found.
                this[key] = value;
            }
        }
    }
}
