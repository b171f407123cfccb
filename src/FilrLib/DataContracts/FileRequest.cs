using System.Runtime.Serialization;

namespace FilrLib
{
    /// <summary>
    /// One recipient asked to upload files into a folder.
    /// </summary>
    [DataContract(Namespace = "")]
    public class FileRequest
    {
        [DataMember(Name = "email")]
        public string Email { get; set; }
    }
}
