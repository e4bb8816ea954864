/*
 * Checks the upgrade checker against a local listener that records every requested path. The
 * listener serves a version description and per-file packages, all serialized with the store's own
 * SaveData. Each test sets the checker's local version and update URL, calls DownUpdateInfo, then
 * waits on onUpdateSysFileOver or polls the disk with time limits. The constructor creates the
 * upgrade folder and starts the listener. Dispose closes it, clears the checker's local info and
 * deletes what the checker wrote, so each test starts from an empty folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using alvivio.upgrade.bo;
using alvivio.upgrade.pro;
using Xunit;

namespace DRALEDEX.Tests
{
    /// <summary>
    /// checkver is a process-wide singleton over the test's own folder: one at a time. Its paths
    /// are the base directory joined to "Data\UpGrade\" as the code joins them (MONO_IOMAP maps
    /// the backslashes), so the tests build theirs the same way.
    /// </summary>
    [Collection("checkver")]
    public class UpgradeTests : IDisposable
    {
        readonly string baseDir = AppDomain.CurrentDomain.BaseDirectory;
        readonly SaveDataToFile store = SaveDataToFile.getInstance();
        readonly List<string> requested = new List<string>();
        readonly Dictionary<string, byte[]> served = new Dictionary<string, byte[]>();
        readonly System.Net.HttpListener listener;
        readonly string url;

        public UpgradeTests()
        {
            Directory.CreateDirectory(baseDir + "Data\\UpGrade\\");
            listener = TestServers.Serve(c =>
            {
                // Handlers run on listener threads, so additions to requested are locked; a path
                // with no served body gets a 404.
                lock (requested) requested.Add(c.Request.Url.AbsolutePath);
                byte[] body;
                if (served.TryGetValue(c.Request.Url.AbsolutePath, out body)) c.Response.OutputStream.Write(body, 0, body.Length);
                else c.Response.StatusCode = 404;
            }, out url);
        }

        public void Dispose()
        {
            listener.Close();
            checkver.getinstance().Localinfo = null;
            if (Directory.Exists(baseDir + "Data")) Directory.Delete(baseDir + "Data", true);
            File.Delete(baseDir + "app1.dll.rar");
        }

        static systemfileinfo File1(string markid, string url) { return new systemfileinfo { Sysfn = "app1.dll", Fnpath = "app1.dll", Markid = markid, Fndownpath = url }; }
        static systemfileinfo File2(string markid, string url) { return new systemfileinfo { Sysfn = "app2.dll", Fnpath = "app2.dll", Markid = markid, Fndownpath = url }; }

        /// <summary>
        /// Publishes a remote version with two files. app1 has the given mark and 7,8,9 served at
        /// f1.dat. app2 is always marked b and is served at f2.dat unless another URL is given.
        /// </summary>
        updateinfo Serve(string markid, string file1Markid, string file2Url = null)
        {
            var info = new updateinfo { Markid = markid, Lstfiles = { File1(file1Markid, url + "f1.dat"), File2("b", file2Url ?? url + "f2.dat") } };
            served["/ver.dat"] = store.SaveData((object)info);
            served["/f1.dat"] = store.SaveData((object)new updatefileinfo { Verinfo = info.Lstfiles[0], Filedata = new byte[] { 7, 8, 9 } });
            served["/f2.dat"] = store.SaveData((object)new updatefileinfo { Verinfo = info.Lstfiles[1], Filedata = new byte[] { 1 } });
            return info;
        }

        [Fact]
        public void U1_a_new_version_downloads_the_changed_files_and_hands_the_update_over()
        {
            Serve("v2", "a2");
            var checker = checkver.getinstance();
            // Locally app1 is a1 and app2 is b, so against remote v2 only app1 differs (a1 vs a2)
            // and only f1.dat should be fetched.
            checker.Localinfo = new updateinfo { Markid = "v1", Lstfiles = { File1("a1", ""), File2("b", "") } };
            checker.Updateurl = url + "ver.dat";
            // A leftover app1.dll.rar of 10 zero bytes must be replaced by exactly 7,8,9, not
            // appended to or overlaid.
            File.WriteAllBytes(baseDir + "app1.dll.rar", new byte[10]);
            updateinfo handed = null;
            var done = new ManualResetEvent(false);
            checkver.UpdateSysFileOver over = info => { handed = info; done.Set(); };
            checker.onUpdateSysFileOver += over;
            try
            {
                checker.DownUpdateInfo();
                Assert.True(done.WaitOne(10000));
            }
            finally { checker.onUpdateSysFileOver -= over; }

            Assert.Equal("v2", handed.Markid);
            Assert.Equal(new byte[] { 7, 8, 9 }, File.ReadAllBytes(baseDir + "app1.dll.rar"));
            Assert.False(File.Exists(baseDir + "app2.dll.rar"));
            Assert.Equal(new[] { "/ver.dat", "/f1.dat" }, requested);
            // downfiles.dat is expected to list the names of the downloaded files, here only
            // app1.dll.
            var downfiles = (Dictionary<string, byte[]>)store.GetData(baseDir + "Data\\UpGrade\\downfiles.dat");
            Assert.Equal(new[] { "app1.dll" }, downfiles.Keys);
        }

        [Fact]
        public void U1_an_entry_that_cannot_be_fetched_still_ends_the_update_and_one_that_cannot_be_written_does_not()
        {
            // app2's mark differs (old vs b), but its URL has an unknown scheme and cannot be
            // fetched. The update must still end, with downfiles listing only app1.dll.
            Serve("v2", "a2", "nothing://f2.dat");
            var checker = checkver.getinstance();
            checker.Localinfo = new updateinfo { Markid = "v1", Lstfiles = { File1("a1", ""), File2("old", "") } };
            checker.Updateurl = url + "ver.dat";
            var done = new ManualResetEvent(false);
            checkver.UpdateSysFileOver over = info => done.Set();
            checker.onUpdateSysFileOver += over;
            try
            {
                checker.DownUpdateInfo();
                Assert.True(done.WaitOne(10000));
                Assert.Equal(new[] { "app1.dll" }, ((Dictionary<string, byte[]>)store.GetData(baseDir + "Data\\UpGrade\\downfiles.dat")).Keys);

                File.Delete(baseDir + "Data\\UpGrade\\downfiles.dat");
                File.Delete(baseDir + "app1.dll.rar");
                // A directory now stands where app1.dll.rar would be written, so the write fails.
                // The event must stay silent for 3 seconds, both paths are still requested again,
                // and no downfiles.dat is written.
                Directory.CreateDirectory(baseDir + "app1.dll.rar");
                done.Reset();
                checker.DownUpdateInfo();
                Assert.False(done.WaitOne(3000));
                Assert.Equal(new[] { "/ver.dat", "/f1.dat", "/ver.dat", "/f1.dat" }, requested);
                Assert.False(File.Exists(baseDir + "Data\\UpGrade\\downfiles.dat"));
            }
            finally
            {
                checker.onUpdateSysFileOver -= over;
                if (Directory.Exists(baseDir + "app1.dll.rar")) Directory.Delete(baseDir + "app1.dll.rar");
            }
        }

        [Fact]
        public void U1_an_equal_version_downloads_nothing()
        {
            Serve("v1", "a2");
            var checker = checkver.getinstance();
            checker.Localinfo = new updateinfo { Markid = "v1", Lstfiles = { File1("a1", ""), File2("b", "") } };
            checker.Updateurl = url + "ver.dat";
            checker.DownUpdateInfo();
            // Remote and local marks are both v1, so only ver.dat may be fetched. The test waits
            // up to 5 seconds for fxcverd.dat and then 300 ms more to catch any late download
            // request.
            for (int i = 0; i < 100 && !File.Exists(baseDir + "Data\\UpGrade\\fxcverd.dat"); i++) Thread.Sleep(50);
            Thread.Sleep(300);
            Assert.Equal(new[] { "/ver.dat" }, requested);
        }

        [Fact]
        public void U2_file_store_round_trips_objects_and_bytes_and_hashes_files()
        {
            string file = baseDir + "Data\\store\\object.dat";
            store.SaveData(file, Enumerable.Range(0, 100).ToList());
            store.SaveData(file, new Dictionary<string, string> { { "中", "文" } });
            Assert.Equal("文", ((Dictionary<string, string>)store.GetData(file))["中"]);
            store.SaveData(file + ".new", new Dictionary<string, string> { { "中", "文" } });
            // The second, smaller object fully replaces the first, shown by the file's length
            // matching a fresh file with the same content.
            Assert.Equal(new FileInfo(file + ".new").Length, new FileInfo(file).Length);
            // GetData also reads the byte form that SaveData(object) returns.
            Assert.Equal(new List<int> { 1, 2 }, store.GetData(store.SaveData((object)new List<int> { 1, 2 })));
            Assert.Null(store.GetData(baseDir + "Data\\missing.dat"));

            string raw = baseDir + "Data\\raw.bin";
            store.SavebyteData(raw, 0, new byte[] { 1, 2, 3, 4 });
            // Writing at an offset neither truncates nor shifts the file: 9 at offset 2 turns
            // 1,2,3,4 into 1,2,9,4. Asking for 5 bytes from offset 3 returns just the 4.
            store.SavebyteData(raw, 2, new byte[] { 9 });
            Assert.Equal(new byte[] { 1, 2, 9, 4 }, store.GetFileByteSource(raw));
            Assert.Equal(new byte[] { 9, 4 }, store.GetFileBytePartSource(raw, 2, 2));
            Assert.Equal(new byte[] { 4 }, store.GetFileBytePartSource(raw, 3, 5));
            Assert.Equal(4, store.GetFileLength(raw));
            // With the file held open for reading and FileShare.Read, hashing must still succeed.
            // The result is lowercase hex without dashes, and a missing file gives "".
            using (new FileStream(raw, FileMode.Open, FileAccess.Read, FileShare.Read))
                Assert.Equal(BitConverter.ToString(MD5.Create().ComputeHash(new byte[] { 1, 2, 9, 4 })).Replace("-", "").ToLower(), store.GetMD5HashFromFile(raw));
            Assert.Equal("", store.GetMD5HashFromFile(raw + ".missing"));
        }
    }
}
