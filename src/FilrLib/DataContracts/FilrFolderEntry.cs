using System.Runtime.Serialization;

namespace FilrLib
{
    /// <summary>
    /// A file in a folder.
    /// </summary>
    [DataContract(Namespace = "")]
    public class FilrFolderEntry : FilrEntity
    {
    }
}
