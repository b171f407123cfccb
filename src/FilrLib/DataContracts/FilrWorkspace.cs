using System.Runtime.Serialization;

namespace FilrLib
{
    /// <summary>
    /// A workspace.
    /// </summary>
    [DataContract(Namespace = "")]
    public class FilrWorkspace : FilrBinder
    {
    }
}
