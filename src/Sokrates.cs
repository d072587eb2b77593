/*
 * Static entry point for observation features. It holds one shared WinObservation window and the
 * current SokClassInfo, forwards event handlers, class start and finish notices and API calls to
 * that window, and keeps small values (record-status text, maximum count, agent set) for other
 * code to read back. In this class, setBaseInfo and changeSchool are what hand SokClassInfo to the
 * window. It also finds RESTfulTest folders beside the running executable and runs a bundled
 * Rscript.exe on a scoring script, returning what the script prints.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using HT_DBTools;
using static HT_ARM.HiTeachMultiLang;

// ies. sok share class information
// 1. loginClass form ies to HT_Mate
// 2. get Sok QRCode
// 3. start classAPI to get courses.students.ies api
//
namespace HT_Mate
{
    public class Sokrates
    {
        static SokClassInfo sokClassInfo = null;
        /// <summary>
        /// Created when the type is first used and never reassigned in this class, so the null
        /// checks below always find it present.
        /// </summary>
        static WinObservation winObservation = new WinObservation();
        /// <summary>
        /// Set from ClassStarted and ClassFinished calls.
        /// </summary>
        static bool isSokClass = false;
        private static gene.agent_set agent_set { get; set; }
        /// <summary>
        /// Public read/write access to the private agent_set property; both refer to the same
        /// stored value.
        /// </summary>
        public static gene.agent_set agent_set0
        {
            get { return agent_set; }
            set { agent_set = value; }
        }

        public static void changeSchool(SokClassInfo SokratesClassInfo)
        {
            // Unlike setBaseInfo, this also asks the window to refresh its school details after
            // the new info is stored.
            sokClassInfo = SokratesClassInfo;
            winObservation.sokClassInfo = SokratesClassInfo;
            if (winObservation != null)
            {
                winObservation.updateSchoolInfo();
            }
        }

        public static void CallObsAPI(string id_token, string sn_shcool_id, string host_now)
        {
            if (winObservation != null)
            {
                winObservation.CallObsAPI(id_token, sn_shcool_id, host_now);
            }
        }


        public static int getRunningJobs()
        {
            if (winObservation == null) return 0;
            // Reads a static list on the WinObservation type, so the count covers all class IDs
            // listed there, not one window instance.
            if (WinObservation.RunningClassIDList == null) return 0;
            return WinObservation.RunningClassIDList.Count;
        }

        /// <summary>
        /// Filled only through setRecordStatus; it starts empty.
        /// </summary>
        public static string HT5RecordStatusStr = string.Empty;

        public static string getObsComments()
        {
            if (winObservation != null)
            {
                return winObservation.getObsComments();
            }
            return null;
        }

        public static void setBaseInfo(SokClassInfo SokratesClassInfo)
        {
            sokClassInfo = SokratesClassInfo;
            winObservation.sokClassInfo = SokratesClassInfo;
        }

        // 點 Sok 進入 SJ
        public static void setSocBrowseStartEvent(RoutedEventHandler SokBrowseStart)
        {
            // Each set...Event method passes the handler straight to the same window.
            winObservation.setSocBrowseStartEvent(SokBrowseStart);
        }

        public static void setSocClassStartEvent(RoutedEventHandler SokClassStart)
        {
            winObservation.setSocClassStartEvent(SokClassStart);
        }

        public static void setSocClassStopEvent(RoutedEventHandler SokClassStop)
        {
            winObservation.setSocClassStopEvent(SokClassStop);
        }

        public static void setSocRecTestEvent(RoutedEventHandler SokRecTestStart)
        {
            winObservation.setSocRecTestEvent(SokRecTestStart);

        }
        public static void setClearSocratesEvent(RoutedEventHandler ClearSocrates)
        {
            winObservation.setClearSocratesEvent(ClearSocrates);
        }


        public static void setSocGetRecStsEvent(RoutedEventHandler SokGetRecSts)
        {
            // This one forwards to setSocRecStsEvent, whose name differs from this method's.
            winObservation.setSocRecStsEvent(SokGetRecSts);
        }

        public static void setRecordStatus(string RecordStatusStr)
        {
            HT5RecordStatusStr = RecordStatusStr;
        }

        public static void setSocrateNumbers(int nbrs)
        {
            //An Sokrates Number is given. We need to add the Nbr to the Manage form.

            try
            {
                // Any exception thrown while the window shows the number is swallowed, so a
                // display failure never reaches the caller.
                if (winObservation != null)
                    winObservation.showSocratesNbrs(nbrs);
            }
            catch
            {

            }
        }


        static int _maxNbrs = 0;
        public static void setSocrateMaxNumbers(int maxNbrs)
        {
            try
            {
                // Stored for getSocrateMaxNumbers; the value is 0 until this is first called.
                _maxNbrs = maxNbrs;
            }
            catch
            {

            }
        }

        public static int getSocrateMaxNumbers()
        {
            return _maxNbrs;
        }

        public static SokClassInfo getSokClassInfo()
        {
            return sokClassInfo;
        }

        public static void showUI()
        {
            if (winObservation != null)
            {
                // Refreshes the window's displayed info before it is shown, so it reflects the
                // latest stored state.
                winObservation.updateInfo();
                winObservation.ShowDialog();
            }
        }

        public static void ClassStarted(string ClassID, bool isSokratesClass)
        {
            // Overwritten on every start, true or false, whereas ClassFinished only ever sets it
            // to true.
            isSokClass = isSokratesClass;
            if (winObservation != null)
                winObservation.ClassStarted(ClassID, isSokratesClass);
        }

        /// <summary>
        /// Prepares the lesson-record update that the deferred upload row of ClassFinished carries.
        /// </summary>
        public static void updateLessonLecord(string lesson_id, HiTeach5_Activity.ActivityInfo ai, gene.ies_set ies_set01)
        {
            // Blocks the caller until the IES5 update finishes, with no cancellation possible. A
            // failure surfaces from Wait as an AggregateException.
            IES5.updateLessonLecord(lesson_id, ai, ies_set01, System.Threading.CancellationToken.None).Wait();
        }

        public static void ClassFinished(string ClassID, bool isSokratesClass, HiTeach5_Activity.ActivityInfo ai, gene.ies_set ies_set01, HiTeach5_Activity.EScope ies5scope = HiTeach5_Activity.EScope.School)
        {
            // Only a true value is recorded, so once a Sokrates class has finished, the flag stays
            // true until ClassStarted resets it.
            if (isSokratesClass)
                isSokClass = isSokratesClass;

            if (winObservation != null)
            {
                // The finish data must reach the window before ClassFinished, which is why the two
                // calls come in this order.
                winObservation.setClassFinishData(ClassID, ai, ies_set01);
                winObservation.ClassFinished(ClassID, isSokratesClass, ies5scope);
            }                
        }

        public static void ClassFinished(string ClassID, bool isSokratesClass, HiTeach5_Activity.EScope ies5scope = HiTeach5_Activity.EScope.School)
        {
            if (isSokratesClass)
                isSokClass = isSokratesClass;

            if (winObservation != null)
                winObservation.ClassFinished(ClassID, isSokratesClass, ies5scope);
        }

        public static void SokRecTestFinished(string strRecDev)
        {
            winObservation.H5RecordTestFinish(strRecDev);
        }

        public static void IES5LoginInfoChanged()
        {
            winObservation.IES5LoginInfoChanged();
        }

        public static string getRFdr()
        {
            // The base folder is the directory of the running process's main module, not the
            // current working directory.
            string appPath = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);

            return Path.Combine(appPath, "RESTfulTest");
        }

        public static string getRouputFdr()
        {
            string appPath = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);

            return Path.Combine(appPath, "RESTfulTest\\output");
        }

        public static string getRrawdataFdr()
        {
            string appPath = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);

            return Path.Combine(appPath, "RESTfulTest\\rawdata");
        }

        public static string getRsrcFdr()
        {
            string appPath = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);

            return Path.Combine(appPath, "RESTfulTest\\src");
        }


        public static string run_Rscript(string srcFdr, string SokDataType)
        {
            // Maps the UI language to a code passed as the R script's first argument. Any language
            // not listed keeps the default "404".
            string langCode = "404";
            switch (HT_ARM.HiTeachEnvironment.Lang)
            {
                case "zh-TW":
                    langCode = "404";
                    break;
                case "zh-CN":
                    langCode = "804";
                    break;
                case "en-US":
                    langCode = "809";
                    break;
            }

            // Double quotes and trailing backslashes are removed so the folder name cannot end the
            // quoted argument early or escape its closing quote. For example, "data\" becomes
            // "data".
            string safeSrcFdr = (srcFdr ?? string.Empty).Replace("\"", string.Empty).TrimEnd('\\');
            string appPath = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
            var rpath = Path.Combine(appPath, "RESTfulTest\\Portable\\App\\R-Portable\\bin\\Rscript.exe");
            // Produces the quoted script path
            // appPath\RESTfulTest\<folder>\teldadex5_local_score_ht.R followed by the language
            // code, the quoted folder name and the quoted data type.
            var scriptpath = "\"" + Path.Combine(appPath, "RESTfulTest\\" + safeSrcFdr + "\\" + "teldadex5_local_score_ht.R") + "\" " + langCode + " " + QuoteArg(safeSrcFdr) + " " + QuoteArg(SokDataType);

            var workingDir = Path.Combine(appPath, "RESTfulTest\\Portable\\App\\R-Portable\\bin\\");

            string output = RunRScript(rpath, scriptpath, workingDir);
            Console.WriteLine(output);

            return output;
        }

        private static string QuoteArg(string value)
        {
            // Applies the same quote and trailing-backslash stripping to any argument before
            // wrapping it in quotes. A null value becomes "".
            return "\"" + (value ?? string.Empty).Replace("\"", string.Empty).TrimEnd('\\') + "\"";
        }


        private static string RunRScript(string rpath, string scriptpath, string wrkDir)
        {
            var parameters = new List<string>();

            try
            {
                // wrkDir ends with a backslash, so Path.GetDirectoryName returns the bin folder
                // itself. parameters is empty, so Arguments is the script string plus a trailing
                // space.
                var start = new System.Diagnostics.ProcessStartInfo()
                {
                    FileName = rpath,
                    WorkingDirectory = Path.GetDirectoryName(wrkDir),
                    Arguments = scriptpath + " " + string.Join(" ", parameters),
                    RedirectStandardOutput = true,
                    CreateNoWindow = true,
                    UseShellExecute = false

                };
                string result;
                using (var process = new System.Diagnostics.Process { StartInfo = start })
                {
                    process.Start();
                    // Reads standard output until the process closes it, which in effect waits for
                    // the script to finish. Standard error is not redirected, so its text is not
                    // part of the result.
                    result = process.StandardOutput.ReadToEnd();
                }
                return result;
            }
            catch (Exception ex)
            {
                // Failures such as a missing Rscript.exe are written to the console and produce an
                // empty string, so callers cannot tell a failure from a script that printed
                // nothing.
                Console.WriteLine(ex.ToString());
                return string.Empty;
            }
        }
    }
    
    /// <summary>
    /// Plain data holder for the current observation session. Sokrates stores it and hands the same
    /// object to the observation window through setBaseInfo or changeSchool.
    /// </summary>
    public class SokClassInfo
    {
        public System.Windows.Media.ImageBrush ImgBrushSokQrCode { get; set; }

        ////sokrate place before String Sokrates Code
        public string Code { get; set; }
        public string Pin { get; set; }
        public string SokratesUrl { get; set; }

        public bool isRecSok { get; set; }

        //import form ies form class card and then package class item from ies, because do not need ies.
        public HiTeach5_Activity.ClassItem ci { get; set; }

        //ies. app vdo device record type
        public bool sokapp { get; set; }
        public bool sokvdo { get; set; }
        public bool ezs { get; set; }

        //ies. sok share class information
        public String sn_shcool_id { get; set; }
        public String sn_shcool_name { get; set; }
    }
}
