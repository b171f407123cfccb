using System.Runtime.Serialization;

namespace FilrLib
{
    /// <summary>
    /// A definition of a Filr object.
    /// </summary>
    [DataContract(Namespace = "")]
    public class FilrDefinition : FilrEntity
    {
    }
}
