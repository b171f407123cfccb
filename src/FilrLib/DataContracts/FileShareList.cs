using System.Runtime.Serialization;

namespace FilrLib
{
    /// <summary>
    /// The shares of a folder or file.
    /// </summary>
    [DataContract(Namespace = "")]
    public class FileShareList : FilrSharesList
    {
    }
}
