using System.Runtime.Serialization;

namespace FilrLib
{
    /// <summary>
    /// A list of shares.
    /// </summary>
    [DataContract(Namespace = "")]
    public class FilrSharesList : FilrSearchResults<FilrShare>
    {
    }
}
