namespace iRunner
{
    /// <summary>
    /// The program's shared string resources.
    /// </summary>
    internal class ResourcesFile1
    {
        internal static string CRLF = "\r\n";
    }
}
