namespace SylaZa.Ui.Components.Runs;

/// <summary>
/// An environment the dialog may scope the schedule to — the id persisted
/// on the entity and the name the dialog displays.
/// </summary>
public sealed record ScheduleEnvironment(Guid Id, string Name);
