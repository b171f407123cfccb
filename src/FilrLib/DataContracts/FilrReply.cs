using System.Runtime.Serialization;

namespace FilrLib
{
    /// <summary>
    /// A comment on a folder entry or on another comment.
    /// </summary>
    [DataContract(Namespace = "")]
    public class FilrReply : FilrEntity
    {
        public static string ConvertFromFilrReplyToJson(FilrReply reply)
        {
            return FilrJson.Serialize(reply);
        }

        public static FilrReply ConvertFromJsonToFilrReply(string json)
        {
            return FilrJson.Deserialize<FilrReply>(json);
        }
    }
}
