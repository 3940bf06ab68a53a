using DomainVisualization = SylaZa.Domain.Scripts.Visualization;
using ContractVisualization = SylaZa.Contracts.Scripts.ScriptVisualization;

namespace SylaZa.Application.Scripts;

/// <summary>
/// The one place the domain form of one send’s visualization — what the script emitted — becomes its contract
/// form for the dispatcher’s boundary.
/// </summary>
internal static class VisualizationTranslation
{
    /// <summary>
    /// A null visualization, when the script emitted none, stays null across the boundary.
    /// </summary>
    public static ContractVisualization? ToContract(DomainVisualization? visualization)
        => visualization is null ? null : new ContractVisualization { Template = visualization.Template, Data = visualization.Data };
}
