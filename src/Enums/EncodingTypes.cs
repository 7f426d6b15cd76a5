/*
 * Four numbered text encoding kinds, from 0 (Ascii) to 3 (UTF8).
 */
using System.Text;

namespace MediaFileInfo.Enums
{
    public enum EncodingTypes
    {
        Ascii = 0,
        UTF_16 = 1,
        UTF_16BE = 2,
        UTF8 = 3
    }
}
