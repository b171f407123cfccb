using System.Linq;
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
            var retVal = FilrJson.Deserialize<SharedByMeFolderList>(json);
            retVal.Items = retVal.Items.Where(item => item.HREF.Contains("/folders/")).ToList();
            retVal.Count = retVal.Items.Count;
            return retVal;
        }
    }
}
