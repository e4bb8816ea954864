/*
 * Drives the application's non-UI classes: the LEAP login and user-directory provider against an
 * in-process LEAP server, the HTTP client's completion callback, pinyin spelling for search, and a
 * file store that queues saves and writes them later. The provider is a process-wide singleton
 * whose server address StartLeapServer sets and whose login outcome arrives through an event.
 * Login therefore subscribes before the call and unsubscribes after it. The file-store tests share
 * the SaveDataToFile singleton and delete their folders in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using DRALEDEX.commcs;
using DRALEDEX.dataPro.searchPro;
using DRALEDEX.imbo;
using Xunit;

namespace DRALEDEX.Tests
{
    /// <summary>The parts of the program that run without WPF, through the program's own classes.</summary>
    public class ProgramTests
    {
        /// <summary>
        /// Holds what the login event reported. On success Error is expected to be "".
        /// </summary>
        class LoginResult { public bool Success; public string Error; public Rtnuser User; }

        /// <summary>
        /// Returns whatever the event set, so it relies on the event firing before LoginEvent
        /// returns. Otherwise the result stays at false, null and null. The handler is removed in
        /// finally so that later logins don't write into this result.
        /// </summary>
        static LoginResult Login(string user, string password)
        {
            var result = new LoginResult();
            leapisipprovider.leaploginOver over = (s, e, u) => { result.Success = s; result.Error = e; result.User = u; };
            leapisipprovider.getinstance().onleaploginOver += over;
            try { leapisipprovider.getinstance().LoginEvent(user, password); }
            finally { leapisipprovider.getinstance().onleaploginOver -= over; }
            return result;
        }

        static leapserver.LeapServer StartLeapServer()
        {
            int port = TestServers.FreePort();
            var server = new leapserver.LeapServer(port, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "leapdata.json"));
            server.Start();
            // The address stays on the singleton after the server stops, which the
            // unreachable-login check below relies on.
            leapisipprovider.getinstance().Serverurl = "http://127.0.0.1:" + port + "/LEAP/Service/RPC/RPC.DO";
            return server;
        }

        [Fact]
        public void D1_login_on_the_leap_server_gives_the_user_and_its_friends()
        {
            var server = StartLeapServer();
            try
            {
                LoginResult ok = Login("zhangsan", "123456");
                Assert.True(ok.Success);
                Assert.Equal("", ok.Error);
                Assert.Equal("10000001", ok.User.data.userId);
                Assert.Equal("张三", ok.User.data.nickname);
                Assert.False(string.IsNullOrEmpty(ok.User.data.access_token));

                // With a null filter every row comes back, departments and people in one list.
                // Here a department is recognised by its empty Userid.
                List<leapuser> all = leapisipprovider.getinstance().getUserData(null).Select(r => new leapuser(r)).ToList();
                leapuser department = all.Single(u => u.Id == "d2");
                Assert.True(string.IsNullOrEmpty(department.Userid));
                Assert.Equal("001001", department.Syscode);
                Assert.Equal("研发部", department.Cnname);
                leapuser person = all.Single(u => u.Id == "p2");
                Assert.Equal("u2", person.Userid);
                Assert.Equal("10000002", person.Jid);
                Assert.Equal("d2,d3", person.Orgid);
                Assert.Equal("L", person.Nameinitial);

                // p3 has no IM id yet. app_registIMUser assigns one, returns the same id when
                // called again for the same user, and returns null for an unknown user.
                Assert.True(string.IsNullOrEmpty(all.Single(u => u.Id == "p3").Jid));
                string jid = leapisipprovider.getinstance().app_registIMUser("u3");
                Assert.Equal("10000003", jid);
                Assert.Equal(jid, leapisipprovider.getinstance().app_registIMUser("u3"));
                Assert.Null(leapisipprovider.getinstance().app_registIMUser("nobody"));

                // After Logout the directory query is expected to yield an empty list rather than
                // throw.
                leapisipprovider.getinstance().Logout();
                Assert.Empty(leapisipprovider.getinstance().getUserData(null));
            }
            finally { server.Stop(); }
        }

        [Fact]
        public void D1_a_refused_or_unreachable_login_says_why()
        {
            var server = StartLeapServer();
            try
            {
                LoginResult refused = Login("zhangsan", "wrong");
                Assert.False(refused.Success);
                Assert.Equal("密码错误", refused.Error);
                Assert.Null(refused.User);
            }
            finally { server.Stop(); }

            // The server was stopped in the finally above, so the same address now refuses
            // connections. The provider is expected to report that as a failed login with the
            // leapservererror code, and registration gives null.
            LoginResult unreachable = Login("zhangsan", "123456");
            Assert.False(unreachable.Success);
            Assert.Equal("leapservererror", unreachable.Error);
            Assert.Null(leapisipprovider.getinstance().app_registIMUser("u1"));
        }

        [Fact]
        public void D3_http_client_hands_a_finished_upload_to_a_late_handler()
        {
            string url;
            var listener = TestServers.Serve(c =>
            {
                var body = new StreamReader(c.Request.InputStream).ReadToEnd();
                // The answer echoes the request's content type and body, so the assert can check
                // that uploadDataAsync posts as a form.
                byte[] answer = Encoding.UTF8.GetBytes(c.Request.ContentType + "|" + body);
                c.Response.OutputStream.Write(answer, 0, answer.Length);
            }, out url);
            try
            {
                var client = new HttpClient();
                var early = new List<string>();
                client.SetCompleteEvent((s, e) => early.Add(Encoding.UTF8.GetString(e.Result)));
                client.uploadDataAsync(new Uri(url), Encoding.UTF8.GetBytes("a=1"));
                // Waits up to about 5 seconds (200 × 25 ms) for the upload to finish, then 100 ms
                // more so the early handler has had time to run.
                for (int i = 0; i < 200 && client.IsBusy; i++) Thread.Sleep(25);
                Thread.Sleep(100);

                var late = new List<string>();
                // Set after the upload has finished, this handler must still get the stored
                // result, the same body the early one got exactly once.
                client.SetCompleteEvent((s, e) => late.Add(Encoding.UTF8.GetString(e.Result)));
                Assert.Equal(new[] { "application/x-www-form-urlencoded|a=1" }, early);
                Assert.Equal(early, late);
            }
            finally { listener.Close(); }
        }

        [Fact]
        public void D5_search_spells_names_in_pinyin()
        {
            // Converted characters are spelled in upper case, and GetFirstPinyin keeps only each
            // character's initial. Letters and digits such as a1 are kept as they are.
            Assert.Equal("ZHONGGUO", searchsingle.GetPinyin("中国"));
            Assert.Equal("ZG", searchsingle.GetFirstPinyin("中国"));
            Assert.Equal("LVa1", searchsingle.GetPinyin("绿a1"));
            Assert.Equal("Ma", searchsingle.GetFirstPinyin("吗a"));
        }

        [Fact]
        public void D10_message_state_is_stored_and_never_set_back()
        {
            var store = DRALEDEX.dataPro.SaveDataToFile.getInstance();
            string folder = store.getAppStartPath() + @"\data";
            string file = folder + @"\d10user\mo10002.dat";
            var message = new Messageobject { messageId = "m1", jid = "10002", myUserId = "d10user" };
            // The stored history holds m0 and a copy of m1. The message object itself is separate
            // from its file form, so its updates must reach the queued list.
            var history = new List<MessageobjectFile> { new MessageobjectFile(new Messageobject { messageId = "m0" }), new MessageobjectFile(message) };
            try
            {
                store.SaveData2Task(file, history);
                // Before any write to disk, GetData returns the queued list, and element 1 already
                // shows OVERSEND.
                message.UpdateIsSent();
                Assert.Equal((int)MSGSTATE.OVERSEND, ((List<MessageobjectFile>)store.GetData(file))[1].messageState);
                message.UpdateIsRead("m1");
                // Once the message is read, a later UpdateIsSent must not lower its state. The
                // file ends at OVERREAD, m0 stays at NONO, and the object in memory also stays
                // OVERREAD.
                message.UpdateIsSent();
                store.SaveTaskDataNow();
                var stored = (List<MessageobjectFile>)store.GetData(file);
                Assert.Equal((int)MSGSTATE.OVERREAD, stored[1].messageState);
                Assert.Equal((int)MSGSTATE.NONO, stored[0].messageState);
                Assert.Equal((int)MSGSTATE.OVERREAD, message.messageState);
            }
            finally { Directory.Delete(folder, true); }
        }

        /// <summary>
        /// Can stall its own serialization. When Name is "old", the OnSerializing hook signals
        /// Saving and waits up to a second on Updated, which opens a window in which a save is in
        /// progress. Both events are static and stay set once set.
        /// </summary>
        [Serializable]
        public class SlowSave
        {
            public static readonly ManualResetEvent Saving = new ManualResetEvent(false), Updated = new ManualResetEvent(false);
            public string Name;
            public Guid[] Filler = Enumerable.Range(0, 20).Select(i => Guid.NewGuid()).ToArray();
            [OnSerializing]
            void Hold(StreamingContext context) { if (Name == "old") { Saving.Set(); Updated.WaitOne(1000); } }
        }

        [Fact]
        public void D18_data_queued_while_its_file_is_saved_is_kept_and_reads_stop_at_the_end()
        {
            var store = DRALEDEX.dataPro.SaveDataToFile.getInstance();
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "d18b");
            string file = Path.Combine(folder, "mo10003.dat");
            try
            {
                // The "old" save runs on a second thread and is held inside serialization while
                // "new" is queued for the same file. The second flush must still write "new", so
                // the entry queued mid-save must not be lost.
                store.SaveData2Task(file, new SlowSave { Name = "old" });
                var saving = new Thread(store.SaveTaskDataNow);
                saving.Start();
                Assert.True(SlowSave.Saving.WaitOne(5000));
                store.SaveData2Task(file, new SlowSave { Name = "new" });
                SlowSave.Updated.Set();
                saving.Join();
                store.SaveTaskDataNow();
                Assert.Equal("new", ((SlowSave)store.GetData(file)).Name);

                string raw = Path.Combine(folder, "raw.bin");
                store.SavebyteData(raw, 0, new byte[] { 1, 2, 3 });
                // Asking for 5 bytes from offset 1 of a 3-byte file returns only the 2 bytes that
                // exist.
                Assert.Equal(new byte[] { 2, 3 }, store.GetFileBytePartSource(raw, 1, 5));
            }
            finally { Directory.Delete(folder, true); }
        }

        [Fact]
        public void D18_pending_saves_are_served_and_written_now()
        {
            var store = DRALEDEX.dataPro.SaveDataToFile.getInstance();
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "d18", "mo10002.dat");
            var history = new List<MessageobjectFile> { new MessageobjectFile(new Messageobject { messageId = "m1", content = "你好", jid = "10002", type = kWCMessageType.kWCMessageTypeText }) };
            try
            {
                store.SaveData2Task(file, history);
                // Straight after queuing, GetData hands back the very same list from the queue,
                // and nothing is on disk yet.
                Assert.Same(history, store.GetData(file));
                Assert.False(File.Exists(file));

                store.SaveTaskDataNow();
                Assert.True(File.Exists(file));
                var read = (List<MessageobjectFile>)store.GetData(file);
                // After the flush, GetData deserializes the file, so it returns a new list
                // instance.
                Assert.NotSame(history, read);
                Messageobject message = read[0].createResource();
                Assert.Equal("你好", message.content);
                Assert.Equal(kWCMessageType.kWCMessageTypeText, message.type);
            }
            finally { Directory.Delete(Path.GetDirectoryName(file), true); }
        }
    }
}
