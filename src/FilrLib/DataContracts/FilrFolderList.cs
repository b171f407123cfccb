using System.Runtime.Serialization;

namespace FilrLib
{
    /// <summary>
    /// A list of folders.
    /// </summary>
    [DataContract(Namespace = "")]
    public class FilrFolderList : FilrSearchResults<FilrFolder>
    {
    }
}
