using System.Linq;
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
            var retVal = FilrJson.Deserialize<SharedByMeFileList>(json);
            retVal.Items = retVal.Items.Where(item => item.HREF.Contains("/folder_entries/")).ToList();
            retVal.Count = retVal.Items.Count;
            return retVal;
        }
    }
}
