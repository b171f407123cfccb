using System.Runtime.Serialization;

namespace FilrLib
{
    /// <summary>
    /// A list of users.
    /// </summary>
    [DataContract(Namespace = "")]
    public class FilrUserList : FilrSearchResults<FilrUser>
    {
    }
}
