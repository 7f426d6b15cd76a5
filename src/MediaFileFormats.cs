/*
 * Holds one on/off switch per supported file kind, each starting true; the DefaultValue attributes
 * match those initializers, so tools that honour DefaultValue treat true as the unchanged state.
 */
using System.ComponentModel;

namespace MediaFileInfo
{
    public class MediaFileFormats
    {
        #region
        [DefaultValue(true)]
        public bool IsMP3 { get; set; } = true;
        [DefaultValue(true)]
        public bool IsMKV { get; set; } = true;
        [DefaultValue(true)]
        public bool IsWMA { get; set; } = true;
        [DefaultValue(true)]
        public bool IsWMV { get; set; } = true;
        [DefaultValue(true)]
        public bool IsAVI { get; set; } = true;
        [DefaultValue(true)]
        public bool IsMP4 { get; set; } = true;
        [DefaultValue(true)]
        public bool IsOGG { get; set; } = true;
        [DefaultValue(true)]
        public bool IsDOC { get; set; } = true;
        [DefaultValue(true)]
        public bool IsPDF { get; set; } = true;
        #endregion
    }
}
