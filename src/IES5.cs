/*
 * Runs the IES5 dialogs and lesson-record calls for HT_Mate. An IES5 instance prepares the
 * HiTeach5 environment when it is built, then opens one modal window per request (material, roster
 * or evaluation). Before each dialog it registers IES5Changed with HiTeachLink, so a login change
 * is passed on to the windows the instance holds; Dispose unregisters all three handlers. The
 * static methods build JSON bodies from a ClassItem or ActivityInfo plus the ies_set login data,
 * deserialize the service endpoint from ies_set.host_now, and call CoreService2 with the id and
 * access tokens. updateLessonLecord only builds the update body and stores it in static strings,
 * while updateLessonRecord sends a body it is given.
 */
using HiTeach5_Activity;
using HT_ARM;
using HT_Remote;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;
using ght_utils;
using gene;
using System.Net.Http;
using System.Threading;
using Microsoft.CSharp.RuntimeBinder;
using System.Runtime.CompilerServices;
using System.Text;
using System.Security.Policy;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Sas;
using System.Windows.Controls;
using System.Windows;
using System.Web;

namespace HT_Mate
{
    /// <summary>
    /// Disposing only detaches the three HiTeachLink handlers; the window fields stay set and no
    /// window is closed.
    /// </summary>
    public class IES5 : IDisposable
    {
        /// <summary>
        /// Each window field holds the last dialog of that kind opened through this instance, so
        /// IES5Changed can reach it. A null field means that dialog was never opened here.
        /// </summary>
        private WinIES5Material winMaterial;
        private WindowIESRoster windowRoster;
        private WinIESRoster winRoster;
        private WinIES5Evaluation winEvaluation;

        /// <summary>
        /// Set by the constructor and public; nothing in this class reads it.
        /// </summary>
        public int maxMbrs = 0;

        /// <summary>
        /// Only written and read through setSokratesMode and getSokratesMode in this class.
        /// </summary>
        private bool isSokratesMode = false;

        /// <summary>
        /// updateLessonLecord resets these to null and then fills them with the lesson-record body,
        /// ies_set01 serialized to JSON, and the raw host_now text that the other methods
        /// deserialize into CoreService2Info.
        /// </summary>
        public static string ies5ParamStr;
        public static string ies_setStr;
        public static string cs2ApiInfoStr;

        /// <summary>
        /// InitEnv, InitMLDB and connectHT5 run on every construction, so creating a second
        /// instance repeats this preparation.
        /// </summary>
        public IES5(int maxMbrs = 0)
        {
            this.maxMbrs = maxMbrs;

            HiTeach5Prepare.InitEnv();
            HiTeach5Prepare.InitMLDB();
            HiTeach5Prepare.connectHT5();
        }

        public void setSokratesMode(bool isSokratesMode)
        {
            this.isSokratesMode = isSokratesMode;
        }

        public bool getSokratesMode()
        {
            return isSokratesMode;
        }

        /// <summary>
        /// HiTeachLink calls this after one of the three get methods has registered it. It calls
        /// IES5LoginInfoChanged on each non-null window field in a fixed order. An exception from
        /// one window is logged to HT_Mate.txt, and the windows after it in that order are not
        /// notified of that change.
        /// </summary>
        private void IES5Changed()
        {
            try
            {
                if (winMaterial != null)
                    winMaterial.IES5LoginInfoChanged();
                if (windowRoster != null)
                    windowRoster.IES5LoginInfoChanged();
                if (winRoster != null)
                    winRoster.IES5LoginInfoChanged();
                if (winEvaluation != null)
                    winEvaluation.IES5LoginInfoChanged();
            }
            catch (Exception ex)
            {
                HiTeachEnvironment.writeLog(ex.Message, "HT_Mate.txt");
            }
        }

        /// <summary>
        /// Blocks until the material dialog closes. Returns null when the dialog fails.
        /// </summary>
        public ies_download_data getMaterial(string[] supportFileExtArray, iesviewer.whichone[] tablst0 = null, MaterialShowMode materialMode = MaterialShowMode.normal)
        {
            try
            {
                // The window is stored in the field before the handler is registered, so a login
                // change during the dialog reaches it through IES5Changed.
                winMaterial = new WinIES5Material(this, supportFileExtArray, tablst0, materialMode);
                HiTeachLink.setIes5ChangeEvent4Material(new HiTeachLink.IES5LoginInfoChange(IES5Changed));
                // ShowDialog blocks here, and seletedMaterail is read only after the window has
                // closed.
                winMaterial.ShowDialog();
            }
            catch(Exception ex)
            {
                HiTeachEnvironment.writeLog(ex.Message, "HT_Mate.txt");
                return null;
            }
            return winMaterial.seletedMaterail;
        }

        /// <summary>
        /// Blocks while the roster window is open and returns the ClassItem that window left in
        /// newClass.
        /// </summary>
        public ClassItem getRoster(CoreService2Info cs2APIInfo = null, IES5CreateLlessonParamInfos createLlessonParamInfos = null)
        {
            ClassItem newClass = null;
            // Only the exact value "OLD" picks WindowIESRoster. Any other value, including an
            // empty or missing entry, picks WinIESRoster, which is also the only one that receives
            // createLlessonParamInfos.
            string rosterUIVersion = HiTeachEnvironment.readHTConfig("ROSTERUI", "VERSION");

            // Unlike getMaterial and getEvaluation, the handler is registered outside the try, so
            // an exception here is not caught by this method.
            HiTeachLink.setIes5ChangeEvent4Roster(new HiTeachLink.IES5LoginInfoChange(IES5Changed));
            try
            {
                if (rosterUIVersion == "OLD")
                {
                    windowRoster = new WindowIESRoster(this, cs2APIInfo);
                    windowRoster.ShowDialog();
                    newClass = windowRoster.newClass;
                }
                else
                {
                    winRoster = new WinIESRoster(this, cs2APIInfo, createLlessonParamInfos);
                    winRoster.ShowDialog();
                    newClass = winRoster.newClass;
                }
            }
            catch (Exception ex)
            {
                // There is no early return here: a failed dialog gives the initial null, the same
                // value as a window that set no newClass.
                HiTeachEnvironment.writeLog(ex.Message, "HT_Mate.txt");
            }
            return newClass;
        }

        /// <summary>
        /// Like getMaterial, this returns null when the dialog fails.
        /// </summary>
        public IES5EvaluationInfo getEvaluation(EvaluationShowMode evaluationMode = EvaluationShowMode.open, CoreService2Info cs2APIInfo = null)
        {
            try
            {
                // As in getMaterial, the field is assigned before the handler is registered so
                // IES5Changed can reach this window while it is open.
                winEvaluation = new WinIES5Evaluation(this, evaluationMode, cs2APIInfo);
                HiTeachLink.setIes5ChangeEvent4Evaluation(new HiTeachLink.IES5LoginInfoChange(IES5Changed));
                winEvaluation.ShowDialog();
            }
            catch (Exception ex)
            {
                HiTeachEnvironment.writeLog(ex.Message, "HT_Mate.txt");
                return null;
            }
            // Read only after ShowDialog has returned.
            return winEvaluation.i5EvaluationInfo;
        }
        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// Clears the roster, material and evaluation handlers.
        /// </summary>
        public void Dispose()
        {
            // disposedValue turns a second Dispose call into a no-op.
            if (!disposedValue)
            {
                HiTeachLink.setIes5ChangeEvent4Roster(null);
                HiTeachLink.setIes5ChangeEvent4Material(null);
                HiTeachLink.setIes5ChangeEvent4Evaluation(null);
                disposedValue = true;
            }
        }
        #endregion //IDisposable Support
        /// <summary>
        /// Creates the record for lesson_id and returns true only when the service reports status
        /// 200. Any exception, including a failed host_now deserialization, is logged and gives
        /// false.
        /// </summary>
        public static async Task<bool> createLessonLecord(string lesson_id, ClassItem ci,ies_set ies_set01, CancellationToken cancellationToken)
        {
            try
            {
                // Holds at most one id: StuListID is used ahead of CID, and when both are empty
                // the list stays empty.
                List<object> groupIds = new List<object>();
                if (!string.IsNullOrEmpty(ci.StuListID))
                    groupIds.Add(ci.StuListID);
                else if (!string.IsNullOrEmpty(ci.CID))
                    groupIds.Add(ci.CID);
                // Every variant names the lesson as login_name, a space, and the local time
                // formatted yyyyMMdd-HHmmss, a 15-character stamp.
                object lesson;
                // With no group id the body has no group_list key at all, not an empty array.
                // School scope adds school_id from school_now, while any other scope sends
                // "private" without it.
                if (groupIds.Count < 1)
                {
                    if (ci.Scope == EScope.school)
                        lesson = new
                        {
                            lesson_id = lesson_id,
                            login_id = ies_set01.login_id,
                            lesson_name = ies_set01.login_name + " " + System.DateTime.Now.ToString("yyyyMMdd-HHmmss"),
                            lesson_scope = "school",
                            school_id = ies_set01.school_now,
                            subject = ci.CourseID
                        };
                    else
                        lesson = new
                        {
                            lesson_id = lesson_id,
                            login_id = ies_set01.login_id,
                            lesson_name = ies_set01.login_name + " " + System.DateTime.Now.ToString("yyyyMMdd-HHmmss"),
                            lesson_scope = "private",
                            subject = ci.CourseID
                        };
                }
                else
                {
                    if (ci.Scope == EScope.school)
                        lesson = new
                        {
                            lesson_id = lesson_id,
                            login_id = ies_set01.login_id,
                            lesson_name = ies_set01.login_name + " " + System.DateTime.Now.ToString("yyyyMMdd-HHmmss"),
                            lesson_scope = "school",
                            school_id = ies_set01.school_now,
                            subject = ci.CourseID,
                            group_list = groupIds
                        };
                    else
                        lesson = new
                        {
                            lesson_id = lesson_id,
                            login_id = ies_set01.login_id,
                            lesson_name = ies_set01.login_name + " " + System.DateTime.Now.ToString("yyyyMMdd-HHmmss"),
                            lesson_scope = "private",
                            subject = ci.CourseID,
                            group_list = groupIds
                        };
                }

                // The lesson is wrapped under a top-level "lesson" key, e.g.
                // {"lesson":{"lesson_id":...,"lesson_scope":"private",...}}.
                var LessonRecordParamObject = new
                {
                    lesson = lesson
                };

                // This local variable hides the static ies5ParamStr, so the static field is not
                // changed by this method.
                string ies5ParamStr = Newtonsoft.Json.JsonConvert.SerializeObject(LessonRecordParamObject);
                HttpContent content = new StringContent(ies5ParamStr, Encoding.UTF8, "application/json");

                // host_now is stored as JSON text and turned into the endpoint settings on each
                // call.
                CoreService2Info cs2ApiInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<CoreService2Info>(ies_set01.host_now);

                IES5LessonRecordResult lessonResult = await CoreService2.IES5CreateLessonRecord(content, ies_set01.id_token, ies_set01.access_token, cs2ApiInfo, cancellationToken);

                HiTeachEnvironment.writeLog("createLessonLecord result :" + lessonResult.status.ToString(), "HT_Mate.txt");
                // Any status other than 200, including other 2xx codes, gives false.
                if (lessonResult.status == 200)
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                HiTeachEnvironment.writeLog("updateLessonLecord exception :" + ex.Message, "HT_Mate.txt");
                return false;
            }
        }
        /// <summary>
        /// Unlike createLessonLecord, this sends the bare lesson object with no "lesson" wrapper,
        /// always includes group_id, and takes channel and owner from agent_set0.channel.
        /// </summary>
        public static async Task<IES5CreateLessonResult> createLesson(ClassItem ci, ies_set ies_set01, agent_set agent_set0, CancellationToken cancellationToken)
        {
            try
            {
                // Stays empty when both StuListID and CID are empty, and is then sent as an empty
                // group_id string.
                string groupId = string.Empty;
                if (!string.IsNullOrEmpty(ci.StuListID))
                    groupId = ci.StuListID;
                else if (!string.IsNullOrEmpty(ci.CID))
                    groupId = ci.CID;

                object lesson;
                if (ci.Scope == EScope.school)
                    lesson = new
                    {
                        channel = agent_set0.channel.channel,
                        lesson_scope = "school",
                        owner = agent_set0.channel.host,
                        group_id = groupId,
                        lesson_name = ies_set01.login_name + " " + System.DateTime.Now.ToString("yyyyMMdd-HHmmss"),
                        school_id = ies_set01.school_now,
                        subject = ci.CourseID
                    };
                else
                    lesson = new
                    {
                        channel = agent_set0.channel.channel,
                        lesson_scope = "private",
                        owner = agent_set0.channel.host,
                        group_id = groupId,
                        lesson_name = ies_set01.login_name + " " + System.DateTime.Now.ToString("yyyyMMdd-HHmmss"),
                        subject = ci.CourseID
                    };

                string ies5ParamStr = Newtonsoft.Json.JsonConvert.SerializeObject(lesson);
                HttpContent content = new StringContent(ies5ParamStr, Encoding.UTF8, "application/json");

                CoreService2Info cs2ApiInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<CoreService2Info>(ies_set01.host_now);

                IES5CreateLessonResult lessonResult = await CoreService2.IES5CreateLesson(content, ies_set01.id_token, ies_set01.access_token, cs2ApiInfo, cancellationToken);

                HiTeachEnvironment.writeLog("createLesson result :" + lessonResult.status.ToString(), "HT_Mate.txt");
                // The result is returned whatever its status; this method does not check it.
                return lessonResult;
            }
            catch (Exception ex)
            {
                HiTeachEnvironment.writeLog("CreateLesson exception :" + ex.Message, "HT_Mate.txt");

                // Failures come back as a result object rather than an exception: status 400,
                // error "-1" and the exception message. A null service result also ends up here,
                // because reading its status throws, so callers always get a non-null result.
                IES5CreateLessonResult err_lessonResult = new IES5CreateLessonResult();
                err_lessonResult.status = 400;
                err_lessonResult.error = "-1";
                err_lessonResult.message = ex.Message;
                return err_lessonResult;
            }
        }

        /// <summary>
        /// Sends nothing to the service. It builds the update body and leaves it in the static
        /// fields, together with ies_set01 as JSON and host_now, then returns true once all three
        /// are set.
        /// </summary>
        public static async Task<bool> updateLessonLecord(string lesson_id, ActivityInfo ai, ies_set ies_set01, CancellationToken cancellationToken)
        {
            // Cleared first, so a failure partway through leaves no values from an earlier call.
            ies5ParamStr = null;
            ies_setStr = null;
            cs2ApiInfoStr = null;

            try
            {
                // Convert.ToInt32 rounds to the nearest whole number with ties going to even: 90.5
                // seconds gives 90 and 91.5 seconds gives 92.
                grant_types_info gtDuration = new grant_types_info() { grant_type = "up-duration", data = Convert.ToInt32(ai.Duration.TotalSeconds) };

                // Counts only members marked attend in the first class. For example, attend,
                // absent, attend gives 2, and with no classes the count stays 0.
                int mCount = 0;

                if (ai.ClassList.Count > 0)
                {
                    foreach (MemberInfo mi in ai.ClassList[0].MembersList)
                        if (mi.MemberAttendState == EAttendState.attend)
                            mCount++;
                }
                grant_types_info gtMCount = new grant_types_info() { grant_type = "up-mCount", data = mCount };

                // These two grant types carry no data field, only their name.
                var gtTimeLine = new { grant_type = "up-TimeLine" };
                var gtActivityInfo = new { grant_type = "up-ActivityInfo" };
                // The list is serialized in this order: duration, member count, timeline, activity
                // info.
                List<object> grant_types = new List<object>();
                grant_types.Add(gtDuration);
                grant_types.Add(gtMCount);
                grant_types.Add(gtTimeLine);
                grant_types.Add(gtActivityInfo);

                // A non-empty material name replaces this default name made of the login name and
                // a time stamp.
                string IES5name = ies_set01.login_name + " " + System.DateTime.Now.ToString("yyyyMMdd-HHmmss");
                if (!string.IsNullOrEmpty(ai.MeterialName))
                    IES5name = ai.MeterialName;

                object LessonRecordParamObject;
                // Like the count above, an empty ClassList is allowed; it goes as "private".
                if (ai.ClassList.Count > 0 && ai.ClassList[0].Scope == EScope.school)
                {

                    // School scope adds school_id. Neither variant sends subject or a group list,
                    // unlike the create methods.
                    LessonRecordParamObject = new
                    {
                        lesson_id = lesson_id,
                        login_id = ies_set01.login_id,
                        lesson_name = IES5name,
                        lesson_scope = "school",
                        school_id = ies_set01.school_now,
                        grant_types = grant_types,
                    };
                }
                else
                {
                    LessonRecordParamObject = new
                    {
                        lesson_id = lesson_id,
                        login_id = ies_set01.login_id,
                        lesson_name = IES5name,
                        lesson_scope = "private",
                        grant_types = grant_types,
                    };
                }

                // The same body is also written to HT_Mate.txt just below.
                ies5ParamStr = Newtonsoft.Json.JsonConvert.SerializeObject(LessonRecordParamObject);

                ies_setStr = Newtonsoft.Json.JsonConvert.SerializeObject(ies_set01);

                // Kept as raw JSON text, whereas updateLessonRecord takes an already deserialized
                // CoreService2Info.
                cs2ApiInfoStr = ies_set01.host_now;
                HiTeachEnvironment.writeLog("Create updateLessonRecord json :" + ies5ParamStr, "HT_Mate.txt");
                return true;
            }
            catch (Exception ex)
            {
                HiTeachEnvironment.writeLog("updateLessonRecord exception :" + ex.Message, "HT_Mate.txt");
                return false;
            }
        }

        /// <summary>
        /// Posts a ready-made body, such as the one updateLessonLecord leaves in ies5ParamStr.
        /// Returns true only for status 200; any exception is logged and gives false.
        /// </summary>
        public static async Task<bool> updateLessonRecord(string ies5ParamStr, ies_set ies_set01, CoreService2Info cs2ApiInfo, CancellationToken cancellationToken)
        {
            try
            {
                HttpContent content = new StringContent(ies5ParamStr, Encoding.UTF8, "application/json");
                IES5LessonRecordResult lessonResult = await CoreService2.IES5UpdateLessonRecord(content, ies_set01.id_token, ies_set01.access_token, cs2ApiInfo, cancellationToken);

                // The body and status are logged only after the call returns, so a call that
                // throws leaves just the exception message in the log.
                HiTeachEnvironment.writeLog("updateLessonLecord json :" + ies5ParamStr, "HT_Mate.txt");
                HiTeachEnvironment.writeLog("updateLessonLecord result :" + lessonResult.status.ToString(), "HT_Mate.txt");

                if (lessonResult.status == 200)
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                HiTeachEnvironment.writeLog("updateLessonLecord exception :" + ex.Message, "HT_Mate.txt");
                return false;
            }
        }
    }

    /// <summary>
    /// getEvaluation returns this as a holder of the chosen paper and exam fields; it has no logic
    /// of its own.
    /// </summary>
    public class IES5EvaluationInfo
    {
        public ClassItem classItem { get; set; }
        public string PaperName { get; set; }
        public string PaperCode { get; set; }
        public string PaperId { get; set; }
        public string PaperUrl { get; set; }
        public string PaperScope { get; set; }
        public string examCode { get; set; }
        public string examId { get; set; }
        public string examName { get; set; }
        public long examStartTime { get; set; }
        public long examEndTime { get; set; }
        public long examCreateTime { get; set; }
        public DateTime examDtCreate { get; set; }
        public DateTime examDtStart { get; set; }
        public DateTime examDtEnd { get; set; }
        public int examYear { get; set; }
        public string examSource { get; set; }
        public string examType { get; set; }
        public string examScope { get; set; }
        public string examOwner { get; set; }
    }
}
