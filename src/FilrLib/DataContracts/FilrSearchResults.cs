using System.Collections.Generic;
using System.Runtime.Serialization;

namespace FilrLib
{
    /// <summary>
    /// One page of a Filr collection: the items from index First, Count of them, out of Total.
    /// </summary>
    [DataContract(Namespace = "")]
    public class FilrSearchResults<T> : FilrBaseObject
    {
        [DataMember(Name = "first")]
        public int First { get; set; }

        [DataMember(Name = "count")]
        public int Count { get; set; }

        [DataMember(Name = "total")]
        public int Total { get; set; }

        [DataMember(Name = "items")]
        public List<T> Items { get; set; }
    }
}
