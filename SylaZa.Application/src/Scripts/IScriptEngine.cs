/*
 * Declares running a script program, which yields a ScriptProblem as its result.
 */
using System.Threading;
using System.Threading.Tasks;
using SylaZa.Contracts.Scripts;

namespace SylaZa.Application.Scripts
{
    /// <summary>Runs a script program.</summary>
    public interface IScriptEngine
    {
        Task<ScriptProblem> RunAsync(ScriptProgram program, CancellationToken cancellationToken);
    }
}
