// Stand-in for Unity's Resources: there are no packed assets; Load finds nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Resources
    {
        public static Object Load(string path) { return null; }

        // Every live object of that type, inactive ones too.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            List<T> list = new List<T>();
            foreach (Object o in Engine.FindObjects(typeof(T), true)) list.Add((T)o);
            return list.ToArray();
        }
        public static Object[] FindObjectsOfTypeAll(Type type) { return Engine.TypedArray<Object>(Engine.FindObjects(type, true), type); }

        public static void UnloadAsset(Object assetToUnload) { }
        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation op = new AsyncOperation();
            op.Finish();
            return op;
        }
    }
}
