/*
 * Checks the local SQLite stores: the ARM database HT_ARM.Data with its ReqCore request table,
 * delayed-sync request rows and their Rem2 column, roster files loaded into local classes, and the
 * demo class. The constructor prepares the environment and the local databases before each test.
 * Tests that change the static connection in StaticArmData, the static BlobSyncer members or the
 * HT_WORKFOLDER variable set them back in finally, since the other test classes read the same
 * static state.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using HiTeach5_Activity;
using HT_ARM;
using HT_BLL;
using Newtonsoft.Json;
using Xunit;

namespace HT_Mate.Tests
{
    public class DatabaseTests
    {
        public DatabaseTests()
        {
            TestEnv.Ensure();
            HiTeachDBTools.H5LocalDB.InitSqlite();
        }

        [Fact]
        public void prepareSqlite33A_creates_the_ARM_database_and_a_later_start_keeps_it()
        {
            // InitSqlite in the constructor is expected to have created this file already.
            string file = Path.Combine(HiTeachEnvironment.ARMFolder, "HT_ARM.Data");
            Assert.True(File.Exists(file));
            Guid id = Guid.NewGuid();
            // A row is inserted so that the restart below can be shown to keep existing data.
            BlobSync.insertReqCore(id.ToString(), "{}", new tActivityInfo { ActivityName = "Keep" }, null, null, null, null, null, null, "7A", 3, "T", 0, "");

            // Clearing the static connection makes prepareSqlite33A open the database again from
            // the existing file.
            StaticArmData.defaSqlite33A = null;
            sqlite.prepareSqlite33A();

            Assert.Equal(1, BlobSync.getSokReqByReqID(id).Rows.Count);
            Assert.Equal(2, StaticArmData.defaSqlite33A.openDB());
        }

        [Fact]
        public void setArmDB_creates_the_ARM_database_in_an_empty_work_folder()
        {
            // The shared connection is saved here and put back in finally, since the other tests
            // use it.
            csSQLiteV33 saved = StaticArmData.defaSqlite33A;
            // Points the work folder at a folder that does not exist yet, so setArmDB has to build
            // the database from nothing.
            Environment.SetEnvironmentVariable("HT_WORKFOLDER", Path.Combine(TestEnv.WorkFolder, "empty-" + Guid.NewGuid().ToString("N")));
            try
            {
                StaticArmData.defaSqlite33A = null;
                var db = new csSQLiteV33();
                BlobSyncer.setArmDB(db);
                // SQLite gives integers back as 64-bit values, hence 1L and 2L.
                Assert.Equal(1L, db.query("SELECT COUNT(*) FROM sqlite_master WHERE name = 'ReqCore'").Rows[0][0]);
                Assert.Equal(2L, db.query("PRAGMA user_version").Rows[0][0]);
            }
            finally
            {
                Environment.SetEnvironmentVariable("HT_WORKFOLDER", TestEnv.WorkFolder);
                StaticArmData.defaSqlite33A = saved;
            }
        }

        [Fact]
        public void DelaySyncSok2Blob_row_reads_back_and_takes_Rem2()
        {
            var ci = new ClassItem { ClassName = "7A", GroupLocationType = EGroupLocationType.eFixLocation };
            ci.MembersList.Add(new MemberInfo { SeatID = 1 });
            ci.HostList = new MemberList { new MemberInfo { MemberName = new MemberName { DisplayName = "Ms T" } } };
            var ai = new ActivityInfo { ActivityName = "Lesson", StartDateTime = new DateTime(2026, 1, 2, 8, 0, 0), EndDateTime = new DateTime(2026, 1, 2, 8, 45, 0) };
            ai.ClassList.Add(ci);
            // The backed-up lesson is set first; the test below shows that without it no row is
            // written.
            BlobSyncer.aiBkp = BlobSyncer.preDelaySync(ai);
            Guid id = Guid.NewGuid();

            BlobSyncer.DelaySyncSok2Blob(id, "http://blob/c", "sas", "/rec/A1", "records/A1", "A1", "tm1");

            DataRow row = BlobSync.getSokReqByReqID(id).Rows[0];
            var si = JsonConvert.DeserializeObject<SyncInfo>((string)row["ReqInfo"]);
            Assert.Equal("/rec/A1", si.localFolder);
            Assert.Equal("records/A1", si.blobFolder);
            Assert.Equal(BlobSyncType.DelaySyncFdr2Blob, si.blobSyncType);
            Assert.Equal("Lesson", JsonConvert.DeserializeObject<tActivityInfo>((string)row["ActivityInfoMain"]).ActivityName);
            Assert.Equal("Ms T", row["HostDisplayName"]);
            Assert.Equal(1L, row["ClassGroupPlayer"]);
            // getSokReqAll lists every row; the new one is picked by ReqID to read its AutoID and
            // its Rem2, which stays empty until updated.
            DataRow listed = BlobSync.getSokReqAll().Rows.Cast<DataRow>().Single(r => (string)r["ReqID"] == id.ToString());
            Assert.Equal(DBNull.Value, listed["Rem2"]);

            BlobSync.updateSokReqRem2(id, "{\"x\":1}");
            // Rem2 is written by request id and read back by AutoID, so both keys must reach the
            // same row.
            Assert.Equal("{\"x\":1}", BlobSync.getSokReqRem2ByAutoID(Convert.ToInt64(listed["AutoID"])));
        }

        [Fact]
        public void delayed_syncs_without_a_lesson_backup_write_no_row()
        {
            // With no lesson backup, none of the three delayed syncs is expected to add a ReqCore
            // row.
            BlobSyncer.aiBkp = null;
            // isGetPQAList is static, so finally sets it back to false for the tests that follow.
            BlobSyncer.isGetPQAList = true;
            try
            {
                // The count is kept as an object and compared as is, so its SQLite integer type
                // needs no conversion.
                object before = StaticArmData.defaSqlite33A.query("SELECT COUNT(*) FROM ReqCore").Rows[0][0];

                BlobSyncer.DelaySyncFdr2Blob(Guid.NewGuid(), "http://blob/c", "sas", "/rec/A2", "records", "A2", "tm1");
                BlobSyncer.DelaySyncSok2Blob(Guid.NewGuid(), "http://blob/c", "sas", "/rec/A2", "records", "A2", "tm1");
                BlobSyncer.DelaySync2LocalDB(Guid.NewGuid(), "/rec/A2");

                Assert.Equal(before, StaticArmData.defaSqlite33A.query("SELECT COUNT(*) FROM ReqCore").Rows[0][0]);
            }
            finally
            {
                BlobSyncer.isGetPQAList = false;
            }
        }

        [Fact]
        public void syncBlobRoser_loads_the_roster_folder_into_local_classes()
        {
            // Roster files are JSON in BRFolder, one per class.
            Directory.CreateDirectory(HiTeachEnvironment.BRFolder);
            File.WriteAllText(Path.Combine(HiTeachEnvironment.BRFolder, "7B.json"), JsonConvert.SerializeObject(new localRosterFile
            {
                name = "7B",
                students = new System.Collections.Generic.List<localRosterStudent> {
                    new localRosterStudent { id = "s1", name = "Ann", no = 2, groupId = 1, groupName = "G1", photo = Convert.ToBase64String(new byte[] { 1, 2 }) },
                    new localRosterStudent { id = "s2", name = "Bob", no = 1, groupId = 2, groupName = "G2" } }
            }));

            // Loading twice must still succeed and, as the Single below checks, must not add the
            // class a second time.
            Assert.True(BlobSync.syncBlobRoser("http://t1"));
            Assert.True(BlobSync.syncBlobRoser("http://t1"));

            localGroupInfo g = Groups.getHTGroups("http://t1").Single(x => x.Class == "7B");
            Assert.Equal(5, g.GroupType);
            Assert.Equal(2, g.MemberCount);
            Assert.Equal(2, g.GroupCount);
            // The class is listed under the teacher address given to syncBlobRoser and not in the
            // list taken without one.
            Assert.DoesNotContain(Groups.getHTGroups(), x => x.Class == "7B");
            var students = Groups.getHTGroupStudents(g.GroupID);
            // Students come back ordered by their no field, not in file order.
            Assert.Equal(new[] { "Bob", "Ann" }, students.Select(s => s.name));
            Assert.Equal(new[] { "s2", "s1" }, students.Select(s => s.StudentID));
            // students[1] has a photo, decoded from base64 back to its bytes; students[0] has none
            // and gets null.
            Assert.Equal(new byte[] { 1, 2 }, Groups.getGroupMemberPic(g.GroupID, Convert.ToInt32(students[1].MemberID)));
            Assert.Null(Groups.getGroupMemberPic(g.GroupID, Convert.ToInt32(students[0].MemberID)));
        }

        [Fact]
        public void demo_class_is_added_once()
        {
            // The first call adds the demo class; the second returns false and, as the Single
            // checks, adds no second class of group type 9.
            DemoDB.prepareDemoDB("en-US");
            Assert.False(DemoDB.prepareDemoDB("en-US"));
            Assert.Single(Groups.getHTGroups(), x => x.GroupType == 9);
            Assert.True(systemData.isTableExist("TestTable"));
        }
    }
}
