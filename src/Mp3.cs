/*
 * Picks a reader for an MP3 stream: an ID3v2 tag at the start takes precedence over an ID3v1 tag
 * at the end, and with neither, the result is built from the file name alone.
 */
using MediaFileInfo.Enums;

namespace MediaFileInfo
{
	/// <summary>
	/// A class that uses <c>Id3v1</c> and <c>Id3v2</c> in succession.
	/// </summary>
	public class Mp3 : ITagReader
	{
		private MediaStream stream;
		private Id3v1 v1;
		private Id3v2 v2;

		public Mp3(MediaStream stream)
		{
			this.stream = stream;
			v1 = new Id3v1(stream);
			v2 = new Id3v2(stream);
		}

		public bool HasTag
		{
			get { return v1.HasTag || v2.HasTag; }
		}

		public MediaFileInfo ReadTag()
		{
			if (v2.HasTag)
				return v2.ReadTag();

			if (v1.HasTag)
				return v1.ReadTag();

            // With no tag, InjectFilename decides the result and returns null when its switches
            // supply no title or artist.
            MediaFileInfo info = new MediaFileInfo() { Mediatype = Filetype.Audio };
            info.Filename = stream.Name;
            info = Helpers.InjectFilename(info);

            return info;
        }
	}
}
