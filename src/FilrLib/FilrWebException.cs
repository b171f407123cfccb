using System;

namespace FilrLib
{
    /// <summary>
    /// An error that the Filr server reported with its code and message.
    /// </summary>
    public class FilrWebException : Exception
    {
        public FilrWebException(string code, string message) : base(message)
        {
            Code = code;
        }

        public string Code { get; private set; }
    }
}
