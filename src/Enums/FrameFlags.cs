/*
 * Combinable flag bits within a 16-bit value: three in the high byte (bits 15 to 13) and three in
 * the low byte (bits 7 to 5).
 */
using System;

namespace MediaFileInfo.Enums
{
    [Flags]
    public enum FrameFlags
    {
        TagAlterPreservation = 1 << 15,
        FileAlterPreservation = 1 << 14,
        ReadOnly = 1 << 13,
        Compression = 1 << 7,
        Encryption = 1 << 6,
        GroupingIdentity = 1 << 5
    }
}
