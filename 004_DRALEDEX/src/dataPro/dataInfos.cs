/*
 * Keeps the signed-in account's local data in memory and mirrors it to files under the
 * application's data folder: the friend list, group rooms, login records, the conversation list,
 * per-contact message logs and avatar images. Each path comes from a template filled with the
 * account's user id and, where needed, a jid. One shared instance is reached through getinstance.
 * Friends and rooms are each held twice: as a list that is written to disk, and as dictionaries
 * keyed by id or jid for lookups. Most mutating methods update both forms and then rewrite the
 * whole file. Room lists load lazily on first access, friends load through checkfriend or
 * updateperson, avatars are fetched over HTTP and announced through onheadimagemodify, and search
 * results from searchMain are mapped back to friends.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.IO;
using DRALEDEX.imbo;
using DRALEDEX.dataPro;
using DRALEDEX.commcs;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Drawing.Imaging;
using DRALEDEX.dataPro.searchPro;
using System.ComponentModel;
using System.Windows.Markup;

namespace DRALEDEX.dataPro
{
    /// <summary>
    /// Cached lists, dictionaries and the avatar cache stay filled for the life of the instance
    /// once loaded. Only the file paths pick up Global's current MyAccount.userId at each call.
    /// </summary>
    public class dataInfos
    {
        /// <summary>
        /// Holds a dictionary of dataOfUser keyed by userId for every account that has logged in
        /// here. It is the only data template with no per-account folder.
        /// </summary>
        string _fileloginuserinfo = SaveDataToFile.getInstance().getAppStartPath() + @"\data\userinfo.dat";
        /// <summary>
        /// Templates under data\{0} take the account's userId as {0}. The {1} slot is a jid for the
        /// message, image and control-data files.
        /// </summary>
        string _fileMessageItems = SaveDataToFile.getInstance().getAppStartPath() + @"\data\{0}\messageitem.dat";
        string _filemessageobject = SaveDataToFile.getInstance().getAppStartPath() + @"\data\{0}\mo{1}.dat";
        /// <summary>
        /// History files for one jid share the prefix mo{1}_h, which getLastOldFile finds with a
        /// wildcard. saveMessageInfoData fills {2} with the current time as yyyyMMddHHmmss.
        /// </summary>
        string _filemessageold = SaveDataToFile.getInstance().getAppStartPath() + @"\data\{0}\mo{1}_h{2}.dat";
        string _filefriend = SaveDataToFile.getInstance().getAppStartPath() + @"\data\{0}\friends.dat";
        string _filegroup = SaveDataToFile.getInstance().getAppStartPath() + @"\data\{0}\groups.dat";
        string _filemygroup = SaveDataToFile.getInstance().getAppStartPath() + @"\data\{0}\mygroups.dat";
        string _fileheadimage = SaveDataToFile.getInstance().getAppStartPath() + @"\data\{0}\image{1}.dat";
        /// <summary>
        /// Temporary avatar downloads go here, outside the per-account folder, named by a GUID.
        /// </summary>
        string _filetempimagefile = SaveDataToFile.getInstance().getAppStartPath() + @"\temp\{0}.jpg";
        string _filecontrolData = SaveDataToFile.getInstance().getAppStartPath() + @"\data\{0}\controldata\{1}.dat";

        public const int messagelimitday = 5;
        /// <summary>
        /// Most messages kept in a jid's live message file before saveMessageInfoData moves the
        /// older ones into a history file.
        /// </summary>
        public const int messagelimitrecord = 1500;    

        /// <summary>
        /// Avatar brushes decoded from stored image files, keyed by jid. Once a jid has an entry
        /// here, getUserHeadImage returns it without rereading the file.
        /// </summary>
        private Dictionary<string, ImageBrush> _headimage=new Dictionary<string,ImageBrush>();
        /// <summary>
        /// Fallback avatars built from embedded resources. getUserHeadImage uses the first for
        /// short or empty jids and the public group one for jids of 15 or more characters that have
        /// no stored image.
        /// </summary>
        private ImageBrush _commheadimage = new ImageBrush() { ImageSource = commcs.Utils.convertBitmapToBitmapImage(DRALEDEX.Properties.Resources.avatar_default) };
        public ImageBrush _commgroupheadimage = new ImageBrush() { ImageSource = commcs.Utils.convertBitmapToBitmapImage(DRALEDEX.Properties.Resources.account_group) };

        private static dataInfos _instance = null;
        /// <summary>
        /// Creates the instance on the first call; every later call returns the same object, so all
        /// the state below is shared by every caller.
        /// </summary>
        public static dataInfos getinstance() {
            if (_instance == null)
            {
                _instance = new dataInfos();
            }
            return _instance;
        }

        /// <summary>
        /// Serialises the given object as XAML into a per-jid file under the account's controldata
        /// folder, creating any missing folders first.
        /// </summary>
        public void saveControlData(object _control,string _jid) {
            string _controldatafile = string.Format(_filecontrolData, Global.getinstance().MyAccount.userId, _jid);
            try
            {
                FileInfo fi=new FileInfo(_controldatafile);
                DirectoryInfo di=fi.Directory;
                // Collects each missing folder from the file's directory upward until an existing
                // ancestor is found, then creates them outermost first. For example, with data
                // present but data\{user} and controldata missing, the list is [controldata,
                // {user}] and {user} is created first.
                List<DirectoryInfo> lstcreatefolder=new List<DirectoryInfo>();
                while(!di.Exists){
                    lstcreatefolder.Add(di);
                    di=di.Parent;
                }
                for (int i = lstcreatefolder.Count - 1; i > -1; i--)
                {
                    lstcreatefolder[i].Create();
                }
                // FileMode.Create overwrites an earlier snapshot for the same jid.
                using (FileStream writer = new FileStream(_controldatafile, FileMode.Create))
                {
                    XamlWriter.Save(_control, writer);
                }
            }
            catch(Exception ex){
              
                // Any failure, whether from folder creation or XAML serialisation, is passed to
                // DebuggerInfo and not rethrown.
                Global.getinstance().DebuggerInfo(ex);
            }
        }

        /// <summary>
        /// Only builds the path; neither the file nor the temp folder is created here. The N format
        /// gives 32 hex digits with no hyphens.
        /// </summary>
        public string createtempfile()
        {
            return string.Format(_filetempimagefile, Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// Built on the first getSearch call, with its completion event wired once to
        /// _searchfriend_onsearchover.
        /// </summary>
        private DRALEDEX.dataPro.searchPro.searchMain _searchfriend = null;    

        /// <summary>
        /// Stays null until getroominfo loads it, and the null serves as the not-yet-loaded marker.
        /// A missing file still yields a non-null empty list.
        /// </summary>
        private List<Roomfile> _lstgroup=null;
        /// <summary>
        /// Index over _lstgroup by jid. Rooms with an empty jid stay in the list but are not
        /// indexed.
        /// </summary>
        private Dictionary<string,Roomfile> _diroom=new Dictionary<string,Roomfile>();

        /// <summary>
        /// Same list-plus-index pairing as above, for the rooms kept in mygroups.dat and loaded by
        /// getmyroominfo.
        /// </summary>
        private List<Roomfile> _lstmygroup = null;
        private Dictionary<string, Roomfile> _dimyroom = new Dictionary<string, Roomfile>();

        /// <summary>
        /// Login records keyed by userId, filled by getlastUser and updated by saveLoginUser and
        /// saveLogoutUser.
        /// </summary>
        private Dictionary<string, dataOfUser> _diuser = new Dictionary<string, dataOfUser>();

        /// <summary>
        /// Friend list in the order left by the initial-letter sort; this is what gets written to
        /// friends.dat.
        /// </summary>
        private List<leapuser> _lstfriend = new List<leapuser>();
        /// <summary>
        /// Friends indexed by Id; getorginfo and the search results also look ids up here.
        /// </summary>
        private Dictionary<string, leapuser> _difriend = new Dictionary<string, leapuser>();
        /// <summary>
        /// Friends indexed by jid. It is filled on load for entries that already have a jid and
        /// extended whenever a jid is registered.
        /// </summary>
        private Dictionary<string,leapuser> _di_jid_friend=new Dictionary<string,leapuser>();

        /// <summary>
        /// Set by checkfriend() after it fetches users from the provider; while it is true,
        /// updateperson returns without fetching again.
        /// </summary>
        private bool _runget = false;

        public List<leapuser> Lstfriend
        {
            get { return _lstfriend; }
            // Assigning replaces only the list; the Id and jid dictionaries keep their old
            // entries.
            set { _lstfriend = value; }
        }

        /// <summary>
        /// Raised by addImages with the jid of a stored avatar that has image data, after
        /// getMyHeader downloads a new image or finds the stored one current.
        /// </summary>
        public delegate void headimagemodify(string _jid);
        public event headimagemodify onheadimagemodify;

        /// <summary>
        /// Rebuilds the friend list from the provider's user data. The new list and both
        /// dictionaries are swapped in together at the end, so the fields are never seen
        /// half-built. Py, Pyfirst and Jid are copied from the previous entry with the same Id, so
        /// pinyin computed earlier and jids registered earlier survive the refresh.
        /// </summary>
        private void updateperson() { 
            if(_runget)return;
            List<Dictionary<string,object>> _lst= commcs.leapisipprovider.getinstance().getUserData(null);
            List<leapuser> _lstuser=new List<leapuser>();
            Dictionary<string,leapuser> _di_userid = new Dictionary<string, leapuser>();
            Dictionary<string,leapuser> _di_jid=new Dictionary<string,leapuser>();
            leapuser _tempuser=null;

            for (int i = 0; i < _lst.Count; i++)
            {
                leapuser _u=new leapuser(_lst[i]);
                if(_difriend.ContainsKey(_u.Id)){
                    _tempuser=_difriend[_u.Id];
                    _u.Py=_tempuser.Py;
                    _u.Pyfirst=_tempuser.Pyfirst;
                    _u.Jid=_tempuser.Jid;
                }

                // For a duplicate Id or jid the first user keeps the dictionary slot, but every
                // user still goes into the list.
                if(!string.IsNullOrEmpty(_u.Id)&&!_di_userid.ContainsKey(_u.Id)){
                    _di_userid.Add(_u.Id, _u);
                }
                if(!string.IsNullOrEmpty(_u.Jid)&&!_di_jid.ContainsKey(_u.Jid)){
                    _di_jid.Add(_u.Jid, _u);
                }
                _lstuser.Add(_u);
            }
            // Exchange sort by Nameinitial: each position i is compared with every later j, and
            // the two swap when CompareTo returns 1. For initials C, A, B: i=0 swaps C and A
            // giving A, C, B; i=1 swaps C and B giving A, B, C.
            for (int i = 0; i < _lstuser.Count; i++)
            {
                for (int j = i + 1; j < _lstuser.Count; j++)
                {
                    string _n1 = _lstuser[i].Nameinitial;
                    string _n2 = _lstuser[j].Nameinitial;
                    // Empty or null initials compare as "--" rather than reaching CompareTo as
                    // null.
                    if (string.IsNullOrEmpty(_n1))
                    {
                        _n1 = "--";
                    }
                    if (string.IsNullOrEmpty(_n2))
                    {
                        _n2 = "--";
                    }
                    if (_n1.CompareTo(_n2) == 1)
                    {
                        leapuser _nu = _lstuser[i];
                        _lstuser[i] = _lstuser[j];
                        _lstuser[j] = _nu;
                    }
                }
            }
            _lstfriend = _lstuser;
            _difriend = _di_userid;
            _di_jid_friend = _di_jid;
        }

        /// <summary>
        /// Refreshes friends from the provider, asks Global for the members of each of the
        /// account's own rooms, registers jids for friends that lack one, fetches each friend's
        /// avatar, and saves the friend list.
        /// </summary>
        public void updateheadimages()
        {  
            updateperson();            

            //group member jid update
            for (int i = 0; _lstmygroup!=null && i < _lstmygroup.Count; i++)
            {
                // Runs only if getmyroominfo has already loaded _lstmygroup; otherwise the null
                // test in the loop condition skips it.
                Global.getinstance().GetRoomMember(_lstmygroup[i].id, _lstmygroup[i].jid, "");
            }

            for (int i = 0; i < _lstfriend.Count; i++)
            {
                if(!string.IsNullOrEmpty(_lstfriend[i].Userid)){
                    // Friends that have a Userid but no jid get one from the provider, one
                    // synchronous call per friend. An empty result leaves the friend unindexed and
                    // skips the avatar fetch.
                    if(string.IsNullOrEmpty(_lstfriend[i].Jid)){
                        _lstfriend[i].Jid = commcs.leapisipprovider.getinstance().app_registIMUser(_lstfriend[i].Userid); 
                    }
                    if(!string.IsNullOrEmpty(_lstfriend[i].Jid)){
                        if(!_di_jid_friend.ContainsKey(_lstfriend[i].Jid)){
                            _di_jid_friend.Add(_lstfriend[i].Jid, _lstfriend[i]);
                        }
                        // An avatar failure for one friend is swallowed, so the loop still reaches
                        // the rest of the friends and the final save.
                        try
                        {
                            getMyHeader(_lstfriend[i].Jid);
                        }
                        catch { }
                    }
                }
            }
            // The list is saved even when nothing changed, which also persists any jids registered
            // above.
            string _filefriends = String.Format(_filefriend, Global.getinstance().MyAccount.userId);
            SaveDataToFile.getInstance().SaveData(_filefriends, _lstfriend);
            
        }

        /// <summary>
        /// Looks in the cache first, then decodes the stored imageheader file into a BitmapImage,
        /// then falls back to a default. A null or empty jid, a missing file, empty Filedata or
        /// data that fails to decode all fall through. For example, an uncached 16-character jid
        /// with no file gets _commgroupheadimage, while an 8-character one gets _commheadimage.
        /// </summary>
        public ImageBrush getUserHeadImage(string _jid) {
            if (!string.IsNullOrEmpty(_jid))
            {
                if (_headimage.ContainsKey(_jid))
                {
                    return _headimage[_jid];
                }
                else
                {
                    string _imageDatafile = String.Format(_fileheadimage, Global.getinstance().MyAccount.userId, _jid);
                    object _imagedata = SaveDataToFile.getInstance().GetData(_imageDatafile);
                    if (_imagedata != null)
                    {
                        // The cast expects the file to hold an imageheader; it sits outside any
                        // try, so another type would throw to the caller.
                        imageheader _header = (imageheader)_imagedata;
                        if (_header.Filedata != null && _header.Filedata.Length > 0)
                        {
                            BitmapImage _b = null;
                            try
                            {
                                _b = new BitmapImage();
                                _b.BeginInit();
                                // Decoding happens in EndInit. If it throws, _b is reset to null
                                // and the default brushes apply.
                                _b.StreamSource = new System.IO.MemoryStream(_header.Filedata);
                                _b.EndInit();
                            }
                            catch { _b = null; }
                            if (_b != null)
                            {
                                ImageBrush _ib = new ImageBrush() { ImageSource = _b };
                                // The brush is cached under the Jid stored in the file.
                                // getMyHeader sets that to the requested jid when it creates a new
                                // header.
                                if (!_headimage.ContainsKey(_header.Jid))
                                {
                                    _headimage.Add(_header.Jid, _ib);
                                }
                                else
                                {
                                    _headimage[_header.Jid] = _ib;
                                }
                                return _ib;
                            }
                        }
                    }
                    if(_jid.Length>=15){
                        return _commgroupheadimage;
                    }
                }
            }
            return _commheadimage;
        }

        /// <summary>
        /// Raises onheadimagemodify only for a header that has a jid and non-empty image data;
        /// anything else is ignored silently.
        /// </summary>
        private void addImages(imageheader _header) {
            if(_header==null)return;
            if(string.IsNullOrEmpty(_header.Jid))return;
            if(_header.Filedata==null||_header.Filedata.Length==0)return;
            onheadimagemodify?.Invoke(_header.Jid);
        }

        public void getMyHeader()
        {
        }

        /// <summary>
        /// Downloads the avatar for a numeric jid when its remote size differs from the size
        /// recorded at the last download. It then stores the image as PNG in the jid's image file
        /// and raises onheadimagemodify. Every failure before the download starts is swallowed by
        /// the outer catch.
        /// </summary>
        public void getMyHeader(string _jid)
        {

            try
            {
                // Example: jid 1234567 gives 1234567 % 10000 = 4567, so the URL is
                // downloadAvatarUrl + "/avatar/o/4567/1234567.jpg". A non-numeric jid, or one
                // beyond the Int32 range, throws here and the method ends silently.
                string _url = Global.getinstance().ConfigData.data.downloadAvatarUrl + "/avatar/o/" + Convert.ToInt32(_jid) % 10000 + "/" + _jid + ".jpg";
                System.Net.HttpWebRequest webReq = (System.Net.HttpWebRequest)System.Net.HttpWebRequest.Create(_url);
                // A HEAD request returns only the remote size, which serves as the change check
                // against Rfilelength.
                webReq.Method = "HEAD";
                System.Net.HttpWebResponse webResp = (System.Net.HttpWebResponse)webReq.GetResponse();
                long size = webResp.ContentLength;
                webResp.Close();
                string _imageDatafile = String.Format(_fileheadimage, Global.getinstance().MyAccount.userId, _jid);
                imageheader _myheader = new imageheader();
                object _imagedata = SaveDataToFile.getInstance().GetData(_imageDatafile);
                if (_imagedata != null)
                {
                    _myheader = (imageheader)_imagedata;
                }
                else {
                    _myheader.Jid = _jid;
                }
                // Downloads only when the size is positive and differs from the stored one. For
                // example, stored 5120 and remote 6144 triggers a download. A remote length of -1,
                // as when the server sends no length, triggers no download, and the existing
                // header is reported instead.
                if (_myheader.Rfilelength != size && size>0)
                {
                   // Removing the hyphens gives the same 32-hex-digit name format as
                   // createtempfile.
                   string _filetemps= String.Format(_filetempimagefile, Guid.NewGuid().ToString().Replace("-", ""));
                   FileInfo fi=new FileInfo(_filetemps);
                   DirectoryInfo di=fi.Directory;
                   List<DirectoryInfo> lstcreatefolder=new List<DirectoryInfo>();
                   while(!di.Exists){
                       lstcreatefolder.Add(di);
                       di=di.Parent;
                   }
                   for (int i = lstcreatefolder.Count - 1; i > -1; i--)
                   {
                       lstcreatefolder[i].Create();
                   }
                    myWebClient client = new myWebClient();            
                    // Runs when the asynchronous download completes, using the _myheader, size and
                    // paths captured from this call.
                    client.DownloadFileCompleted += new AsyncCompletedEventHandler((s, o) =>
                    {
                       FileInfo ffi=new FileInfo(_filetemps);
                        // A missing or zero-length download is deleted and nothing is stored.
                        if(!ffi.Exists||ffi.Length==0){
                            try
                            {
                                File.Delete(_filetemps);
                            }
                            catch { }
                        }
                        else{
                        System.Drawing.Image _filedatas = null;
                        // A file that System.Drawing cannot read is deleted; only readable images
                        // go on to be stored.
                        try { _filedatas = System.Drawing.Image.FromFile(_filetemps); }
                        catch { try { File.Delete(_filetemps); } catch { } }
                        if (_filedatas != null)
                        {
                            try
                            {
                                System.IO.MemoryStream ms = new MemoryStream();
                                // The stored bytes are PNG whatever the download format was.
                                // Rfilelength records the remote size rather than the PNG length,
                                // because the next HEAD check compares against the remote size.
                                _filedatas.Save(ms, ImageFormat.Png);
                                _myheader.Filedata = ms.ToArray();
                                _myheader.Rfilelength = size;
                                _myheader.Createtimes = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                ms.Close();
                                _filedatas.Dispose();
                                _filedatas = null;
                                SaveDataToFile.getInstance().SaveData(_imageDatafile, _myheader);
                                // The header is saved before the event fires, so a handler that
                                // reads the file sees the new data; the temp file is removed last.
                                addImages(_myheader);
                                File.Delete(_filetemps);
                            }
                            catch { if (_filedatas != null) _filedatas.Dispose(); }
                        }
                      }
                    });
                    client.DownloadFileAsync(new Uri(_url), _filetemps);
                }
                else
                {
                    // Nothing to download, so the stored header is reported; the event fires only
                    // if that header already has image data.
                    addImages(_myheader);
                }
            }
            catch (Exception)
            {
            }
            
        }

        /// <summary>
        /// Creates the search engine on first use and runs the keyword search. Results arrive later
        /// through onsearchover.
        /// </summary>
        public void getSearch(string _keyword)
        {
            if (_searchfriend == null)
            {
                for (int i = 0; i < _lstfriend.Count; i++)
			    {
                    // Only entries with a Userid and no pinyin yet are filled. This block runs
                    // once, when the engine is created, so friends added afterwards are not filled
                    // here.
                    if(!string.IsNullOrEmpty(_lstfriend[i].Userid) && string.IsNullOrEmpty(_lstfriend[i].Py)){
                        _lstfriend[i].Py= dataPro.searchPro.searchsingle.GetPinyin(_lstfriend[i].Name);
                        _lstfriend[i].Pyfirst = DRALEDEX.dataPro.searchPro.searchsingle.GetFirstPinyin(_lstfriend[i].Name);
                    }
			    }
                string _filefriends = String.Format(_filefriend, Global.getinstance().MyAccount.userId);
                // Saving keeps the computed pinyin for the next session; updateperson also carries
                // it across refreshes.
                SaveDataToFile.getInstance().SaveData(_filefriends, _lstfriend);

                _searchfriend = new DRALEDEX.dataPro.searchPro.searchMain();
                _searchfriend.onsearchovered += new searchPro.searchMain.searchovered(_searchfriend_onsearchover);
            }
             _searchfriend.search(_keyword);
        }

        /// <summary>
        /// Same lazy setup as the one-argument overload; the filter dictionary is passed straight
        /// to searchMain.
        /// </summary>
        public void getSearch(string _keyword,Dictionary<string,string> _difilter)
        {
            if (_searchfriend == null)
            {
                for (int i = 0; i < _lstfriend.Count; i++)
                {
                    if (!string.IsNullOrEmpty(_lstfriend[i].Userid) && string.IsNullOrEmpty(_lstfriend[i].Py))
                    {
                        _lstfriend[i].Py = dataPro.searchPro.searchsingle.GetPinyin(_lstfriend[i].Name);
                        _lstfriend[i].Pyfirst = DRALEDEX.dataPro.searchPro.searchsingle.GetFirstPinyin(_lstfriend[i].Name);
                    }
                }
                string _filefriends = String.Format(_filefriend, Global.getinstance().MyAccount.userId);
                SaveDataToFile.getInstance().SaveData(_filefriends, _lstfriend);

                _searchfriend = new DRALEDEX.dataPro.searchPro.searchMain();
                _searchfriend.onsearchovered += new searchPro.searchMain.searchovered(_searchfriend_onsearchover);
            }
            _searchfriend.search(_keyword,_difilter);
        }

        public delegate void searchresult(List<MessageListItemFile> _lstmsg);
        public event searchresult onsearchover;
        /// <summary>
        /// Each result key is tried first as a friend Id, then as a jid. Keys matching neither are
        /// dropped, the int values are not read, and the output follows the key enumeration order.
        /// </summary>
        private void _searchfriend_onsearchover(Dictionary<string, int> _overdata)
        {
            List<MessageListItemFile> _lstmsg=new List<MessageListItemFile>();
            foreach (var t in _overdata.Keys)
            {
                if(_difriend.ContainsKey(t)){
                    DRALEDEX.imbo.leapuser _user = _difriend[t];
                    _lstmsg.Add(new MessageListItemFile() { MessageTitle = _user.Name, MessageItemType = ItemType.User, MessageItemContent = getinstance().getorginfo(_user.Orgid), Id = _user.Id, Jid = _user.Jid });
                }
                else if(_di_jid_friend.ContainsKey(t)){
                    DRALEDEX.imbo.leapuser _user = _di_jid_friend[t];
                    _lstmsg.Add(new MessageListItemFile() { MessageTitle = _user.Name, MessageItemType = ItemType.User, MessageItemContent = getinstance().getorginfo(_user.Orgid), Id = _user.Id, Jid = _user.Jid });
                }
            }
            if (onsearchover != null)
            {
                onsearchover(_lstmsg);
            }
        }

        /// <summary>
        /// For each character, takes the first reading from ChineseChar and drops its last
        /// character. Characters that make the ChineseChar constructor throw are appended
        /// unchanged. Empty input gives an empty string.
        /// </summary>
        public string GetPinyin(string str)
        {
            string r = string.Empty;
            foreach (char obj in str)
            {
                try
                {
                    Microsoft.International.Converters.PinYinConverter.ChineseChar chineseChar = new Microsoft.International.Converters.PinYinConverter.ChineseChar(obj);

                    string t = chineseChar.Pinyins[0];
                    r += t.Substring(0, t.Length - 1);
                }
                catch
                {
                    r += obj.ToString();
                }
            }
            return r;
        }

       

        /// <summary>
        /// Walks the string like GetPinyin but keeps only the first letter of the first reading.
        /// Characters that make ChineseChar throw are kept whole.
        /// </summary>
        public string GetFirstPinyin(string str)
        {
            string r = string.Empty;
            foreach (char obj in str)
            {
                try
                {
                    Microsoft.International.Converters.PinYinConverter.ChineseChar chineseChar = new Microsoft.International.Converters.PinYinConverter.ChineseChar(obj);

                    string t = chineseChar.Pinyins[0];
                    r += t.Substring(0, 1);
                }
                catch
                {
                    r += obj.ToString();
                }
            }
            return r;
        }


        /// <summary>
        /// Replaces the member list of the room with this jid in each collection that holds it,
        /// then rewrites that collection's file. A null or empty member result changes nothing, so
        /// it cannot clear an existing list, and a jid found in neither collection is ignored.
        /// </summary>
        public void updateRoomInfo(string _jid, RtnRoomMemberList _rtn)
        {
            if (!string.IsNullOrEmpty(_jid) && _rtn!=null && _rtn.data!=null && _rtn.data.Count>0)
            {
                // When the room is in both collections, both entries get this same collection
                // instance.
                System.Collections.ObjectModel.ObservableCollection<DataOfRoomMemberfile> _lstMembers=new System.Collections.ObjectModel.ObservableCollection<DataOfRoomMemberfile>();
                for (int i = 0; i < _rtn.data.Count; i++)
                    _lstMembers.Add(new DataOfRoomMemberfile(_rtn.data[i]));
                if (_diroom.ContainsKey(_jid))
                {
                    _diroom[_jid].members= _lstMembers;
                    //save file
                    string _groupFile = String.Format(_filegroup, Global.getinstance().MyAccount.userId);
                    SaveDataToFile.getInstance().SaveData(_groupFile, _lstgroup);
                }

                if(_dimyroom.ContainsKey(_jid))
                {
                    _dimyroom[_jid].members = _lstMembers;
                    //save file
                    string _groupFile = String.Format(_filemygroup, Global.getinstance().MyAccount.userId);
                    SaveDataToFile.getInstance().SaveData(_groupFile, _lstmygroup);
                }
            }
        }

        /// <summary>
        /// Inserts or replaces the room by jid in both the own-room and all-room collections and
        /// rewrites both files. The lists are used without loading them, so getmyroominfo and
        /// getroominfo need to have run first.
        /// </summary>
        public void updateroominfo(Roomfile _rf)
        {
            if (_rf != null && !string.IsNullOrEmpty(_rf.jid))
            {
                if(_dimyroom.ContainsKey(_rf.jid)){
                    _dimyroom[_rf.jid] = _rf;
                }
                else
                {
                    _dimyroom.Add(_rf.jid, _rf);
                    _lstmygroup.Add(_rf);
                }
                //save file
                string _groupFile = String.Format(_filemygroup, Global.getinstance().MyAccount.userId);
                SaveDataToFile.getInstance().SaveData(_groupFile, _lstmygroup);


                if (_diroom.ContainsKey(_rf.jid))
                {
                    _diroom[_rf.jid] = _rf;
                }
                else
                {
                    _diroom.Add(_rf.jid, _rf);
                    _lstgroup.Add(_rf);
                }
                //save file
                string _allgroupFile = String.Format(_filegroup, Global.getinstance().MyAccount.userId);
                SaveDataToFile.getInstance().SaveData(_allgroupFile, _lstgroup);
            }
        }

        /// <summary>
        /// Removes the room from whichever collections contain it, taking only the first list
        /// element with that jid. Only the files that changed are rewritten; an unknown or empty
        /// jid does nothing.
        /// </summary>
        public void removeroom(string _jid)
        {
            if (!string.IsNullOrEmpty(_jid))
            {
                if (_diroom.ContainsKey(_jid))
                {
                    _diroom.Remove(_jid);
                    for (int i = 0; i < _lstgroup.Count; i++)
                    {
                        if(_jid.Equals(_lstgroup[i].jid)){
                            _lstgroup.RemoveAt(i);
                            break;
                        }
                    }
                    //save file
                    string _filegroup = String.Format(this._filegroup, Global.getinstance().MyAccount.userId);
                    SaveDataToFile.getInstance().SaveData(_filegroup, _lstgroup);
                }
                if (_dimyroom.ContainsKey(_jid))
                {
                    _dimyroom.Remove(_jid);
                    for (int i = 0; i < _lstmygroup.Count; i++)
                    {
                        if (_jid.Equals(_lstmygroup[i].jid))
                        {
                            _lstmygroup.RemoveAt(i);
                            break;
                        }
                    }
                    //save file
                    string _filegroup = String.Format(this._filemygroup, Global.getinstance().MyAccount.userId);
                    SaveDataToFile.getInstance().SaveData(_filegroup, _lstmygroup);
                }
            }
        }

        /// <summary>
        /// Checks whether the current account's all-rooms file exists without loading it.
        /// </summary>
        public bool checkroomfileExist()
        {
            string _filegroup = String.Format(this._filegroup, Global.getinstance().MyAccount.userId);
            FileInfo _fi = new FileInfo(_filegroup);
            return _fi.Exists;
        }

        /// <summary>
        /// Loads the all-rooms file into the list and its jid index on the first call, then returns
        /// the same list every time. There is no reload, even if the file changes later.
        /// </summary>
        public List<Roomfile> getroominfo() {
            if (_lstgroup == null)
            {
                _lstgroup = new List<Roomfile>();

                string _filegroup = String.Format(this._filegroup, Global.getinstance().MyAccount.userId);
                object _objgroup = SaveDataToFile.getInstance().GetData(_filegroup);
                if (_objgroup != null)
                {
                    // Assumes the file holds a List<Roomfile>. Entries with an empty or
                    // already-indexed jid stay in the list but are skipped by the index.
                    _lstgroup = (List<Roomfile>)_objgroup;
                    for (int i = 0; i < _lstgroup.Count; i++)
                    {
                        if(!string.IsNullOrEmpty(_lstgroup[i].jid) && !_diroom.ContainsKey(_lstgroup[i].jid)){
                            _diroom.Add(_lstgroup[i].jid, _lstgroup[i]);
                        }
                    }
                }
            }
            return _lstgroup;
        }

        /// <summary>
        /// Same lazy, load-once pattern as getroominfo, for the account's own rooms.
        /// </summary>
        public List<Roomfile> getmyroominfo()
        {
            if (_lstmygroup == null)
            {
                _lstmygroup = new List<Roomfile>();

                string _filemygroup = String.Format(this._filemygroup, Global.getinstance().MyAccount.userId);
                object _objmygroup = SaveDataToFile.getInstance().GetData(_filemygroup);
                if (_objmygroup != null)
                {
                    _lstmygroup =(List<Roomfile>) _objmygroup;
                    for (int i = 0; i < _lstmygroup.Count; i++)
                    {
                        if (!string.IsNullOrEmpty(_lstmygroup[i].jid) && !_dimyroom.ContainsKey(_lstmygroup[i].jid))
                        {
                            _dimyroom.Add(_lstmygroup[i].jid, _lstmygroup[i]);
                        }
                    }   
                }
            }
            return _lstmygroup;
        }

        /// <summary>
        /// Adds a room with a new, non-empty jid to the own-room list and index and saves the list.
        /// An existing jid is left as it is, and the file is not rewritten.
        /// </summary>
        public void addMyroominfo(Roomfile _froom) {
            getmyroominfo();
            if (!string.IsNullOrEmpty(_froom.jid) && !_dimyroom.ContainsKey(_froom.jid))
            {
                _dimyroom.Add(_froom.jid, _froom);
                _lstmygroup.Add(_froom);
                string _filemygroup = String.Format(this._filemygroup, Global.getinstance().MyAccount.userId);
                SaveDataToFile.getInstance().SaveData(_filemygroup, _lstmygroup);
            }
        }

        /// <summary>
        /// Searches only the account's own rooms, loading them if needed; a room that appears only
        /// in groups.dat returns null.
        /// </summary>
        public Roomfile getSingleRoomFile(string _jid)
        {
            if (string.IsNullOrEmpty(_jid))return null;
            getmyroominfo();            
            if (_dimyroom.ContainsKey(_jid))
            {
                return _dimyroom[_jid];
            }
            return null;
        }

        /// <summary>
        /// Merges the given rooms into the all-rooms collection by jid. A new jid is added to both
        /// the list and the index, and a known jid replaces the index entry. Rooms with an empty
        /// jid are skipped, and the file is rewritten even for an empty input.
        /// </summary>
        public void saveroom(List<Room> _lstsave) {
            getroominfo();
            Roomfile _rf=null;
            for (int i = 0; i < _lstsave.Count; i++)
            {
                _rf = new Roomfile(_lstsave[i]);
                if(!string.IsNullOrEmpty(_rf.jid)){
                    if (!_diroom.ContainsKey(_rf.jid))
                    {
                        _diroom.Add(_rf.jid, _rf);
                        _lstgroup.Add(_rf);
                    }
                    else
                    {
                        _diroom[_rf.jid]=_rf;
                    }
                }
            }
            //save file
            string _filegroup = String.Format(this._filegroup, Global.getinstance().MyAccount.userId);
            SaveDataToFile.getInstance().SaveData(_filegroup, _lstgroup);
        }

        /// <summary>
        /// Replaces the own-room collection with exactly the given rooms, copying members from the
        /// previous entry with the same jid so that members fetched earlier survive. Rooms with an
        /// empty jid stay in the list unindexed; for a duplicated jid, both copies stay in the list
        /// and the first is indexed.
        /// </summary>
        public void savemyroom(List<Room> _lstsave)
        {
            getmyroominfo();
            List<Roomfile> _lstall=new List<Roomfile>();
            Dictionary<string, Roomfile> _diall=new Dictionary<string,Roomfile>();
            Roomfile _rf = null;
            for (int i = 0; i < _lstsave.Count; i++)
            {
                _rf = new Roomfile(_lstsave[i]);
                if (!string.IsNullOrEmpty(_rf.jid))
                {
                    if(_dimyroom.ContainsKey(_rf.jid)){
                        _rf.members = _dimyroom[_rf.jid].members;
                    }
                    if (!_diall.ContainsKey(_rf.jid))
                    {
                        _diall.Add(_rf.jid, _rf);
                    }
                }
                _lstall.Add(_rf);                
            }
            _lstmygroup = _lstall;
            _dimyroom = _diall;
            //save file
            string _filemygroup = String.Format(this._filemygroup, Global.getinstance().MyAccount.userId);
            SaveDataToFile.getInstance().SaveData(_filemygroup, _lstmygroup);
        }

        /// <summary>
        /// Builds a conversation-list item for a jid. It tries friends by jid, then the account's
        /// own rooms, then all rooms. The first match decides whether the item is a user or a
        /// group.
        /// </summary>
        public MessageListItem searchList(string _jid, string _username)
        {
            if (string.IsNullOrEmpty(_jid)) return null;
            MessageListItem _item = null;
            if (_di_jid_friend.ContainsKey(_jid))
            {
                _item = new MessageListItem() { MessageTitle = _di_jid_friend[_jid].Name, MessageItemType = ItemType.User, MessageItemContent = getorginfo(_di_jid_friend[_jid].Orgid), Headimage = getUserHeadImage(_di_jid_friend[_jid].Jid), Id = _di_jid_friend[_jid].Id, Jid = _di_jid_friend[_jid].Jid };
                return _item;
            }
            else if (_dimyroom.ContainsKey(_jid))
            {
                _item = new MessageListItem() { MessageTitle = _dimyroom[_jid].name, MessageItemType = ItemType.Group, Headimage = getUserHeadImage(_dimyroom[_jid].jid), Id = _dimyroom[_jid].id, Jid = _dimyroom[_jid].jid };
                return _item;
            }
            else if (_diroom.ContainsKey(_jid))
            {
                _item = new MessageListItem() { MessageTitle = _diroom[_jid].name, MessageItemType = ItemType.Group, Headimage = getUserHeadImage(_diroom[_jid].jid), Id = _diroom[_jid].id, Jid = _diroom[_jid].jid };
                return _item;
            }
            else
            { 
                // Fallback for a jid that no collection knows. Friends whose Name equals _username
                // and who have no jid yet get one registered. An item is returned only if one of
                // these new jids equals _jid.
                bool _isupdatefriend = false;
                for (int i = 0; i < _lstfriend.Count; i++)
                {
                    if (!string.IsNullOrEmpty(_lstfriend[i].Name) && _lstfriend[i].Name.Equals(_username))
                    { 
                        string _userid=_lstfriend[i].Userid;
                        if (!string.IsNullOrEmpty(_userid))
                        {
                            if (string.IsNullOrEmpty(_lstfriend[i].Jid))
                            {
                                string _newjid = commcs.leapisipprovider.getinstance().app_registIMUser(_userid);
                                if (!string.IsNullOrEmpty(_newjid))
                                {
                                    _lstfriend[i].Jid = _newjid;
                                    _di_jid_friend[_newjid] = _lstfriend[i];
                                    _isupdatefriend = true;
                                    if (_jid.Equals(_newjid))
                                    {
                                        _item = new MessageListItem() { MessageTitle = _lstfriend[i].Name, MessageItemType = ItemType.User, MessageItemContent = getorginfo(_lstfriend[i].Orgid), Headimage = getUserHeadImage(_lstfriend[i].Jid), Id = _lstfriend[i].Id, Jid = _lstfriend[i].Jid };
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                // Registered jids are saved even when none matched, so the result can be null
                // while friends.dat still changes.
                if (_isupdatefriend)
                {
                    //update friend file
                    string _filefriends = String.Format(_filefriend, Global.getinstance().MyAccount.userId);
                    SaveDataToFile.getInstance().SaveData(_filefriends, _lstfriend);
                }
                return _item;
            }
        }

        /// <summary>
        /// Finds a saved login that matches both username and password, loads that account's
        /// friends through checkfriend, and looks the account's userId up in the jid index. If the
        /// userId is absent, the friend list and jid index are emptied, so a later checkfriend
        /// loads again; _difriend is left as it is.
        /// </summary>
        public leapuser getuserFromUsername(string _username, string _password)
        {
            foreach (var t in _diuser.Values)
            {
                if (t.leapusername.Equals(_username) && t.leappassword.Equals(_password) && !string.IsNullOrEmpty(t.userId))
                {
                    checkfriend(t.userId);
                    if (_di_jid_friend.ContainsKey(t.userId))
                    {
                        return _di_jid_friend[t.userId];
                    }
                    else { 
                        _lstfriend=new List<leapuser>();
                        _di_jid_friend.Clear();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Loads the saved login records into _diuser and returns the one logged in most recently,
        /// or null when the file is absent.
        /// </summary>
        public dataOfUser getlastUser()
        {
            object _obj = SaveDataToFile.getInstance().GetData(_fileloginuserinfo);
            if (_obj != null)
            {

                Dictionary<string, dataOfUser> _di = _obj as Dictionary<string, dataOfUser>;
                _diuser = _di;
                dataOfUser _u = null;
                foreach (var t in _di.Values)
                {
                    if (_u == null)
                    {
                        _u = t;
                    }
                    else
                    {
                        // An entry with a login record beats one without. Between two with
                        // records, the larger loginTime wins, and ties keep the earlier entry.
                        // Example: A (no record), B (100), C (90) gives A, then B, and C does not
                        // replace B.
                        if (_u.login != null)
                        {
                            if (t.login != null)
                            {
                                if (_u.login.loginTime < t.login.loginTime)
                                {
                                    _u = t;
                                }
                            }                            
                        }
                        else
                        {
                            if (t.login != null)
                            {
                                _u = t;
                            }
                        }
                    }
                }
                return _u;
            }
            return null;
        }

        /// <summary>
        /// Records a login for the user and rewrites the login file. The argument always gets a
        /// fresh LoginInfo with the current time stamp.
        /// </summary>
        public dataOfUser saveLoginUser(dataOfUser _user, bool _savepass)
        {
            LoginInfo _loginfo = new LoginInfo();
            _loginfo.checkedsavepassword = _savepass;
            _loginfo.isFirstLogin = 1;
            _loginfo.loginTime = Utils.DatetimeToStamp(DateTime.Now);
            _user.login = _loginfo;

            // For a known userId, only the password, the save-password flag and loginTime are
            // copied onto the stored record.
            if (_diuser.ContainsKey(_user.userId))
            {
                if (_diuser[_user.userId].login == null)
                {
                    _diuser[_user.userId].login = new LoginInfo();
                }
                _diuser[_user.userId].leappassword = _user.leappassword;
                _diuser[_user.userId].login.checkedsavepassword = _savepass;
                _diuser[_user.userId].login.loginTime = Utils.DatetimeToStamp(DateTime.Now);
                
            }
            else
            {
                _diuser.Add(_user.userId, _user);                
            }
            SaveDataToFile.getInstance().SaveData(this._fileloginuserinfo, _diuser);
            // Returns the stored record, which for a known userId is the existing object rather
            // than the argument.
            _user = _diuser[_user.userId];
            return _user;
        }

        public void saveLogoutUser()
        {
            if (_diuser.ContainsKey(Global.getinstance().MyAccount.userId))
            {
                // Stores an offlineTime 60 below the current Utils.DatetimeToStamp value for the
                // current account. Accounts not in _diuser are ignored.
                _diuser[Global.getinstance().MyAccount.userId].login.offlineTime = Utils.DatetimeToStamp(DateTime.Now)-60;
                SaveDataToFile.getInstance().SaveData(this._fileloginuserinfo, _diuser);
            } 
        }

        /// <summary>
        /// Splits a comma-separated id list, looks each id up in _difriend and joins the Cnname
        /// values with single spaces. Unknown ids are skipped. For example, "a,b,c" where only a
        /// and c are known gives "CnA CnC".
        /// </summary>
        public string getorginfo(string _orgid) {
            if(string.IsNullOrEmpty(_orgid))return "";
            string _r = "";
            string[] _orgs = _orgid.Split(new char[] { ',' });
            if (_orgs != null && _orgs.Length > 0)
            {
                for (int i = 0; i < _orgs.Length; i++)
                {
                    if (_difriend.ContainsKey(_orgs[i]))
                    {
                        _r += string.IsNullOrEmpty(_r) ? _difriend[_orgs[i]].Cnname : " " + _difriend[_orgs[i]].Cnname;
                    }
                }
            }
            return _r;
        }

        /// <summary>
        /// Registers an IM jid for the friend with this Id, indexes the friend by that jid and
        /// saves the friend list. A missing Id, a missing Userid or an empty jid from the provider
        /// returns a default PR with no success flag set.
        /// </summary>
        public PR<string> registuser(string _id) {
            if (string.IsNullOrEmpty(_id)) return new PR<string>();
            if (_difriend.ContainsKey(_id))
            {
                string _userid = _difriend[_id].Userid;
                if (string.IsNullOrEmpty(_userid)) return new PR<string>();
                string _jid = DRALEDEX.commcs.leapisipprovider.getinstance().app_registIMUser(_userid);
                if (string.IsNullOrEmpty(_jid)) return new PR<string>();
                _difriend[_id].Jid = _jid;
                _di_jid_friend[_jid] = _difriend[_id];
                string _filefriends = String.Format(_filefriend, Global.getinstance().MyAccount.userId);
                SaveDataToFile.getInstance().SaveData(_filefriends, Lstfriend);
                return new PR<string>() { Successflag = true, Result = _jid };
            }
            return new PR<string>();
        }

        /// <summary>
        /// Loads the friend list of the given user id from file, sorts it by initial and adds its
        /// entries to both indexes.
        /// </summary>
        public void checkfriend(string _userid) {
            // Does nothing once the list has entries, so it loads at most once unless the list is
            // emptied.
            if (_lstfriend != null && _lstfriend.Count>0) return;
            string _filefriends = String.Format(_filefriend, _userid);
            object _lstobj = SaveDataToFile.getInstance().GetData(_filefriends);
            if (_lstobj != null)
            {
                _lstfriend = (List<leapuser>)_lstobj;
            }
            // Same exchange sort by Nameinitial as in updateperson.
            for (int i = 0; i < _lstfriend.Count; i++)
            {
                for (int j = i + 1; j < _lstfriend.Count; j++)
                {
                    string _n1 = _lstfriend[i].Nameinitial;
                    string _n2=_lstfriend[j].Nameinitial;
                    if(string.IsNullOrEmpty(_n1)){
                        _n1 = "--";
                    }
                    if (string.IsNullOrEmpty(_n2))
                    {
                        _n2 = "--";
                    }
                    if (_n1.CompareTo(_n2) == 1)
                    {
                        leapuser _nu = _lstfriend[i];
                        _lstfriend[i] = _lstfriend[j];
                        _lstfriend[j] = _nu;
                    }
                }
            }
             
            // The indexes are added to, not rebuilt, so keys already present keep their first
            // value.
            for (int i = 0; i < _lstfriend.Count;i++ )
            {
                if(!string.IsNullOrEmpty(_lstfriend[i].Id) && !_difriend.ContainsKey(_lstfriend[i].Id)){
                    _difriend.Add(_lstfriend[i].Id, _lstfriend[i]);
                }
                if (!string.IsNullOrEmpty(_lstfriend[i].Jid) && !_di_jid_friend.ContainsKey(_lstfriend[i].Jid))
                {
                    _di_jid_friend.Add(_lstfriend[i].Jid, _lstfriend[i]);
                }
                else {
                    // A jid already indexed for another friend is written to the debug output with
                    // both friends' details; the first friend stays in the index.
                    if (!string.IsNullOrEmpty(_lstfriend[i].Jid)) {
                        System.Diagnostics.Debug.WriteLine(_lstfriend[i].Userid);
                        System.Diagnostics.Debug.WriteLine(_lstfriend[i].Jid);
                        System.Diagnostics.Debug.WriteLine(_lstfriend[i].Name);
                        System.Diagnostics.Debug.WriteLine("------------------------");
                        System.Diagnostics.Debug.WriteLine(_di_jid_friend[_lstfriend[i].Jid].Userid);
                        System.Diagnostics.Debug.WriteLine(_di_jid_friend[_lstfriend[i].Jid].Name);
                    }
                }
            }
        }


        /// <summary>
        /// Does the same as the overload above for the current account. When no friends file
        /// exists, it fetches users from the provider, saves them and sets _runget so that
        /// updateperson will not fetch again.
        /// </summary>
        public void checkfriend() {
            if (_lstfriend != null && _lstfriend.Count > 0) return;
            string _filefriends = String.Format(_filefriend, Global.getinstance().MyAccount.userId);
            object _lstobj = SaveDataToFile.getInstance().GetData(_filefriends);
            if (_lstobj != null)
            {
                _lstfriend = (List<leapuser>)_lstobj;
            }
            else { 
                //get data
                _runget = true;
                List<Dictionary<string,object>> _lst= commcs.leapisipprovider.getinstance().getUserData(null);
                for (int i = 0; i < _lst.Count; i++)
                {
                    _lstfriend.Add(new leapuser(_lst[i]));
                }
                SaveDataToFile.getInstance().SaveData(_filefriends, _lstfriend);
            }
            for (int i = 0; i < _lstfriend.Count; i++)
            {
                for (int j = i + 1; j < _lstfriend.Count; j++)
                {
                    string _n1 = _lstfriend[i].Nameinitial;
                    string _n2 = _lstfriend[j].Nameinitial;
                    if (string.IsNullOrEmpty(_n1))
                    {
                        _n1 = "--";
                    }
                    if (string.IsNullOrEmpty(_n2))
                    {
                        _n2 = "--";
                    }
                    if (_n1.CompareTo(_n2) == 1)
                    {
                        leapuser _nu = _lstfriend[i];
                        _lstfriend[i] = _lstfriend[j];
                        _lstfriend[j] = _nu;
                    }
                }
            }

            for (int i = 0; i < _lstfriend.Count; i++)
            {
                if (!string.IsNullOrEmpty(_lstfriend[i].Id) && !_difriend.ContainsKey(_lstfriend[i].Id))
                {
                    _difriend.Add(_lstfriend[i].Id, _lstfriend[i]);
                }
                if (!string.IsNullOrEmpty(_lstfriend[i].Jid) && !_di_jid_friend.ContainsKey(_lstfriend[i].Jid))
                {
                    _di_jid_friend.Add(_lstfriend[i].Jid, _lstfriend[i]);
                }
                else
                {
                    if (!string.IsNullOrEmpty(_lstfriend[i].Jid))
                    {
                        System.Diagnostics.Debug.WriteLine(_lstfriend[i].Userid);
                        System.Diagnostics.Debug.WriteLine(_lstfriend[i].Jid);
                        System.Diagnostics.Debug.WriteLine(_lstfriend[i].Name);
                        System.Diagnostics.Debug.WriteLine("------------------------");
                        System.Diagnostics.Debug.WriteLine(_di_jid_friend[_lstfriend[i].Jid].Userid);
                        System.Diagnostics.Debug.WriteLine(_di_jid_friend[_lstfriend[i].Jid].Name);
                    }
                }
            }
        }
        /// <summary>
        /// In-memory conversation list; getMessageList replaces it from the file and
        /// saveMessageItem replaces it from the UI collection.
        /// </summary>
        private List<MessageListItemFile> _lstmsg = new List<MessageListItemFile>();
        /// <summary>
        /// Rereads the file on every call, so additions held only in memory are replaced; a missing
        /// file gives an empty list.
        /// </summary>
        public List<MessageListItemFile> getMessageList()
        {
            string _filemessageitem = String.Format(this._fileMessageItems, Global.getinstance().MyAccount.userId);
            object _lstobj = SaveDataToFile.getInstance().GetData(_filemessageitem);
            if (_lstobj != null)
            {
                _lstmsg = (List<MessageListItemFile>)_lstobj;
            }
            else
            {
                _lstmsg = new List<MessageListItemFile>();
            }   
            return _lstmsg;
        }
        /// <summary>
        /// Copies the UI items into file records and writes them with SaveData2Task. Headimage is
        /// not among the copied fields. A null collection leaves everything unchanged.
        /// </summary>
        public void saveMessageItem(System.Collections.ObjectModel.ObservableCollection<MessageListItem> _lstitem)
        {
            if (_lstitem == null)return;
            List<MessageListItemFile> _lstf = new List<MessageListItemFile>();
            for (int i = 0; i < _lstitem.Count; i++)
			{
                MessageListItem _item = _lstitem[i];
                MessageListItemFile _itemfile = new MessageListItemFile() {
                    UnReadCount = _item.UnReadCount,
                    MessageTitle = _item.MessageTitle,
                    MessageItemType = _item.MessageItemType,
                    MessageItemContent = _item.MessageItemContent,
                    TimeSend = _item.TimeSend,
                    Id = _item.Id,
                    Jid = _item.Jid
                };
			     _lstf.Add(_itemfile);
			}
            _lstmsg = _lstf;
            string _filemessageitem = String.Format(this._fileMessageItems, Global.getinstance().MyAccount.userId);
            SaveDataToFile.getInstance().SaveData2Task(_filemessageitem, _lstmsg);        
        }

        /// <summary>
        /// Appends the item without checking for an existing one with the same Jid, and writes with
        /// SaveData rather than SaveData2Task.
        /// </summary>
        public void addMessageItem(MessageListItem _item) {
            MessageListItemFile _itemfile = new MessageListItemFile() {
                UnReadCount = _item.UnReadCount,
                MessageTitle = _item.MessageTitle,
                MessageItemType = _item.MessageItemType,
                MessageItemContent = _item.MessageItemContent,
                TimeSend = _item.TimeSend,
                Id = _item.Id,
                Jid = _item.Jid
            };
            _lstmsg.Add(_itemfile);
            string _filemessageitem = String.Format(this._fileMessageItems, Global.getinstance().MyAccount.userId);
            SaveDataToFile.getInstance().SaveData(_filemessageitem, _lstmsg);  
        }

        /// <summary>
        /// Newest history file per jid, or null when the jid has none. It is cached after the first
        /// directory scan and updated when saveMessageInfoData starts a new file.
        /// </summary>
        Dictionary<string, FileInfo> _diJidOldFile = new Dictionary<string, FileInfo>();
        /// <summary>
        /// Scans the jid's folder for mo{jid}_h*.dat and returns the file with the latest
        /// CreationTime.
        /// </summary>
        private FileInfo getLastOldFile(string _jid) { 
            try{
                if(_diJidOldFile.ContainsKey(_jid))return _diJidOldFile[_jid];
                FileInfo _fi = null;
                // {2} is left empty only so that the jid's folder can be taken from the path.
                string _path=string.Format(_filemessageold, Global.getinstance().MyAccount.userId, _jid, "");
                DirectoryInfo dir = new FileInfo(_path).Directory;
                if (dir.Exists)
                {
                    string _pattern = string.Format("mo{0}_h*.dat", _jid);
                    FileInfo[] _lstfi = dir.GetFiles(_pattern);
                    foreach (var fi in _lstfi)
                    {
                        if (_fi == null)
                        {
                            _fi = fi;
                        }
                        else
                        {
                            if (_fi.CreationTime < fi.CreationTime)
                            {
                                _fi = fi;
                            }
                        }
                    }
                }
                // A null result is cached too, so later calls do not rescan; an exception returns
                // null without caching anything.
                _diJidOldFile.Add(_jid, _fi);
                return _fi;
            }catch{}
            return null;
        }
        /// <summary>
        /// Reads the jid's live message file, or returns a new empty list when the file is absent.
        /// </summary>
        public List<MessageobjectFile> getMessageInfoData(string _jid) {
            string _filemsgobjfile = string.Format(_filemessageobject, Global.getinstance().MyAccount.userId, _jid);
            object _lst = SaveDataToFile.getInstance().GetData(_filemsgobjfile);
            if (_lst != null)
            {                
                return (List<MessageobjectFile>)_lst;
            }
            return new List<MessageobjectFile>();
        }
        /// <summary>
        /// Writes the jid's message list; a null or empty list writes nothing. Only lists longer
        /// than messagelimitrecord lead to archiving.
        /// </summary>
        public void saveMessageInfoData(string _jid,ref List<MessageobjectFile> _lst) {
            string _filemsgobjfile = string.Format(_filemessageobject, Global.getinstance().MyAccount.userId, _jid);
            if (_lst != null && _lst.Count>0)
            {
                if (_lst.Count > messagelimitrecord)
                {
                   
                    List<MessageobjectFile> _tempold=new List<MessageobjectFile>();
                    List<MessageobjectFile> _tempnew = new List<MessageobjectFile>();
                    // Example: 1530 messages give _starti 30, so the first 30 go to history and
                    // the last 1500 stay. With 1515 messages, _starti is 15, below 20, so all of
                    // them are written unsplit and nothing is archived.
                    int _starti = _lst.Count - messagelimitrecord;
                    if(_starti<20){
                        SaveDataToFile.getInstance().SaveData2Task(_filemsgobjfile, _lst);
                        return;
                    }
                    for (int i = 0; i < _lst.Count; i++)
                    {
                        if (i < _starti)
                        {
                            _tempold.Add(_lst[i]);
                        }
                        else
                        {
                            _tempnew.Add(_lst[i]);
                        }
                    }
                    // Archived messages are appended to the newest history file for this jid. A
                    // new file is started only when there is none yet, or when the newest one
                    // already holds more than messagelimitrecord entries.
                    FileInfo _lastfile = getLastOldFile(_jid);
                    
                    string _oldfile="";
                    List<MessageobjectFile> _lsthistory = new List<MessageobjectFile>();
                    if (_lastfile == null)
                    {                        
                        _oldfile = string.Format(_filemessageold, Global.getinstance().MyAccount.userId, _jid, DateTime.Now.ToString("yyyyMMddHHmmss"));
                        _lsthistory.AddRange(_tempold);
                        _diJidOldFile[_jid] = new FileInfo(_oldfile);
                    }
                    else
                    {
                        _oldfile = _lastfile.FullName;
                        object _objold = SaveDataToFile.getInstance().GetData(_oldfile);
                        if (_objold != null)
                        {
                            _lsthistory = (List<MessageobjectFile>)_objold;
                            // Example: a history file holding 1490 entries that receives 30 more
                            // grows to 1520. It remains the target until the next archive finds it
                            // over 1500 and starts a new file.
                            if (_lsthistory.Count > messagelimitrecord)
                            {
                                _oldfile = string.Format(_filemessageold, Global.getinstance().MyAccount.userId, _jid, DateTime.Now.ToString("yyyyMMddHHmmss"));
                                _lsthistory=new List<MessageobjectFile>();
                                _lsthistory.AddRange(_tempold);
                                if(_diJidOldFile.ContainsKey(_jid)){
                                    _diJidOldFile[_jid]=new FileInfo(_oldfile);
                                }

                            }
                            else
                            {
                                _lsthistory.AddRange(_tempold);
                            }
                        }
                        else
                        {
                            // An unreadable history file is treated as empty, and only the
                            // archived entries are written for it.
                            _lsthistory.AddRange(_tempold);
                        }

                    }
                    // History is written before the live file is shortened.
                    SaveDataToFile.getInstance().SaveData2Task(_oldfile, _lsthistory);
                    SaveDataToFile.getInstance().SaveData2Task(_filemsgobjfile, _tempnew);
                    // _lst is passed by ref so that the caller keeps just the last
                    // messagelimitrecord entries after archiving.
                    _lst = _tempnew;
                }else
                {
                    
                    SaveDataToFile.getInstance().SaveData2Task(_filemsgobjfile, _lst);
                }
            }
            
        }
    }
}
