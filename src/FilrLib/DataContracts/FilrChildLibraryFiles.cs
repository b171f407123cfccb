using System.Runtime.Serialization;

namespace FilrLib
{
    /// <summary>
    /// The library files of a folder.
    /// </summary>
    [DataContract(Namespace = "")]
    public class FilrChildLibraryFiles : FilrSearchResults<FilrFolderEntry>
    {
    }
}
