using System.Runtime.Serialization;

namespace FilrLib
{
    /// <summary>
    /// A list of groups.
    /// </summary>
    [DataContract(Namespace = "")]
    public class FilrGroupList : FilrSearchResults<FilrGroup>
    {
    }
}
