using System.Runtime.Serialization;

namespace FilrLib
{
    /// <summary>
    /// The role that a share gives, or that the current user has on a folder or file.
    /// </summary>
    [DataContract(Namespace = "")]
    public class FilrShareAccess : FilrBaseObject
    {
        [DataMember(Name = "role")]
        public string Role { get; set; }

        public static FilrShareAccess ConvertToFilrShareAccess(string json)
        {
            return FilrJson.Deserialize<FilrShareAccess>(json);
        }
    }
}
