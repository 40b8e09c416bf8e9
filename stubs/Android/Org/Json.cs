// Stands in for org.json.JSONObject (read side), over System.Text.Json.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Org.Json
{
    public class JSONObject : Java.Lang.Object
    {
        private readonly JsonObject _node;

        public JSONObject(string json)
        {
            try
            {
                _node = JsonNode.Parse(json) as JsonObject ?? throw new JSONException("Value is not a JSONObject");
            }
            catch (JsonException e)
            {
                throw new JSONException(e.Message);
            }
        }

        private JSONObject(JsonObject node)
        {
            _node = node;
        }

        public bool Has(string name)
        {
            return _node.ContainsKey(name);
        }

        public string GetString(string name)
        {
            var value = Get(name);
            return value is JsonValue v && v.TryGetValue<string>(out var s) ? s : value.ToJsonString();
        }

        public JSONObject GetJSONObject(string name)
        {
            return Get(name) is JsonObject o ? new JSONObject(o) : throw new JSONException("Value at " + name + " is not a JSONObject");
        }

        public override string ToString()
        {
            return _node.ToJsonString();
        }

        private JsonNode Get(string name)
        {
            // A JSON null value throws here, while Android's org.json keeps it as JSONObject.NULL,
            // so reading it succeeds.
            return _node.TryGetPropertyValue(name, out var value) && value != null ? value : throw new JSONException("No value for " + name);
        }
    }

    public class JSONException : Java.Lang.Throwable
    {
        public JSONException(string message) : base(message)
        {
        }
    }
}
