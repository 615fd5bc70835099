// The start's helper: gives the unset serialized references of a component that the start created blank
// placeholders of the declared type (a child object named after the field, or a blank asset), as a scene would
// hold them. Whatever must be shared (controllers, views, boards) is not made here: the start sets it.
using System;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Placeholders
{
    const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    public static T Fill<T>(T _comp, int _depth = 5) where T : Component
    {
        // A view's content sits under its root, which the view shows and hides.
        GenericMenuViewComponent view = _comp as GenericMenuViewComponent;
        if (view != null && view.go_root == null) view.go_root = Child(view.transform, "go_root");
        FillFields(_comp, view != null ? view.go_root.transform : _comp.transform, _depth);
        return _comp;
    }

    // Only the game's own fields: the stand-ins' parts keep their defaults. A [Serializable] part (a page, a
    // pool, a season) gets its references under a child named after it.
    static void FillFields(object _obj, Transform _parent, int _depth)
    {
        for (Type t = _obj.GetType(); t != null && t.Assembly == typeof(Placeholders).Assembly; t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(Fields))
            {
                if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                object v = f.GetValue(_obj);
                if (v != null && !(v is Object) && f.FieldType.IsClass && f.FieldType.IsDefined(typeof(SerializableAttribute), false) && f.FieldType.Assembly == t.Assembly && _depth > 0)
                {
                    // A part (a page of a panel) shows and hides its content through its parent object; it starts
                    // closed, and the game opens it.
                    GameObject part = Child(_parent, f.Name);
                    foreach (string root in new[] { "parent", "go_parent" })
                    {
                        FieldInfo r = f.FieldType.GetField(root);
                        if (r != null && r.FieldType == typeof(GameObject) && (GameObject)r.GetValue(v) == null) { r.SetValue(v, part); part.SetActive(false); }
                    }
                    FillFields(v, part.transform, _depth - 1);
                }
                if (v is Object ? (Object)v != null : v != null) continue;
                // A number tween runs on its label: twn_score on lbl_score, twn_coins on lbl_coin where the label's name is
                // singular. It waits until the game plays it (an enabled one would count the label from 0 to 0 at once).
                string lblName = "lbl_" + f.Name.Substring(f.Name.IndexOf('_') + 1);
                FieldInfo lbl = f.FieldType == typeof(TweenLabel) ? t.GetField(lblName) ?? t.GetField(lblName.TrimEnd('s')) : null;
                UILabel label = lbl != null ? lbl.GetValue(_obj) as UILabel : null;
                TweenLabel tween = label != null ? label.gameObject.AddComponent<TweenLabel>() : null;
                if (tween != null) tween.enabled = false;
                object p = tween != null ? tween : Make(f.FieldType, f.Name, _parent, _depth);
                if (p != null) f.SetValue(_obj, p);
            }
        }
    }

    // A pool of effects or views that the scene holds ready: every empty list of components of the component (and
    // of its [Serializable] parts) gets that many placeholders.
    public static T FillLists<T>(T _comp, int _count) where T : Component
    {
        GenericMenuViewComponent view = _comp as GenericMenuViewComponent;
        FillLists(_comp, view != null ? view.go_root.transform : _comp.transform, _count, 2);
        return _comp;
    }

    static void FillLists(object _obj, Transform _parent, int _count, int _depth)
    {
        foreach (FieldInfo f in _obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            object v = f.GetValue(_obj);
            if (v is System.Collections.IList && f.FieldType.IsGenericType && ((System.Collections.IList)v).Count == 0)
            {
                Type item = f.FieldType.GetGenericArguments()[0];
                for (int i = 0; i < _count; i++)
                {
                    object p = Make(item, f.Name, _parent, 3);
                    // An item plays its "Play" clip (a pass view, an effect).
                    UITweenerAnimation anim = p is Component ? ((Component)p).GetComponentInChildren<UITweenerAnimation>(true) : null;
                    if (anim != null) anim.l_animations.Add(new UITweenerCollection { s_name = "Play" });
                    if (p != null) ((System.Collections.IList)v).Add(p);
                }
            }
            else if (v != null && !(v is Object) && f.FieldType.IsClass && f.FieldType.Assembly == typeof(Placeholders).Assembly && _depth > 0)
                FillLists(v, _parent, _count, _depth - 1);
        }
    }

    static object Make(Type _t, string _name, Transform _parent, int _depth)
    {
        if (_t == typeof(GameObject)) return Child(_parent, _name);
        if (_t == typeof(Transform)) return Child(_parent, _name).transform;
        if (typeof(Component).IsAssignableFrom(_t))
        {
            if (_t == typeof(Collider)) _t = typeof(BoxCollider);
            if (_t.IsAbstract || _depth <= 0 || Shared(_t)) return null;
            // A prefab stays outside the scene until the game copies it.
            Component c = (_name.StartsWith("prefab") ? Host.NewPrefab(_name) : Child(_parent, _name)).AddComponent(_t);
            if (c is SpriteRenderer) ((SpriteRenderer)c).sprite = BlankSprite(_name);
            if (c is ParticleSystem) c.gameObject.AddComponent<UIUnityRenderer>();
            // A button has its collider, as NGUI's have.
            if (c is GenericMenuViewBtn) { ((GenericMenuViewBtn)c).menuViewBtnType = "Generic"; c.gameObject.AddComponent<BoxCollider>(); }
            if (c is UIGradientAnimation) ((UIGradientAnimation)c).gradients.Add(new Gradient());
            return Fill(c, _depth - 1);
        }
        if (_t == typeof(Sprite)) return BlankSprite(_name);
        if (_t == typeof(Texture2D) || _t == typeof(Texture)) return new Texture2D(1, 1) { name = _name };
        if (_t == typeof(AudioClip)) return AudioClip.Create(_name, 1, 1, 44100, false);
        if (_t == typeof(Material)) return new Material(Shader.Find("Unlit")) { name = _name };
        return null;
    }

    // Views, controllers, boards and singletons are made once by the start and set explicitly.
    static bool Shared(Type _t)
    {
        return typeof(GenericMenuViewComponent).IsAssignableFrom(_t) || typeof(GenericMenuViewController).IsAssignableFrom(_t)
            || typeof(TileViewController).IsAssignableFrom(_t) || _t == typeof(TileViewController_Ghost) || _t == typeof(ViewController)
            || _t == typeof(PassViewController)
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
