using System.Runtime.Serialization;

namespace FilrLib
{
    /// <summary>
    /// A link of a Filr object: its relation and the href it points to.
    /// </summary>
    [DataContract(Namespace = "")]
    public class Link
    {
        [DataMember(Name = "rel")]
        public string Tag { get; set; }

        [DataMember(Name = "href")]
        public string HREF { get; set; }
    }
}
