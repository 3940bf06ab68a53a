/*
 * Names the three reporter kinds: Cli, Json and JUnit.
 */
namespace SylaZa.Cli.Running;

internal enum ReporterKind { Cli, Json, JUnit }
