using System.Runtime.Serialization;

namespace FilrLib
{
    /// <summary>
    /// The links to the collections of the Filr REST API.
    /// </summary>
    [DataContract(Namespace = "")]
    public class RootLinks : FilrBaseObject
    {
    }
}
