/*
 * Simulates the host writing its login record as HT5.json in the link folder and checks that
 * HiTeachLink picks it up. Each change to the file should reach the registered roster handler and
 * update ies5Infos.
 */
using System.IO;
using System.Threading;
using gene;
using HT_ARM;
using Newtonsoft.Json;
using Xunit;

namespace HT_Mate.Tests
{
    public class HostLinkTests
    {
        public HostLinkTests() { TestEnv.Ensure(); }

        /// <summary>
        /// Writes to a temp name and then moves it over HT5.json, so the finished JSON appears in
        /// one step.
        /// </summary>
        private static void hostWrites(ies_set rec)
        {
            Directory.CreateDirectory(HiTeachLink.LinkFolder);
            string tmp = Path.Combine(HiTeachLink.LinkFolder, "HT5.tmp");
            File.WriteAllText(tmp, JsonConvert.SerializeObject(rec));
            File.Move(tmp, Path.Combine(HiTeachLink.LinkFolder, "HT5.json"), true);
        }

        [Fact]
        public void connectHT5_takes_the_host_record_and_a_changed_record_calls_the_roster_handler()
        {
            // Right after connecting, the link counts as connected but neither successful nor
            // logged in until a record arrives.
            HiTeach5Prepare.connectHT5();
            Assert.True(HiTeachLink.ConnectStatus.isConnect());
            Assert.False(HiTeachLink.ConnectStatus.isConnectSuccess());
            Assert.False(HiTeachLink.ConnectStatus.isIes5LoginSuccess());

            // AutoResetEvent consumes each signal, so the second WaitOne needs a second change
            // notification.
            var changed = new AutoResetEvent(false);
            HiTeachLink.setIes5ChangeEvent4Roster(() => changed.Set());
            hostWrites(new ies_set { login_id = "t1", id_token = "tok1" });
            Assert.True(changed.WaitOne(5000));
            Assert.True(HiTeachLink.ConnectStatus.isIes5LoginSuccess());
            Assert.Equal("t1", HiTeachLink.ies5Infos.login_id);

            hostWrites(new ies_set { login_id = "t2", id_token = "tok2" });
            Assert.True(changed.WaitOne(5000));
            Assert.Equal("tok2", HiTeachLink.ies5Infos.id_token);
            // The handler is static; clearing it keeps later tests from signalling this event.
            HiTeachLink.setIes5ChangeEvent4Roster(null);
        }
    }
}
