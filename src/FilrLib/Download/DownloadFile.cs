namespace FilrLib
{
    /// <summary>
    /// A file to download: its content url under /rest, and the state of the download.
    /// </summary>
    public class DownloadFile
    {
        public string url;
        public string srcPath;
        public ulong bytesRead;
        public DownloadStatus downloadState;
        public string afterDownloadMD5;
    }
}
