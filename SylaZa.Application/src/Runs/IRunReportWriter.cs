using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SylaZa.Domain.Runs;

namespace SylaZa.Application.Runs
{
    /// <summary>Writes a run's report.</summary>
    public interface IRunReportWriter
    {
        /// <summary>
        /// Writes the report as JSON to the destination stream.
        /// </summary>
        Task WriteJsonAsync(RunReport report, Stream destination, CancellationToken cancellationToken);

        /// <summary>Writes the report as JUnit XML.</summary>
        Task WriteJUnitAsync(RunReport report, Stream destination, CancellationToken cancellationToken);
    }
}
