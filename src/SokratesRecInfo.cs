using System.Net;

namespace HT_Mate
{
    /// <summary>State of a record row's pipeline, kept as JSON in the Rem2 column of its request row.</summary>
    public class SokratesRecInfo
    {
        public SokRrecInfo rRecInf { get; set; }
        public SokVideoInfo sokVideoInfo { get; set; }
        public AllCommentsInfo allCommentsInf { get; set; }
        public SokradeoInfo sokradeoInf { get; set; }
        public bool isBlobSyncSuccess { get; set; }
    }

    /// <summary>Result of the R analysis: "success" or "fail" with the error.</summary>
    public class SokRrecInfo
    {
        public string result { get; set; }
        public string errorCode { get; set; }
        public string errorMsg { get; set; }
    }

    public class SokVideoInfo
    {
        public bool SokVideoFin { get; set; }
        public string VideoFilePath { get; set; }
        public string CoverImgFilePath { get; set; }
    }

    public class AllCommentsInfo
    {
        public string result { get; set; }
        public int commentsCnt { get; set; }
    }

    /// <summary>Answer of the observation service's video call.</summary>
    public class SokradeoInfo
    {
        public HttpStatusCode StatusCode { get; set; }
        public string result { get; set; }
        public string sokradeoLink { get; set; }
        public string error { get; set; }
        public string message { get; set; }
    }
}
