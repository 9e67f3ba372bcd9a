namespace FendaVia.Em2s
{
    /// <summary>
    /// This contract define the properties of the entities which have a physical or administrative location.
    /// </summary>
    public interface ILocalizableEntity: IEntityBase
    {
        /// <summary>
        /// Settable location of the entity, typed as Location rather than a geometry.
        /// </summary>
        Location Location { get; set; }
    }
}
