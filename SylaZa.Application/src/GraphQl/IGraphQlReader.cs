using System.Collections.Generic;
using SylaZa.Domain.GraphQl;

namespace SylaZa.Application.GraphQl
{
    /// <summary>Reads a GraphQL document.</summary>
    public interface IGraphQlReader
    {
        /// <summary>What a document's text defines.</summary>
        GraphQlReading Read(string text);

        /// <summary>The tokens a document's text reads as.</summary>
        IReadOnlyList<GraphQlToken> Tokens(string text);
    }
}
