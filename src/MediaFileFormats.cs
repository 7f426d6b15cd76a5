using System.ComponentModel;

namespace MediaFileInfo
{
    public class MediaFileFormats
    {
        #region
        [DefaultValue(true)]
        public bool IsMP3 { get; set; }
        [DefaultValue(true)]
        public bool IsMKV { get; set; }
        [DefaultValue(true)]
        public bool IsWMA { get; set; }
        [DefaultValue(true)]
        public bool IsWMV { get; set; }
        [DefaultValue(true)]
        public bool IsAVI { get; set; }
        [DefaultValue(true)]
        public bool IsMP4 { get; set; }
        [DefaultValue(true)]
        public bool IsOGG { get; set; }
        [DefaultValue(true)]
        public bool IsDOC { get; set; }
        [DefaultValue(true)]
        public bool IsPDF { get; set; }
        #endregion
    }
}
