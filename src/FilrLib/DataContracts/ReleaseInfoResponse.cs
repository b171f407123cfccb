/*
 * Holds the server's release date, version and web link as the JSON strings they arrive as;
 * nothing here parses the date or version.
 */
using System.Runtime.Serialization;

namespace FilrLib
{
    /// <summary>
    /// Version and date of the Filr server.
    /// </summary>
    [DataContract(Namespace = "")]
    public class ReleaseInfoResponse : FilrBaseObject
    {
        [DataMember(Name = "release_date")]
        public string ReleaseDate { get; set; }

        [DataMember(Name = "filr_version")]
        public string FilrVersion { get; set; }

        [DataMember(Name = "web_link")]
        public string WebLink { get; set; }
    }
}
