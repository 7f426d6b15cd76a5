using System;
using System.IO;
using System.Text;
using MediaFileInfo.Enums;

namespace MediaFileInfo.FileFormats.Asf
{
	/// <summary>
	/// Reads the header objects of an ASF file, the part that <c>WMA</c> and <c>WMV</c> share.
	/// </summary>
	public abstract class AsfReader
	{
		#region Fields
		private static readonly Guid HeaderObject = new Guid("75B22630-668E-11CF-A6D9-00AA0062CE6C");
		private static readonly Guid FilePropertiesObject = new Guid("8CABDCA1-A947-11CF-8EE4-00C00C205365");
		private static readonly Guid ContentDescriptionObject = new Guid("75B22633-668E-11CF-A6D9-00AA0062CE6C");
		private static readonly Guid ExtendedContentDescriptionObject = new Guid("D2D0A440-E307-11D2-97F0-00A0C95EA850");
		/// <summary>
		/// The size of the Header Object's own fields (GUID, size, object count, two reserved bytes).
		/// </summary>
		private const int HeaderSize = 30;

		protected readonly MediaStream stream;
		protected readonly BinaryReader reader;
		private readonly Filetype mediatype;
		#endregion

		protected AsfReader(MediaStream stream, Filetype mediatype)
		{
			this.stream = stream;
			this.mediatype = mediatype;
			reader = new BinaryReader(stream, Encoding.Unicode, true);
		}

		#region Methods
		/// <summary>
		/// Read the details from the objects of the ASF header.
		/// </summary>
		/// <returns>The details, or <c>null</c> if the file does not start with an ASF Header Object.</returns>
		public MediaFileInfo Load()
		{
			stream.Seek(0, SeekOrigin.Begin);

			if (stream.Length < HeaderSize || ReadGuid() != HeaderObject)
				return null;

			MediaFileInfo info = new MediaFileInfo() { Mediatype = mediatype, Filename = stream.Name };

			reader.ReadUInt64();
			uint objectCount = reader.ReadUInt32();
			stream.Seek(HeaderSize, SeekOrigin.Begin);

			for (uint i = 0; i < objectCount && stream.Position < stream.Length; i++)
			{
				long start = stream.Position;
				Guid id = ReadGuid();
				long size = (long)reader.ReadUInt64();

				if (id == FilePropertiesObject)
					ReadFileProperties(info);
				else if (id == ContentDescriptionObject)
					ReadContentDescription(info);
				else if (id == ExtendedContentDescriptionObject)
					ReadExtendedContentDescription(info);
				else
					ReadObject(id, info);

				stream.Seek(start + size, SeekOrigin.Begin);
			}

			return info;
		}

		protected Guid ReadGuid()
		{
			return new Guid(reader.ReadBytes(16));
		}

		/// <summary>
		/// Read a header object that the ASF files share no reading of; the stream stands after its GUID and size.
		/// </summary>
		protected virtual void ReadObject(Guid id, MediaFileInfo info)
		{
		}

		private void ReadFileProperties(MediaFileInfo info)
		{
			// File ID, File Size, Creation Date, Data Packets Count
			stream.Seek(40, SeekOrigin.Current);
			ulong playDuration = reader.ReadUInt64();
			reader.ReadUInt64(); // Send Duration
			ulong preroll = reader.ReadUInt64();

			long totsec = ((long)(playDuration / 10000) - (long)preroll) / 1000;
			info.Length = string.Format("{0}:{1:00}", totsec / 60, totsec % 60);
		}

		private void ReadContentDescription(MediaFileInfo info)
		{
			int titleLength = reader.ReadUInt16();
			int authorLength = reader.ReadUInt16();
			// Copyright, Description and Rating lengths
			stream.Seek(6, SeekOrigin.Current);

			info.Title = stream.ReadText(titleLength, EncodingTypes.UTF_16);
			info.Artist = stream.ReadText(authorLength, EncodingTypes.UTF_16);
		}

		private void ReadExtendedContentDescription(MediaFileInfo info)
		{
			int count = reader.ReadUInt16();

			for (int i = 0; i < count; i++)
			{
				string name = stream.ReadText(reader.ReadUInt16(), EncodingTypes.UTF_16);
				int type = reader.ReadUInt16();
				string value = ReadValue(type, reader.ReadUInt16());

				switch (name)
				{
					case ("WM/AlbumTitle"):
						info.Album = value;
						break;
					case ("WM/Year"):
						info.Year = value;
						break;
					case ("WM/TrackNumber"):
						int trackNumber = 0;
						int.TryParse(value, out trackNumber);
						info.TrackNumber = trackNumber;
						break;
					case ("WM/Genre"):
						info.Genre = value;
						break;
				}
			}
		}

		/// <summary>
		/// Read a descriptor value as the type it has: a UTF-16LE string, BOOL, DWORD, QWORD or WORD.
		/// </summary>
		private string ReadValue(int type, int length)
		{
			if (type == 0)
				return stream.ReadText(length, EncodingTypes.UTF_16);

			byte[] value = stream.ReadData(length).ToArray();

			switch (type)
			{
				case (2):
					return (BitConverter.ToUInt32(value, 0) != 0).ToString();
				case (3):
					return BitConverter.ToUInt32(value, 0).ToString();
				case (4):
					return BitConverter.ToUInt64(value, 0).ToString();
				case (5):
					return BitConverter.ToUInt16(value, 0).ToString();
				default:
					return null;
			}
		}
		#endregion
	}
}
