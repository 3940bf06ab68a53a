namespace SylaZa.Application.Transfer
{
    /// <summary>Resolves a path to the one a file is really reached by.</summary>
    public interface IRealPaths
    {
        /// <summary>
        /// The path the file is really reached by.
        /// </summary>
        string Resolve(string path);
    }
}
