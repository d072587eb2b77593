using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using HiTeach5_Activity;

namespace HT_Mate
{
    public enum MaterialShowMode { normal, selfpaced }

    public enum EvaluationShowMode { open, execute }

    public enum CAShowType { Groups }


    public class SokBtnEventArgs : RoutedEventArgs
    {
        public SokRecButtonInfo eventData { get; private set; }

        public SokBtnEventArgs(SokRecButtonInfo eventData)
        {
            this.eventData = eventData;
        }
    }

    public class WinClassroomAssistant : Window
    {
        public WinClassroomAssistant(CAShowType showType, ClassItem ci, string stuListId) { throw new NotImplementedException("Step 10"); }
        public void RaiseFilePasteEvent(List<string> fileList, bool isCollate = false, ECollateType eCollateType = ECollateType.blackone, List<SimpleMemberInfo> memberInfoList = null, double scale = 1) { throw new NotImplementedException("Step 10"); }
    }

    public class ucMemberInfoButton : UserControl
    {
        public bool isExist { get; set; }
        public bool isSelect { get; set; }

        public ucMemberInfoButton(MemberInfo mi, RoutedEventHandler click) { throw new NotImplementedException("Step 10"); }
        public MemberInfo getMemberInfo() { throw new NotImplementedException("Step 10"); }
        public void resetInfo(int seatID, string name) { throw new NotImplementedException("Step 10"); }
    }
}

namespace HT_Mate.Classes { }
namespace HT_Mate.Windows { }
namespace HT_DBTools { }
namespace HT_Utils { }
namespace HT_Share { }
namespace Activityini_Panel { }
namespace TeacherAssistant { }
