/*
 * Plain data classes with auto-properties only and no behaviour. SokratesInfo carries lecture and
 * recording metadata in snake_case names, which suggests a JSON payload. RecordingJson carries
 * encoder, file, size, duration, stream and cover details in camelCase, and holds the recording as
 * a list of fragmentInfo entries, each with its own file name and duration.
 */
using System.Collections.Generic;

namespace HT_Mate
{
    public class SokratesInfo
    {
        public string school_shortcode { get; set; }

        public string name { get; set; }

        public string description { get; set; }

        public string teacher { get; set; }

        public string teldadex_id { get; set; }

        public int subject { get; set; }

        public int educational_stage_id { get; set; }

        public int grade { get; set; }

        public string lecture_date { get; set; }

        public int locale_id { get; set; }

        public string binding_number { get; set; }

        public int student_count { get; set; }

        public int irs_count { get; set; }

        public string record_file { get; set; }

        /// <summary>
        /// Declared as long rather than int, matching recordingFileSize in RecordingJson, so sizes
        /// above int.MaxValue bytes fit.
        /// </summary>
        public long record_filesize { get; set; }

        public int record_duration { get; set; }

        public string cover_image { get; set; }

        public string encoder { get; set; }

        public int content_public { get; set; }

        public int study { get; set; }

    }

    public class RecordingJson
    {
        public string encoderName { get; set; }

        public string filename { get; set; }

        public long recordingFileSize { get; set; }

        public int duration { get; set; }

        public string streamUrl { get; set; }

        public string coverImageUrl { get; set; }

        /// <summary>
        /// Has no initializer, so it stays null until a deserializer or caller assigns it; code
        /// that reads it must allow for null.
        /// </summary>
        public List<fragmentInfo> fragments { get; set; }
    }

    public class fragmentInfo
    {
        public string filename { get; set; }
        public int duration { get; set; }
    }
}
