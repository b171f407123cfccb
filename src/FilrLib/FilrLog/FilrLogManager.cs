using System;

namespace FilrLog
{
    /// <summary>
    /// Hands out the library's loggers.
    /// </summary>
    public static class FilrLogManager
    {
        public static IFilrLog GetLogger(Type type)
        {
            return new FilrTraceLog(type.FullName);
        }
    }
}
