using System.IO;
using System.Linq;
using System.Text;
using MediaFileInfo.Enums;

namespace MediaFileInfo
{
	/// <summary>
	/// A class that handles ID3v1 (and v1.1) Tags.
	/// </summary>
	public class Id3v1 : ITagReader
	{
		#region Fields
		/// <summary>
		/// The size of an ID3v1 tag (in bytes).
		/// </summary>
		private const uint Size = 128;
		/// <summary>
		/// The Id3v1 Tag Identifier
		/// </summary>
		private static readonly string TagIdentifier = "TAG";
		/// <summary>
		/// The stream to read the Tag from.
		/// </summary>
		private MediaStream stream;
		#endregion
		public Id3v1(MediaStream stream)
		{
			this.stream = stream;
		}
		/// <summary>
		/// Determines if the opened file contains an ID3v1 tag or not.
		/// </summary>
		/// <value><c>true</c> if this instance has tag; otherwise, <c>false</c>.</value>
		public bool HasTag
		{
			get
			{
				if (stream.Length < Size)
					return false;

				stream.Seek(-(Size), SeekOrigin.End);
				return stream.ReadText(3, EncodingTypes.Ascii) == TagIdentifier;
			}
		}
		/// <summary>
		/// Read the ID3v1 tag data.
		/// </summary>
		/// <returns>The ID3v1 Tag Data, or <c>null</c> if there is no tag.</returns>
		public MediaFileInfo ReadTag()
		{
            if (!HasTag)
                return null;
            MediaFileInfo info = new MediaFileInfo() { Mediatype = Filetype.Audio };
			#region Tag reading
			stream.Seek(-125, SeekOrigin.End);
			info.Title = stream.ReadText(30, EncodingTypes.UTF8);

			stream.Seek(-95, SeekOrigin.End);
			info.Artist = stream.ReadText(30, EncodingTypes.UTF8);

			stream.Seek(-65, SeekOrigin.End);
			info.Album = stream.ReadText(30, EncodingTypes.UTF8);

			stream.Seek(-35, SeekOrigin.End);
			info.Year = stream.ReadText(4, EncodingTypes.UTF8);

			stream.Seek(-31, SeekOrigin.End);
			info.Comment = stream.ReadText(28, EncodingTypes.UTF8);

			stream.Seek(-2, SeekOrigin.End);
			info.TrackNumber = stream.ReadByte();
			#endregion
            info.Filename = stream.Name;
            info = Helpers.InjectFilename(info);
            stream.Close();
			return info;
		}
	}
}
