using System;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s
{
    /// <summary>
    /// This contract define the basic properties of the entities. All entities must conform to this contract.
    /// </summary>
    public interface IEntityBase: IObjectBase, IVersionableObject
    {
        string Name { get; set; }

        string Mnemonic { get; set; }

        string Description { get; set; }

        Guid? ParentId { get; set; }

        /// <summary>
        /// Needs the application and returns the results, unlike context-based validation, which
        /// reports through AddError.
        /// </summary>
        ObjectValidationResults Validate(IConfigurationApplication application);
    }
}
