using System;
using System.Threading.Tasks;

namespace Recorders_Tool
{
    public static class Tools
    {
        public static void Download_iActiveVideo(string url, string destFile) { throw new NotImplementedException("Step 11"); }
        public static Task MergeVideo(string recordFolder) { throw new NotImplementedException("Step 11"); }
        public static bool GetSnapshot(string videoFile, int durationSeconds) { throw new NotImplementedException("Step 11"); }
        public static void OpenStreamPlayer() { throw new NotImplementedException("Step 11"); }
    }
}
