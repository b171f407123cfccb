/*
 * Holds the code and message of an error reply from the Filr server, read from its JSON by the
 * same data-contract serializer that the other contracts use.
 */
using System.Runtime.Serialization;

namespace FilrLib
{
    /// <summary>
    /// The error body of the Filr server.
    /// </summary>
    [DataContract(Namespace = "")]
    public class FilrWebExceptionData
    {
        [DataMember(Name = "code")]
        public string ExceptionCode { get; set; }

        [DataMember(Name = "message")]
        public string ExceptionMessage { get; set; }

        /// <summary>
        /// Null text or text that is not JSON makes the deserializer throw instead of returning
        /// null.
        /// </summary>
        public static FilrWebExceptionData ConvertToFilrWebExceptionData(string serverMessage)
        {
            return FilrJson.Deserialize<FilrWebExceptionData>(serverMessage);
        }
    }
}
