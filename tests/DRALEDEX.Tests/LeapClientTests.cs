/*
 * Exercises the LEAP client library from four sides: the RPC client against an in-process LEAP
 * server, the fixed-length wire format, the HTTP helpers and the search and result-set objects.
 * The wire format is tested by writing values to a memory stream and reading them back in the same
 * order. The HTTP helpers run against a one-handler loopback listener, and the search and
 * result-set objects are tested on their own. The nested reader classes collect what
 * readResultSet, readMultiResultSet and readArray push to them, checking arrival order through the
 * index each callback gets. Servers start on a free port and are stopped or closed in finally
 * blocks, so a failed assertion does not leave a port bound.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using com.pridator.LEAP.Base.Objects;
using com.pridator.LEAP.Base.Utils;
using ICSharpCode.SharpZipLib.GZip;
using LEAPClient;
using Xunit;
using CookieContainer = com.pridator.LEAP.Base.Service.CookieContainer;

namespace DRALEDEX.Tests
{
    public class LeapClientTests
    {
        /// <summary>
        /// Collects one result set as it is read: the metadata first, then each row. The index
        /// check in onRow fails the test if rows arrive out of order or with gaps, because the nth
        /// row must carry index n, counting from 0.
        /// </summary>
        class Rows : ResultSetReader
        {
            public string[] Metadata;
            public List<string[]> All = new List<string[]>();
            public override void onMetadata(string[] mds) { Metadata = mds; }
            public override void onRow(int index, string[] row) { Assert.Equal(All.Count, index); All.Add(row); }
        }

        /// <summary>
        /// Collects a multi-block result set: the announced block count, the shared column names
        /// and each block of rows in arrival order. No index is passed here, so order is checked
        /// only by the test's own asserts on All.
        /// </summary>
        class Blocks : MultiResultSetReader
        {
            public int Count; public string[] Metadata; public List<string[][]> All = new List<string[][]>();
            public override void onMetadata(string[] mds) { Metadata = mds; }
            public override void onCount(int count) { Count = count; }
            public override void onRow(string[][] rows) { All.Add(rows); }
        }

        [Fact]
        public void L1_rpc_calls_through_HttpServiceClient_keep_the_session()
        {
            int port = TestServers.FreePort();
            // The server reads its users and departments from leapdata.json beside the test
            // binaries, and the login and filter answers asserted below depend on that file.
            var server = new leapserver.LeapServer(port, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "leapdata.json"));
            server.Start();
            try
            {
                var client = new HttpServiceClient("http://127.0.0.1:" + port + "/LEAP/Service/RPC/RPC.DO");
                // Giving the client a container lets it carry the session cookie from login to the
                // later filtered getUserData call.
                client.cookieContainer = new CookieContainer();
                Assert.True(client.compress);

                // Each RPC follows the same order: callService, write the arguments, send, read
                // the answer, then close. Made before any login, this call is expected to fail
                // with a WebException from send rather than a false return.
                client.callService("getUserData");
                client.getWriter().write((object)null);
                Assert.Throws<WebException>(() => client.send());
                client.close();

                client.callService("login");
                client.getWriter().write("lisi");
                client.getWriter().write("123456");
                Assert.True(client.send());
                // The login answer is read field by field in the order the server writes it: a
                // status integer, then the id, then the display name.
                Assert.Equal(1, client.getReader().readInteger());
                Assert.Equal("10000002", client.getReader().readString());
                Assert.Equal("李四", client.getReader().readString());
                client.close();
                // After login the container must hold the server's sessionid cookie, which the
                // filtered query below depends on.
                Assert.Contains("sessionid=", client.cookieContainer.Cookie);

                var filter = new SearchParameters();
                // The Orgid filter takes a comma-separated list of department ids, and with the
                // test data exactly one row, user u2, matches it.
                filter.addParameter("Orgid", "d2,d3");
                client.callService("getUserData");
                client.getWriter().write(filter);
                Assert.True(client.send());
                var rows = new Rows();
                client.getReader().readResultSet(rows);
                client.close();
                // The column names must equal the server's Columns array element by element and in
                // order.
                Assert.Equal(leapserver.LeapServer.Columns, rows.Metadata);
                Assert.Single(rows.All);
                Assert.Equal("u2", rows.All[0][1]);
            }
            finally { server.Stop(); }
        }

        [Fact]
        public void L2_fixed_length_stream_round_trips_every_kind_of_value()
        {
            // The format carries no field names, so the reads below must mirror these writes one
            // for one.
            var buffer = new MemoryStream();
            var writer = new FixedLengthWriter(buffer);
            writer.write("中文");
            // A null is written as a value of its own and is expected to read back from readString
            // as null, not as an empty string.
            writer.write((object)null);
            writer.write(42);
            writer.write(3.5);
            writer.writeArray(new object[] { "a", null, "c" });
            writer.write(new MemoryStream(new byte[] { 1, 2, 3 }));
            // These three writes make up one multi-result-set: a block count of 2, the column
            // names, then an array of blocks in which each block is an array of rows. A single
            // readMultiResultSet call below consumes all three.
            writer.write(2);
            writer.writeArray(new object[] { "x", "y" });
            writer.writeArray(new object[] { new[] { new[] { "1", "2" } }, new[] { new[] { "3", "4" }, new[] { "5", "6" } } });
            writer.write(new Dictionary<string, int> { { "k", 7 } });
            byte[] all = buffer.ToArray();

            var reader = new FixedLengthReader(new MemoryStream(all));
            Assert.Equal("中文", reader.readString());
            Assert.Null(reader.readString());
            Assert.Equal(42, reader.readInteger());
            Assert.Equal(3.5, reader.readDouble());
            Assert.Equal(new[] { "a", null, "c" }, (string[])reader.read(typeof(string[])));
            var copy = new MemoryStream();
            reader.read(copy);
            Assert.Equal(new byte[] { 1, 2, 3 }, copy.ToArray());
            var blocks = new Blocks();
            reader.readMultiResultSet(blocks);
            Assert.Equal(2, blocks.Count);
            Assert.Equal(new[] { "x", "y" }, blocks.Metadata);
            Assert.Equal(2, blocks.All.Count);
            // All[1] is the second block {{"3","4"},{"5","6"}}, its row [1] is {"5","6"}, and cell
            // [1] is "6".
            Assert.Equal("6", blocks.All[1][1][1]);
            Assert.Equal(7, ((Dictionary<string, int>)reader.read(typeof(Dictionary<string, int>)))["k"]);
            // Once every value is consumed, hasNext reports TYPE_NONE, and further typed reads are
            // expected to return 0 and 0.0 rather than throw.
            Assert.Equal(FixedLengthReader.TYPE_NONE, reader.hasNext());
            Assert.Equal(0, reader.readInteger());
            Assert.Equal(0.0, reader.readDouble());

            // A stream cut inside a value ends quietly with default values.
            var cut = new FixedLengthReader(new MemoryStream(all, 0, 5));
            // Keeping only 5 bytes cuts the first string. The ?? accepts either null or "" from
            // that read, and the following reads must give null and TYPE_NONE.
            Assert.Equal("", cut.readString() ?? "");
            Assert.Null(cut.read(typeof(string[])));
            Assert.Equal(FixedLengthReader.TYPE_NONE, cut.hasNext());
        }

        /// <summary>
        /// Collects the elements that readArray hands over one at a time and checks that the index
        /// counts up from 0 without gaps.
        /// </summary>
        class Entries : IReadHandler
        {
            public List<object> All = new List<object>();
            public void onData(int index, object data) { Assert.Equal(All.Count, index); All.Add(data); }
        }

        /// <summary>
        /// Fails the test if the action is still running after the given time, so a read or write
        /// that blocks forever cannot hang the run. Task.Wait rethrows an exception from the action
        /// as an AggregateException.
        /// </summary>
        static void Within(int milliseconds, Action action)
        {
            var run = System.Threading.Tasks.Task.Run(action);
            Assert.True(run.Wait(milliseconds), "did not finish");
        }

        [Fact]
        public void L2_empty_entries_moved_streams_short_streams_and_other_cultures()
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            var buffer = new MemoryStream();
            var writer = new FixedLengthWriter(buffer);
            // The asserts below expect an empty string inside an array to read back as null, so in
            // arrays "" and null come out the same.
            writer.writeArray(new object[] { "a", "", "c" });
            writer.writeArray(new object[] { "", "d" });
            var written = new MemoryStream();
            written.Write(new byte[] { 4, 5 }, 0, 2);
            // After Write, the stream's Position is at its end, yet the read below must yield both
            // bytes. The writer therefore has to send the whole content regardless of Position,
            // and Within catches a write that never returns.
            Within(5000, () => writer.write(written));
            try
            {
                // A culture whose decimal separator is a comma is used for the write, and the read
                // happens after the culture is restored. 2.5 must still come back as 2.5, so the
                // encoding cannot depend on the current culture.
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                writer.write(2.5);
            }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
            writer.write(new MemoryStream(new byte[] { 1, 2, 3 }));
            byte[] all = buffer.ToArray();

            var reader = new FixedLengthReader(new MemoryStream(all));
            Assert.Equal(new[] { "a", null, "c" }, (string[])reader.read(typeof(string[])));
            var entries = new Entries();
            reader.readArray(typeof(string), entries);
            Assert.Equal(new object[] { null, "d" }, entries.All);
            var copy = new MemoryStream();
            reader.read(copy);
            Assert.Equal(new byte[] { 4, 5 }, copy.ToArray());
            Assert.Equal(2.5, reader.readDouble());

            // A stream value whose data ends early copies what arrived and ends the reader.
            var cut = new FixedLengthReader(new MemoryStream(all, 0, all.Length - 1));
            // These four reads only move the reader past the earlier values to the last stream
            // value, which lost its final byte when the copy was cut one byte short.
            cut.read(typeof(string[]));
            cut.readArray(typeof(string), new Entries());
            cut.read(new MemoryStream());
            cut.readDouble();
            var part = new MemoryStream();
            Within(5000, () => cut.read(part));
            // Of the three written bytes only 1 and 2 arrived; they are copied, and the reader
            // then reports its end.
            Assert.Equal(new byte[] { 1, 2 }, part.ToArray());
            Assert.Equal(FixedLengthReader.TYPE_NONE, cut.hasNext());
        }

        [Fact]
        public void L3_http_helpers_post_keep_the_sessionid_and_decode_gzip()
        {
            var seen = new List<string>();
            string url;
            // The handler un-gzips the body when the request has a Compress: gzip header and
            // records the Cookie header and body as cookie|body. It always sets two cookies, and
            // it gzips its answer only when Accept-Encoding is gzip.
            var listener = TestServers.Serve(c =>
            {
                var body = new MemoryStream();
                Stream input = c.Request.Headers["Compress"] == "gzip" ? (Stream)new GZipInputStream(c.Request.InputStream) : c.Request.InputStream;
                input.CopyTo(body);
                seen.Add(c.Request.Headers["Cookie"] + "|" + Encoding.UTF8.GetString(body.ToArray()));
                // Two cookies arrive in one header. The container is expected to keep only
                // JSESSIONID, stored with the leading space that follows the semicolon.
                c.Response.Headers.Add("Set-Cookie", "other=1; JSESSIONID=abc; Path=/");
                byte[] answer = Encoding.UTF8.GetBytes("答复");
                if (c.Request.Headers["Accept-Encoding"] == "gzip")
                {
                    var zipped = new MemoryStream();
                    using (var gz = new GZipOutputStream(zipped)) gz.Write(answer, 0, answer.Length);
                    answer = zipped.ToArray();
                    c.Response.Headers.Add("Content-Encoding", "gzip");
                }
                c.Response.OutputStream.Write(answer, 0, answer.Length);
            }, out url);
            try
            {
                var cookies = new CookieContainer();
                HttpResult result = HttpUtils.post(url, Encoding.UTF8.GetBytes("a=1"), cookies);
                Assert.True(result.isOK());
                Assert.Equal("答复", result.getResultAsString());
                Assert.Equal(" JSESSIONID=abc", cookies.Cookie);
                Assert.Equal("答复", HttpUtils.post2(url, cookies));
                Assert.Equal("答复", HttpUtils.gzippost(url, Encoding.UTF8.GetBytes("b=2"), cookies).getResultAsString());
                Assert.Equal("答复", HttpUtils.postString(url, Encoding.UTF8.GetBytes("c=3"), cookies).getResultAsString());
                // The first post had no cookie yet, and every later call sent JSESSIONID=abc back.
                // post2 sent an empty body.
                Assert.Equal(new[] { "|a=1", "JSESSIONID=abc|", "JSESSIONID=abc|b=2", "JSESSIONID=abc|c=3" }, seen);
            }
            finally { listener.Close(); }

            object failure = null;
            HttpUtils.ConnServerOverEventHandler onFailure = (ok, msg) => failure = msg;
            // The event is static and would outlive this test, so the handler is removed in
            // finally.
            HttpUtils.onConnServerOverEventHandler += onFailure;
            try
            {
                // Nothing listens on a fresh free port, so post returns null and passes the
                // WebException to the event as its message argument; null body and null cookies
                // are accepted.
                Assert.Null(HttpUtils.post("http://127.0.0.1:" + TestServers.FreePort() + "/", null, null));
                Assert.IsType<WebException>(failure);
            }
            finally { HttpUtils.onConnServerOverEventHandler -= onFailure; }
        }

        [Fact]
        public void L3_unread_redirects_and_rpc_answers_give_their_connection_back()
        {
            string url;
            var listener = TestServers.Serve(c =>
            {
                // Every answer carries 4096 bytes that the client never reads: a 302 for /moved, a
                // 200 otherwise.
                c.Response.StatusCode = c.Request.Url.AbsolutePath == "/moved" ? 302 : 200;
                byte[] body = new byte[4096];
                c.Response.OutputStream.Write(body, 0, body.Length);
            }, out url);
            try
            {
                // Four calls of each kind run in a row. If an unread answer kept its connection
                // held, later calls would wait for a free connection and Within would fail the
                // test.
                Within(20000, () =>
                {
                    // A redirect answer is not followed: post2 gives null for it.
                    for (int i = 0; i < 4; i++) Assert.Null(HttpUtils.post2(url + "moved", null));
                    var client = new HttpServiceClient(url + "rpc");
                    for (int i = 0; i < 4; i++)
                    {
                        client.callService("logout");
                        Assert.True(client.send());
                        client.close();
                    }
                });
            }
            finally { listener.Close(); }
        }

        [Fact]
        public void L4_search_parameters_and_result_set_rules()
        {
            var search = new SearchParameters();
            // Parameter names are trimmed and lowercased, so " OrgId " becomes "orgid".
            Assert.Equal("orgid", search.addParameter(" OrgId ", "d1").getName());
            // A name containing -- is refused. Assert.Throws requires exactly Exception, not a
            // subclass.
            Assert.Throws<Exception>(() => search.addParameter("a--b", "x"));
            search.addField(" Name ");
            search.addField("ID");
            // Field names are lowercased when added, but getFieldIndex matches the name as given:
            // "id" finds index 1, while "ID" gives -1.
            Assert.Equal(1, search.getFieldIndex("id"));
            Assert.Equal(-1, search.getFieldIndex("ID"));
            // Groups are matched by lowercased name. G1 is created with logic 2 and g2 with the
            // default of 1. The later one-argument g1 call neither resets g1 to 1 nor adds a third
            // group.
            search.setGroupLogic("G1", 2);
            search.setGroupLogic("g2");
            search.setGroupLogic("g1");
            Assert.Equal(2, search.groups.Length);
            Assert.Equal("g1", search.groups[0].getName());
            Assert.Equal(2, search.groups[0].getLogic());
            Assert.Equal(1, search.groups[1].getLogic());

            var result = new ResultSet();
            // A new ResultSet with no metadata and no rows counts as empty.
            Assert.True(ResultSet.isEmpty(result));
            result.setMetaData(new[] { new ResultSetMetaData("Id"), new ResultSetMetaData("Name") });
            result.setResult(new[] { new[] { "1", "a" }, new[] { "2", "b" } });
            Assert.False(ResultSet.isEmpty(result));
            // Column lookup trims the name and ignores case, so " NAME " finds the Name column and
            // row 1 gives "b".
            Assert.Equal("b", result.GetCellValue(1, " NAME "));
            // An unknown column or a row past the end gives null. GetCell with a column index out
            // of range returns the supplied default "x".
            Assert.Null(result.GetCellValue(1, "missing"));
            Assert.Null(result.GetRow(2));
            Assert.Equal("x", result.GetCell(0, 5, "x"));
            // The name form sets that column in every row. Column index 2 lies past the last
            // column and is ignored, so row 1 ends as {"2","z"}.
            result.setCellsValue("name", "z");
            result.setCellsValue(2, "ignored");
            Assert.Equal(new[] { "2", "z" }, result.GetRow(1));
        }
    }
}
