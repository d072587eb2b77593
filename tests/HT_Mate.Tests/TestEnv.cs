using System;
using System.Collections.Generic;
using System.IO;
using gene;
using HT_ARM;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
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

        /// <summary>The service stand-in that .ci/run starts (stubs/ServiceStub).</summary>
        public static readonly string StubUrl = Environment.GetEnvironmentVariable("HT_STUB_URL") ?? "http://127.0.0.1:5080";

        private static readonly HttpClient http = new HttpClient();

        /// <summary>The login record that the sign-in stand-in gives the teacher.</summary>
        public static ies_set SignIn(string loginId = "t001")
        {
            var resp = http.PostAsync(StubUrl + "/signin", new StringContent("{\"login_id\":\"" + loginId + "\"}")).Result;
            return JsonConvert.DeserializeObject<ies_set>(resp.Content.ReadAsStringAsync().Result);
        }

        /// <summary>What the stand-in has received so far.</summary>
        public static JObject StubState()
        {
            return JObject.Parse(http.GetStringAsync(StubUrl + "/_state").Result);
        }
    }
}
