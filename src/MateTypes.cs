using System.Windows;

namespace HT_Mate
{
    public enum MaterialShowMode { normal, selfpaced }

    public enum EvaluationShowMode { open, execute }

    /// <summary>The panel WinClassroomAssistant shows: roll call (Groups), points or interaction ranking.</summary>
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

// Namespaces that the files import and that supply nothing.
namespace HT_Mate.Classes { }
namespace HT_Mate.Windows { }
namespace HT_DBTools { }
namespace HT_Utils { }
namespace HT_Share { }
namespace Activityini_Panel { }
namespace TeacherAssistant { }
