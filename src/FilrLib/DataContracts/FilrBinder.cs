using System.Runtime.Serialization;

namespace FilrLib
{
    /// <summary>
    /// A binder: a folder or a workspace.
    /// </summary>
    [DataContract(Namespace = "")]
    public class FilrBinder : FilrEntity
    {
    }
}
