/*
 * Runs the library's calls as a command-line caller would. Main checks for four arguments,
 * initializes the client's proxy and then the client with server, port, user and password. It then
 * prints the current user, every folder, the files of the first folder that has any, and the
 * shares with the user. Download saves that first file into a new temporary folder, and Href finds
 * a link of an object by its relation. Main returns 2 on wrong usage, 1 when anything inside the
 * try throws, and 0 otherwise.
 */
using System;
using System.IO;
using System.Linq;
using FilrLib;
using FilrRestLib;

namespace FilrExample
{
    /// <summary>
    /// Uses the library as a caller does: connects, shows the user, the folders, the files of one folder and
    /// the shares with the user, then downloads one file.
    /// Usage: FilrExample.exe SERVER PORT USER PASSWORD
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("Usage: FilrExample.exe SERVER PORT USER PASSWORD");
                return 2;
            }
            // This parse lies before the try, so a port such as 70000 or "abc" leaves Main by an
            // unhandled exception, not by exit code 1.
            ushort port = ushort.Parse(args[1]);
            var client = new WebServiceClient(() =>
            {
                Console.Error.WriteLine("The server's certificate is not trusted.");
                return false;
            });
            try
            {
                client.initializeProxy(args[0], port);
                client.initializeClient(args[0], port, args[2], args[3], string.Empty);

                FilrUser user = client.GetCurrentUserDetails();
                Console.WriteLine("User: {0} ({1}, {2})", user.Title, user.Name, user.Email);

                FilrFolderEntry firstFile = null;
                foreach (FilrFolder folder in client.ListFolders().Items)
                {
                    Console.WriteLine("Folder: {0} ({1})", folder.Title, folder.HREF);
                    // Files are fetched folder by folder only until one folder yields a file. A
                    // folder with an empty list leaves firstFile null, so the next folder is
                    // tried.
                    if (firstFile == null)
                    {
                        FilrChildLibraryFiles files = client.GetChildLibraryFiles(Href(folder, FilrStrings.ChildLibraryFilesString));
                        foreach (FilrFolderEntry file in files.Items)
                        {
                            Console.WriteLine("  File: {0} ({1})", file.Title, file.HREF);
                        }
                        firstFile = files.Items.FirstOrDefault();
                    }
                }

                foreach (FilrShare share in client.ListSharesWithUser(user.Id.ToString()).Items)
                {
                    Console.WriteLine("Shared with {0}: {1} by {2}, {3}", user.Name, share.SharedEntity.HREF,
                                      share.Sharer.HREF, share.Access.Role);
                }

                if (firstFile != null)
                {
                    Download(client, firstFile);
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Error: " + e.Message);
                return 1;
            }
        }

        private static void Download(WebServiceClient client, FilrFolderEntry entry)
        {
            // The "N" format gives 32 hex digits without hyphens, so each run writes into a folder
            // of its own.
            string folder = Path.Combine(Path.GetTempPath(), "FilrExample-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, entry.Title);
            var file = new DownloadFile {url = Href(entry, "content"), srcPath = entry.HREF};
            DownloadProgress progress = (ref DownloadFile download) =>
            {
                Console.WriteLine("  {0}: {1} bytes read", download.srcPath, download.bytesRead);
                return true;
            };
            // A false result throws, which Main's catch turns into exit code 1. After the call,
            // bytesRead and afterDownloadMD5 are read from file.
            if (!client.GET_File(path, progress, ref file))
            {
                throw new Exception("Download of " + entry.Title + " failed");
            }
            Console.WriteLine("Downloaded {0} to {1}: {2} bytes, MD5 {3}", entry.Title, path, file.bytesRead,
                              file.afterDownloadMD5);
        }

        private static string Href(FilrBaseObject owner, string rel)
        {
            // First throws when no link has that relation, such as a folder without
            // child_library_files, and Main then returns 1.
            return owner.Links.First(link => link.Tag == rel).HREF;
        }
    }
}
