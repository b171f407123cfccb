using System.Runtime.Serialization;

namespace FilrLib
{
    /// <summary>
    /// A list of binders.
    /// </summary>
    [DataContract(Namespace = "")]
    public class FilrBinderList : FilrSearchResults<FilrBinder>
    {
    }
}
