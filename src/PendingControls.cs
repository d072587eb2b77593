using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using HiTeach5_Activity;

namespace HT_Mate
{
    public enum MaterialShowMode { normal, selfpaced }

    public enum EvaluationShowMode { open, execute }

    public enum CAShowType { Groups, Integral, Interactive }


    public class WinMsgDialog : Window
    {
        public enum MsgType { error, MT_YesNo, Q, INFO, information }
        public enum BtnType { YesOnly, BT_Custom, YESNO, twobtn }

        public bool isYesClick { get; private set; }
        public bool isOp1Check { get; private set; }
        public bool isRetry { get; private set; }

        public WinMsgDialog(MsgType msgType, BtnType btnType, string message, List<string> texts) { throw new NotImplementedException("Step 8"); }
        public void setWindowHeight(int height) { throw new NotImplementedException("Step 8"); }
        public void setOptContList(List<string> options) { throw new NotImplementedException("Step 8"); }
    }

    public class WinShowMessage : Window
    {
        public WinShowMessage(string message, string second) { throw new NotImplementedException("Step 8"); }
    }

    public class ucIES5LoginBtn : UserControl
    {
        public ucIES5LoginBtn() { throw new NotImplementedException("Step 8"); }
        public void setIES5LoginName(string loginName) { throw new NotImplementedException("Step 8"); }
        public void setIES5LoginInfo(string loginName, string loginPictureUrl) { throw new NotImplementedException("Step 8"); }
    }

    public class ucAuthorizationCheck : UserControl
    {
        public ucAuthorizationCheck(bool isChecked) { throw new NotImplementedException("Step 8"); }
        public void setISChecked(bool isChecked) { throw new NotImplementedException("Step 8"); }
    }

    public class ucError : UserControl
    {
        public ucError(bool isError) { throw new NotImplementedException("Step 8"); }
    }

    public class ucSokDateInfo : UserControl
    {
        public ucSokDateInfo(string dateText) { throw new NotImplementedException("Step 8"); }
    }

    public class SokBtnEventArgs : RoutedEventArgs
    {
        public SokRecButtonInfo eventData { get; private set; }

        public SokBtnEventArgs(SokRecButtonInfo eventData)
        {
            this.eventData = eventData;
        }
    }
}

namespace HT_Mate.Utility
{
    public class UILock
    {
        public void showWaitCover(bool show, Grid cover) { throw new NotImplementedException("Step 8"); }
    }

}

namespace HT_Mate.Item
{
    public class WinTreeView : Window
    {
        public WinTreeView() { throw new NotImplementedException("Step 8"); }
        public void setTreeView(TreeView tv, string sasUrl) { throw new NotImplementedException("Step 8"); }
        public void setTopMost(bool topMost) { throw new NotImplementedException("Step 8"); }
    }

    public static class TreeViewHelper
    {
        public static void LoadJsonToTreeView(TreeView tv, string json, string blobUri) { throw new NotImplementedException("Step 8"); }
    }
}

namespace HT_Mate.Classes { }
namespace HT_Mate.Windows { }
namespace HT_DBTools { }
namespace HT_Utils { }
namespace HT_Share { }
namespace Activityini_Panel { }
namespace TeacherAssistant { }
