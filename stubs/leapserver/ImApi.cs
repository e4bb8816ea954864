// Stand-in for the IM API, which cannot be had here: the HTTP calls that the program makes at
// imurl and at the addresses its /config answer gives (user/login, config, room/list,
// room/list/his, room/add, room/member/update, room/member/list, upload/UploadServlet and the
// uploaded files, the avatars), answered from this server's own state. It shares the LEAP
// stand-in's port and sessions: the program's access_token is its LEAP session id.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace leapserver
{
    public partial class LeapServer
    {
        class ImRoom
        {
            public string id, jid, name, desc;
            public List<string> members = new List<string>();
        }

        readonly List<ImRoom> rooms = new List<ImRoom>();
        readonly Dictionary<string, byte[]> uploads = new Dictionary<string, byte[]>();

        void HandleIm(HttpListenerContext context)
        {
            var body = new MemoryStream();
            context.Request.InputStream.CopyTo(body);
            string path = context.Request.Url.AbsolutePath;
            string self = context.Request.Url.GetLeftPart(UriPartial.Authority);
            if (uploads.ContainsKey(path) || path.StartsWith("/avatar/o/"))
            {
                string avatar = Path.Combine(avatarFolder, Path.GetFileName(path));
                byte[] bytes = uploads.ContainsKey(path) ? uploads[path] : File.Exists(avatar) ? File.ReadAllBytes(avatar) : null;
                if (bytes == null) context.Response.StatusCode = 404;
                Send(context.Response, bytes ?? new byte[0], context.Request.HttpMethod != "HEAD");
                return;
            }
            var form = new Dictionary<string, string>();
            foreach (string pair in Encoding.UTF8.GetString(body.ToArray()).Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0) form[pair.Substring(0, eq)] = pair.Substring(eq + 1);
            }
            string token = form.ContainsKey("access_token") ? form["access_token"] : null;
            Dictionary<string, string> user = token != null && sessions.ContainsKey(token) ? sessions[token] : null;
            object answer;
            if (path == "/config")
                answer = new { data = new { apiUrl = self + "/", uploadUrl = self + "/", downloadAvatarUrl = self, xMPPHost = xmppHost } };
            else if (path == "/user/login")
                answer = UserLogin(form);
            else if (path == "/upload/UploadServlet")
                answer = Upload(context.Request.ContentType, body.ToArray(), self);
            else if (user == null)
                answer = Failure("请先登录");
            else if (path == "/room/list/his")
                answer = new { data = rooms.Where(r => r.members.Contains(Jid(user))).Select(RoomFields) };
            else if (path == "/room/list")
                answer = new { data = rooms.Select(RoomFields) };
            else if (path == "/room/add")
                answer = AddRoom(form, Jid(user));
            else if (path != "/room/member/update" && path != "/room/member/list")
            {
                context.Response.StatusCode = 404;
                Send(context.Response, new byte[0]);
                return;
            }
            else
            {
                ImRoom room = rooms.FirstOrDefault(r => form.ContainsKey("roomId") && r.id == form["roomId"]);
                if (room == null)
                    answer = Failure("房间不存在");
                else if (path == "/room/member/list")
                    answer = new { data = room.members.Select(m => new { userId = m, nickname = Value(people.FirstOrDefault(p => Value(p, "Jid") == m) ?? new Dictionary<string, string>(), "Name") }) };
                else
                {
                    room.members.AddRange(JsonConvert.DeserializeObject<List<string>>(form["text"]).Except(room.members));
                    answer = new { resultCode = 1 };
                }
            }
            Send(context.Response, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer)));
        }

        static object Failure(string message)
        {
            return new { resultCode = 0, resultMsg = message };
        }

        static object RoomFields(ImRoom room)
        {
            return new { room.id, room.jid, room.name, room.desc, userSize = room.members.Count.ToString() };
        }

        /// <summary>The person whose MD5 of Userid and of Password are the ones sent, in a new session.</summary>
        object UserLogin(Dictionary<string, string> form)
        {
            Dictionary<string, string> person = people.FirstOrDefault(p =>
                form.ContainsKey("telephone") && form.ContainsKey("password") && Md5(p["Userid"]) == form["telephone"] && Md5(p["Password"]) == form["password"]);
            if (person == null) return Failure("用户名或密码错误");
            string sessionId = Guid.NewGuid().ToString("N");
            sessions[sessionId] = person;
            return new { resultCode = 1, data = new { userId = Jid(person), nickname = person["Name"], access_token = sessionId } };
        }

        object AddRoom(Dictionary<string, string> form, string creator)
        {
            string jid = form.ContainsKey("jid") ? form["jid"] : "", name = form.ContainsKey("name") ? form["name"] : "";
            if (jid == "" || name == "") return Failure("房间的jid和名称不能为空");
            var room = new ImRoom { id = (rooms.Count + 1).ToString(), jid = jid, name = name, desc = form.ContainsKey("desc") ? form["desc"] : "" };
            room.members.Add(creator);
            rooms.Add(room);
            return new { resultCode = 1, data = new { room.id, room.jid, room.name, room.desc, userSize = "1" } };
        }

        /// <summary>Stores the one file of a multipart/form-data body and answers its URL, under images or others.</summary>
        object Upload(string contentType, byte[] body, string self)
        {
            int at = (contentType ?? "").IndexOf("boundary=");
            if (at < 0) return Failure("没有文件");
            byte[] boundary = Encoding.ASCII.GetBytes("\r\n--" + contentType.Substring(at + 9).Trim('"'));
            int start = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), 0) + 4;
            int end = IndexOf(body, boundary, start);
            if (start < 4 || end < 0) return Failure("没有文件");
            string headers = Encoding.UTF8.GetString(body, 0, start);
            int name = headers.IndexOf("filename=\"") + 10;
            string extension = Path.GetExtension(headers.Substring(name, headers.IndexOf('"', name) - name)).ToLower();
            string path = "/files/" + Guid.NewGuid().ToString("N") + extension;
            uploads[path] = body.Skip(start).Take(end - start).ToArray();
            var file = new[] { new { oUrl = self + path } };
            bool image = new[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp" }.Contains(extension);
            return new { resultCode = 1, data = image ? (object)new { images = file } : new { others = file } };
        }

        static int IndexOf(byte[] data, byte[] part, int from)
        {
            for (int i = from; i <= data.Length - part.Length; i++)
            {
                int j = 0;
                while (j < part.Length && data[i + j] == part[j]) j++;
                if (j == part.Length) return i;
            }
            return -1;
        }

        static string Md5(string text)
        {
            using (MD5 md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLowerInvariant();
        }

        static void Send(HttpListenerResponse response, byte[] bytes, bool withBody = true)
        {
            response.ContentLength64 = bytes.Length;
            if (withBody) response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}
