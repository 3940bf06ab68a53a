/*
 * Declares reading and saving of the run schedules as one whole list, along with an enum that
 * names schedule actions.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SylaZa.Domain.Runs;

namespace SylaZa.Application.Runs
{
    /// <summary>Reads and saves the run schedules.</summary>
    public interface IRunScheduleRepository
    {
        Task<IReadOnlyList<RunSchedule>> ReadAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Takes the whole list of schedules rather than a single one.
        /// </summary>
        Task SaveAsync(IReadOnlyList<RunSchedule> schedules, CancellationToken cancellationToken);
    }

    public enum ScheduleRunsAction { Create, Change, Pause, Resume, Remove }
}
