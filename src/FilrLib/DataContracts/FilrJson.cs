using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;

namespace FilrLib
{
    /// <summary>
    /// Converts the data contracts to and from the JSON of the Filr REST API.
    /// </summary>
    internal static class FilrJson
    {
        public static string Serialize<T>(T value)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T)).WriteObject(stream, value);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static T Deserialize<T>(string json)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
            }
        }

        /// <summary>
        /// Reads a list and keeps only the items whose href contains hrefPart, such as "/folders/".
        /// </summary>
        public static TList DeserializeItemsUnder<TList, TItem>(string json, string hrefPart)
            where TList : FilrSearchResults<TItem>
            where TItem : FilrBaseObject
        {
            var retVal = Deserialize<TList>(json);
            retVal.Items = retVal.Items.Where(item => item.HREF.Contains(hrefPart)).ToList();
            retVal.Count = retVal.Items.Count;
            return retVal;
        }
    }
}
