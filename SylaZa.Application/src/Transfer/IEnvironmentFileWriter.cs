namespace SylaZa.Application.Transfer
{
    /// <summary>Writes an environment out as a file.</summary>
    public interface IEnvironmentFileWriter
    {
        /// <summary>The file name an environment is written under.</summary>
        string FileNameOf(string environmentName);

        /// <summary>
        /// The bytes of the file an environment is written as.
        /// </summary>
        byte[] Write(EnvironmentFile environment);
    }
}
