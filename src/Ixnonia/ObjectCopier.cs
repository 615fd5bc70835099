/*
 * Deep-copies objects by sending them through BinaryFormatter into memory and back. It also offers
 * generic list and dictionary wrappers for Unity serialization. The dictionary subclass copies its
 * pairs into two parallel lists before Unity serializes it, then rebuilds itself from those lists
 * after deserializing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Ixnonia
{
	public static class ObjectCopier
	{
		static ObjectCopier()
		{
			// The static constructor runs once before Clone is first used, so this variable is set
			// before any formatter is created.
			System.Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");
		}

		/// <summary>
		/// Perform a deep Copy of the object.
		/// </summary>
		/// <typeparam name="T">The type of object being copied.</typeparam>
		/// <param name="source">The object instance to copy.</param>
		/// <returns>The copied object.</returns>
		public static T Clone<T>(T source)
		{
			// This checks only the declared type T, so a serializable T holding a non-serializable
			// field still fails inside Serialize.
			if (!typeof(T).IsSerializable)
			{
				throw new ArgumentException("The type must be serializable.", "source");
			}

			// The null check comes after the type check, so passing null for a non-serializable T
			// still throws.
			if (System.Object.ReferenceEquals(source, null))
			{
				return default(T);
			}

			System.Runtime.Serialization.IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
			using (System.IO.Stream stream = new System.IO.MemoryStream())
			{
				formatter.Serialize(stream, source);
				// The stream is rewound so Deserialize reads from the first byte that was written.
				stream.Seek(0, System.IO.SeekOrigin.Begin);
				return (T)formatter.Deserialize(stream);
			}
		}
	}

	[System.Serializable]
	public class _SerializableList<T>
	{
		public List<T> l;

		//constructor
		public _SerializableList()
		{
		}

		/// <summary>
		/// The indexer forwards to l, which the constructor never assigns, so it fails until l is
		/// set.
		/// </summary>
		public T this[int key] { get { return (l[key]); } set { l[key] = value; } }
	}

    [System.Serializable]
    public class _SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
    {
        /// <summary>
        /// Unity cannot serialize a Dictionary directly, so its contents are kept in these two
        /// lists, which match by index.
        /// </summary>
        [SerializeField]
        List<TKey> keys = new List<TKey>();

        [SerializeField]
        List<TValue> values = new List<TValue>();

        // save the dictionary to lists
        public void OnBeforeSerialize()
        {
            keys.Clear();
            values.Clear();
            foreach (KeyValuePair<TKey, TValue> pair in this)
            {
                keys.Add(pair.Key);
                values.Add(pair.Value);
            }
        }

        // load dictionary from lists
        public void OnAfterDeserialize()
        {
            this.Clear();

            // A count mismatch means Unity could not serialize either the key type or the value
            // type.
            if (keys.Count != values.Count)
            {
                throw new System.Exception(string.Format("there are {0} keys and {1} values after deserialization. Make sure that both key and value types are serializable.", keys.Count, values.Count));
            }

            for (int i = 0; i < keys.Count; i++)
            {
                // Add throws if the lists hold duplicate keys.
                this.Add(keys[i], values[i]);
            }
        }
    }
}
