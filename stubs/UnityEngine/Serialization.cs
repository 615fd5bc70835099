// Stand-in for Unity's serialization as the game feels it: defaults of serialized fields on a new component, and the
// field copy of Instantiate (references into the copied hierarchy remapped, lists and [Serializable] objects deep-copied).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Serialization
    {
        /// <summary>
        /// Once depth reaches 7, a nested class object is no longer created or filled, and
        /// CopyValue gives null for it. Each array or list level also adds one to depth. Unity's
        /// own serialization stops at a depth limit of 10.
        /// </summary>
        const int MaxDepth = 7;
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> s_serialized = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, FieldInfo[]> s_engine = new Dictionary<Type, FieldInfo[]>();

        // The engine's own types (renderers, audio...): Unity keeps all of their state.
        static bool IsEngineType(Type t)
        {
            return t.Assembly == typeof(Object).Assembly && t.Namespace != null
                && (t.Namespace == "UnityEngine" || t.Namespace.StartsWith("UnityEngine."));
        }

        static bool IsCore(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(Transform) || t == typeof(GameObject) || t == typeof(ScriptableObject) || t == typeof(object) || t == typeof(ValueType);
        }

        static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        static Type ElementType(Type t) { return t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0]; }

        // Unity serializes: primitives, enums, strings, engine objects, engine structs, [Serializable] classes/structs,
        // and one-level arrays/List<> of those.
        static bool IsSerializableType(Type t, bool inCollection)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return !inCollection && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), true);
            if (IsList(t)) return !inCollection && IsSerializableType(t.GetGenericArguments()[0], true);
            if (t.IsAbstract || t.IsInterface || t.ContainsGenericParameters || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.Assembly == typeof(object).Assembly) return false;
            if (IsEngineType(t)) return t.IsValueType || t.GetConstructor(Type.EmptyTypes) != null;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) return false;
            return IsSerializableType(f.FieldType, false);
        }

        // Serialized fields of the game's (and non-engine libraries') types, bases first.
        static FieldInfo[] SerializedFields(Type type)
        {
            FieldInfo[] result;
            if (s_serialized.TryGetValue(type, out result)) return result;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && !IsCore(t); t = t.BaseType)
            {
                if (IsEngineType(t)) continue;
                List<FieldInfo> own = new List<FieldInfo>();
                foreach (FieldInfo f in t.GetFields(Declared)) if (IsSerialized(f)) own.Add(f);
                list.InsertRange(0, own);
            }
            return s_serialized[type] = list.ToArray();
        }

        // Every field that the engine's own component types declare (their whole state).
        static FieldInfo[] EngineFields(Type type)
        {
            FieldInfo[] result;
            if (s_engine.TryGetValue(type, out result)) return result;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && !IsCore(t); t = t.BaseType)
            {
                if (!IsEngineType(t)) continue;
                foreach (FieldInfo f in t.GetFields(Declared))
                    if (!f.IsStatic && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute), false)
                        && !typeof(Delegate).IsAssignableFrom(f.FieldType)) list.Add(f);
            }
            return s_engine[type] = list.ToArray();
        }

        static object New(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); }
        }

        // What a null serialized field holds after Unity has seen it.
        static object DefaultFor(Type t, int depth)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (IsList(t)) return Activator.CreateInstance(t);
            if (typeof(Object).IsAssignableFrom(t) || t.IsValueType || depth >= MaxDepth) return null;
            object o = New(t);
            ApplyDefaults(o, depth + 1);
            return o;
        }

        internal static void ApplyDefaults(object obj) { ApplyDefaults(obj, 0); }

        static void ApplyDefaults(object obj, int depth)
        {
            foreach (FieldInfo f in SerializedFields(obj.GetType()))
            {
                object v = f.GetValue(obj);
                Type t = f.FieldType;
                if (v == null) { v = DefaultFor(t, depth); if (v != null) f.SetValue(obj, v); }
                else if (!(v is Object) && !t.IsPrimitive && !t.IsEnum && !(v is string) && !(v is IList) && !IsEngineType(t) && depth < MaxDepth)
                {
                    ApplyDefaults(v, depth + 1);
                    if (t.IsValueType) f.SetValue(obj, v);
                }
            }
        }

        // Instantiate: copy the state of src into dst; map holds original -> copy for the copied hierarchy.
        internal static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
        {
            ISerializationCallbackReceiver before = src as ISerializationCallbackReceiver;
            if (before != null) Engine.SafeCall(before.OnBeforeSerialize);
            foreach (FieldInfo f in EngineFields(src.GetType())) f.SetValue(dst, CopyRaw(f.GetValue(src), map));
            CopyInto(src, dst, map, 0);
            ISerializationCallbackReceiver after = dst as ISerializationCallbackReceiver;
            if (after != null) Engine.SafeCall(after.OnAfterDeserialize);
        }

        static void CopyInto(object src, object dst, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in SerializedFields(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map, depth));
        }

        static object Remap(Object o, Dictionary<object, object> map)
        {
            object copy;
            return !ReferenceEquals(o, null) && map.TryGetValue(o, out copy) ? copy : o;
        }

        static object CopyValue(object v, Type declared, Dictionary<object, object> map, int depth)
        {
            if (v == null) return DefaultFor(declared, depth);
            if (v is Object) return Remap((Object)v, map);
            // The copy is built from the value's runtime type, so a derived instance in a field
            // declared as its base keeps its type and its extra fields. Unity serializes a plain
            // field by its declared type, so its Instantiate gives a copy of the base type.
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            if (t.IsArray)
            {
                Array a = (Array)v;
                Type e = t.GetElementType();
                Array copy = Array.CreateInstance(e, a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), e, map, depth + 1), i);
                return copy;
            }
            if (IsList(t))
            {
                IList list = (IList)v;
                Type e = ElementType(t);
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in list) copy.Add(CopyValue(item, e, map, depth + 1));
                return copy;
            }
            if (IsEngineType(t) && t.IsValueType) return v;
            if (depth >= MaxDepth) return null;
            object result = t.IsValueType ? System.Runtime.CompilerServices.RuntimeHelpers.GetObjectValue(v) : New(t);
            ISerializationCallbackReceiver before = v as ISerializationCallbackReceiver;
            if (before != null) Engine.SafeCall(before.OnBeforeSerialize);
            if (IsEngineType(t)) { foreach (FieldInfo f in EngineFields(t)) f.SetValue(result, CopyRaw(f.GetValue(v), map)); }
            else CopyInto(v, result, map, depth + 1);
            ISerializationCallbackReceiver after = result as ISerializationCallbackReceiver;
            if (after != null) Engine.SafeCall(after.OnAfterDeserialize);
            return result;
        }

        // Engine state: objects remapped, arrays and lists copied, the rest as it is.
        static object CopyRaw(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object) return Remap((Object)v, map);
            Type t = v.GetType();
            if (t.IsArray)
            {
                Array a = (Array)((Array)v).Clone();
                for (int i = 0; i < a.Length; i++) a.SetValue(CopyRaw(a.GetValue(i), map), i);
                return a;
            }
            if (IsList(t))
            {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)v) copy.Add(CopyRaw(item, map));
                return copy;
            }
            // Any other value, a class instance included, is passed on as the same reference, so
            // the original and the copy share it. Unity's Instantiate gives the copy its own
            // state.
            return v;
        }
    }
}
