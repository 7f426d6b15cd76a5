using System;
using System.IO;
using MediaFileInfo.Enums;

namespace MediaFileInfo
{
	/// <summary>
	/// A read-only file stream with the reads that the tag readers need.
	/// Reads that run past the end of the file give what there is.
	/// </summary>
	public class MediaStream : FileStream
	{
		public MediaStream(string path)
			: base(path, FileMode.Open, FileAccess.Read, FileShare.Read)
		{
		}

		#region Methods
		/// <summary>
		/// Read one byte, or 0 at the end of the file.
		/// </summary>
		public new byte ReadByte()
		{
			return (byte)Math.Max(base.ReadByte(), 0);
		}
		/// <summary>
		/// Read a big-endian unsigned number of <paramref name="count"/> bytes.
		/// </summary>
		public uint ReadUInt(int count)
		{
			uint value = 0;

			for (int i = 0; i < count; i++)
				value = (value << 8) | ReadByte();

			return value;
		}
		/// <summary>
		/// Read <paramref name="length"/> bytes as text; the text ends at the first NUL.
		/// </summary>
		public string ReadText(int length, EncodingTypes encoding)
		{
			string text = Helpers.GetEncoding(encoding).GetString(ReadData(length).ToArray());
			int end = text.IndexOf('\0');

			return end < 0 ? text : text.Substring(0, end);
		}
		/// <summary>
		/// Read a text up to and over its terminator (one zero byte, or a zero pair for UTF-16),
		/// but at most <paramref name="maxLength"/> bytes, and take the bytes read off <paramref name="length"/>.
		/// A UTF-16 byte-order mark is dropped; FE FF makes the text big-endian.
		/// </summary>
		public string ReadText(int maxLength, EncodingTypes encoding, ref int length, bool isTerminated)
		{
			int unitSize = encoding == EncodingTypes.UTF_16 || encoding == EncodingTypes.UTF_16BE ? 2 : 1;
			MemoryStream text = new MemoryStream();

			for (int read = 0; read + unitSize <= maxLength && Position < Length; read += unitSize)
			{
				byte[] unit = ReadData(unitSize).ToArray();
				length -= unit.Length;

				if (isTerminated && Array.TrueForAll(unit, value => value == 0))
					break;

				if (read == 0 && unit.Length == 2)
				{
					if (unit[0] == 0xFE && unit[1] == 0xFF)
					{
						encoding = EncodingTypes.UTF_16BE;
						continue;
					}
					if (unit[0] == 0xFF && unit[1] == 0xFE)
						continue;
				}

				text.Write(unit, 0, unit.Length);
			}

			return Helpers.GetEncoding(encoding).GetString(text.ToArray());
		}
		/// <summary>
		/// Read <paramref name="length"/> bytes.
		/// </summary>
		public MemoryStream ReadData(int length)
		{
			byte[] data = new byte[Math.Max(length, 0)];
			int read = ReadAtLeast(data, data.Length, false);

			return new MemoryStream(data, 0, read);
		}
		#endregion
	}
}
