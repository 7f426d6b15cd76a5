/*
 * Carries a progress snapshot: the current file number, the total file count and a percentage, all
 * set by the constructor and writable afterwards.
 */
namespace MediaFileInfo
{
    public class ProgressInfo
    {
        public int FileNumber { get; set; }
        public int FileTotal { get; set; }
        public double Percentage { get; set; }
        
        public ProgressInfo(int fileNumber, int fileTotal, double percentage)
        {
            FileNumber = fileNumber;
            FileTotal = fileTotal;
            Percentage = percentage;
        }

    }
}
