using HiTeach5_Activity;
using HT_ARM;
using System.Windows;
using System.Windows.Media.Imaging;

namespace HT_Mate
{
    /// <summary>
    /// Photo entry for one seat; either bi is already loaded or LocalPicPath points to a file
    /// loaded on demand.
    /// </summary>
    public class stdPicInfo
    {
        public string SeatID { get; set; }
        public BitmapImage bi { get; set; }
        public string LocalPicPath { get; set; }
    }

    /// <summary>
    /// Extension MemberInfo with Score
    /// </summary>
    public class extMemberInfo
    {
        /// <summary>
        /// MemberInfo
        /// </summary>
        public MemberInfo mbemberInfo { get; set; }

        /// <summary>
        /// Score of Group
        /// </summary>
        public int ScoreWithGrp { get; set; }

        /// <summary>
        /// Interaction Ranking Score, 榜上有名分數的兌換比率
        /// </summary>
        public double InteractScore { get; set; }
    }
}
