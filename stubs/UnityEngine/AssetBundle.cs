// Stand-in for Unity's AssetBundle and WWW: no bundle is ever downloaded, so a bundle holds no asset; WWW only escapes URLs.
using System;
using System.Net;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        public Object mainAsset { get { return null; } }
        public Object LoadAsset(string name) { return null; }
        public T LoadAsset<T>(string name) where T : Object { return null; }
    }

    public class WWW
    {
        // Form encoding: spaces become '+', as Unity's WWW.EscapeURL does.
        public static string EscapeURL(string s) { return s == null ? null : WebUtility.UrlEncode(s); }
    }
}
