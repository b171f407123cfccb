using System.Runtime.Serialization;

namespace FilrLib
{
    /// <summary>
    /// The library folders of a folder.
    /// </summary>
    [DataContract(Namespace = "")]
    public class FilrChildLibraryFolders : FilrSearchResults<FilrFolder>
    {
    }
}
