/*
 * Carries the repository context together with the command builder chosen for it, so the provider
 * and its query builders get both through one argument. Both values are required, and neither can
 * change after construction.
 */
namespace FendaVia.Em2s.Data.Sql;

using System.Data.Common;

internal sealed class SqlObjectRepositoryProviderContext
{
    private readonly ISqlObjectRepositoryProviderCommandBuilder commandBuilder;

    private readonly ObjectRepositoryContext repositoryContext;

    public SqlObjectRepositoryProviderContext(ObjectRepositoryContext repositoryContext, ISqlObjectRepositoryProviderCommandBuilder commandBuilder)
    {
        ValidationHelper.IsNotNull(repositoryContext, "repositoryContext");
        ValidationHelper.IsNotNull(commandBuilder, "commandBuilder");

        this.repositoryContext = repositoryContext;
        this.commandBuilder = commandBuilder;
    }

    public ObjectRepositoryContext RepositoryContext
    {
        get
        {
            return this.repositoryContext;
        }
    }

    public ISqlObjectRepositoryProviderCommandBuilder CommandBuilder
    {
        get
        {
            return this.commandBuilder;
        }
    }
}
