/*
 * Media category of an item; default(Filetype) is Video because Video is 0.
 */
namespace MediaFileInfo.Enums
{
    public enum Filetype
    {
        Video = 0,
        Audio = 1,
        Document = 2,
        Software = 3
    }
}
