// Stand-in for the unity-webview plugin (WebViewObject): there is no browser here; a page asked for is logged and reported loaded on the next frame.
using System;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
    Action<string> m_onLoaded;
    string m_loaded;

    public void Init(Action<string> cb = null, bool transparent = false, string ua = "", Action<string> err = null, Action<string> ld = null, bool enableWKWebView = false)
    {
        m_onLoaded = ld;
    }

    public void LoadURL(string url)
    {
        Debug.Log("WebView (not here): load " + url);
        m_loaded = url;
    }

    public void LoadHTML(string html, string baseUrl)
    {
        Debug.Log("WebView (not here): load a page of " + html.Length + " characters");
        m_loaded = baseUrl;
    }

    public void EvaluateJS(string js) { }
    public void SetMargins(int left, int top, int right, int bottom) { }
    public void SetVisibility(bool v) { }

    void Update()
    {
        if (m_loaded == null) return;
        string url = m_loaded;
        m_loaded = null;
        if (m_onLoaded != null) m_onLoaded(url);
    }
}
