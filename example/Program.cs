/*
 * Signs the teacher in, hands the login record to the library through the link file, and then
 * shows a window of buttons that each drive one library call. The POST to /signin runs
 * synchronously before any window exists. Its response text is parsed into login and also written
 * unchanged to HT5.json, which HiTeachLink.connect reads when opened with projId "HT5". The
 * buttons share the static classItem and ai: picking a roster fills both, starting the lesson
 * stamps ai, and ending it reads the record number that starting set, so roster, start and end are
 * meant to run in that order.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using gene;
using HiTeach5_Activity;
using HT_ARM;
using HT_Mate;
using Newtonsoft.Json;

namespace HostExample
{
    /// <summary>
    /// Does the host program's part: signs in (stand-in service, STUB_URL, default
    /// http://127.0.0.1:5080), writes the login record to HiTeachLink/HT5.json in the work folder,
    /// and offers one button per entry point of the library.
    /// </summary>
    public static class Program
    {
        private static ies_set login;
        private static ClassItem classItem;
        private static readonly ActivityInfo ai = new ActivityInfo();

        [STAThread]
        public static void Main(string[] args)
        {
            string stub = Environment.GetEnvironmentVariable("STUB_URL") ?? "http://127.0.0.1:5080";
            // The first command-line argument is the login id; without one, t001 is sent.
            string loginId = args.Length > 0 ? args[0] : "t001";
            string json = new HttpClient().PostAsync(stub + "/signin", new StringContent("{\"login_id\":\"" + loginId + "\"}")).Result.Content.ReadAsStringAsync().Result;
            login = JsonConvert.DeserializeObject<ies_set>(json);
            Directory.CreateDirectory(HiTeachLink.LinkFolder);
            // The raw response text is written, not a re-serialized login, so the link file holds
            // exactly what the service returned.
            File.WriteAllText(Path.Combine(HiTeachLink.LinkFolder, "HT5.json"), json);

            StackPanel panel = new StackPanel { Margin = new Thickness(12) };
            add(panel, "Pick a class roster", () => { classItem = new IES5(40).getRoster(); if (classItem != null) { ai.ClassList.Clear(); ai.ClassList.Add(classItem); } });
            add(panel, "Pick a teaching material", () => MessageBox.Show(JsonConvert.SerializeObject(new IES5().getMaterial(new[] { "pptx", "hte" }))));
            add(panel, "Pick an exam paper", () => MessageBox.Show(JsonConvert.SerializeObject(new IES5().getEvaluation())));
            add(panel, "Start the lesson", () =>
            {
                // The record number is the local time as 14 digits, year down to second, so two
                // starts within one second get the same number and therefore the same report
                // folder.
                ai.ActivityRecordNumber = DateTime.Now.ToString("yyyyMMddHHmmss");
                ai.ActivityName = "Example lesson";
                ai.StartDateTime = DateTime.Now;
                // A static readonly field cannot be passed by ref, so ClassStarted gets a local
                // variable instead.
                ActivityInfo lesson = ai;
                TeacherAssistant.ClassStarted(ref lesson, null, "1234", "ch1", "http://127.0.0.1:5080/join?pin=1234");
            });
            // classItem is only set by the roster button, so this button expects a roster to have
            // been picked first.
            add(panel, "Classroom assistant", () => new WinClassroomAssistant(CAShowType.Groups, classItem, classItem.StuListID).ShowDialog());
            add(panel, "Observation class", () =>
            {
                Sokrates.setBaseInfo(new SokClassInfo { Code = "ch1", Pin = "1234", SokratesUrl = "http://127.0.0.1:5080/sok/join", sn_shcool_id = login.school_now });
                Sokrates.showUI();
            });
            add(panel, "End the lesson and write the report", () =>
            {
                ai.EndDateTime = DateTime.Now;
                TeacherAssistant.ClassFinished();
                // The report folder is ActivityRecords/<record number> under the work folder, with
                // an IES subfolder created before GenBaseJson writes into it.
                string folder = Path.Combine(HiTeachEnvironment.ARFolder, ai.ActivityRecordNumber);
                Directory.CreateDirectory(Path.Combine(folder, "IES"));
                BlobSyncHelper.GenBaseJson(ai, folder);
                MessageBox.Show(folder);
            });
            // Run blocks until the window closes, and every button action runs on this STA thread.
            new Application().Run(new Window { Title = "Host example - " + login.login_name, Width = 320, SizeToContent = SizeToContent.Height, Content = panel });
        }

        private static void add(StackPanel panel, string text, Action action)
        {
            Button b = new Button { Content = text, Margin = new Thickness(0, 0, 0, 8), Padding = new Thickness(6) };
            b.Click += (s, e) => action();
            panel.Children.Add(b);
        }
    }
}
