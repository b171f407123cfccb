/*
 * States of a download, as held in DownloadFile.downloadState.
 */
namespace FilrLib
{
    public enum DownloadStatus
    {
        Downloading,
        Cancelled
    }
}
