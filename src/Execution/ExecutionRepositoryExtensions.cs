using FendaVia.Em2s.Configuration;
using System.Data.Common;

namespace FendaVia.Em2s.Execution;

/// <summary>
/// Represents the extensions implemented in <see cref="IExecutionRepository"/>
/// </summary>
public static class ExecutionRepositoryExtensions
{
    /// <summary>
    /// Fills the specified object.
    /// </summary>
    /// <param name="repository">The repository.</param>
    /// <param name="obj">The object.</param>
    public static void Fill(this IExecutionRepository repository, IObjectBase obj)
    {
        // Both arguments are checked here so the failure names the argument at this call site.
        ValidationHelper.IsNotNull(repository, nameof(repository));
        ValidationHelper.IsNotNull(obj, nameof(obj));

        // The single object is wrapped as a one-element sequence and passes the same per-element
        // checks as the collection overload.
        repository.Fill(obj.AsEnumerable());
    }

    /// <summary>
    /// Saves the specified object.
    /// </summary>
    /// <param name="repository">The repository.</param>
    /// <param name="obj">The object.</param>
    public static void Save(this IExecutionRepository repository, IObjectBase obj)
    {
        ValidationHelper.IsNotNull(repository, nameof(repository));
        ValidationHelper.IsNotNull(obj, nameof(obj));

        // The single-object overload also commits, because the collection Save stages and then
        // saves changes.
        repository.Save(obj.AsEnumerable());
    }
}
