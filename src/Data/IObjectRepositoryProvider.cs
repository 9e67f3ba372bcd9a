/*
 * Disposable object store with criteria search, add, update and delete, and a separate Commit
 * step.
 */
using System;

namespace FendaVia.Em2s.Data
{
    internal interface IObjectRepositoryProvider : IDisposable
    {
        IObjectBase[] Find(ObjectCriteria criteria);
        void Add(IObjectBase @object);
        void Update(IObjectBase @object);
        void Delete(IObjectBase @object);
        void Commit();
    }
}
