/*
 * Four image kinds; none is 0, so it is the default value.
 */
namespace MediaFileInfo.FileFormats.Asf
{
    public enum ImageTypes
    {
        none,
        bmp,
        jpeg,
        gif
    }
}
