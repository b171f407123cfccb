using System.Collections.Generic;
using System.Runtime.Serialization;

namespace FilrLib
{
    /// <summary>
    /// Base of the Filr REST objects: the object's own href and its links.
    /// </summary>
    [DataContract(Namespace = "")]
    public class FilrBaseObject
    {
        [DataMember(Name = "href")]
        public string HREF { get; set; }

        [DataMember(Name = "links")]
        public List<Link> Links { get; set; }
    }
}
