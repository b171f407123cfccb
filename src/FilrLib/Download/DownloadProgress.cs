namespace FilrLib
{
    /// <summary>
    /// Called after each block of a download; set file.downloadState to Cancelled to stop it.
    /// </summary>
    public delegate bool DownloadProgress(ref DownloadFile file);
}
