/*
 * Feeds sokLiteHelper a JSON array of event counts and checks the text report it builds. The T_IDX
 * entry gives the interaction score and its band, and the other events become report lines.
 * getRult(true) gives a shortened form, and bad input gives a null report and a score of 0.
 */
using System;
using Xunit;

namespace HT_Mate.Tests
{
    public class SokLiteTests
    {
        public SokLiteTests() { TestEnv.Ensure(); }

        /// <summary>
        /// Four event counts plus the T_IDX score of 65, which falls in the Good band.
        /// </summary>
        private const string Json = "[{\"Event\":\"datachannel\",\"Freq\":4},{\"Event\":\"pgpushload\",\"Freq\":3},{\"Event\":\"dataresponse\",\"Freq\":2}," +
            "{\"Event\":\"popquesload\",\"Freq\":1},{\"Event\":\"T_IDX\",\"Freq\":65}]";

        [Fact]
        public void getRult_gives_the_full_and_the_short_report()
        {
            var helper = new sokLiteHelper(Json);
            string nl = Environment.NewLine;

            Assert.Equal(65, helper.getT_idx_Freq());
            Assert.Equal("Teaching interaction index   65 Good" + nl + "Teaching events and counts" + nl +
                "T1. Content delivery   4" + nl + "Pages pushed to students  3" + nl + "T2. Student responses   2" + nl + "Pop quizzes  1" + nl,
                helper.getRult());
            // The short form starts with band(score) and keeps only the T1 and T2 lines.
            Assert.Equal("Good(65)" + nl + "T1. Content delivery   4" + nl + "T2. Student responses   2" + nl, helper.getRult(true));
        }

        [Fact]
        public void bands_follow_the_score_and_invalid_json_gives_no_list()
        {
            // The event name matches in lower case too; 70 reads as Excellent and 49 as Needs
            // improvement.
            Assert.StartsWith("Excellent(70)", new sokLiteHelper("[{\"Event\":\"t_idx\",\"Freq\":70}]").getRult(true));
            Assert.StartsWith("Needs improvement(49)", new sokLiteHelper("[{\"Event\":\"t_idx\",\"Freq\":49}]").getRult(true));
            var bad = new sokLiteHelper("{not json");
            Assert.Null(bad.getRult());
            Assert.Equal(0, bad.getT_idx_Freq());
            // An entry without an Event name also yields no report.
            Assert.Null(new sokLiteHelper("[{\"Freq\":1}]").getRult());
        }
    }
}
