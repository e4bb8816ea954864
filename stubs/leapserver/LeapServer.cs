// Stand-in for the LEAP RPC server, which cannot be had here. It answers the fixrpc calls that
// the program makes (login, getUserData, registIMUser, logout) from the departments and people
// in leapdata.json, over an HttpListener on 127.0.0.1, with the project's own
// FixedLengthReader/FixedLengthWriter. The IM API (ImApi.cs) shares its port and sessions.
// Start: leapserver.exe PORT [DATAFILE]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using com.pridator.LEAP.Base.Objects;
using ICSharpCode.SharpZipLib.GZip;
using LEAPClient;
using Newtonsoft.Json.Linq;

namespace leapserver
{
    public partial class LeapServer
    {
        /// <summary>The columns of getUserData, in the order they are sent.</summary>
        public static readonly string[] Columns = { "Id", "Userid", "Jid", "Name", "Nameinitial", "Orgid", "Cnname", "Syscode", "Orderid" };

        readonly HttpListener listener = new HttpListener();
        readonly List<Dictionary<string, string>> departments;
        readonly List<Dictionary<string, string>> people;
        readonly string xmppHost;
        readonly string avatarFolder;
        readonly Dictionary<string, Dictionary<string, string>> sessions = new Dictionary<string, Dictionary<string, string>>();

        public LeapServer(int port, string dataFile)
        {
            var data = JObject.Parse(File.ReadAllText(dataFile));
            departments = data["departments"].ToObject<List<Dictionary<string, string>>>();
            people = data["people"].ToObject<List<Dictionary<string, string>>>();
            xmppHost = (string)data["xmppHost"];
            avatarFolder = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(dataFile)), "avatars");
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public static void Main(string[] args)
        {
            string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "leapdata.json");
            var server = new LeapServer(int.Parse(args[0]), dataFile);
            server.Start();
            Console.WriteLine("LEAP server stand-in on http://127.0.0.1:" + args[0] + "/LEAP/Service/RPC/RPC.DO");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            listener.BeginGetContext(Next, null);
        }

        void Next(IAsyncResult ar)
        {
            HttpListenerContext context;
            try { context = listener.EndGetContext(ar); listener.BeginGetContext(Next, null); }
            catch (Exception) { return; }
            try
            {
                lock (sessions)
                    if (context.Request.Url.AbsolutePath.StartsWith("/LEAP/")) Handle(context); else HandleIm(context);
            }
            catch (Exception ex) { Console.WriteLine(ex.Message); context.Response.Abort(); }
        }

        public void Stop()
        {
            listener.Close();
        }

        void Handle(HttpListenerContext context)
        {
            bool gzip = context.Request.Headers["z"] == "1";
            var body = new MemoryStream();
            context.Request.InputStream.CopyTo(body);
            body.Position = 0;
            var reader = new FixedLengthReader(gzip && body.Length > 0 ? (Stream)new GZipInputStream(body) : body);
            var output = new MemoryStream();
            var writer = new FixedLengthWriter(gzip ? (Stream)new GZipOutputStream(output) : output);

            string method = context.Request.Headers["m"];
            string sessionId = SessionId(context.Request.Headers["Cookie"]);
            Dictionary<string, string> user = sessionId != null && sessions.ContainsKey(sessionId) ? sessions[sessionId] : null;
            var response = context.Response;
            if (method == "login")
            {
                string loginname = reader.readString();
                string password = reader.readString();
                Dictionary<string, string> person = people.FirstOrDefault(p => p["Loginname"] == loginname);
                if (person == null || person["Password"] != password)
                {
                    writer.write(0);
                    writer.write(person == null ? "用户不存在" : "密码错误");
                }
                else
                {
                    sessionId = Guid.NewGuid().ToString("N");
                    sessions[sessionId] = person;
                    response.Headers.Add("Set-Cookie", "sessionid=" + sessionId + "; Path=/");
                    writer.write(1);
                    writer.write(Jid(person));
                    writer.write(person["Name"]);
                    writer.write(sessionId);
                }
            }
            else if (user == null || !(method == "getUserData" || method == "registIMUser" || method == "logout"))
            {
                response.StatusCode = user == null ? 401 : 404;
            }
            else if (method == "getUserData")
            {
                var filter = (SearchParameters)reader.read(typeof(SearchParameters));
                IEnumerable<Dictionary<string, string>> rows = departments.Concat(people);
                foreach (QueryParameter parameter in (filter != null ? filter.parameters : null) ?? new QueryParameter[0])
                {
                    string column = Columns.FirstOrDefault(c => c.ToLower() == parameter.name);
                    rows = rows.Where(r => column != null && Value(r, column) == parameter.value);
                }
                writer.writeArray(Columns);
                writer.writeArray(rows.Select(r => (object)Columns.Select(c => Value(r, c)).ToArray()).ToArray());
            }
            else if (method == "registIMUser")
            {
                string userid = reader.readString();
                Dictionary<string, string> person = people.FirstOrDefault(p => p["Userid"] == userid);
                writer.write(person == null ? null : Jid(person));
            }
            else
            {
                sessions.Remove(sessionId);
                writer.write(1);
            }
            writer.close();
            byte[] answer = output.ToArray();
            response.ContentLength64 = answer.Length;
            response.OutputStream.Write(answer, 0, answer.Length);
            response.Close();
        }

        static string Value(Dictionary<string, string> row, string column)
        {
            return row.ContainsKey(column) ? row[column] : "";
        }

        /// <summary>A person's IM jid, 8 numeric digits, given once and kept for the life of the server.</summary>
        string Jid(Dictionary<string, string> person)
        {
            lock (people)
            {
                if (string.IsNullOrEmpty(Value(person, "Jid")))
                    person["Jid"] = (1 + people.Max(p => string.IsNullOrEmpty(Value(p, "Jid")) ? 10000000 : int.Parse(p["Jid"]))).ToString();
                return person["Jid"];
            }
        }

        static string SessionId(string cookie)
        {
            foreach (string part in (cookie ?? "").Split(';'))
                if (part.Trim().StartsWith("sessionid="))
                    return part.Trim().Substring("sessionid=".Length);
            return null;
        }
    }
}
