namespace FilrLib
{
    public static class FilrStrings
    {
        // Link relations of the Filr REST API.
        public const string SharedByMeString = "shared_by_me";
        public const string ChildLibraryFilesString = "child_library_files";
        public const string RepliesString = "replies";

        public const string ApplicationJsonString = "application/json";
    }
}
