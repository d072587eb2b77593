/*
 * Starts HT_ARMR2.exe with no arguments when no window titled R2MainTitle exists. Otherwise it
 * sends that window a WM_COPYDATA message carrying "startARM" and dwData 100 instead of starting a
 * second copy.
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
    public class ARMR2
    {
        public static void startUI()
        {
            IntPtr hd = User32.FindWindow(null, HiTeachLink.R2MainTitle);
            // FindWindow returns a zero handle when no window matches, so isProcess is true when a
            // new process has to be started.
            bool isProcess = (hd.ToInt32() == 0);
            if (isProcess)
            {
                Process.Start("HT_ARMR2.exe");
            }
            else
            {
                User32.COPYDATASTRUCT cd4R2;
                string message = "startARM";
                byte[] messageBytes = System.Text.Encoding.Default.GetBytes(message);
                int len = messageBytes.Length;
                cd4R2.dwData = (IntPtr)100;
                cd4R2.lpData = message;
                // cbData is the Encoding.Default byte length plus one for the terminating zero.
                cd4R2.cbData = len + 1;
                User32.SendMessage(hd, (int)User32.WM.COPYDATA, 0, ref cd4R2);
            }
        }
    }
}
