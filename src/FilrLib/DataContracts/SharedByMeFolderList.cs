using System.Runtime.Serialization;

namespace FilrLib
{
    /// <summary>
    /// The folders among the files and folders that the current user shared.
    /// </summary>
    [DataContract(Namespace = "")]
    public class SharedByMeFolderList : FilrSearchResults<FilrFolder>
    {
        public static SharedByMeFolderList ConvertToSharedByMeFolderList(string json)
        {
            return FilrJson.DeserializeItemsUnder<SharedByMeFolderList, FilrFolder>(json, "/folders/");
        }
    }
}
