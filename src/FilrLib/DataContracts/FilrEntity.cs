using System.Runtime.Serialization;

namespace FilrLib
{
    /// <summary>
    /// A Filr object with an id and a title: binders, entries, users, groups, replies, definitions.
    /// </summary>
    [DataContract(Namespace = "")]
    public class FilrEntity : FilrBaseObject
    {
        [DataMember(Name = "id")]
        public long Id { get; set; }

        [DataMember(Name = "title")]
        public string Title { get; set; }
    }
}
