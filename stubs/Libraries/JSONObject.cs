// Replacement for the JSONObject library (not the original): a JSON object built field by field.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

public class JSONObject
{
    readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

    public void AddField(string name, string value) { fields.Add(new KeyValuePair<string, string>(name, value)); }

    public override string ToString()
    {
        return "{" + string.Join(",", fields.Select(f => JsonSerializer.Serialize(f.Key) + ":" + JsonSerializer.Serialize(f.Value))) + "}";
    }
}
