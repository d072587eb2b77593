using HiTeach5_Activity;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace HT_Mate
{
    /// <summary>
    /// WinClassroomAssistant.xaml 的互動邏輯
    /// Hosts one classroom-assistant panel for the class, chosen by CAShowType: Groups is the roll
    /// call (group tabs, member photos, QR code), Integral the points, Interactive the interaction
    /// ranking. Each panel has its own exit and snapshot buttons, which close this window.
    /// </summary>
    public partial class WinClassroomAssistant : Window
    {
        /// <summary>
        /// With ci null the panels use TeacherAssistant.H5AI.ClassList[0]. stuListId is not read;
        /// the panels work from ci alone.
        /// </summary>
        public WinClassroomAssistant(CAShowType showType, ClassItem ci, string stuListId)
        {
            InitializeComponent();
            UserControl uc;
            switch (showType)
            {
                case CAShowType.Integral: uc = new ucCAIntegral(this, ci); break;
                case CAShowType.Interactive: uc = new ucCAInteractive(this, ci); break;
                default: uc = new ucCARollCall(this, ci); break;
            }
            gridPanel.Children.Add(uc);
        }

        /// <summary>
        /// A panel's snapshot button raises this with the PNG it wrote, then closes the window.
        /// </summary>
        public event WinClassroomAssistantRC.OnFilePasteEventHandler OnImagePasteEvent;

        public void RaiseFilePasteEvent(List<string> fileList, bool isCollate = false, ECollateType eCollateType = ECollateType.blackone, List<SimpleMemberInfo> memberInfoList = null, double scale = 1)
        {
            if (OnImagePasteEvent != null)
                OnImagePasteEvent.Invoke(fileList, isCollate, eCollateType, memberInfoList, scale);
        }
    }
}
