/*
 * Version identifier of an object and its optional first version date.
 */
using System;

namespace FendaVia.Em2s
{
    public interface IVersionableObject
    {
        int VersionId { get; set; }

        DateTime? FirstVersionDate { get; set; }
    }
}
