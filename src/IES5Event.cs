/*
 * Defines four RoutedEventArgs subclasses. Each carries one read-only value that is set once in
 * its constructor: a text, a seat id, a GroupInfo or a ucMemberInfoButton. The base class is built
 * with no RoutedEvent, so the code raising the event has to set RoutedEvent before RaiseEvent.
 */
using HiTeach5_Activity;
using HT_ARM;
using HT_DBTools;
using System.Data.SQLite;
using Newtonsoft.Json;
using HT_Remote;
using gene;
using MouseEventHandler = System.Windows.Input.MouseEventHandler;
using System.Windows;

namespace HT_Mate
{
    public class IES5BtnEventArgs : RoutedEventArgs
    {
        private readonly string text;

        public string Text
        {
            get { return text; }
        }

        public IES5BtnEventArgs(string text)
        {
            this.text = text;
        }
    }

    public class PicLoadedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// The seat id is kept as a string, unlike the int seatID used in the report classes.
        /// </summary>
        private readonly string seatID;

        public string SeatID
        {
            get { return seatID; }
        }

        public PicLoadedEventArgs(string seatid)
        {
            this.seatID = seatid;
        }
    }

    public class GroupClickEventArgs : RoutedEventArgs
    {
        private readonly GroupInfo _groupInfo;

        public GroupInfo groupInfo
        {
            get { return _groupInfo; }
        }

        public GroupClickEventArgs(GroupInfo groupInfo)
        {
            _groupInfo = groupInfo;
        }
    }

    /// <summary>
    /// Hands handlers the clicked button object itself rather than values taken from it.
    /// </summary>
    public class MbrBtnClickEventArgs : RoutedEventArgs
    {
        private readonly ucMemberInfoButton _MemberInfoButton;

        public ucMemberInfoButton mbrInfoButton
        {
            get { return _MemberInfoButton; }
        }

        public MbrBtnClickEventArgs(ucMemberInfoButton mbrInfoButton)
        {
            _MemberInfoButton = mbrInfoButton;
        }
    }
}
