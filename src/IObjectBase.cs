using System;

namespace FendaVia.Em2s
{
    /// <summary>
    /// This contract define the basic properties of the entities. All entities must conform to this contract.
    /// </summary>
    public interface IObjectBase: IIdentifiable<Guid>
    {
        /// <summary>
        /// Settable Guid identifier; implementers must allow assignment after construction.
        /// </summary>
        Guid Id { get; set; }
    }
}
