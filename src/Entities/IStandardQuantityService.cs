/*
 * Returns the standard quantity for any enum value passed in.
 */
using System;

namespace FendaVia.Em2s.Entities
{
    public interface IStandardQuantityService
    {
        StandardQuantity GetStandardQuantity(Enum type);

    }
}
