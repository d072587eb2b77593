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


    public class SokBtnEventArgs : RoutedEventArgs
    {
        public SokRecButtonInfo eventData { get; private set; }

        public SokBtnEventArgs(SokRecButtonInfo eventData)
        {
            this.eventData = eventData;
        }
    }
}

namespace HT_Mate.Classes { }
namespace HT_Mate.Windows { }
namespace HT_DBTools { }
namespace HT_Utils { }
namespace HT_Share { }
namespace Activityini_Panel { }
namespace TeacherAssistant { }
