/*
 * Holds a user's name and email on top of the inherited id, title, href and links. The two static
 * methods round-trip it through FilrJson under those JSON names.
 */
using System.Runtime.Serialization;

namespace FilrLib
{
    /// <summary>
    /// A Filr user.
    /// </summary>
    [DataContract(Namespace = "")]
    public class FilrUser : FilrEntity
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "email")]
        public string Email { get; set; }

        public static string ConvertFromFilrUserToJson(FilrUser user)
        {
            return FilrJson.Serialize(user);
        }

        public static FilrUser ConvertFromJsonToFilrUser(string json)
        {
            return FilrJson.Deserialize<FilrUser>(json);
        }
    }
}
