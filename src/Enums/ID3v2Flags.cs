/*
 * Combinable flags that occupy the top three bits (7, 6, 5) of one byte.
 */
using System;

namespace MediaFileInfo.Enums
{
    [Flags]
    public enum ID3v2Flags
    {
        Unsynchronisation = 1 << 7,
        ExtendedHeader = 1 << 6,
        Experimental = 1 << 5
    }
}
