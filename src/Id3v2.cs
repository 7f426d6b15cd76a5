/*
 * Parses an ID3v2 tag at the start of a stream into a MediaFileInfo. ReadTag checks for the
 * marker, then reads the version, flags and syncsafe size in that order, because each read
 * advances the shared stream position. It then skips any extended header and walks the frames,
 * passing each listed frame to AddFrame, which decodes it into the matching field. The stream is
 * closed after reading, and Version, Flags and Length are set as side effects.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using MediaFileInfo.Enums;

namespace MediaFileInfo
{
	public class Id3v2
	{
		#region Fields

		public static readonly string TagIdentifier = "ID3";

		private MediaStream stream;
		#endregion // Fields
		/// <summary>
		/// Set by ReadTag; Length starts as the header's tag size and shrinks by any extended
		/// header.
		/// </summary>
		public System.Version Version { get; private set; }
		public ID3v2Flags Flags { get; private set; }
		public int Length { get; private set; }

		#region Constructors
		public Id3v2(MediaStream stream)
		{
			this.stream = stream;
		}
		#endregion

		#region Methods
		/// <summary>
		/// Determines if an ID3 version 2 tag is present at the start of this file.
		/// </summary>
		/// <value><c>true</c> if this instance has tag; otherwise, <c>false</c>.</value>
		public bool HasTag
		{
			get
			{
				// Seeking here moves the shared position, and ReadTag relies on it ending just
				// after the three marker bytes, where the version bytes begin.
				stream.Seek(0, SeekOrigin.Begin);
				return stream.ReadText(3, EncodingTypes.Ascii) == TagIdentifier;
			}
		}
		/// <summary>
		/// Read the ID3v2 Tag Data.
		/// </summary>
		/// <returns>The ID3v2 Tag Data, or <c>null</c> if there is no tag.</returns>
		public MediaFileInfo ReadTag()
		{
            if (!HasTag)
                return null;
            MediaFileInfo info = new MediaFileInfo() { Mediatype = Filetype.Audio };
            // The two version bytes form 2.major.revision, so bytes 3 and 0 give 2.3.0;
            // Version.Minor therefore holds the ID3v2 major number that every later branch tests.
            ReadVersion();

			ReadFlags();

			ReadLength();

			// An extended header comes before the frames; ID3v2.3 counts it without its 4-byte size
			if (Version.Minor > 2 && (Flags & ID3v2Flags.ExtendedHeader) != 0)
			{
				// Example: a v2.3 size field of 6 excludes itself, so the header is 10 bytes, and
				// after the 4 already read, 6 are skipped; a v2.4 field of 6 includes itself, so 2
				// are skipped.
				int extendedLength = Convert.ToInt32(stream.ReadUInt(4)) + (Version.Minor == 3 ? 4 : 0);
				stream.Seek(extendedLength - 4, SeekOrigin.Current);
				Length -= extendedLength;
			}

			ReadFrames(stream, Length, info);

            info.Filename = stream.Name;
            info = Helpers.InjectFilename(info);
            stream.Close();
            return info;
		}

        /// <summary>
        /// Read Frames from an ID3v2 tag.
        /// </summary>
        /// <param name="Data">The top-level encoded stream.</param>
        /// <param name="Length">The length of the Frames to be read.</param>
        /// <returns>The info filled with the values of the frames.</returns>
        private MediaFileInfo ReadFrames(MediaStream Data, int Length, MediaFileInfo info)
        {
            string Frame = string.Empty;
            int FrameLength = -1;
            FrameFlags fFlags = 0;
            byte nextByte = 0;

            // ID3v2.2 uses three-byte IDs and sizes with no flags, giving a six-byte header; later
            // versions use four-byte IDs and sizes plus two flag bytes, ten in all.
            int FieldSize = Version.Minor == 2 ? 3 : 4;
            int HeaderSize = FieldSize == 3 ? 6 : 10;

            while (Length > HeaderSize)
            {
                nextByte = Data.ReadByte();

                // Zero bytes are treated as padding: each one is consumed and counted off the
                // remaining length.
                if (nextByte == 0)
                    Length--;
                else
                {
                    Data.Seek(-1, SeekOrigin.Current);

                    Frame = Data.ReadText(FieldSize, EncodingTypes.Ascii);

                    if (FieldSize == 3)
                        Frame = Helpers.Get4LetterID3v2ID(Frame);

                    // For v2.4 the raw size is then decoded as syncsafe, e.g. raw 0x201 becomes
                    // 2·128 + 1 = 257.
                    FrameLength = Convert.ToInt32(Data.ReadUInt(FieldSize));

                    // ID3v2.4 frame sizes are syncsafe: seven bits a byte
                    if (Version.Minor == 4)
                        FrameLength = (FrameLength & 0x7F) | (FrameLength >> 1 & 0x3F80) | (FrameLength >> 2 & 0x1FC000) | (FrameLength >> 3 & 0xFE00000);

                    if (FieldSize == 4)
                        fFlags = (FrameFlags)Data.ReadUInt(2);
                    else
                        fFlags = 0;

                    // Saving the position after the header lets the loop jump to the next frame no
                    // matter how much AddFrame consumed.
                    long preframePosition = Data.Position;

                    if (Length > 268435456)
                        throw new FileLoadException("This file contains a frame that has more than 256MB data. This is not valid for ID3.");

                    // Either failure aborts the whole tag read with FileLoadException rather than
                    // skipping the frame.
                    if (FrameLength < 0 || FrameLength > Length)
                        throw new FileLoadException("This file contains a frame that is larger than the remaining ID3 tag data.");

                    if (Helpers.IsAddable(Frame))
                        AddFrame(Frame, fFlags, stream, FrameLength, info);

                    Data.Position = preframePosition + FrameLength;

                    // Each frame costs its data plus its header, e.g. a 20-byte v2.3 frame costs
                    // 30; the loop stops once no room for another header remains.
                    Length -= FrameLength + HeaderSize;
                }
            }
            return info;
        }

        /// <summary>
        /// Read an ID3v2 frame and store its value in the info.
        /// </summary>
        /// <param name="FrameID">The identifier for this frame.</param>
        /// <param name="Length">The length of the frame.</param>
        /// <param name="Data">The raw data of the frame.</param>
        /// <returns><c>true</c>.</returns>
        public bool AddFrame(string FrameID, FrameFlags Flags, MediaStream Data, int Length, MediaFileInfo info)
        {
            // Filled only by the APIC branch and read only by the APIC case below.
            MemoryStream APICBytes = null;

            // APIC framing should not be decoded as Strings.
            // Therefore, this frame must be decoded slightly differently from the rest
            if (FrameID == "APIC")
            {
                EncodingTypes FrameEncoding;
                // Picture frames are read as an encoding byte, one skipped byte, the image format
                // text (two more ASCII bytes for v2.2, a terminated string otherwise), one more
                // byte, a description, and finally the image bytes, with Length decremented for
                // each single byte read.
                FrameEncoding = (EncodingTypes)Data.ReadByte();
                Length--;
                Data.ReadByte(); //MimeType

                Length--;

                // ID3v2.2 names the image format in three letters, with no terminator
                if (Version.Minor == 2)
                    Data.ReadText(2, EncodingTypes.Ascii, ref Length, false);
                else
                    Data.ReadText(Length, EncodingTypes.Ascii, ref Length, true);

                Data.ReadByte();

                Length--;

                Data.ReadText(Length, FrameEncoding, ref Length, true);

                APICBytes = Data.ReadData(Length);
            }

            EncodingTypes Encoding = (EncodingTypes)Data.ReadByte();

            string tagDataString = string.Empty;

            Length--;

            tagDataString = Data.ReadText(Length, Encoding, ref Length, true);

            // The stored value was read with the frame's own encoding; frames whose ID starts with
            // W read their remainder as ASCII.
            if(!FrameID.StartsWith("W"))
                Data.ReadText(Length, Encoding);
            else
                Data.ReadText(Length, EncodingTypes.Ascii);

            // TBPM, TDRL and TEXT pass IsAddable but have no case here, so they are read and then
            // dropped.
            switch (FrameID)
            {
                #region Album
                case ("TALB"):
                {
                    info.Album = tagDataString;
                    break;
                }
                #endregion
                #region Composer
                case ("TCOM"):
                {
                    info.Composer = tagDataString;
                    break;
                }
                #endregion
                #region Title
                case ("TIT2"):
                {
                    info.Title = tagDataString;
                    break;
                }
                #endregion
                #region Language
                case ("TLAN"):
                {
                    info.Language = tagDataString;
                    break;
                }
                #endregion
                #region Artist
                case ("TPE1"):
                {
                        // TPE1 overwrites only with non-empty text, and TPE2 fills Artist only
                        // while it is empty, so the lead artist wins whatever the frame order.
                        if (tagDataString != null && tagDataString != string.Empty)
                       info.Artist = tagDataString;
                        break;
                }
                #endregion
				#region Artist Fallback
                case ("TPE2"):
                {
                    if (string.IsNullOrEmpty(info.Artist))
                        info.Artist = tagDataString;
                    break;
                }
				#endregion
                #region TrackNumber
                case ("TRCK"):
                {
                    int trackNumber = 0;
                    // Example: "3/12" keeps "3"; text that fails to parse leaves the track number
                    // at 0.
                    if (tagDataString.Contains('/'))
                        tagDataString = tagDataString.Split('/').First();
                    int.TryParse(tagDataString, out trackNumber);
                    info.TrackNumber = trackNumber;
                    break;
                    #endregion
                }
                #region Year
                case ("TYER"):
                {
                    info.Year = tagDataString;
                    break;
                    #endregion
                }
                #region Duration
                case ("TLEN"):
                {
                    // TLEN is in milliseconds: "215000" gives 215 s, shown as "3:35"; zero or
                    // unparseable text is stored as it was read.
                    int ms = 0;
                    int.TryParse(tagDataString, out ms);
                    int totsec = ms / 1000;
                    int mins = totsec / 60;
                    int sec = totsec % 60;

                    if (ms != 0)
                        info.Length = string.Format("{0}:{1:00}", mins, sec);
                    else
                        info.Length = tagDataString;
                    break;
                }
                #endregion
                #region Publisher
                case ("TPUB"):
                {
                    info.Publisher = tagDataString;
                    break;
                }
                #endregion
                #region Cover Art
                case ("APIC"):
                {
                    info.Picture = APICBytes.ToArray();
                    break;
                    #endregion
                }
            }

            return true;
        }
        #endregion
        /// <summary>
        /// Read the size of the tag from the header.
        /// </summary>
        private void ReadLength()
        {
            int size = 0;

            // Four size bytes each contribute seven bits, with multipliers 128³, 128², 128 and 1;
            // bytes 00 00 02 01 give 2·128 + 1 = 257.
            for (int i = 2097152; i >= 1; i /= 128)
            {
                byte result = stream.ReadByte();
                if (result > 128)
                    throw new DataMisalignedException(result.ToString() + " is invalid for ID3 byte size");
                size += result * i;
            }

            Length = size;
        }

        private void ReadVersion()
        {
            Version = new Version("2." + stream.ReadByte().ToString() + '.' + stream.ReadByte().ToString());
        }

        private void ReadFlags()
        {
            // A single flags byte; ReadTag tests it for the extended-header bit.
            Flags = (ID3v2Flags)stream.ReadByte();
        }
    }
}
