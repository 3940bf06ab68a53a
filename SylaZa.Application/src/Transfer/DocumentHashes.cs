using System;
using System.Security.Cryptography;

namespace SylaZa.Application.Transfer;

// What an imported or downloaded file is remembered by — lowercase hex
// SHA-256 over the exact bytes read.
internal static class DocumentHashes
{
    /// <summary>
    /// Equal bytes always give the same 64-character string, so the hash works as an identity for
    /// unchanged content.
    /// </summary>
    public static string Of(ReadOnlyMemory<byte> content) =>
        Convert.ToHexStringLower(SHA256.HashData(content.Span));
}
