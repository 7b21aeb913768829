// Stand-in for MiniJSON: jsonDecode gives Hashtable, ArrayList, double, string, bool or null;
// jsonEncode writes them back. Both are handed on to System.Text.Json.
using System.Collections;
using System.Text.Json;

public static class MiniJSON
{
    /// <summary>Null when the text is not JSON.</summary>
    public static object jsonDecode(string json)
    {
        try
        {
            using (JsonDocument doc = JsonDocument.Parse(json)) return Convert(doc.RootElement);
        }
        catch (JsonException) { return null; }
    }

    static object Convert(JsonElement e)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.Object:
                var table = new Hashtable();
                foreach (JsonProperty p in e.EnumerateObject()) table[p.Name] = Convert(p.Value);
                return table;
            case JsonValueKind.Array:
                var list = new ArrayList();
                foreach (JsonElement i in e.EnumerateArray()) list.Add(Convert(i));
                return list;
            case JsonValueKind.Number: return e.GetDouble();
            case JsonValueKind.String: return e.GetString();
            case JsonValueKind.True: return true;
            case JsonValueKind.False: return false;
            default: return null;
        }
    }

    public static string jsonEncode(object json)
    {
        // Other types are written by System.Text.Json from their public properties; MiniJSON gives
        // null for them.
        return JsonSerializer.Serialize(Plain(json));
    }

    static object Plain(object o)
    {
        if (o is IDictionary d)
        {
            var map = new System.Collections.Generic.Dictionary<string, object>();
            foreach (DictionaryEntry kv in d) map[kv.Key.ToString()] = Plain(kv.Value);
            return map;
        }
        if (o is IList l && !(o is string))
        {
            var items = new System.Collections.Generic.List<object>();
            foreach (object i in l) items.Add(Plain(i));
            return items;
        }
        return o;
    }
}
