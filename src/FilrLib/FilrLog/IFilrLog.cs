namespace FilrLog
{
    /// <summary>
    /// A logger of the library. The message is a format only when arguments are given.
    /// </summary>
    public interface IFilrLog
    {
        void Debug(string format, params object[] args);

        void Info(string format, params object[] args);

        void Error(string format, params object[] args);
    }
}
