/*
 * Disposable SQL persistence command that runs within a given transaction and returns an int.
 */
using System;
using System.Data.Common;

namespace FendaVia.Em2s.Data.Sql
{
    internal interface ISqlObjectRepositoryPersistanceCommand : IDisposable
    {
        int Execute(DbTransaction transaction);
    }
}
