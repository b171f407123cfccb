using System.Runtime.Serialization;

namespace FilrLib
{
    /// <summary>
    /// The short form of a binder, such as one of the current user's binders.
    /// </summary>
    [DataContract(Namespace = "")]
    public class FilrBinderBrief : FilrEntity
    {
        public static FilrBinderBrief ConvertToFilrBinderBrief(string json)
        {
            return FilrJson.Deserialize<FilrBinderBrief>(json);
        }
    }
}
