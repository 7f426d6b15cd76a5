using System;
using System.IO;
using MediaFileInfo.Enums;

namespace MediaFileInfo.FileFormats.Asf
{
	/// <summary>
	/// Reads the details of a Windows Media Video (ASF) file, with the dimensions of its video stream.
	/// </summary>
	public class WMV : AsfReader
	{
		#region Fields
		private static readonly Guid StreamPropertiesObject = new Guid("B7DC0791-A9B7-11CF-8EE6-00C00C205365");
		private static readonly Guid VideoMedia = new Guid("BC19EFC0-5B4D-11CF-A8FD-00805F5C442B");
		#endregion

		public WMV(MediaStream stream)
			: base(stream, Filetype.Video)
		{
		}

		protected override void ReadObject(Guid id, MediaFileInfo info)
		{
			if (id != StreamPropertiesObject || ReadGuid() != VideoMedia)
				return;

			// Error Correction Type, Time Offset, Type-Specific and Error Correction Data Lengths, Flags, Reserved
			stream.Seek(38, SeekOrigin.Current);
			// Encoded Image Width and Height
			info.Dimensions = string.Format("{0} x {1}", reader.ReadUInt32(), reader.ReadUInt32());
		}
	}
}
