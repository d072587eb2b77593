/*
 * Small helpers over files, config, URLs, hashing, network state, the browser and Win32 window
 * messaging, plus a generator of time-ordered 64-bit ids. Several are thin wrappers that add no
 * checks, so exceptions of the wrapped calls reach the caller unchanged. Only Snowflake keeps
 * state across calls: the last millisecond used and a sequence counter, both guarded by one lock
 * per instance.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace HT_ARM
{
    public static class FileTools
    {
        public static void AppendAllText(string path, string text)
        {
            File.AppendAllText(path, text);
        }
    }

    public static class Test
    {
        /// <summary>Test features of the windows are on when config TEST/ON is 1.</summary>
        public static bool isTestOn()
        {
            // readHTConfig trims the value, but the match is exact, so only 1 turns the test
            // features on; values such as "true" or "yes" leave them off.
            return HiTeachEnvironment.readHTConfig("TEST", "ON") == "1";
        }
    }

    public class ToolLibUri
    {
        private readonly Uri uri;

        public bool URLCreateResult { get; private set; }

        public ToolLibUri(string url)
        {
            // When the URL is not absolute, TryCreate leaves uri null and URLCreateResult false;
            // getIP needs URLCreateResult to be true.
            URLCreateResult = Uri.TryCreate(url, UriKind.Absolute, out uri);
        }

        /// <summary>The address part of the URL (scheme, host and port) that a visitor types in.</summary>
        public string getIP()
        {
            return uri.GetLeftPart(UriPartial.Authority);
        }
    }

    public static class MD5Helper
    {
        /// <summary>Base64 MD5 of the file, in the form blob storage reports as Content-MD5.</summary>
        public static string getFileMD5B64Str(string path)
        {
            // The whole file is read through the stream; the 16-byte hash becomes a 24-character
            // base64 string.
            using (FileStream fs = File.OpenRead(path))
                return Convert.ToBase64String(MD5.HashData(fs));
        }
    }

    public static class HWMonitor
    {
        public static bool IsNetworkAvailable()
        {
            // This is true when any network interface is up, and says nothing about whether a
            // given server can be reached.
            return NetworkInterface.GetIsNetworkAvailable();
        }
    }

    /// <summary>64-bit ids: 41 bits of milliseconds, 5 bits data centre, 5 bits worker, 12 bits sequence.</summary>
    public class Snowflake
    {
        /// <summary>
        /// Timestamps count milliseconds from this UTC epoch; 41 bits hold about 69.7 years of
        /// them.
        /// </summary>
        private static readonly DateTime epoch = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private readonly long workerId, datacenterId;
        private long lastMs = -1, sequence;
        private readonly object idLock = new object();

        public Snowflake(int workerId, int datacenterId)
        {
            // Only the low 5 bits are kept, so ids run 0 to 31 and a worker id of 33 becomes 1.
            this.workerId = workerId & 0x1F;
            this.datacenterId = datacenterId & 0x1F;
        }

        public long GetId()
        {
            lock (idLock)
            {
                long ms = (long)(DateTime.UtcNow - epoch).TotalMilliseconds;
                if (ms == lastMs)
                {
                    // The sequence wraps after 4096 ids in one millisecond; on wrapping to 0, the
                    // loop spins until the clock passes lastMs, so no id repeats within the same
                    // millisecond.
                    sequence = (sequence + 1) & 0xFFF;
                    if (sequence == 0)
                        while (ms <= lastMs) ms = (long)(DateTime.UtcNow - epoch).TotalMilliseconds;
                }
                else sequence = 0;
                lastMs = ms;
                // Example: ms 1000, data centre 1, worker 2 and sequence 3 give 4194304000 +
                // 131072 + 8192 + 3 = 4194443267.
                return (ms << 22) | (datacenterId << 17) | (workerId << 12) | sequence;
            }
        }
    }

    public static class SystemIO
    {
        public static long CalculateDirectorySize(string dir)
        {
            long size = 0;
            // Files in all subfolders are counted, and GetFiles throws when dir does not exist.
            foreach (string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                size += new FileInfo(f).Length;
            return size;
        }

        public static void delDirAndFiles(string dir)
        {
            // Deletes the folder with everything under it, and does nothing when it is missing.
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }

        public static void delFilesOfDir(string dir)
        {
            if (!Directory.Exists(dir)) return;
            // Only files directly in dir are removed; subfolders and their contents stay.
            foreach (string f in Directory.GetFiles(dir)) File.Delete(f);
        }
    }

    /// <summary>
    /// Stand-in: the R script package (Rst.dll) is encrypted and this project holds no decoder for
    /// it. DecryptFile decodes nothing; it always throws.
    /// </summary>
    public static class ToolLibDesCrypt
    {
        public static void DecryptFile(string encryptedFile, string outFile)
        {
            throw new NotSupportedException("ToolLibDesCrypt is a stand-in: the encrypted script package " + encryptedFile + " cannot be decoded here.");
        }
    }

    public static class BrowserUtility
    {
        /// <summary>Opens the URL with the system's default handler.</summary>
        public static void BrowUrl(string url)
        {
            // UseShellExecute must be true for a URL to open in the default browser instead of
            // being started as a program file.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }

    public static class TaskTools
    {
        public static Task Delay(int milliseconds)
        {
            return Task.Delay(milliseconds);
        }
    }

    public static class User32
    {
        public enum WM { COPYDATA = 0x004A }

        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            /// <summary>
            /// The string is marshalled as a single-byte ANSI string, and cbData has to be set by
            /// the caller to match its byte length.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }

        /// <summary>
        /// FindWindow returns IntPtr.Zero when no window matches, and a null argument matches any
        /// class or title.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// SendMessage waits until the target window has handled the message, so a hung receiver
        /// blocks the caller.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, int wParam, ref COPYDATASTRUCT lParam);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
