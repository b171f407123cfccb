/*
 * The two kinds of Filr object: folders and files.
 */
namespace FilrLib
{
    public enum FilrObjectTypes
    {
        Folder,
        File
    }
}
