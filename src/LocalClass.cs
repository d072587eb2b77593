/*
 * Opens the roster report in HT_ARMR2. When no window titled R2MainTitle exists it starts
 * HT_ARMR2.exe with the argument "R2"; otherwise it sends that window a WM_COPYDATA message
 * carrying "startRosterReport" with dwData 100.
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
    public class LocalClass
    {
        public static void startRosterReport()
        {
            IntPtr hd = User32.FindWindow(null, HiTeachLink.R2MainTitle);
            // FindWindow returns a zero handle when no window matches, so isProcess is true when a
            // new process has to be started.
            bool isProcess = (hd.ToInt32() == 0);
            if (isProcess)
            {
                Process.Start("HT_ARMR2.exe","R2");
            }
            else
            {
                User32.COPYDATASTRUCT cd4R2;
                string message = "startRosterReport";
                byte[] messageBytes = System.Text.Encoding.Default.GetBytes(message);
                int len = messageBytes.Length;
                cd4R2.dwData = (IntPtr)100;
                cd4R2.lpData = message;
                // cbData counts the Encoding.Default bytes plus one for the terminating zero.
                cd4R2.cbData = len + 1;
                User32.SendMessage(hd, (int)User32.WM.COPYDATA, 0, ref cd4R2);
            }
        }
    }
}
