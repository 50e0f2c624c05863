using System.IO;
using Newtonsoft.Json;

namespace Pellabex.Parzival.Reflection
{
    /// <summary>
    /// Reads whole objects from a stream of JSON, as the static server sends map files. Unlike
    /// JsonUtility it handles multi-dimensional arrays (Map.Tiles is a Tile[,]) and fills public
    /// fields of [Serializable] classes.
    /// </summary>
    public static class SerializationUtils
    {
        public static T DeserializeObject<T>(Stream stream)
        {
            using (var streamReader = new StreamReader(stream))
            using (var jsonTextReader = new JsonTextReader(streamReader))
            {
                return JsonSerializer.CreateDefault().Deserialize<T>(jsonTextReader);
            }
        }
    }
}
