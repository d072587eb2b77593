/*
 * Checks two pieces of shared environment state, the flag bits of ClassType and how BlobSyncHelper
 * sets its static useTempBlob from the BLOB section of HTConfig.ini in the work folder. The blob
 * test rewrites that file between calls, so each call reads the current text. It restores the file
 * and the flag afterwards.
 */
using System.IO;
using gene;
using HiTeach5_Activity;
using HT_ARM;
using Xunit;

namespace HT_Mate.Tests
{
    public class EnvironmentTests
    {
        public EnvironmentTests() { TestEnv.Ensure(); }

        [Fact]
        public void ClassType_each_flag_reads_back_what_was_set_and_leaves_the_others()
        {
            // Starts from no flags, so each later assert shows that a setter touched only its own
            // flag.
            var ct = new ClassType(ClassType.CtrlPtr.None);
            ct.setTeacherClass(true);
            Assert.True(ct.isTeacherClass());
            Assert.False(ct.isLocalClass());
            Assert.False(ct.isSchoolClass());
            ct.setSchoolClass(true);
            ct.setLocalClass(true);
            ct.setTeacherClass(false);
            Assert.True(ct.isSchoolClass());
            Assert.True(ct.isLocalClass());
            Assert.False(ct.isTeacherClass());
            Assert.True(new ClassType(4).isSchoolClass());
        }

        private static void writeConfig(string text)
        {
            File.WriteAllText(Path.Combine(HiTeachEnvironment.WorkFolder, "HTConfig.ini"), text);
        }

        [Fact]
        public void blob_temp_mode_follows_the_BLOB_section_of_the_config()
        {
            var ies = new ies_set { school_uri = "http://s", school_sas = "ss", school_sas_write = "w" };
            var ci = new ClassItem { Scope = EScope.Class, GroupLocationType = EGroupLocationType.Local };
            try
            {
                // A TEMP key outside the BLOB section is not found, and with that missing value
                // and false passed in, the helper turns temp blobs on.
                writeConfig("[OTHER]\nTEMP=FALSE\n");
                Assert.Null(HiTeachEnvironment.readHTConfig("BLOB", "TEMP"));
                BlobSyncHelper.setBlobSyncExtraInfo(ies, ci, false);
                Assert.True(BlobSyncHelper.useTempBlob);

                writeConfig("[BLOB]\nSCOPE = SchoolAndTeacher\nTEMP=true\n");
                // Section and key are looked up ignoring case, and spaces around "=" are
                // tolerated.
                Assert.Equal("true", HiTeachEnvironment.readHTConfig("blob", "temp"));
                // Cleared first so the following false proves the call did not set it.
                BlobSyncHelper.useTempBlob = false;
                BlobSyncHelper.setBlobSyncExtraInfo(ies, ci, true);
                Assert.False(BlobSyncHelper.useTempBlob);

                writeConfig("[BLOB]\nSCOPE=TEACHERONLY\n");
                BlobSyncHelper.setBlobSyncExtraInfo(ies, ci, true);
                Assert.False(BlobSyncHelper.useTempBlob);
            }
            finally
            {
                // useTempBlob is static and the config file is shared by every test, so both are
                // reset even when an assert fails.
                File.Delete(Path.Combine(HiTeachEnvironment.WorkFolder, "HTConfig.ini"));
                BlobSyncHelper.useTempBlob = false;
            }
        }
    }
}
