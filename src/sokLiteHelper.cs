/*
 * Turns a JSON array of event and frequency records into UI text lines and a multi-line report.
 * The constructor parses the string into the private list and fills in each known event's Desc.
 * getRult and getT_idx_Freq only read that list, so they depend on the constructor having
 * succeeded. A failure while parsing or labelling leaves the list null, which both readers treat
 * as no data: a null report and a zero frequency. The t_idx record is never given a Desc; it feeds
 * the report heading instead of a body line.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace HT_Mate
{
    public class sokLiteHelper
    {
        /// <summary>
        /// Null until the constructor succeeds, and reset to null on any exception there, so every
        /// reader must check it first.
        /// </summary>
        private List<sokInfo> sok_LiteAll = null;
        public sokInfoTot T1 = new sokInfoTot();
        /// <summary>
        /// Scans the whole list and keeps the Freq of the last record whose Event is "t_idx" in any
        /// letter case. Returns 0 when the list is null or has no such record. Event is non-null
        /// here, because a null Event makes the constructor throw and drop the list.
        /// </summary>
        public int getT_idx_Freq()
        {
            int result = 0;
            if (sok_LiteAll == null)
                return result;
            foreach (sokInfo item in sok_LiteAll)
            {
                if (item.Event.ToLower()=="t_idx")
                    result = item.Freq;
            }
            return result;
        }

        /// <summary>
        /// Builds the report in one pass. The t_idx record sets the heading t and the rating info,
        /// and every other record adds its Desc to sBuilder. With _Tonly set, only Desc lines
        /// beginning "T1." to "T5." are kept. Otherwise all lines are kept, with an extra blank
        /// line after four specific events.
        /// </summary>
        public string getRult(bool _Tonly = false)
        {
            if (sok_LiteAll == null)
                return null;

            StringBuilder sBuilder = new StringBuilder();

            // Default heading and second line, used unchanged when no t_idx record is present.
            string t = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM006800");
            string h = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM006805");

            string info = string.Empty;
            string pl_value = string.Empty;

            foreach (sokInfo item in sok_LiteAll)
            {
                if (item.Event.ToLower() == "t_idx")
                {
                    // Picks the rating by threshold: Freq 75 takes the first branch, 60 the second
                    // (at least 50 but below 70), and 40 the third.
                    if (item.Freq >= 70)
                        info = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM006802");
                    else if (item.Freq >= 50)
                        info = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM006803");
                    else
                        info = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM006804");
                    // Rebuilds the heading as the heading string, three spaces, the Freq and the
                    // rating. If several t_idx records exist, the last one wins, as in
                    // getT_idx_Freq.
                    t = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM006800") + "   " + item.Freq + " " + info;
                    // Kept as text for the _Tonly result. It stays empty when no t_idx record
                    // exists, so that result then starts with "()" after an empty info.
                    pl_value = item.Freq + "";
                    // Skips the body so the t_idx record never appears as a line of its own.
                    continue;
                }
                // Prefixes are matched case-sensitively against Desc, and a record that matches
                // none of them is left out.
                if(_Tonly)
                {
                    if (item.Desc.StartsWith("T1."))
                        sBuilder.Append(item.Desc + Environment.NewLine);
                    if (item.Desc.StartsWith("T2."))
                        sBuilder.Append(item.Desc + Environment.NewLine);
                    if (item.Desc.StartsWith("T3."))
                        sBuilder.Append(item.Desc + Environment.NewLine);
                    if (item.Desc.StartsWith("T4."))
                        sBuilder.Append(item.Desc + Environment.NewLine);
                    if (item.Desc.StartsWith("T5."))
                        sBuilder.Append(item.Desc + Environment.NewLine);
                    continue;
                }
                // Records with an unrecognized event keep whatever Desc the JSON carried. A null
                // Desc here just adds an empty line.
                sBuilder.Append(item.Desc + Environment.NewLine);
                // These four events are the last key of each of the first four blocks in the
                // constructor's switch. When records arrive in that order, the blank lines
                // separate the groups.
                if (item.Event.ToLower()=="hitaclientcmp")
                    sBuilder.Append(Environment.NewLine);
                if (item.Event.ToLower() == "spqstrt")
                    sBuilder.Append(Environment.NewLine);
                if (item.Event.ToLower() == "grpchart")
                    sBuilder.Append(Environment.NewLine);
                if (item.Event.ToLower() == "showansload")
                    sBuilder.Append(Environment.NewLine);
            }
                // The _Tonly result puts the rating and frequency on the first line, so info "X"
                // with Freq 72 gives "X(72)", followed by the kept T lines. Otherwise the result
                // is the heading with its score, the second line, then the body.
                if(_Tonly)
                return info + "(" + pl_value + ")" + Environment.NewLine + sBuilder.ToString();
            else
            return t + Environment.NewLine + h + Environment.NewLine + sBuilder.ToString();
        }


        /// <summary>
        /// Deserializes sokStr with Newtonsoft.Json and labels each record. Matching uses the
        /// lowercased Event, so "DataChannel" and "datachannel" reach the same case.
        /// </summary>
        public sokLiteHelper(string sokStr)
        {
            try
            {
                // Malformed JSON throws and lands in the catch. A JSON null gives a null list, and
                // the foreach then throws into the same catch.
                sok_LiteAll = Newtonsoft.Json.JsonConvert.DeserializeObject<List<sokInfo>>(sokStr);
                foreach (sokInfo item in sok_LiteAll)
                {
                    // A null Event throws here, which discards the whole list rather than just
                    // that record.
                    string key = item.Event.ToLower();
                    switch (key)
                    {
                        // Each Desc is the UI string for the key, spaces, then the frequency, so
                        // Freq 12 gives the label followed by "   12". The first key of each block
                        // uses three spaces and the rest use two.
                        case "datachannel":
                            item.Desc = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM006810") + "   " + item.Freq;
                            break;
                        case "pgpushload":
                            item.Desc= HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM006811") + "  " + item.Freq;
                            break;
                        case "beampgload":
                            item.Desc = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM006812") + "  " + item.Freq;
                            break;
                        case "diffpush":
                            item.Desc = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM006813") + "  " + item.Freq;
                            break;
                        case "fdbkcollload":
                            item.Desc = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM006814") + "  " + item.Freq;
                            break;
                        case "hitaclientcmp":
                            item.Desc = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM006815") + "  " + item.Freq;
                            break;

                        case "dataresponse":
                            item.Desc = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM006820") + "   " + item.Freq;
                            break;
                        case "popquesload":
                            item.Desc = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM006821") + "  " + item.Freq;
                            break;
                        case "quesload":
                            item.Desc = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM006822") + "  " + item.Freq;
                            break;
                        case "buzrload":
                            item.Desc = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM006823") + "  " + item.Freq;
                            break;
                        case "cmpetinload":
                            item.Desc = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM006824") + "  " + item.Freq;
                            break;
                        case "reatmpansstrt":
                            item.Desc = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM006825") + "  " + item.Freq;
                            break;
                        case "spqstrt":
                            item.Desc = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM006826") + "  " + item.Freq;
                            break;


                        case "decisionstat":
                            item.Desc = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM006830") + "   " + item.Freq;
                            break;
                        case "statchartload":
                            item.Desc = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM006831") + "  " + item.Freq;
                            break;
                        case "piechart":
                            item.Desc = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM006832") + "  " + item.Freq;
                            break;
                        case "barchart":
                            item.Desc = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM006833") + "  " + item.Freq;
                            break;
                        case "grpchart":
                            item.Desc = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM006834") + "  " + item.Freq;
                            break;

                        case "focistud":
                            item.Desc = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM006840") + "   " + item.Freq;
                            break;
                        case "pickupresult":
                            item.Desc = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM006841")  + "  " + item.Freq;
                            break;
                        case "pickupsmart":
                            item.Desc = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM006842") + "  " + item.Freq;
                            break;
                        case "showansload":
                            item.Desc = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM006843") + "  " + item.Freq;
                            break;

                        case "multiassess":
                            item.Desc = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM006850") + "   " + item.Freq;
                            break;
                        case "scobrdload":
                            item.Desc = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM006851") + "  " + item.Freq;
                            break;
                        case "timerresult":
                            item.Desc = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM006852") + "  " + item.Freq;
                            break;
                        case "wrkcmp":
                            item.Desc = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM006853") + "  " + item.Freq;
                            break;
                        case "takepic":
                            item.Desc = HT_ARM.HiTeachMultiLang.mlARM.GetUIString("UISTRINGITEM006854") + "  " + item.Freq;
                            break;
                    }
                }
            }
            catch (Exception)
            {
                // Any failure, even after part of the list has been labelled, leaves no data, so
                // getRult returns null and getT_idx_Freq returns 0.
                sok_LiteAll = null;
                
            }
            
        }
    }

    /// <summary>
    /// Holds a fixed list of six zero-frequency records whose Event names, when lowercased, match
    /// the first block of keys in sokLiteHelper's constructor.
    /// </summary>
    public class sokInfoTot
    {
        public List<sokInfo> T1EventList = new List<sokInfo>()
        {
             new sokInfo(){Event="DataChannel",Freq=0 },
             new sokInfo(){Event="PgPushLoad",Freq=0 },
             new sokInfo(){Event="BeamPgLoad",Freq=0 },
             new sokInfo(){Event="DiffPush",Freq=0 },
             new sokInfo(){Event="FdbkCollLoad",Freq=0 },
             new sokInfo(){Event="HitaClientCmp",Freq=0 },
        };
    }
}
