/*
 * Bit flags for an object's tracking state, with values 1, 2, 4 and 8.
 */
using System;

namespace FendaVia.Em2s.Data
{
    [Flags]
    internal enum ObjectTrackState
    {
        None = 1,
        Add = None << 1,
        Update = Add << 1,
        Delete = Update << 1
    }
}
