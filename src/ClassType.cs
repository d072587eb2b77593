/*
 * Keeps three class-type flags in one inherited bit value, each set and read through its own fixed
 * bit index: local class uses bit 0, teacher class bit 1 and school class bit 2.
 */
using HT_ARM;
namespace HT_Mate {
    /// <summary>
    /// 用于標記班級類型的class
    /// 以BitValue實現
    /// 加入新類型須注意
    /// 1.	建立選項開關
    /// 2.	建立判斷
    /// 3.	更改預設判斷條件
    /// </summary>
    class ClassType : bitValue {
        /// <summary>
        /// Seeds all flags at once from the given integer instead of setting them one by one.
        /// </summary>
        public ClassType(int ClassLevel) {
            setBitValue(ClassLevel);
        }

        /// <summary>
        /// A new type needs its own index above 2 so its setter and getter do not collide with
        /// these three.
        /// </summary>
        public void setLocalClass(bool b) {
            if (b)
                setBitTo1(0);
            else
                setBitTo0(0);
        }

        public bool isLocalClass() {
            return getBit(0);
        }

        public void setTeacherClass(bool b) {
            if (b)
                setBitTo1(1);
            else
                setBitTo0(1);
        }

        public bool isTeacherClass() {
            return getBit(1);
        }

        public void setSchoolClass(bool b) {
            if (b)
                setBitTo1(2);
            else
                setBitTo0(2);
        }

        public bool isSchoolClass() {
            return getBit(2);
        }
    }

}
