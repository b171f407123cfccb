using System.Runtime.Serialization;

namespace FilrLib
{
    /// <summary>
    /// A folder.
    /// </summary>
    [DataContract(Namespace = "")]
    public class FilrFolder : FilrBinder
    {
    }
}
