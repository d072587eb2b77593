/*
 * Shows the DSM program. When no window titled DSMMainTitle exists it starts HT5DSM.exe; otherwise
 * it sends that window a WM_COPYDATA "show" message with dwData 100 and brings it to the front.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Diagnostics;
using HT_DBTools;
using HT_ARM;
using System.Net.Sockets;

namespace HT_Mate
{
    public class SubSystem
    {
        public static void startDSM()
        {
            IntPtr hd = User32.FindWindow(null, HiTeachLink.DSMMainTitle);
            // A zero handle from FindWindow means no window matched, so isProcess is true when the
            // executable has to be launched.
            bool isProcess = (hd.ToInt32() == 0);
            if (isProcess)
            {
                Process.Start("HT5DSM.exe");
            }
            else
            {
                User32.COPYDATASTRUCT cd4DSM;
                string message = "show";
                byte[] messageBytes = System.Text.Encoding.Default.GetBytes(message);
                int len = messageBytes.Length;
                cd4DSM.dwData = (IntPtr)100;
                cd4DSM.lpData = message;
                cd4DSM.cbData = len + 1;
                User32.SendMessage(hd, (int)User32.WM.COPYDATA, 0, ref cd4DSM);
                // The window is brought to the foreground only when it already existed; a newly
                // started process is left to show itself.
                User32.SetForegroundWindow(hd);
            }
        }
    }
}
