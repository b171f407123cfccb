using System.Runtime.Serialization;

namespace FilrLib
{
    /// <summary>
    /// A list of workspaces.
    /// </summary>
    [DataContract(Namespace = "")]
    public class FilrWorkspaceList : FilrSearchResults<FilrWorkspace>
    {
    }
}
