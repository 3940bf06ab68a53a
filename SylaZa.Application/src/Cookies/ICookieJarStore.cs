using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Desktop.Projects;
using SylaZa.Domain.Cookies;

namespace SylaZa.Application.Cookies
{
    /// <summary>The cookie jars, kept per collection.</summary>
    public interface ICookieJarStore
    {
        /// <summary>The jar kept for a collection.</summary>
        Task<CookieJar> ReadAsync(SavedProjectId collection, CancellationToken cancellationToken);

        /// <summary>Keeps a collection's jar.</summary>
        Task WriteAsync(SavedProjectId collection, CookieJar jar, CancellationToken cancellationToken);

        /// <summary>Forgets a collection's jar.</summary>
        Task RemoveAsync(SavedProjectId collection, CancellationToken cancellationToken);
    }
}
