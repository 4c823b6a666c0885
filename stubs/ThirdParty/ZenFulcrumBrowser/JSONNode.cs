// Stand-in for the embedded browser's JSON values (ZenFulcrum.EmbeddedBrowser.JSONNode, the SimpleJSON
// style node the browser hands to callbacks): JSON parsed for real by Newtonsoft.Json. A node reads by key
// or index, casts to string, int or bool, and gives its raw Value and its JSON text.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZenFulcrum.EmbeddedBrowser
{
    public class JSONNode
    {
        private readonly JToken _token;

        public JSONNode(JToken token)
        {
            _token = token ?? JValue.CreateNull();
        }

        public static JSONNode Parse(string json) => new JSONNode(JToken.Parse(json));

        private bool IsNull => _token.Type == JTokenType.Null || _token.Type == JTokenType.Undefined;

        /// <summary>The member named <paramref name="key"/>; a null node when there is none.</summary>
        public JSONNode this[string key] => new JSONNode((_token as JObject)?[key]);

        /// <summary>The element at <paramref name="index"/>; a null node when there is none.</summary>
        public JSONNode this[int index] => new JSONNode(_token is JArray array && index >= 0 && index < array.Count ? array[index] : null);

        /// <summary>The plain value: a string, bool, long or double; null for null, objects and arrays.</summary>
        public object Value => (_token as JValue)?.Value;

        public string AsJSON => _token.ToString(Formatting.None);

        public static explicit operator string(JSONNode node) => node == null || node.IsNull ? null : node._token.Type == JTokenType.String
            ? (string)node._token
            : node.AsJSON;

        public static explicit operator int(JSONNode node) => node == null || node.IsNull ? 0 : (int)node._token;

        public static explicit operator bool(JSONNode node) => node != null && !node.IsNull && (bool)node._token;

        public override string ToString() => AsJSON;
    }
}
