using System.Runtime.Serialization;

namespace FilrLib
{
    /// <summary>
    /// A list of folder entries.
    /// </summary>
    [DataContract(Namespace = "")]
    public class FilrFolderEntryList : FilrSearchResults<FilrFolderEntry>
    {
    }
}
