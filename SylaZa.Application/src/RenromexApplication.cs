/*
 * Exposes the assembly containing this class, resolved once during static initialization.
 */
using System.Reflection;

namespace SylaZa.Application;

public static class RenromexApplication
{
    public static Assembly Assembly { get; } = typeof(RenromexApplication).Assembly;
}
