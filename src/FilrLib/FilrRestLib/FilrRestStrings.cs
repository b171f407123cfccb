namespace FilrRestLib
{
    public static class FilrRestStrings
    {
        // A successful raw REST reply is a JSON object; a failed one is the text of the exception.
        public const string SuccessString = "{";
        public const string localhost = "localhost";
    }
}
