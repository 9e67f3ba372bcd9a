/*
 * Application that exposes model metadata.
 */
namespace FendaVia.Em2s.Metadata
{
    public interface IMetadataApplication
    {
        IModelMetadata Model { get; }
    }
}
