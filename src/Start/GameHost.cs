// The host's part: the touch screen and the display. Main reads its commands from standard input; the tests call
// the same methods.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

public static class GameHost
{
    static bool s_registered;

    // A new boot: the engine starts afresh from the boot scene, with the saved data of GAME_DATA_DIR.
    public static void Boot()
    {
        if (!s_registered) { Scenes.Register(); s_registered = true; }
        Host.Reset();
        Host.Frame();
    }

    public static void Wait(float _seconds) { Host.Run(_seconds); }

    // The phone sends the app to the background (true) or brings it back (false); then a frame.
    public static void Pause(bool _paused)
    {
        Host.SetPaused(_paused);
        Host.Frame();
    }

    // Closes the app as Application.Quit does: OnApplicationQuit, PlayerPrefs saved.
    public static void Quit() { Application.Quit(); }

    public static void Key(string _name)
    {
        Host.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), _name));
        Host.Frame();
    }

    // As NGUI delivers a click: press, release, click.
    public static bool Tap(string _name)
    {
        GameObject go = Find(_name);
        if (go == null) { Console.WriteLine("no active object " + _name); return false; }
        UICamera.Notify(go, "OnPress", true);
        UICamera.Notify(go, "OnPress", false);
        UICamera.Notify(go, "OnClick", null);
        Host.Frame();
        return true;
    }

    // NGUI's raycast hits only an enabled collider.
    static bool Reached(GameObject _go)
    {
        Collider c = _go.GetComponent<Collider>();
        return c == null || c.enabled;
    }

    // As a drag moves a slider: its value (0..1), then its onChange.
    public static bool Slide(string _name, float _value)
    {
        GameObject go = Host.Find(_name);
        UIProgressBar bar = go != null ? go.GetComponent<UIProgressBar>() : null;
        if (bar == null) { Console.WriteLine("no active slider " + _name); return false; }
        bar.value = _value;
        Host.Frame();
        return true;
    }

    public static bool Type(string _name, string _text)
    {
        GameObject go = Find(_name);
        UIInput input = go != null ? go.GetComponent<UIInput>() : null;
        if (input == null) { Console.WriteLine("no active input " + _name); return false; }
        input.value = _text;
        input.Submit();
        Host.Frame();
        return true;
    }

    // NAME#N: the Nth (from 1) active object of that name or path that a tap reaches, in the order screen lists them.
    static GameObject Find(string _name)
    {
        int hash = _name.LastIndexOf('#'), n;
        if (hash < 0 || !int.TryParse(_name.Substring(hash + 1), out n)) n = 1;
        else _name = _name.Substring(0, hash);
        return Host.Find(_name, go => Reached(go) && --n == 0);
    }

    // What is on screen: the view stack, the text of every active label and the name of every sprite that the game set,
    // in hierarchy order, the tiles of the board.
    public static string Screen()
    {
        StringBuilder sb = new StringBuilder();
        List<string> views = new List<string>();
        if (UIController.Instance != null)
            foreach (GenericMenuViewStack s in UIController.Instance.viewController.l_menuStack) views.Add(s.view);
        sb.Append("views: ").Append(string.Join(" > ", views)).Append('\n');
        List<Transform> buttons = new List<Transform>();
        foreach (GameObject root in Host.Roots()) Labels(root.transform, sb, buttons);
        Board(sb);
        sb.Append("buttons:");
        foreach (Transform b in buttons)
            sb.Append(' ').Append(buttons.FindAll(x => x.name == b.name).Count == 1 ? b.name
                : (b.parent.name == "go_root" ? b.parent.parent.name + "/go_root/" : b.parent.name + "/") + b.name);
        sb.Append('\n');
        return sb.ToString();
    }

    // The labels and sprites, and the buttons that a tap reaches.
    static void Labels(Transform _t, StringBuilder _sb, List<Transform> _buttons)
    {
        if (!_t.gameObject.activeInHierarchy) return;
        UILabel lbl = _t.GetComponent<UILabel>();
        if (lbl != null && lbl.enabled && !string.IsNullOrEmpty(lbl.text))
            _sb.Append(_t.name).Append(": ").Append(lbl.text.Replace("\n", " ")).Append('\n');
        UISprite spr = _t.GetComponent<UISprite>();
        if (spr != null && spr.enabled && spr.spriteName != "") _sb.Append(_t.name).Append(" [").Append(spr.spriteName).Append("]\n");
        if ((_t.GetComponent<GenericMenuViewBtn>() != null || _t.GetComponent<UIButtonColors>() != null) && Reached(_t.gameObject)) _buttons.Add(_t);
        for (int i = 0; i < _t.childCount; i++) Labels(_t.GetChild(i), _sb, _buttons);
    }

    // The player's board while it is shown, the top row first: each cell's building level, "." where it is empty.
    static void Board(StringBuilder _sb)
    {
        if (ViewController.Instance == null || !ViewController.Instance.tileView_self.go_parent.activeInHierarchy) return;
        TileMap map = GameController.Instance.gc_tileMap.self_tileMap;
        _sb.Append("board:\n");
        for (int y = map.size_y - 1; y >= 0; y--)
        {
            for (int x = 0; x < map.size_x; x++)
            {
                int lvl = map.ll_tiles[x][y].level;
                _sb.Append(lvl == 0 ? "  ." : lvl.ToString(CultureInfo.InvariantCulture).PadLeft(3));
            }
            _sb.Append('\n');
        }
    }

    // One command line; false when the session ends.
    public static bool Command(string _line)
    {
        string[] w = _line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return true;
        switch (w[0])
        {
            case "wait": Wait(float.Parse(w[1], CultureInfo.InvariantCulture)); break;
            case "key": Key(w[1]); break;
            case "tap": Tap(w[1]); break;
            case "type": Type(w[1], w.Length > 2 ? w[2] : ""); break;
            case "slide": Slide(w[1], float.Parse(w[2], CultureInfo.InvariantCulture)); break;
            case "screen": Console.Write(Screen()); break;
            case "pause": Pause(true); break;
            case "resume": Pause(false); break;
            case "quit": Quit(); break;
            default: Console.WriteLine("unknown command " + w[0]); break;
        }
        return !Host.QuitRequested;
    }
}
