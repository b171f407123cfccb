using System.Runtime.Serialization;

namespace FilrLib
{
    /// <summary>
    /// The configuration of the user's zone.
    /// </summary>
    [DataContract(Namespace = "")]
    public class FilrZoneConfig : FilrBaseObject
    {
        [DataMember(Name = "id")]
        public long Id { get; set; }
    }
}
