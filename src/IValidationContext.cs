/*
 * Base validation context offering model metadata, services, and the place where errors are added.
 */
using FendaVia.Em2s.Metadata;
using System;

namespace FendaVia.Em2s
{
    public interface IValidationContext : IServiceProvider
    {
        IModelMetadata ModelMetadata { get; }

        void AddError(ObjectValidationError error);
    }
}
