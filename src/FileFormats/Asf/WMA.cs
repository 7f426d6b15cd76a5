using MediaFileInfo.Enums;

namespace MediaFileInfo.FileFormats.Asf
{
	/// <summary>
	/// Reads the tags of a Windows Media Audio (ASF) file.
	/// </summary>
	public class WMA : AsfReader
	{
		public WMA(MediaStream stream)
			: base(stream, Filetype.Audio)
		{
		}
	}
}
