/*
 * Holds one share as the Filr REST API returns it. The shared object, recipient and sharer are
 * references carrying type, id and href rather than full objects.
 */
using System.Runtime.Serialization;

namespace FilrLib
{
    /// <summary>
    /// A share of a folder or file with a recipient.
    /// </summary>
    [DataContract(Namespace = "")]
    public class FilrShare : FilrBaseObject
    {
        [DataMember(Name = "id")]
        public long Id { get; set; }

        [DataMember(Name = "shared_entity")]
        public FilrEntityReference SharedEntity { get; set; }

        [DataMember(Name = "recipient")]
        public FilrEntityReference Recipient { get; set; }

        [DataMember(Name = "sharer")]
        public FilrEntityReference Sharer { get; set; }

        [DataMember(Name = "access")]
        public FilrShareAccess Access { get; set; }

        [DataMember(Name = "comment")]
        public string Comment { get; set; }

        /// <summary>
        /// A JSON reply without days_to_expire leaves this at 0.
        /// </summary>
        [DataMember(Name = "days_to_expire")]
        public int DaysToExpire { get; set; }
    }
}
