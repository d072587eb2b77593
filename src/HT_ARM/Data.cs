using System;

namespace HT_ARM
{
    /// <summary>A set of on/off flags held in one int; bit n is the value 1 &lt;&lt; n.</summary>
    public class bitValue
    {
        public static class CtrlPtr
        {
            public const int None = 0;
        }

        private int value;

        public void setBitValue(int v) { value = v; }

        public void setBitTo1(int bit) { value |= 1 << bit; }

        public void setBitTo0(int bit) { value &= ~(1 << bit); }

        public bool getBit(int bit) { return (value & (1 << bit)) != 0; }
    }

    /// <summary>A class of the local roster database.</summary>
    public class localGroupInfo
    {
        public int GroupID { get; set; }
        public string Class { get; set; }
        public int MemberCount { get; set; }
        public int GroupCount { get; set; }
        /// <summary>5: synced from the cloud roster.</summary>
        public int GroupType { get; set; }
    }

    /// <summary>A student of a local class.</summary>
    public class localStudentInfo
    {
        public string MemberID { get; set; }
        /// <summary>The roster's own id of the student.</summary>
        public string StudentID { get; set; }
        public string name { get; set; }
        public int seatId { get; set; }
        public string schoolId { get; set; }
        public int groupId { get; set; }
        public string groupName { get; set; }
    }

    /// <summary>A window that follows the teacher's login through HiTeachLink.</summary>
    public interface SystemLink
    {
        void IES5LoginInfoChanged();
    }
}
