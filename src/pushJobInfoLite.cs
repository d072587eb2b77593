/*
 * Plain data classes for a job: pushJobInfo holds the job's name, page, receive count, duration
 * and collate type, plus a list of clientWorkInfo entries, each giving one seat's blob file list,
 * group membership, receive time and display position.
 */
using HT_DBTools;
using System.Collections.Generic;

namespace HT_Mate
{
    public class pushJobInfo
    {
        public List<clientWorkInfo> clientWorks { get; set; }
        public string pageID { get; set; }
        public string jobName { get; set; }
        public int reciveCount { get; set; }
        public string duration { get; set; }

        public string collateType { get; set; }
    }

    public class clientWorkInfo
    {
        public List<string> blobFiles { get; set; }
        public int seatID { get; set; }
        public string groupID { get; set; }
        public bool isGroupItem { get; set; }
        public string reciveTime { get; set; }
        public int displayIndex { get; set; }
    }
}
