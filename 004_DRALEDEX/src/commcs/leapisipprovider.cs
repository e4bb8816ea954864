/*
 * Every remote call goes through Call: it makes a fresh HttpServiceClient for Serverurl that
 * shares the one cookie container, writes the method name with whichever header properties are
 * set, writes the arguments in order, and sends. The public method then reads the answer in the
 * order the server wrote it and closes the client. Failures are caught and logged, and each method
 * falls back to its own result: an error string and event for login, the rows read so far for
 * getUserData, and null for registIMUser.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using com.pridator.LEAP.Base.Objects;
using DRALEDEX.imbo;
using LEAPClient;
using CookieContainer = com.pridator.LEAP.Base.Service.CookieContainer;

namespace DRALEDEX.commcs
{
    /// <summary>
    /// The program's link to the LEAP server: fixrpc calls through HttpServiceClient, all in one
    /// LEAP session kept in cookieContainer.
    /// </summary>
    public class leapisipprovider
    {
        /// <summary>
        /// Every caller gets this one instance, so all of them share the same session cookie.
        /// </summary>
        private static readonly leapisipprovider _instance = new leapisipprovider();
        /// <summary>
        /// Every client created by Call uses this container, so the cookie set by login goes out
        /// with each later call.
        /// </summary>
        private readonly CookieContainer cookieContainer = new CookieContainer();

        public static leapisipprovider getinstance()
        {
            return _instance;
        }

        /// <summary>The RPC endpoint: leapurl + LEAP/Service/RPC/RPC.DO.</summary>
        public string Serverurl { get; set; }
        public string Systemname { get; set; }
        public string CloudAppID { get; set; }
        public string SystemAreaID { get; set; }

        public delegate void leaploginOver(bool _success, string _errorinfo, Rtnuser _user);
        public event leaploginOver onleaploginOver;

        /// <summary>
        /// Checks the account on the LEAP server and raises onleaploginOver: with the user on
        /// success, with the server's message when it refuses, and with "leapservererror" when it
        /// cannot be reached.
        /// </summary>
        public void LoginEvent(string user, string password)
        {
            // success stays false and rtnuser stays null unless the server answers 1; error is set
            // on every path before the event is raised.
            bool success = false;
            string error;
            Rtnuser rtnuser = null;
            try
            {
                HttpServiceClient client = Call("login", user, password);
                FixedLengthReader reader = client.getReader();
                // The answer is an integer status. For 1, three strings follow: user id, nickname,
                // access token. For any other value, one message string follows.
                success = reader.readInteger() == 1;
                if (success)
                {
                    rtnuser = new Rtnuser { data = new dataOfUser { userId = reader.readString(), nickname = reader.readString(), access_token = reader.readString() } };
                    error = "";
                }
                else
                {
                    error = reader.readString();
                }
                client.close();
            }
            catch (Exception ex)
            {
                LogHelper.log.Error("LEAP login failed", ex);
                // Any exception from Call, from reading or from close ends here, and the event is
                // still raised.
                error = "leapservererror";
            }
            // The event is raised on the thread that called LoginEvent; if nothing is subscribed,
            // the result is dropped.
            if (onleaploginOver != null)
                onleaploginOver(success, error, rtnuser);
        }

        public void Logout()
        {
            try
            {
                Call("logout").close();
            }
            catch (Exception ex)
            {
                LogHelper.log.Error("LEAP logout failed", ex);
            }
            // The cookie is cleared even when the logout call fails, so the next login starts a
            // new session.
            cookieContainer.Cookie = null;
        }

        /// <summary>
        /// The departments and people that the filter selects (null: all of them), one row each,
        /// keyed by column name. Empty when the call fails.
        /// </summary>
        public List<Dictionary<string, object>> getUserData(SearchParameters filter)
        {
            var rows = new Rows();
            try
            {
                HttpServiceClient client = Call("getUserData", filter);
                // readResultSet passes the column names to Rows.onMetadata and then each row to
                // onRow.
                client.getReader().readResultSet(rows);
                client.close();
            }
            catch (Exception ex)
            {
                LogHelper.log.Error("LEAP getUserData failed", ex);
            }
            // If reading fails partway, the rows added before the exception are still returned.
            return rows.All;
        }

        /// <summary>The IM jid of the person, registered when needed; null when that fails.</summary>
        public string app_registIMUser(string userid)
        {
            try
            {
                // The answer is one string, the jid.
                HttpServiceClient client = Call("registIMUser", userid);
                string jid = client.getReader().readString();
                client.close();
                return jid;
            }
            catch (Exception ex)
            {
                LogHelper.log.Error("LEAP registIMUser failed", ex);
                return null;
            }
        }

        private HttpServiceClient Call(string method, params object[] args)
        {
            var client = new HttpServiceClient(Serverurl) { cookieContainer = cookieContainer };
            var headers = new Hashtable();
            // A header is sent only when its property is non-null; an empty string is still sent.
            if (Systemname != null) headers["systemname"] = Systemname;
            if (CloudAppID != null) headers["appid"] = CloudAppID;
            if (SystemAreaID != null) headers["areaid"] = SystemAreaID;
            client.callService(method, headers);
            // With no arguments, as in logout, nothing is written. getUserData with a null filter
            // writes one null argument.
            foreach (object arg in args)
                client.getWriter().write(arg);
            // A failed send becomes an IOException, so every caller handles it in its own catch.
            if (!client.send())
                throw new IOException("LEAP " + method + " failed");
            return client;
        }

        private class Rows : ResultSetReader
        {
            private string[] _columns;
            public readonly List<Dictionary<string, object>> All = new List<Dictionary<string, object>>();

            public override void onMetadata(string[] mds)
            {
                _columns = mds;
            }

            public override void onRow(int index, string[] row)
            {
                var values = new Dictionary<string, object>();
                // Values are matched to columns by position, up to the shorter of the two arrays.
                // For example, columns [id, name] and row [7, Ann, x] give {id: 7, name: Ann}.
                // This needs onMetadata to have run first.
                for (int i = 0; i < _columns.Length && i < row.Length; i++)
                    values[_columns[i]] = row[i];
                All.Add(values);
            }
        }
    }
}
