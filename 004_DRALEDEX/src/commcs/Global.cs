/*
 * Keeps the client's shared state in one lazily created Global instance: settings read from the
 * "Global" configuration section, the signed-in account and access token, the server configuration
 * and the single XMPP connection. Login goes through leapisipprovider; when that reports
 * "leapservererror" and a locally stored user matches, it falls back to a direct POST to imurl +
 * "/user/login". After login, getFullConfig has to finish before anything reads ConfigData.data
 * (apiUrl, xMPPHost, uploadUrl), and viewoverinit and the relogin handler both call it before
 * LoadTotalRoomsByApi. Most API helpers send a form-encoded POST carrying access_token and return
 * the HttpClient with its request already started. File sends upload first and then pass the
 * message, now holding the returned URL, to the XMPP connection, while state changes reach
 * subscribers through the events in the notification region.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using System.Threading.Tasks;
using DRALEDEX.dataPro;
using DRALEDEX.imbo;
using System.Windows.Media.Imaging;
using System.Configuration;
using System.Collections.Specialized;
using alvivio.upgrade.pro;
using System.Threading;
using System.Windows;
using agsXMPP;
using Newtonsoft.Json;

namespace DRALEDEX.commcs
{
    /// <summary>
    /// Holds both configuration and runtime session state, so every caller must go through
    /// getinstance to reach the same object.
    /// </summary>
    public class Global
    {
        #region 全局静态变量
        /// <summary>
        /// The one live XMPP manager. Each openXmppconn overload closes the previous manager before
        /// creating a new one, so at most one connection is opened by this class at a time.
        /// CreateGroup, getRoomDetial and the file senders call into it, so they need a connection
        /// to have been opened first.
        /// </summary>
        private XmppManager _xmpp;
        /// <summary>
        /// When true, getconfigdata does not hand SystemUpdateUrl to checkver. getconfigdata runs
        /// inside getinstance right after construction, so at that point it sees the initializer
        /// value, before any caller could use the Isdebug setter.
        /// </summary>
        private bool _isdebug = false;
        #endregion
        /// <summary>
        /// Created on the first getinstance call; the null check there takes no lock.
        /// </summary>
        private static Global _instance = null;
        #region zt配置变量
        public string systemcnname = "示例软件";
        /// <summary>
        /// Empty unless the config section supplies a non-empty value; only then is it passed on to
        /// checkver.
        /// </summary>
        public string SystemUpdateUrl = "";
        #endregion
        #region 工作环境变量
        /// <summary>
        /// Built as the configured base plus the fixed "LEAP/Service/RPC/RPC.DO" suffix, joined
        /// with no separator, so the base must end in "/". An empty value makes Login report
        /// "无法找到服务端地址" instead of calling the provider.
        /// </summary>
        public string leapurl = "";
        /// <summary>
        /// Taken from config, or if that value is empty, derived from the last path segment of
        /// leapurl (see getconfigdata). Stays null if neither source gives a value.
        /// </summary>
        public string leapsystemname = null;
        public string leapcloudAppID = null;
        public string leapsystemAreaID = null;
        /// <summary>
        /// Base address for the direct login ("/user/login") and the configuration request
        /// ("/config").
        /// </summary>
        public string imurl = "";
        #endregion
        #region lastRecord 上次界面相关
        public Window mainwindows = null;
        #endregion

        #region state 相关
        /// <summary>
        /// Last state passed to subscribers; LoginStateChange compares against it to drop repeated
        /// notifications.
        /// </summary>
        private XmppConnectionState _prestate = XmppConnectionState.Disconnected;
        #endregion
        #region 系统变量
        /// <summary>
        /// Built after each successful login from the returned userId and nickname; telephone is
        /// filled with the leap username, not a field of the response. openXmppconn(),
        /// CreateGroupComplete and the file senders read userId from it, so they need a completed
        /// login.
        /// </summary>
        private DataOfUserDetial _MyAccount;
        /// <summary>
        /// Credentials sent by Login and reLogin, and copied into the saved user record after a
        /// successful login.
        /// </summary>
        private string _leapusername = "";
        private string _leapuserpass = "";
        /// <summary>
        /// Passed to saveLoginUser to decide how the login record is stored.
        /// </summary>
        private bool _savepassword = false;
        /// <summary>
        /// Filled only by getFullConfig; its data member supplies apiUrl, xMPPHost and uploadUrl to
        /// every API, XMPP and upload call.
        /// </summary>
        private RtnConfigData _configData;
        /// <summary>
        /// Taken from the login response and appended as access_token to every API request body.
        /// </summary>
        private string _Access_Token;
        /// <summary>
        /// The record returned by saveLoginUser after a successful login.
        /// </summary>
        private dataOfUser _loginuser = null;
        #endregion
        /// <summary>
        /// Reads the config section exactly once, when the instance is first created; later calls
        /// return the same object without re-reading.
        /// </summary>
        public static Global getinstance()
        {
            if (_instance == null)
            {
                _instance = new Global();
                _instance.getconfigdata();
            }
            return _instance;
        }

        /// <summary>
        /// Debug.WriteLine is marked conditional on DEBUG, so in builds without that symbol this
        /// writes nothing.
        /// </summary>
        public void DebuggerInfo(object _o) {
            Debug.WriteLine (_o);
        }
        /// <summary>
        /// 从配置文件中获取配置信息
        /// </summary>
        private void getconfigdata()
        {
            // The section must be declared with a handler that produces a NameValueCollection,
            // otherwise this cast throws. A missing section returns null and every setting keeps
            // its initializer value.
            NameValueCollection _nc = (NameValueCollection)ConfigurationManager.GetSection("Global");
            if (_nc == null) return;
            // Keys are visited in the order the section lists them, and a key with an empty value
            // leaves its field unchanged. The leapsystemname fallback reads leapurl, so it only
            // works when the leapurl key comes before leapsystemname in the section.
            foreach (string key in _nc.Keys)
            {
                if (key == "SystemUpdateUrl") {
                    string _value = _nc[key];
                    if (!string.IsNullOrEmpty(_value)) {
                        this.SystemUpdateUrl = _value;
                    }
                }
                if (key == "leapurl") {
                    string _value = _nc[key];
                    if (!string.IsNullOrEmpty(_value)) {
                        this.leapurl = _value+ "LEAP/Service/RPC/RPC.DO";
                    }
                }
                if (key == "leapsystemname")
                {
                    string _value = _nc[key];
                    if (!string.IsNullOrEmpty(_value))
                    {
                        this.leapsystemname = _value;
                    }
                    else { 
                        if (!string.IsNullOrEmpty(this.leapurl)) {
                            string[] sps = this.leapurl.Replace("LEAP/Service/RPC/RPC.DO", "").Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                            if (sps != null && sps.Length > 0)
                            {
                                this.leapsystemname = sps[sps.Length - 1];
                            }
                        }
                    }
                }
                if (key == "leapcloudAppID")
                {
                    string _value = _nc[key];
                    if (!string.IsNullOrEmpty(_value))
                    {
                        this.leapcloudAppID = _value;
                    }

                }
                if (key == "leapsystemAreaID") {
                    string _value = _nc[key];
                    if (!string.IsNullOrEmpty(_value))
                    {
                        this.leapsystemAreaID = _value;
                    }
                }

                if (key == "imurl")
                {
                    string _value = _nc[key];
                    if (!string.IsNullOrEmpty(_value))
                    {
                        this.imurl = _value;
                    }
                }
            }
            // The update address reaches checkver only when one is configured and debug mode is
            // off.
            if (!string.IsNullOrEmpty(this.SystemUpdateUrl)&&(!this._isdebug))
            {
                checkver.getinstance().Updateurl = this.SystemUpdateUrl;
            }
        }
 
       
        #region 通知事件
        public delegate void userloginstateChange(XmppConnectionState _state);
        public event userloginstateChange onuserloginstateChange;
        /// <summary>
        /// Forwards a state only when it differs from the previous one. Example: Connecting then
        /// Connecting again raises the event once; a later Disconnected raises it again.
        /// </summary>
        public void LoginStateChange(XmppConnectionState _state)
        {
            if (this._prestate == _state) return;
            this._prestate = _state;
            if (this.onuserloginstateChange != null)
                this.onuserloginstateChange(_state);
        }
        /// <summary>
        /// Raised by the Login flow on success and on failure, and by UserLogin when it completes;
        /// the reLogin flow never raises it.
        /// </summary>
        public delegate void leaploginOver(bool _success, string _errorinfo, Rtnuser _user);
        public event leaploginOver onleaploginOver;
        public delegate void messageStateAlter(string _messageid, MSGSTATE _state);
        public event messageStateAlter onmessageStateAlter;
        /// <summary>
        /// Each of these raisers checks for subscribers first, so with none attached the call does
        /// nothing.
        /// </summary>
        public void MessageAlterState(string _messageid, MSGSTATE _state)
        {
            if (this.onmessageStateAlter != null)
                this.onmessageStateAlter(_messageid, _state);
        }

        public delegate void MessageKeyUps(bool _isup);
        public event MessageKeyUps onMessageKeyUps;
      
        /// <summary>
        /// Raises onMessageKeyUps, passing the flag through unchanged.
        /// </summary>
        public void MessageTextKeyDown(bool _isup)
        {
            if (this.onMessageKeyUps != null)
                this.onMessageKeyUps(_isup);
        }

        public delegate void MessageComeAlter();
        public event MessageComeAlter onMessageComeAlter;
        public void NoticeNewMessage()
        {
            if (this.onMessageComeAlter != null)
                this.onMessageComeAlter();
        }

        public delegate void othcontrolmouseenter();
        public event othcontrolmouseenter onothcontrolmouseenter;
        public void MouseEnters() {
            if (this.onothcontrolmouseenter != null)
                this.onothcontrolmouseenter();
        }


        public delegate void newmessage(Messageobject _msg);
        public event newmessage onnewmessage;
        /// <summary>
        /// Passes the message object itself to subscribers, so they see the same instance the
        /// caller holds.
        /// </summary>
        public void NewMessage(Messageobject _msg) {
            if (this.onnewmessage != null)
                this.onnewmessage(_msg);
        }
        #endregion
        #region 用户登录
        /// <summary>
        /// 用leap服务进行登录
        /// </summary>
        public void Login() {
            // Precondition: leapurl must be set by getconfigdata; otherwise failure is reported at
            // once and the provider is not touched.
            if (string.IsNullOrEmpty(this.leapurl))
            {
                if ((this.onleaploginOver != null))
                {
                    this.onleaploginOver(false, "无法找到服务端地址",null);
                }
                return;
            }
            // The four settings are copied onto the provider on every call, so later config
            // changes take effect at the next login.
            leapisipprovider.getinstance().Serverurl = this.leapurl;
            leapisipprovider.getinstance().Systemname = this.leapsystemname;
            leapisipprovider.getinstance().CloudAppID = this.leapcloudAppID;
            leapisipprovider.getinstance().SystemAreaID = this.leapsystemAreaID;
            // The handler removes itself when the provider reports back, so repeated Login calls
            // do not leave extra handlers behind once each one has completed.
            leapisipprovider.getinstance().onleaploginOver += Global_onleaploginOver;
            leapisipprovider.getinstance().LoginEvent(this._leapusername,this._leapuserpass);
        }
        /// <summary>
        /// Uses a separate handler that, on success, also reloads config and rooms; a failed
        /// relogin is ignored and no event is raised.
        /// </summary>
        public void reLogin() {
            leapisipprovider.getinstance().onleaploginOver += Global_ReonleaploginOver;
            leapisipprovider.getinstance().LoginEvent(this._leapusername, this._leapuserpass);
        }

        private void Global_ReonleaploginOver(bool _success, string _errorinfo, Rtnuser _user)
        {
            // Unsubscribes before anything else, so this handler runs once per reLogin call.
            leapisipprovider.getinstance().onleaploginOver -= Global_ReonleaploginOver;
            if (_success)
            {
                this.MyAccount = new DataOfUserDetial() { 
                    userId=_user.data.userId,
                    nickname=_user.data.nickname,
                    telephone=this._leapusername
                };
                // The plain username and password are written onto the response data before it is
                // saved, with _savepassword passed along.
                _user.data.leapusername = this._leapusername;
                _user.data.leappassword = this._leapuserpass;
                this._loginuser = dataInfos.getinstance().saveLoginUser(_user.data, this._savepassword);
                this.Access_Token = _user.data.access_token;
                dataInfos.getinstance().checkfriend();
                // getFullConfig blocks until ConfigData is set, and LoadTotalRoomsByApi reads
                // ConfigData.data.apiUrl, so this order is required.
                getFullConfig();
                LoadTotalRoomsByApi();
            }
        }

        private void Global_onleaploginOver(bool _success, string _errorinfo, Rtnuser _user)
        {
            // Same self-removal as the relogin handler. On success it stores the account, token
            // and saved user but leaves config and room loading to viewoverinit.
            leapisipprovider.getinstance().onleaploginOver -= Global_onleaploginOver;
            if (_success)
            {
                this.MyAccount = new DataOfUserDetial()
                {
                    userId = _user.data.userId,
                    nickname = _user.data.nickname,
                    telephone = this._leapusername
                };
                _user.data.leapusername = this._leapusername;
                _user.data.leappassword = this._leapuserpass;
                this._loginuser = dataInfos.getinstance().saveLoginUser(_user.data, this._savepassword);
                this.Access_Token = _user.data.access_token;
                dataInfos.getinstance().checkfriend();
                 if (this.onleaploginOver != null)
                     this.onleaploginOver(_success, _errorinfo, _user);
            }
            else {
                // Only the "leapservererror" failure tries the local fallback; any other error
                // text goes straight to subscribers.
                if ("leapservererror".Equals(_errorinfo))
                {
                    // Looks for a stored local user matching the leap credentials. If found, the
                    // direct IM login runs with that user's Userid as the phone value and the
                    // Password property as the password, with latitude and longitude "0"; the
                    // outcome is then reported by UserLogin instead of here.
                    leapuser _localuser=dataInfos.getinstance().getuserFromUsername(this._leapusername,this._leapuserpass);
                    if (_localuser != null) {
                        this.UserLogin(_localuser.Userid, this.Password, "0", "0");
                    }
                    else if (this.onleaploginOver != null)
                    {
                        this.onleaploginOver(_success, _errorinfo, _user);
                    }
                }
                else { 
                    if ((this.onleaploginOver != null))
                    {
                        this.onleaploginOver(_success, _errorinfo, _user);
                    }
                }
            }
           
        }
        /// <summary>
        /// 当界面显示完成时,主要用于将用户反复登录界面可能会导致出错
        /// </summary>
        public void viewoverinit() {
            // Order matters: config is fetched synchronously first, then the room requests start
            // (and the XMPP connection opens when the joined-rooms list returns), then head images
            // update on a separate thread.
            getFullConfig();
            LoadTotalRoomsByApi();
            new Thread(dataInfos.getinstance().updateheadimages).Start();
        }
        internal HttpClient UserLogin(string tel, string pwd, string latitude, string longitude)
        {
            // Direct login against the IM server. Phone and password are each hashed with
            // Utils.MD5create, and areaCode is fixed at 86. The returned client lets a caller
            // track the request.
            string _urlstr = this.imurl + "/user/login";
            string mdpwd = Utils.MD5create(pwd);
            string args = "telephone=" + Utils.MD5create(tel) + "&password=" + mdpwd + "&latitude=" + latitude + "&longitude=" + longitude+"&areaCode=86";
            byte[] bPosts = System.Text.Encoding.UTF8.GetBytes(args);
            HttpClient client = new HttpClient();
            client.Headers.Add("ContentLength", bPosts.Length.ToString());
            client.uploadDataAsync(new Uri(_urlstr), bPosts);
            client.UploadDataCompleted += (sen, res) =>
            {
                Rtnuser _user = null;
                try
                {
                    // Any failure inside this block reports "leapservererror" to subscribers:
                    // invalid JSON, a response without data, or a failed request, since reading
                    // Result on errored completion arguments throws.
                    _user = (Rtnuser)JsonConvert.DeserializeObject(System.Text.Encoding.UTF8.GetString(res.Result), typeof(Rtnuser));
                    // Same account and token bookkeeping as the leap success path, so later calls
                    // see the same state whichever login route was taken.
                    this.MyAccount = new DataOfUserDetial() { 
                        userId=_user.data.userId,
                        nickname=_user.data.nickname,
                        telephone=this._leapusername
                    };
                    _user.data.leapusername = this._leapusername;
                    _user.data.leappassword = this._leapuserpass;
                    this._loginuser = dataInfos.getinstance().saveLoginUser(_user.data, this._savepassword);
                    this.Access_Token = _user.data.access_token;
                    dataInfos.getinstance().checkfriend();
                    // The XMPP password is MD5 of the Password property, the same value
                    // openXmppconn() computes, so both overloads present identical credentials.
                    openXmppconn(_user, Utils.MD5create(this.Password));
                    // Success is raised only after the XMPP open has been attempted; an open
                    // failure is logged inside openXmppconn and does not block this event.
                    if (this.onleaploginOver != null)
                        this.onleaploginOver(true, "", _user);
                }
                catch (Exception)
                {
                    LogHelper.log.Error("接收到登录信息时转json失败");
                    if (this.onleaploginOver != null)
                        this.onleaploginOver(false, "leapservererror", null);
                }
            };

            return client;
        }
        #endregion
        /// <summary>
        /// 退出登录
        /// </summary>
        public void logout()
        {
            // Closing XMPP and signing out of the provider share one try block; an exception is
            // logged and the local logout record is still saved.
            try
            {
                if (_xmpp != null)
                {
                    _xmpp.CloseAll();
                }
                leapisipprovider.getinstance().Logout();
            }
            catch (Exception ex) { LogHelper.log.Error(ex.Message, ex); }
            dataInfos.getinstance().saveLogoutUser();
        }
        /// <summary>
        /// 打开XMPP连接
        /// </summary>
        public void openXmppconn() {
            // Needs ConfigData from getFullConfig (xMPPHost) and MyAccount from a finished login.
            // Any exception, such as null config or account, is logged and written to the console,
            // not rethrown.
            try {
                string server = ConfigData.data.xMPPHost;
                string username = _MyAccount.userId;
                // The old connection is closed before the replacement, so repeated calls do not
                // leave a second connection open.
                if (_xmpp != null) _xmpp.CloseAll();
                _xmpp = new XmppManager();
                _xmpp.XmppCon.Server = server;
                _xmpp.XmppCon.Username = username;
                // The server password is the MD5 of Password, matching what UserLogin passes to
                // the other overload.
                _xmpp.XmppCon.Password = Utils.MD5create(Password);
                _xmpp.XmppCon.Resource = "valtelix";
                _xmpp.XmppCon.UseCompression = false;
                _xmpp.XmppCon.UseSso = false;
                // Compression, SSO and SSL are all turned off; keep-alive is on with an interval
                // of 30.
                _xmpp.XmppCon.UseSSL = false;
                _xmpp.XmppCon.AutoResolveConnectServer = true;
                _xmpp.XmppCon.AutoRoster = true;
                _xmpp.XmppCon.AutoPresence = true;
                _xmpp.XmppCon.EnableCapabilities = true;
                _xmpp.XmppCon.ClientVersion = "1.0";
                _xmpp.XmppCon.RegisterAccount = false;
                _xmpp.XmppCon.KeepAlive = true;
                _xmpp.XmppCon.KeepAliveInterval = 30;
                // Open starts the connection; results arrive through the manager's own handlers,
                // not through a return value here.
                _xmpp.XmppCon.Open();
            } catch (Exception ex) {
                LogHelper.log.Error (ex.Message, ex);
                Console.WriteLine ("接口登录完成后，打开Xmpp时出现错误：" + ex.Message);
            }
        }

        /// <summary>
        /// Same setup as openXmppconn(), except the user id comes from the login response and the
        /// password arrives already hashed by the caller.
        /// </summary>
        private void openXmppconn(Rtnuser curruser, string Pwd) {
            try
            {
                string server = ConfigData.data.xMPPHost;
                string username = curruser.data.userId;
                if (_xmpp != null) _xmpp.CloseAll();
                _xmpp = new XmppManager();
                _xmpp.XmppCon.Server = server;
                _xmpp.XmppCon.Username = username;
                _xmpp.XmppCon.Password = Pwd;
                _xmpp.XmppCon.Resource = "valtelix";
                _xmpp.XmppCon.UseCompression = false;
                _xmpp.XmppCon.UseSso = false;
                _xmpp.XmppCon.UseSSL = false;
                _xmpp.XmppCon.AutoResolveConnectServer = true;
                _xmpp.XmppCon.AutoRoster = true;
                _xmpp.XmppCon.AutoPresence = true;
                _xmpp.XmppCon.EnableCapabilities = true;
                _xmpp.XmppCon.ClientVersion = "1.0";
                _xmpp.XmppCon.RegisterAccount = false;
                _xmpp.XmppCon.KeepAlive = true;
                _xmpp.XmppCon.KeepAliveInterval = 30;
                _xmpp.XmppCon.Open();
            }
            catch (Exception ex)
            {
                LogHelper.log.Error(ex.Message, ex);
                Console.WriteLine("接口登录完成后，打开Xmpp时出现错误：" + ex.Message);
            }
        }
       

        /// <summary>
        /// Returns a client whose request is already started and attaches no completion handler, so
        /// the caller must subscribe to read the answer. Returns null if building or sending the
        /// request throws, so callers must check for it.
        /// </summary>
        public HttpClient GetFriendState(string userId) {
            try
            {
                string url = ConfigData.data.apiUrl + "user/getOnLine";
                string args = "access_token=" + Access_Token + "&userId=" + userId;
                byte[] bPosts = System.Text.Encoding.UTF8.GetBytes(args);
                HttpClient client = new HttpClient();
                client.Headers.Add("ContentLength", bPosts.Length.ToString());
                client.uploadDataAsync(new Uri(url), bPosts);
                return client;
            }
            catch (Exception ex) {
                LogHelper.log.Error(ex.Message, ex);
                Console.WriteLine(ex.Message);
                return null;
            }
        }

       

        
        /// <summary>
        /// 获取所有聊天室。
        /// </summary>
        private HttpClient GetAllRooms()
        {
            // pageSize 100000 asks for every room in a single page.
            string url = ConfigData.data.apiUrl + "room/list";
            string args = "access_token=" + Access_Token + "&pageSize=100000";
            byte[] bPosts = System.Text.Encoding.UTF8.GetBytes(args);
            HttpClient client = new HttpClient();
            client.Headers.Add("ContentLength", bPosts.Length.ToString());
            client.uploadDataAsync(new Uri(url), bPosts);
            return client;
        }

        /// <summary>
        /// 获取我加入的聊天室
        /// </summary>
        private HttpClient GetMyRooms()
        {
            // Lists rooms the current user belongs to; LoadTotalRoomsByApi saves the answer with
            // savemyroom.
            string url = ConfigData.data.apiUrl + "room/list/his";
            string args = "access_token=" + Access_Token + "&type=0&pageSize=10000&Userid";
            byte[] bPosts = System.Text.Encoding.UTF8.GetBytes(args);
            HttpClient client = new HttpClient();
            client.Headers.Add("ContentLength", bPosts.Length.ToString());
            client.uploadDataAsync(new Uri(url), bPosts);
            return client;
        }

        /// <summary>
        /// 根据聊天室ID加入聊天室
        /// </summary>
        /// <param name="RoomId">聊天室ID</param>
        private HttpClient GroupJoin(string RoomId)
        {
                // Starts a join request for one room and returns the client without a completion
                // handler.
                string url = ConfigData.data.apiUrl + "/room/join";
                string args = "access_token=" + Access_Token + "&roomId=" + RoomId;
                byte[] bPosts = System.Text.Encoding.UTF8.GetBytes(args);
                HttpClient client = new HttpClient();
                client.Headers.Add("ContentLength", bPosts.Length.ToString());
                client.UploadDataAsync(new Uri(url), bPosts);
                return client;
        }
        public HttpClient CreateGroup(Roomfile room)
        {
            // Creates the room on the XMPP side first, then registers it through the API. Needs an
            // open _xmpp, and the outcome is reported only through ongroupCreateOrUpdateOver.
            this._xmpp.xCreateGroup(room);
            HttpClient client = this.aCreateGroup(room);
            // The Roomfile travels in Tag, so CreateGroupComplete can read its members and set its
            // id.
            client.Tag = room;
            client.UploadDataCompleted += CreateGroupComplete;
            return client;
        }

        private HttpClient aCreateGroup(Roomfile room) {

            string url = ConfigData.data.apiUrl + "room/add";
            string args = "access_token=" + Access_Token + "&jid=" + room.jid + "&name=" + room.name + "&desc=" + room.desc;
            byte[] bPosts = System.Text.Encoding.UTF8.GetBytes(args);
            HttpClient client = new HttpClient();
            client.Headers.Add("ContentLength", bPosts.Length.ToString());
            client.UploadDataAsync(new Uri(url), bPosts);
            return client;
        }

        
        /// <summary>
        /// Raised once at the end of a create or member-update flow: true with an empty message on
        /// success, otherwise false with the error or server message.
        /// </summary>
        public delegate void groupCreateOrUpdateOver(bool success, string _msg);
        public event groupCreateOrUpdateOver ongroupCreateOrUpdateOver;
        private void CreateGroupComplete(object sender, UploadDataCompletedEventArgs e)
        {
            // A transport error ends the flow here, and the member update is never sent.
            if (e.Error != null)
            {
                if (this.ongroupCreateOrUpdateOver != null)
                    this.ongroupCreateOrUpdateOver(false, e.Error.Message);
                return;
            }
            JsonClass<Room> result = JsonConvert.DeserializeObject<JsonClass<Room>>(Encoding.UTF8.GetString(e.Result));
            //resultCode:0:失败，1，成功
            if (result.resultCode == 1)
            {
                Room newRoom = result.data;
                Roomfile group = ((HttpClient)sender).Tag as Roomfile;
                // The local save runs on a background task, so group.id may still be unset when
                // UpdateCreateGroup is called below; that call uses newRoom.id directly instead.
                Task.Run(() => {
                    Roomfile _addroomfile = new Roomfile(newRoom);
                    _addroomfile.members = group.members;
                    dataInfos.getinstance().addMyroominfo(_addroomfile);
                    group.id = _addroomfile.id;
                });
                //创建聊天室完成后，将成员加入
                List<string> members = new List<string>();
                bool isme = false;
                // Collects member user IDs and notes whether the current user is already among
                // them. A null member list skips the loop, leaving only the current user.
                for (int i = 0; group.members != null && i < group.members.Count; i++)
                {
                    members.Add(group.members[i].userId);
                    if (this.MyAccount.userId.Equals(group.members[i].userId))
                    {
                        isme = true;
                    }
                }
                // Ensures the current user is listed exactly once. Example: members A and B with
                // current user C gives A, B, C; members A and C stays A, C.
                if (!isme)
                {
                    members.Add(this.MyAccount.userId);
                }
                    // Sends the complete member list for the new room; its answer completes the
                    // flow in UpdateGroupComplete.
                    HttpClient cli = this.UpdateCreateGroup(newRoom.id, members);
                    cli.Tag = group;
                    cli.UploadDataCompleted += UpdateGroupComplete;
            }
            else {
                if (this.ongroupCreateOrUpdateOver != null)
                {
                    this.ongroupCreateOrUpdateOver(false, result.resultMsg);
                }
            }
        }

        /// <summary>
        /// Reports the answer of room/member/update through ongroupCreateOrUpdateOver, for a room
        /// just created and for an existing room whose members are updated.
        /// </summary>
        public void UpdateGroupComplete(object s, UploadDataCompletedEventArgs res)
        {
            if (res.Error != null)
            {
                if (this.ongroupCreateOrUpdateOver != null)
                    this.ongroupCreateOrUpdateOver(false, res.Error.Message);
                return;
            }
            string _string = Encoding.UTF8.GetString(res.Result);
            JsonBase _base = JsonConvert.DeserializeObject<JsonBase>(_string);
            // Only resultCode 1 counts as success; any other code reports the server's resultMsg.
            if (_base.resultCode == 1)
            {
                if (this.ongroupCreateOrUpdateOver != null)
                {
                    this.ongroupCreateOrUpdateOver(true, "");
                }
            }
            else
            {
                if (this.ongroupCreateOrUpdateOver!=null)
                {
                    this.ongroupCreateOrUpdateOver(false, _base.resultMsg);
                }
            }
        }

        /// <summary>
        /// 创建聊天室完成后，将某成员加入聊天室
        /// </summary>
        /// <param name="roomId"></param>
        /// <param name="member"></param>
        /// <returns></returns>
        public HttpClient UpdateCreateGroup(string roomId, List<string> member)
        {
            string url = ConfigData.data.apiUrl + "room/member/update";
            // text carries the members as a JSON array, for example ["A","B","C"], and the whole
            // list is sent in one request.
            string args = "access_token=" + Access_Token + "&text=" + JsonConvert.SerializeObject(member) + "&roomId=" + roomId;
            byte[] bPosts = System.Text.Encoding.UTF8.GetBytes(args);
            HttpClient client = new HttpClient();
            client.Headers.Add("ContentLength", bPosts.Length.ToString());
            client.UploadDataAsync(new Uri(url), bPosts);
            return client;
        }

        /// <summary>
        /// 获取房间详细信息
        /// </summary>
        /// <param name="roomId"></param>
        public HttpClient getRoomDetial(string roomId)
        {
               string url = ConfigData.data.apiUrl + "room/get";
               string args = "access_token=" + Access_Token + "&roomId=" + roomId;
               byte[] bPosts = System.Text.Encoding.UTF8.GetBytes(args);
               HttpClient client = new HttpClient();
               client.Headers.Add("ContentLength", bPosts.Length.ToString());
               client.UploadDataCompleted += (object sen, UploadDataCompletedEventArgs res) =>
               {
                   // A failed request is dropped silently: nothing is stored and no event is
                   // raised.
                   if (res.Error != null) return;
                   RtnRoomDetial _roomdetail = (RtnRoomDetial)JsonConvert.DeserializeObject(System.Text.Encoding.UTF8.GetString(res.Result), typeof(RtnRoomDetial));
                   // Copies the server's room fields into a local Roomfile keyed by the requested
                   // roomId; detial is taken from the room notice text.
                   Roomfile _room = new Roomfile()
                   {
                       id = roomId,
                       jid = _roomdetail.data.jid,
                       name = _roomdetail.data.name,
                       desc = _roomdetail.data.desc,
                       areaId = _roomdetail.data.areaId,
                       call = _roomdetail.data.call,
                       countryId = _roomdetail.data.countryId,
                       latitude = _roomdetail.data.latitude,
                       longitude = _roomdetail.data.longitude,
                       category = _roomdetail.data.category,
                       modifier = _roomdetail.data.modifier,
                       userSize = _roomdetail.data.userSize,
                       detial = _roomdetail.data.notice.text
                   };
                   dataInfos.getinstance().addMyroominfo(_room);
                   // The XMPP group is joined only when cangethis is true; otherwise the room is
                   // just stored locally.
                   if (this.cangethis)
                   {
                       _xmpp.joinGroup(_room.jid, _room.name);
                   }
               };
               client.uploadDataAsync(new Uri(url), bPosts);
               return client;
        }

        /// <summary>
        /// 获取服务器上所有的群，包括我加入的和我未加入的
        /// </summary>
        public void LoadTotalRoomsByApi() {
            try {
                // The two requests run side by side and their handlers do not depend on each
                // other.
                HttpClient _client=GetAllRooms();
                HttpClient _client1 = GetMyRooms();
                UploadDataCompletedEventHandler _eve = new UploadDataCompletedEventHandler((object sender, UploadDataCompletedEventArgs e) =>
                {
                    // The joined-rooms answer is saved only when it holds at least one room. An
                    // error or empty list saves nothing, yet openXmppconn still runs, so the
                    // connection opens after every completion of this request.
                    RtnRooms resultObj = e.Error == null ? JsonConvert.DeserializeObject<RtnRooms>(Encoding.UTF8.GetString(e.Result)) : null;
                    if (resultObj != null)
                    {
                        if (resultObj.data != null && resultObj.data.Count > 0)
                        {
                            dataInfos.getinstance().savemyroom(resultObj.data);
                        }
                    }
                    openXmppconn();
                });
                _client1.SetCompleteEvent(_eve);
                _client.SetCompleteEvent((object sender, UploadDataCompletedEventArgs e) =>
                {
                    // The all-rooms answer is stored with saveroom, separate from the joined list,
                    // and only when non-empty.
                    RtnRooms resultObj = e.Error == null ? JsonConvert.DeserializeObject<RtnRooms>(Encoding.UTF8.GetString(e.Result)) : null;
                    if (resultObj != null && resultObj.data != null && resultObj.data.Count > 0)
                        dataInfos.getinstance().saveroom(resultObj.data);
                });
            } catch (Exception ex) {
                // Only exceptions raised while starting the requests are caught here; errors
                // inside the completion handlers are not.
                LogHelper.log.Error(ex.Message,ex);
                Console.WriteLine("加载房间时出错" + ex.Message);
            }
          
        }
       

        /// <summary>
        /// 获取所有配置
        /// </summary>
        public HttpClient getFullConfig()
        {
            // getinstance() returns this same instance, so this is this.imurl.
            string _configurl = getinstance().imurl+"/config";
            string args = "access_token=" + Access_Token??"";
            byte[] bPosts = System.Text.Encoding.UTF8.GetBytes(args);
            HttpClient client = new HttpClient();
            client.Headers.Add("ContentLength", bPosts.Length.ToString());
            // UploadData is synchronous, so the caller's thread waits for the answer; it throws on
            // failure instead of returning an error.
            byte[] result = client.UploadData(new Uri(_configurl), bPosts);
            if (result != null)
            {
                string _datastr = Encoding.UTF8.GetString(result);
                // Replaces ConfigData as a whole; calls that read ConfigData.data afterwards use
                // the new server values.
                this.ConfigData = JsonConvert.DeserializeObject<RtnConfigData>(_datastr);
            }
            return client;
        }

      

        public HttpClient GetRoomMember(string roomId, string jid, string keyword = "") {
                // Lists the members of one room, optionally filtered by keyword.
                string url = ConfigData.data.apiUrl + "room/member/list";
                string args = "access_token=" + Access_Token + "&roomId=" + roomId;
                // The keyword parameter is added only when it is non-empty, so the default "" asks
                // for every member.
                if (!String.IsNullOrEmpty(keyword))
                {
                    args = args + "&keyword=" + keyword;
                }
                byte[] bPosts = System.Text.Encoding.UTF8.GetBytes(args);
                HttpClient client = new HttpClient();
                client.Headers.Add("ContentLength", bPosts.Length.ToString());
                client.UploadDataCompleted += (object sen, UploadDataCompletedEventArgs res) =>
                {
                    if (res.Error != null) return;
                    RtnRoomMemberList listmem = JsonConvert.DeserializeObject<RtnRoomMemberList>(Encoding.UTF8.GetString(res.Result));
                    // The result is stored under the jid argument, not the roomId, so callers must
                    // pass the matching pair. Request errors are dropped silently.
                    dataInfos.getinstance().updateRoomInfo(jid, listmem);
                };
                client.uploadDataAsync(new Uri(url), bPosts);
                return client;
        }
           
          
        #region 表情
        /// <summary>
        /// 加载表情
        /// </summary>
        private void loademojidic() {
            // Called lazily by the emojiDic getter only while the dictionary is empty, because
            // Dictionary.Add throws on a key that is already present. Each key maps to a
            // BitmapSource converted from an embedded resource image.
            _emojiDic.Add("smile", Utils.convertBitmapToBitmapImage(Properties.emoji.e_01_smile_2x));
            _emojiDic.Add("joy", Utils.convertBitmapToBitmapImage(Properties.emoji.e_02_joy_2x));
            _emojiDic.Add("heart-eyes", Utils.convertBitmapToBitmapImage(Properties.emoji.e_03_heart_eyes_2x));
            _emojiDic.Add("sweat_smile", Utils.convertBitmapToBitmapImage(Properties.emoji.e_04_sweat_smile_2x));
            _emojiDic.Add("laughing", Utils.convertBitmapToBitmapImage(Properties.emoji.e_05_laughing_2x));
            _emojiDic.Add("wink", Utils.convertBitmapToBitmapImage(Properties.emoji.e_06_wink_2x));
            _emojiDic.Add("yum", Utils.convertBitmapToBitmapImage(Properties.emoji.e_07_yum_2x));
            _emojiDic.Add("blush", Utils.convertBitmapToBitmapImage(Properties.emoji.e_24_blush_2x));
            _emojiDic.Add("fearful", Utils.convertBitmapToBitmapImage(Properties.emoji.e_09_fearful_2x));
            _emojiDic.Add("ohYeah", Utils.convertBitmapToBitmapImage(Properties.emoji.e_10_ohYeah_2x));
            _emojiDic.Add("cold-sweat", Utils.convertBitmapToBitmapImage(Properties.emoji.e_11_cold_sweat_2x));
            _emojiDic.Add("scream", Utils.convertBitmapToBitmapImage(Properties.emoji.e_12_scream_2x));
            _emojiDic.Add("kissing_heart", Utils.convertBitmapToBitmapImage(Properties.emoji.e_13_kissing_heart_2x));
            _emojiDic.Add("smirk", Utils.convertBitmapToBitmapImage(Properties.emoji.e_14_smirk_2x));
            _emojiDic.Add("angry", Utils.convertBitmapToBitmapImage(Properties.emoji.e_15_angry_2x));
            _emojiDic.Add("sweat", Utils.convertBitmapToBitmapImage(Properties.emoji.e_16_sweat_2x));
            _emojiDic.Add("stuck", Utils.convertBitmapToBitmapImage(Properties.emoji.e_17_stuck_2x));
            _emojiDic.Add("rage", Utils.convertBitmapToBitmapImage(Properties.emoji.e_18_rage_2x));
            _emojiDic.Add("etriumph", Utils.convertBitmapToBitmapImage(Properties.emoji.e_19_etriumph_2x));
            _emojiDic.Add("mask", Utils.convertBitmapToBitmapImage(Properties.emoji.e_20_mask_2x));
            _emojiDic.Add("flushed", Utils.convertBitmapToBitmapImage(Properties.emoji.e_27_flushed_2x));
            _emojiDic.Add("sunglasses", Utils.convertBitmapToBitmapImage(Properties.emoji.e_22_sunglasses_2x));
            _emojiDic.Add("sob", Utils.convertBitmapToBitmapImage(Properties.emoji.e_23_sob_2x));
            _emojiDic.Add("relieved", Utils.convertBitmapToBitmapImage(Properties.emoji.e_08_relieved_2x));
            _emojiDic.Add("doubt", Utils.convertBitmapToBitmapImage(Properties.emoji.e_26_doubt_2x));
            _emojiDic.Add("confounded", Utils.convertBitmapToBitmapImage(Properties.emoji.e_21_confounded_2x));
            _emojiDic.Add("sleepy", Utils.convertBitmapToBitmapImage(Properties.emoji.e_28_sleepy_2x));
            _emojiDic.Add("sleeping", Utils.convertBitmapToBitmapImage(Properties.emoji.e_29_sleeping_2x));
            _emojiDic.Add("disappointed_relieved", Utils.convertBitmapToBitmapImage(Properties.emoji.e_30_disappointed_relieved_2x));
            _emojiDic.Add("tire", Utils.convertBitmapToBitmapImage(Properties.emoji.e_31_tire_2x));
            _emojiDic.Add("astonished", Utils.convertBitmapToBitmapImage(Properties.emoji.e_32_astonished_2x));
            _emojiDic.Add("buttonNose", Utils.convertBitmapToBitmapImage(Properties.emoji.e_33_buttonNose_2x));
            _emojiDic.Add("frowning", Utils.convertBitmapToBitmapImage(Properties.emoji.e_34_frowning_2x));
            _emojiDic.Add("shutUp", Utils.convertBitmapToBitmapImage(Properties.emoji.e_35_shutUp_2x));
            _emojiDic.Add("expressionless", Utils.convertBitmapToBitmapImage(Properties.emoji.e_36_expressionless_2x));
            _emojiDic.Add("confused", Utils.convertBitmapToBitmapImage(Properties.emoji.e_37_confused_2x));
            _emojiDic.Add("tired_face", Utils.convertBitmapToBitmapImage(Properties.emoji.e_38_tired_face_2x));
            _emojiDic.Add("grin", Utils.convertBitmapToBitmapImage(Properties.emoji.e_39_grin_2x));
            _emojiDic.Add("unamused", Utils.convertBitmapToBitmapImage(Properties.emoji.e_40_unamused_2x));
            _emojiDic.Add("persevere", Utils.convertBitmapToBitmapImage(Properties.emoji.e_41_persevere_2x));
            _emojiDic.Add("relaxed", Utils.convertBitmapToBitmapImage(Properties.emoji.e_42_relaxed_2x));
            _emojiDic.Add("pensive", Utils.convertBitmapToBitmapImage(Properties.emoji.e_43_pensive_2x));
            _emojiDic.Add("no_mouth", Utils.convertBitmapToBitmapImage(Properties.emoji.e_44_no_mouth_2x));
            _emojiDic.Add("worried", Utils.convertBitmapToBitmapImage(Properties.emoji.e_45_worried_2x));
            _emojiDic.Add("cry", Utils.convertBitmapToBitmapImage(Properties.emoji.e_46_cry_2x));
            _emojiDic.Add("pill", Utils.convertBitmapToBitmapImage(Properties.emoji.e_47_pill_2x));
            _emojiDic.Add("celebrate", Utils.convertBitmapToBitmapImage(Properties.emoji.e_48_celebrate_2x));
            _emojiDic.Add("gift", Utils.convertBitmapToBitmapImage(Properties.emoji.e_49_gift_2x));
            _emojiDic.Add("birthday", Utils.convertBitmapToBitmapImage(Properties.emoji.e_50_birthday_2x));
            _emojiDic.Add("paray", Utils.convertBitmapToBitmapImage(Properties.emoji.e_51_paray_2x));
            _emojiDic.Add("ok_hand", Utils.convertBitmapToBitmapImage(Properties.emoji.e_52_ok_hand_2x));
            _emojiDic.Add("first", Utils.convertBitmapToBitmapImage(Properties.emoji.e_53_first_2x));
            _emojiDic.Add("v", Utils.convertBitmapToBitmapImage(Properties.emoji.e_54_v_2x));
            _emojiDic.Add("punch", Utils.convertBitmapToBitmapImage(Properties.emoji.e_55_punch_2x));
            _emojiDic.Add("thumbsup", Utils.convertBitmapToBitmapImage(Properties.emoji.e_56_thumbsup_2x));
            _emojiDic.Add("thumbsdown", Utils.convertBitmapToBitmapImage(Properties.emoji.e_57_thumbsdown_2x));
            _emojiDic.Add("muscle", Utils.convertBitmapToBitmapImage(Properties.emoji.e_58_muscle_2x));
            _emojiDic.Add("maleficeent", Utils.convertBitmapToBitmapImage(Properties.emoji.e_59_maleficeent_2x));
            _emojiDic.Add("broken_heart", Utils.convertBitmapToBitmapImage(Properties.emoji.e_60_broken_heart_2x));
            _emojiDic.Add("heart", Utils.convertBitmapToBitmapImage(Properties.emoji.e_61_heart_2x));
            _emojiDic.Add("taxi", Utils.convertBitmapToBitmapImage(Properties.emoji.e_62_taxi_2x));
            _emojiDic.Add("eyes", Utils.convertBitmapToBitmapImage(Properties.emoji.e_63_eyes_2x));
            _emojiDic.Add("rose", Utils.convertBitmapToBitmapImage(Properties.emoji.e_64_rose_2x));
            _emojiDic.Add("ghost", Utils.convertBitmapToBitmapImage(Properties.emoji.e_65_ghost_2x));
            _emojiDic.Add("lip", Utils.convertBitmapToBitmapImage(Properties.emoji.e_66_lip_2x));
            _emojiDic.Add("fireworks", Utils.convertBitmapToBitmapImage(Properties.emoji.e_67_fireworks_2x));
            _emojiDic.Add("balloon", Utils.convertBitmapToBitmapImage(Properties.emoji.e_68_balloon_2x));
            _emojiDic.Add("clasphands", Utils.convertBitmapToBitmapImage(Properties.emoji.e_69_clasphands_2x));
            _emojiDic.Add("bye", Utils.convertBitmapToBitmapImage(Properties.emoji.e_70_bye_2x));
        }
        #endregion

        /// <summary>
        /// 发送文件到服务器。
        /// </summary>
        public void SendMessageFile(ref Messageobject msg) {
            // On entry msg.content must hold the local file path; it is uploaded, and when the
            // upload completes content is replaced by the server URL and the message is sent over
            // XMPP.
            HttpClient client = new HttpClient();
            client.Tag = msg;
            client.UploadFileCompleted += (object s, UploadFileCompletedEventArgs o) =>
            {
                // A failed upload ends here: nothing is sent and no event is raised.
                if (o.Error != null) return;
                byte[] result = o.Result;
                rtnFileinfo _finfo = (rtnFileinfo)JsonConvert.DeserializeObject(Encoding.UTF8.GetString(result), typeof(rtnFileinfo));
                Messageobject _msg1 = (s as HttpClient).Tag as Messageobject;
                // The URL comes from the first non-empty list in the order images, videos, audios,
                // others. If every list is empty, content keeps its previous value and the message
                // is still sent.
                if (_finfo.data.images.Count > 0)
                {
                    _msg1.content = _finfo.data.images[0].oUrl;
                }
                else if (_finfo.data.videos.Count > 0)
                {
                    _msg1.content = _finfo.data.videos[0].oUrl;
                }
                else if (_finfo.data.audios.Count > 0)
                {
                    _msg1.content = _finfo.data.audios[0].oUrl;
                }
                else if (_finfo.data.others.Count > 0) {
                    _msg1.content = _finfo.data.others[0].oUrl;
                }
                _xmpp.sendXml(_msg1);
            };
            Uri _upuri = new Uri(ConfigData.data.uploadUrl + "upload/UploadServlet");
            client.UploadFileAsync(_upuri, msg.content);
        }

        /// <summary>
        /// Builds the outgoing message at once and returns it before the upload finishes; the
        /// completion handler later changes content on this same object, which is held in Tag, from
        /// the local path to the uploaded URL.
        /// </summary>
        public Messageobject SendMessageFile(Session toUser,string localpath)
        {
            string _messageid = Guid.NewGuid().ToString("N");
            Messageobject _msg = new Messageobject();
            BitmapImage bitmap = null;
            // The type is chosen from the lowercase text after the last dot. Example:
            // "C:\pics\a.JPG" gives "jpg", so it is an image with the bitmap's width and height. A
            // path with no dot gives the whole path, which falls to the file branch.
            switch (localpath.Substring(localpath.LastIndexOf('.') + 1).ToLower())
            {
                case "png":
                case "jpg":
                case "jpeg":
                case "bmp":
                case "gif":
                    bitmap = comm.FileUtil.ReadFileByteToBitmap(localpath);
                    _msg.location_x = bitmap.Width;
                    _msg.location_y = bitmap.Height;
                    _msg.fileName = localpath;
                    _msg.type = kWCMessageType.kWCMessageTypeImage;
                    break;
                default:
                    _msg.type = kWCMessageType.kWCMessageTypeFile;
                    _msg.fileName = localpath.Substring(localpath.LastIndexOf('\\'));
                    break;
            }
            _msg.ToId = toUser.Jid;
            _msg.FromId = this.MyAccount.userId;
            _msg.toUserId = toUser.Jid;
            _msg.toUserName = toUser.NickName;
            // Any Jid longer than 20 characters marks the message as a group message; shorter ones
            // are one-to-one.
            if (toUser.Jid.Length > 20) _msg.isGroup = 1; else _msg.isGroup = 0;
            _msg.content = localpath;
            _msg.fileName = Path.GetFileName(localpath);
            _msg.filePath = localpath;
            _msg.timeSend = Utils.DatetimeToStamp(DateTime.Now);
            _msg.fromUserId = this.MyAccount.userId;
            _msg.fromUserName = this.MyAccount.nickname;
            // Convert.ToInt32 throws OverflowException for files larger than Int32.MaxValue bytes,
            // so that error reaches the caller before any upload starts.
            _msg.fileSize = Convert.ToInt32(new FileInfo(localpath).Length);
            _msg.messageId = _messageid;
            _msg.jid = toUser.Jid;
            _msg.myUserId = this.MyAccount.userId;
            HttpClient client = new HttpClient();
            client.Tag = _msg;
            client.UploadFileCompleted += (object s, UploadFileCompletedEventArgs o) =>
            {
                // Upload errors are dropped: the returned message keeps the local path in content
                // and is never sent.
                if (o.Error != null) return;
                byte[] result = o.Result;
                rtnFileinfo _finfo = (rtnFileinfo)JsonConvert.DeserializeObject(Encoding.UTF8.GetString(result), typeof(rtnFileinfo));
                Messageobject _msg1 = (s as HttpClient).Tag as Messageobject;
                // Same choice as in the other overload: first non-empty list among images, videos,
                // audios and others.
                if (_finfo.data.images.Count > 0)
                {
                    _msg1.content = _finfo.data.images[0].oUrl;
                }
                else if (_finfo.data.videos.Count > 0)
                {
                    _msg1.content = _finfo.data.videos[0].oUrl;
                }
                else if (_finfo.data.audios.Count > 0)
                {
                    _msg1.content = _finfo.data.audios[0].oUrl;
                }
                else if (_finfo.data.others.Count > 0) {
                    _msg1.content = _finfo.data.others[0].oUrl;
                }
                _xmpp.sendXml(_msg1);
            };
            Uri _upuri = new Uri(ConfigData.data.uploadUrl+"upload/UploadServlet");
            client.UploadFileAsync(_upuri,localpath);
            return _msg;
        }
        #region 属性

        public string Usernameid { get => _usernameid; set => _usernameid = value; }
        /// <summary>
        /// 外部接口登录密码
        /// </summary>
        public string Password { get => _password; set => _password = value; }
        public string Leapusername { get => _leapusername; set => _leapusername = value; }
        public string Leapuserpass { get => _leapuserpass; set => _leapuserpass = value; }
        public DataOfUserDetial MyAccount { get => _MyAccount; set => _MyAccount = value; }
        public RtnConfigData ConfigData { get => _configData; set => _configData = value; }
        public string Access_Token { get => _Access_Token; set => _Access_Token = value; }
        internal XmppManager Xmpp { get => _xmpp; set => _xmpp = value; }
        public Dictionary<string, BitmapSource> emojiDic
        {
            get
            {
                // Loads the emoji images on first read. A dictionary that is empty after the
                // setter replaced it is filled again on the next read.
                if (_emojiDic.Count == 0) loademojidic();
                return _emojiDic;
            }
            set => _emojiDic = value;
        }
        public bool Savepassword { get => _savepassword; set => _savepassword = value; }
        public dataOfUser Loginuser { get => _loginuser; set => _loginuser = value; }
        /// <summary>
        /// Read by getRoomDetial to decide whether to join the room's XMPP group after storing it.
        /// </summary>
        public bool Cangethis { get => cangethis; set => cangethis = value; }
        /// <summary>
        /// Setting this changes the value LoginStateChange compares against, and so which next
        /// state counts as a change.
        /// </summary>
        public XmppConnectionState Prestate { get => _prestate; set => _prestate = value; }
        public bool Isdebug { get => _isdebug; set => _isdebug = value; }
        #endregion
        /// <summary>
        /// 表情字典，第一个是表情名称，第二个是表情图片
        /// </summary>
        private Dictionary<string, BitmapSource> _emojiDic = new Dictionary<string, BitmapSource>();
        private string _usernameid = "YOUR_USER_ID";
        private string _password = "123456";
        /// <summary>
        /// 是否获取当前选择房间的在线信息
        /// </summary>
        private bool cangethis = false;
    }
}
