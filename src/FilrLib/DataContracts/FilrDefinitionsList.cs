using System.Runtime.Serialization;

namespace FilrLib
{
    /// <summary>
    /// A list of definitions.
    /// </summary>
    [DataContract(Namespace = "")]
    public class FilrDefinitionsList : FilrSearchResults<FilrDefinition>
    {
    }
}
