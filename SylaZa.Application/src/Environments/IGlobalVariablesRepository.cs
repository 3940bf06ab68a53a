/*
 * Declares reading and saving of global variables, which are read back as a stored form but saved
 * as plain globals.
 */
using System.Threading;
using System.Threading.Tasks;
using SylaZa.Domain.Environments;

namespace SylaZa.Application.Environments
{
    /// <summary>The global variables, kept apart from any collection.</summary>
    public interface IGlobalVariablesRepository
    {
        Task<StoredGlobalVariables> ReadAsync(CancellationToken cancellationToken);

        Task SaveAsync(GlobalVariables globals, CancellationToken cancellationToken);
    }
}
