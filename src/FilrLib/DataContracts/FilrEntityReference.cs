using System.Runtime.Serialization;

namespace FilrLib
{
    /// <summary>
    /// Points at another Filr object: what a share is of, its recipient and its sharer.
    /// </summary>
    [DataContract(Namespace = "")]
    public class FilrEntityReference
    {
        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "id")]
        public long Id { get; set; }

        [DataMember(Name = "href")]
        public string HREF { get; set; }
    }
}
