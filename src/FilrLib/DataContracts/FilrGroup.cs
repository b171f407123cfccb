using System.Runtime.Serialization;

namespace FilrLib
{
    /// <summary>
    /// A group of users.
    /// </summary>
    [DataContract(Namespace = "")]
    public class FilrGroup : FilrEntity
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }
    }
}
