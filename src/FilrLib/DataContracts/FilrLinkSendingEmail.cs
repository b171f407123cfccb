using System.Collections.Generic;
using System.Runtime.Serialization;

namespace FilrLib
{
    /// <summary>
    /// The addresses that a share's link is mailed to.
    /// </summary>
    [DataContract(Namespace = "")]
    public class FilrLinkSendingEmail
    {
        [DataMember(Name = "emails")]
        public List<string> Emails { get; set; }
    }
}
