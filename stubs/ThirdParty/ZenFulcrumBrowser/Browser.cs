// Stand-in for the ZenFulcrum embedded browser (ZenFulcrum.EmbeddedBrowser: Browser, BrowserNative,
// PointerUIGUI). Nothing is fetched or drawn: each page asked for (by LoadURL or by setting
// Url) is reported loaded on the browser's next frame (onLoad with its url and status 200); registered
// functions are kept and never called, scripts are not run, and the page texture is just resized.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace ZenFulcrum.EmbeddedBrowser
{
    public delegate void JSFunction(JSONNode args);

    public static class BrowserNative
    {
        public static List<string> commandLineSwitches = new List<string>();
        public static string ProfilePath;
    }

    public class Browser : MonoBehaviour
    {
        public const string LocalUrlPrefix = "localGame://";

        private readonly Dictionary<string, JSFunction> _functions = new Dictionary<string, JSFunction>();
        private string _url = "about:blank";
        private string _pending;

        public event Action<JSONNode> onLoad;
        public event Action<JSONNode> onCertError;
        public event Action<JSONNode> onFetchError;
        public event Action onSadTab;
        public event Action onNavStateChange;

        public string Url { get => _url; set => LoadURL(value, false); }

        public Texture2D Texture { get; private set; }

        public void LoadURL(string url, bool force)
        {
            _url = _pending = url;
        }

        private void Update()
        {
            if (_pending == null) return;
            var url = _pending;
            _pending = null;
            onLoad?.Invoke(new JSONNode(new JObject { ["url"] = url, ["status"] = 200 }));
        }

        public void Reload(bool force = false)
        {
        }

        public void Stop()
        {
        }

        public void RegisterFunction(string name, JSFunction callback)
        {
            _functions[name] = callback;
        }

        public void EvalJS(string script, string scriptURL = "scripted command")
        {
        }

        public void Resize(int width, int height)
        {
            Texture = new Texture2D(width, height);
        }

        public void Resize(Texture2D newTexture)
        {
            Texture = newTexture;
        }
    }

    public class PointerUIGUI : MonoBehaviour
    {
        public bool enableInput = true;
    }
}
