using System;
using System.Collections.Generic;
using System.IO;
using HT_ARM;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HT_Mate.Tests
{
    /// <summary>Points the work folder at a temp folder and loads the text packs once per run.</summary>
    public static class TestEnv
    {
        public static readonly string WorkFolder;

        static TestEnv()
        {
            WorkFolder = Path.Combine(Path.GetTempPath(), "HT_Mate.Tests." + Environment.ProcessId);
            Directory.CreateDirectory(WorkFolder);
            Environment.SetEnvironmentVariable("HT_WORKFOLDER", WorkFolder);
            HiTeachEnvironment.Init();
            HiTeachMultiLang.InitML(new List<string> { "HiTeachARM", "HiTeachRoster" });
        }

        public static void Ensure() { }
    }
}
