/*
 * Reads an Ogg Vorbis file page by page, rebuilding its first two packets from the lacing values,
 * which may run across pages. The first packet must be a Vorbis identification header, or Load
 * returns null. The second packet, if it is the comment header, fills the tags. The length comes
 * from the granule position of the last page divided by the sample rate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MediaFileInfo.Enums;

namespace MediaFileInfo.FileFormats.Ogg
{
	/// <summary>
	/// Reads the tags of an Ogg Vorbis file.
	/// </summary>
	public class Ogg
	{
		#region Fields
		private static readonly string PageIdentifier = "OggS";
		private static readonly string VorbisIdentifier = "vorbis";

		private readonly MediaStream stream;
		private readonly BinaryReader reader;
		#endregion

		public Ogg(MediaStream stream)
		{
			this.stream = stream;
			// leaveOpen is true so the reader never disposes the caller's stream; BinaryReader
			// reads little-endian, as Ogg stores its numbers.
			reader = new BinaryReader(stream, Encoding.UTF8, true);
		}

		#region Methods
		/// <summary>
		/// Read the Vorbis comments and the length.
		/// </summary>
		/// <returns>The tag data, or <c>null</c> if the file does not start with an Ogg page that carries a Vorbis identification header.</returns>
		public MediaFileInfo Load()
		{
			// packets holds finished packets; packet gathers the bytes of the current one, which
			// may span segments and pages.
			List<byte[]> packets = new List<byte[]>();
			MemoryStream packet = new MemoryStream();
			long granulePosition = 0;

			stream.Seek(0, SeekOrigin.Begin);

			// At the end of the file ReadText returns fewer than four characters, so the loop ends
			// at the last complete page or at any non-page bytes.
			while (stream.ReadText(4, EncodingTypes.Ascii) == PageIdentifier)
			{
				// Version, Header Type
				stream.Seek(2, SeekOrigin.Current);
				// Overwritten on every page, so after the loop it holds the last page's granule
				// position, which is the total sample count used for the length.
				granulePosition = reader.ReadInt64();
				// Serial Number, Page Sequence Number, Checksum
				stream.Seek(12, SeekOrigin.Current);
				// The segment count byte is followed by that many lacing values, one byte each.
				byte[] segments = reader.ReadBytes(reader.ReadByte());

				if (packets.Count >= 2)
				{
					// Once both header packets are complete, page bodies are skipped by their
					// summed lacing values; only granule positions are still read.
					stream.Seek(segments.Sum(segment => segment), SeekOrigin.Current);
					continue;
				}

				foreach (byte segment in segments)
				{
					packet.Write(reader.ReadBytes(segment));

					// A lacing value below 255 ends a packet; 255 means the packet continues,
					// possibly on the next page. For example, lacing 255 then 47 gives one
					// 302-byte packet.
					if (segment < 255)
					{
						packets.Add(packet.ToArray());
						packet.SetLength(0);
					}
				}

				// Checked after every page while fewer than two packets are complete, so the first
				// page must already finish the identification packet.
				if (packets.Count == 0 || !IsVorbisHeader(packets[0], 1))
					return null;
			}

			// A file that does not start with "OggS" never enters the loop.
			if (packets.Count == 0)
				return null;

			MediaFileInfo info = new MediaFileInfo() { Mediatype = Filetype.Audio, Filename = stream.Name };

			// Without a comment header, the tags stay unset but the length is still filled in.
			if (packets.Count > 1 && IsVorbisHeader(packets[1], 3))
				ReadComments(packets[1], info);

			// The sample rate is the 32-bit value at byte 12 of the identification packet; for
			// example, 2,866,500 samples at 44100 Hz give 65 s, which is "1:05".
			long totsec = granulePosition / BitConverter.ToUInt32(packets[0], 12);
			info.Length = string.Format("{0}:{1:00}", totsec / 60, totsec % 60);

			return info;
		}

		/// <summary>
		/// Determines if a packet is the Vorbis header of the given type (1 identification, 3 comment).
		/// </summary>
		private static bool IsVorbisHeader(byte[] packet, byte type)
		{
			// A length over 16 makes sure the sample-rate bytes 12 to 15 exist before Load reads
			// them.
			return packet.Length > 16 && packet[0] == type &&
				Encoding.ASCII.GetString(packet, 1, VorbisIdentifier.Length) == VorbisIdentifier;
		}

		private static void ReadComments(byte[] packet, MediaFileInfo info)
		{
			// Skips the type byte and "vorbis" (7 bytes), so reading starts at the vendor length.
			BinaryReader comments = new BinaryReader(new MemoryStream(packet, 1 + VorbisIdentifier.Length, packet.Length - 1 - VorbisIdentifier.Length));
			// Vendor
			comments.ReadBytes(comments.ReadInt32());
			uint count = comments.ReadUInt32();

			for (uint i = 0; i < count; i++)
			{
				string comment = Encoding.UTF8.GetString(comments.ReadBytes(comments.ReadInt32()));
				// Only the first '=' splits name from value, so a value may itself contain '='.
				int separator = comment.IndexOf('=');

				if (separator < 0)
					continue;

				string value = comment.Substring(separator + 1);

				// Field names match case-insensitively, so "title" and "Artist" are read too; a
				// repeated name keeps its last value.
				switch (comment.Substring(0, separator).ToUpperInvariant())
				{
					case ("TITLE"):
						info.Title = value;
						break;
					case ("ARTIST"):
						info.Artist = value;
						break;
					case ("ALBUM"):
						info.Album = value;
						break;
					case ("DATE"):
						info.Year = value;
						break;
					case ("TRACKNUMBER"):
						int trackNumber = 0;
						// "2/9" gives 2; a value that does not parse leaves 0.
						int.TryParse(value.Split('/').First(), out trackNumber);
						info.TrackNumber = trackNumber;
						break;
					case ("GENRE"):
						info.Genre = value;
						break;
				}
			}
		}
		#endregion
	}
}
