using System;

namespace SylaZa.Application.Transfer
{
    /// <summary>Reads an environment file back in.</summary>
    public interface IEnvironmentFileReader
    {
        /// <summary>
        /// Reads an environment file back in from its bytes.
        /// </summary>
        EnvironmentFile Read(ReadOnlyMemory<byte> content);

        /// <summary>Reads a globals file back in.</summary>
        EnvironmentFile ReadGlobals(ReadOnlyMemory<byte> content);
    }
}
