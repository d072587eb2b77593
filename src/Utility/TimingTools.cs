using System.Diagnostics;

namespace HT_Mate.Utility
{
    /// <summary>Lets an action through at most once per interval.</summary>
    public class TimingTools
    {
        private Stopwatch sw;

        /// <summary>True on the first call and when ms have passed since the last true; that call restarts the count.</summary>
        public bool isElapsedOver(int ms)
        {
            if (sw != null && sw.ElapsedMilliseconds < ms)
                return false;
            sw = Stopwatch.StartNew();
            return true;
        }
    }
}
