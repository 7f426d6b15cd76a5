/*
 * Contract for a reader that reports whether a tag exists and returns parsed media info.
 */
namespace MediaFileInfo
{
    public interface ITagReader
    {
        bool HasTag { get; }
        MediaFileInfo ReadTag();
    }
}
