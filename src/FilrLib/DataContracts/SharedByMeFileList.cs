using System.Runtime.Serialization;

namespace FilrLib
{
    /// <summary>
    /// The files among the files and folders that the current user shared.
    /// </summary>
    [DataContract(Namespace = "")]
    public class SharedByMeFileList : FilrSearchResults<FilrFolderEntry>
    {
        public static SharedByMeFileList ConvertToSharedByMeFileList(string json)
        {
            return FilrJson.DeserializeItemsUnder<SharedByMeFileList, FilrFolderEntry>(json, "/folder_entries/");
        }
    }
}
