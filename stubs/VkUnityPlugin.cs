// Stand-in for the VK plugin (com.playGenesis.VkUnityPlugin): the two records SocialUtils reads, and
// MiniJSON.Json.Deserialize handing on to System.Text.Json.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace com.playGenesis.VkUnityPlugin {
    public class VKUser {
        public string photo_50;
        public string photo_100;
        public string photo_200;
        public string photo_200_orig;
    }

    public class VKRequest {
        public string response;
    }
}

namespace com.playGenesis.VkUnityPlugin.MiniJSON {
    public static class Json {
        //objects → Dictionary<string, object>, arrays → List<object>, whole numbers → long; text that is not JSON → null
        public static object Deserialize(string json)
        {
            try {
                // A null string makes JsonDocument.Parse throw ArgumentNullException, which the
                // catch lets through; MiniJSON returns null.
                using (var document = JsonDocument.Parse(json))
                    return ToObject(document.RootElement);
            }
            catch (JsonException) {
                return null;
            }
        }

        private static object ToObject(JsonElement element)
        {
            long number;
            switch (element.ValueKind) {
                case JsonValueKind.Object: return element.EnumerateObject().ToDictionary(p => p.Name, p => ToObject(p.Value));
                case JsonValueKind.Array: return element.EnumerateArray().Select(ToObject).ToList();
                case JsonValueKind.String: return element.GetString();
                case JsonValueKind.Number: return element.TryGetInt64(out number) ? (object)number : element.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }
    }
}
