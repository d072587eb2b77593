/*
 * Plain settable data holder for a Sokrates recording button. It groups the course name, a core
 * service info object, a token, blob address and access values, several folder paths, an id, a
 * class id and a nested SokratesRecInfo, so that callers can pass them around as one object. It
 * has no logic of its own.
 */
using HiTeach5_Activity;
using HT_ARM;
using HT_BLL;
using Microsoft.Win32;
using System;
using System.IO.Compression;
using System.Windows;
using System.Windows.Threading;

namespace HT_Mate
{
    #region SokratesRec
    /// <summary>
    /// Sokrates錄課按鈕所需info
    /// </summary>
    public class SokRecButtonInfo
    {
        public bool isSokRep { get; set; } = false; //是否為錄重播課
        /// <summary>
        /// Every string property starts out null and the bool and Guid properties start at their
        /// type defaults; only isSokRep has an explicit initializer, so callers must assign
        /// everything else before use.
        /// </summary>
        public string SokCourseName { get; set; }
        public HT_Remote.CoreService2Info cs2APIInfo { get; set; }
        public string id_token { get; set; }
        public string blob_uri { get; set; }
        public string blob_sas { get; set; }
        public bool isSchoolBlob { get; set; }
        public string abbr { get; set; }
        public string teldadex_id { get; set; }
        public string blobUri { get; set; }
        public string ClassID { get; set; }
        public Guid guid { get; set; }
        public string ActivityRecordFdr { get; set; }
        public string fdrBlobRecords { get; set; }
        public string SokratesFdr { get; set; }
        public string RecordFdr { get; set; }
        public string fdrBlobSokrates { get; set; }

        public SokratesRecInfo SokRecInfo { get; set; }
    }
    #endregion
}
