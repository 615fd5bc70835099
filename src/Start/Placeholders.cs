// The start's helper: gives the unset serialized references of a component that the start created blank
// placeholders of the declared type (a child object named after the field, or a blank asset), as a scene would
// hold them. Whatever must be shared (controllers, views) is not made here: the start sets it.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Placeholders
{
    const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    public static T Fill<T>(T _comp, int _depth = 3) where T : Component
    {
        // Only the game's own fields: the stand-ins' parts keep their defaults.
        for (Type t = _comp.GetType(); t != null && t.Assembly == typeof(Placeholders).Assembly; t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(Fields))
            {
                if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                object v = f.GetValue(_comp);
                if (v is Object ? (Object)v != null : v != null) continue;
                object p = Make(f.FieldType, f.Name, _comp.transform, _depth);
                if (p != null) f.SetValue(_comp, p);
            }
        }
        return _comp;
    }

    static object Make(Type _t, string _name, Transform _parent, int _depth)
    {
        if (_t == typeof(GameObject)) return Child(_parent, _name);
        if (_t == typeof(Transform)) return Child(_parent, _name).transform;
        if (typeof(Component).IsAssignableFrom(_t))
        {
            if (_t.IsAbstract || _depth <= 0 || Shared(_t)) return null;
            return Fill(Child(_parent, _name).AddComponent(_t), _depth - 1);
        }
        if (_t == typeof(Sprite)) return BlankSprite(_name);
        if (_t == typeof(Texture2D) || _t == typeof(Texture)) return new Texture2D(1, 1) { name = _name };
        if (_t == typeof(AudioClip)) return AudioClip.Create(_name, 1, 1, 44100, false);
        if (_t == typeof(Material)) return new Material(Shader.Find("Unlit")) { name = _name };
        return null;
    }

    // Views, controllers and singletons are made once by the start and set explicitly.
    static bool Shared(Type _t)
    {
        return typeof(GenericMenuViewComponent).IsAssignableFrom(_t) || typeof(GenericMenuViewController).IsAssignableFrom(_t)
            || typeof(TileViewController).IsAssignableFrom(_t) || _t == typeof(TileViewController_Ghost) || _t == typeof(ViewController) || _t == typeof(PassViewController)
            || _t.GetProperty("Instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic) != null
            || _t.GetField("Instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic) != null;
    }

    public static GameObject Child(Transform _parent, string _name)
    {
        GameObject go = new GameObject(_name);
        if (_parent != null) go.transform.SetParent(_parent, false);
        return go;
    }

    public static Sprite BlankSprite(string _name)
    {
        Sprite s = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
        s.name = _name;
        return s;
    }
}
