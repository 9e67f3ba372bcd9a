/*
 * How entity references resolve: Default (0) or Lazy (1).
 */
namespace FendaVia.Em2s.Entities;

public enum EntityReferenceResolutionType
{
    Default,
    Lazy
}
