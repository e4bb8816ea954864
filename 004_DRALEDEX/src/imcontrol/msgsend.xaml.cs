/*
 * Runs the chat pane for one session. It loads the session's stored history into the SP_chatBottom
 * panel and keeps it indexed by message id, turns the rich text draft into text, image and file
 * messages, then sends, stores and shows each one. It also updates delivery state and handles
 * emoji, screenshots, picked files and pasted files. The three history fields are shared state:
 * _lstmsgData is written out whole on every change, and the two dictionaries map message ids to
 * the stored record and to the shown object. Set Sess first and call init before adding messages,
 * because init replaces _lstmsgData with the stored list.
 */
namespace DRALEDEX.imcontrol
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using MaterialDesignThemes.Wpf;
    using comm;
    using commcs;
    using imbo;
    using imcontrol.msginfo;
    using dataPro;

    /// <summary>
    /// msgsend.xaml 的交互逻辑
    /// </summary>
    public partial class msgsend : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Current conversation. It starts as an empty Session, so init returns early until a
        /// Session with a non-empty Jid is assigned through Sess.
        /// </summary>
        Session sess = new Session();

        /// <summary>
        /// 历史消息保存   虚拟内存
        /// </summary>
        List<MessageobjectFile> _lstmsgData = new List<MessageobjectFile>();
        //历史消息保存   虚拟内存
        Dictionary<string, MessageobjectFile> _dimsgDatafile = new Dictionary<string, MessageobjectFile>();

        /// <summary>
        /// 历史消息保存   虚拟内存
        /// </summary>
        Dictionary<string, Messageobject> _dimsgData = new Dictionary<string, Messageobject>();

        /// <summary>
        /// 最大显示数量  重F 消耗内存，影响速度
        /// </summary>
        const int _maxobject = 100;

        /// <summary>
        /// 图片类型 cell 列表  许插入表情包 插入大表情会引起高度问题，需要重置表情后容器会加载
        /// </summary>
        List<JXImageCell> _lstimage = new List<JXImageCell>();

        /// <summary>
        /// InitializeComponent builds the XAML elements used throughout, such as rtf_sendMessage,
        /// SP_chatBottom, SCR and gd_expression. None of them exist before this call.
        /// </summary>
        public msgsend()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Signature of onmessageAdds: it receives the message that was just sent.
        /// </summary>
        public delegate void messageAdds(Messageobject msg);

        /// <summary>
        /// Raised after an outgoing message has been sent, stored and drawn, in SendText, sendTxt,
        /// sendImageFile and btn_file_Click. Listeners therefore see a message that is already in
        /// the history.
        /// </summary>
        public event messageAdds onmessageAdds;

        #region Notification
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for binding; when the name is null, bindings treat every property
        /// as changed.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// Setting Sess only raises the change notice. It does not clear or reload the shown
        /// history, so init must be called for the new session.
        /// </summary>
        public Session Sess {
            get
            {
                return this.sess;
            }
            set
            {
                sess = value;
                OnPropertyChanged(nameof(Sess));
            }
        }

        /// <summary>
        /// Exposes the list of image cells registered by showImage; the setter lets callers swap
        /// the whole list.
        /// </summary>
        internal List<JXImageCell> Lstimage { get => _lstimage; set => _lstimage = value; }

        /// <summary>
        /// Loads the history of the current session. It does nothing without a session or a Jid.
        /// The history is loaded, indexed and drawn before it returns, so that a message added
        /// right after it goes after the history, once.
        /// </summary>
        public void init()
        {
            if (sess == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(sess.Jid))
            {
                return;
            }
            //设置光标
            rtf_sendMessage.Focus();

            // Send is the highest dispatcher priority. The block is queued ahead of other pending
            // work, or runs at once when the caller is already on the UI thread.
            this.Dispatcher.Invoke(new Action(delegate ()
            {
                // For a group, the member ids go into the input box's Tag as a set: keys are the
                // ids, values are empty strings, and empty or repeated ids are skipped. If the
                // room file or its member list is null, Tag keeps whatever value it had before.
                if (sess.isGroup)
                {
                    Roomfile _singleroom = dataInfos.getinstance().getSingleRoomFile(sess.Jid);
                    if(_singleroom!=null&&_singleroom.members!=null)
                    {
                        Dictionary<string, string> _diuser = new Dictionary<string, string>();
                        for (int i=0;i<_singleroom.members.Count;i++)
                        {
                            string _userid = _singleroom.members[i].userId;
                            if (!string.IsNullOrEmpty(_userid) && !_diuser.ContainsKey(_userid))
                            {
                                _diuser.Add(_userid, "");
                            }
                        }
                        rtf_sendMessage.Tag = _diuser;
                    }
                }
                else
                {
                    // A one-to-one chat has no member set, so Tag is cleared.
                    rtf_sendMessage.Tag = null;
                }
                //获取历史消息
                _lstmsgData= dataInfos.getinstance().getMessageInfoData(sess.Jid);
                //显示历史消息
                int _startinit = _lstmsgData.Count - _maxobject;
                // Fewer stored entries than the cap gives a negative start. For example, 40 - 100
                // = -60 is clamped to 0, so all 40 entries are shown.
                if (_startinit < 0) _startinit = 0;
                for (int i = _startinit; i < _lstmsgData.Count; i++)
                {
                    // createResource is called separately for the indexed object and for the one
                    // passed to ShowMessage.
                    Messageobject _tempObj = _lstmsgData[i].createResource();
                    string _id = _lstmsgData[i].messageId;
                    // Entries without a messageId are neither indexed nor drawn, because every
                    // lookup in this class is by id.
                    if (!string.IsNullOrEmpty(_id))
                    {
                        if (!_dimsgData.ContainsKey(_id)) _dimsgData.Add(_id, _tempObj);
                        // isago false appends each cell, so the oldest shown entry ends up at the
                        // top and the newest at the bottom.
                        ShowMessage(_lstmsgData[i].createResource(), false);
                    }
                }
                // Second pass over the whole history, including entries before the shown tail, so
                // that stored-record lookups cover every id.
                for (int i=0;i< _lstmsgData.Count; i++)
                {
                    string _id = _lstmsgData[i].messageId;
                    if (!string.IsNullOrEmpty(_id))
                    {
                        if (!this._dimsgDatafile.ContainsKey(_id)) this._dimsgDatafile.Add(_id, _lstmsgData[i]);
                    }
                }
                // Scrolls to the newest message once the cells are added.
                SCR.ScrollToEnd();
            }), System.Windows.Threading.DispatcherPriority.Send);
        }

        /// <summary>
        /// Returns true for a null or empty id, so a caller treats an id-less message as already
        /// present. Otherwise it checks the full-history index, not just the shown subset.
        /// </summary>
        public bool existMessageid(string _msgid)
        {
            if (string.IsNullOrEmpty(_msgid)) return true;
            else
            {
                return this._dimsgDatafile.ContainsKey(_msgid);
            }
        }

        /// <summary>
        /// Stores one message and optionally draws it. It does nothing for null, for an empty id,
        /// or for an id already in the display index.
        /// </summary>
        public void addMessageObject(Messageobject _obj,bool _display)
        {
            if (_obj == null) return;
            if (string.IsNullOrEmpty(_obj.messageId)) return;
            if (this._dimsgData.ContainsKey(_obj.messageId)) return;
            //保存历史记录
            MessageobjectFile _tempdata = new MessageobjectFile(_obj);
            // The record goes onto the list first and then into both indexes, so all three agree
            // before the list is saved.
            _lstmsgData.Add(_tempdata);
            this._dimsgData.Add(_obj.messageId,_obj);
            this._dimsgDatafile.Add(_obj.messageId, _tempdata);
            
            // The whole history list is passed by ref on every add, so the save call can read it
            // and may also replace the field's list.
            dataInfos.getinstance().saveMessageInfoData(this.sess.Jid, ref this._lstmsgData);
            

            // With _display false, the message is stored and indexed but no cell is created.
            if (_display)
            {
                ShowMessage(_obj,false);
                SCR.ScrollToEnd();
            }
        }

        public void alterMessageObject(Messageobject _obj)
        {
            if (_obj == null) return;
            if (!this._dimsgData.ContainsKey(_obj.messageId)) return;
            else
            {
            }
        }

        /// <summary>
        /// Returns false for an empty or unknown id. Otherwise it updates the state on both the
        /// display object and the stored record, saves the whole list, and returns true whether or
        /// not a cell was found.
        /// </summary>
        public bool alterMessageState(string _messagesid,MSGSTATE _state)
        {
            if (string.IsNullOrEmpty(_messagesid)) return false;
            else if (this._dimsgData.ContainsKey(_messagesid))
            {
                this._dimsgData[_messagesid].messageState = (int)_state;
                // The stored record is read by indexer. For ids added by init's shown loop or by
                // addMessageObject, both dictionaries are filled together.
                MessageobjectFile _msgData = this._dimsgDatafile[_messagesid];
                _msgData.messageState = (int)_state;
                dataInfos.getinstance().saveMessageInfoData(this.sess.Jid, ref this._lstmsgData);
                // Searches from the bottom of the panel because newer messages sit there. Only
                // OVERSEND changes a cell, through SetSended, and the search stops at the first
                // cell with that id. Other states are saved but leave the cells as they are.
                for(int i= SP_chatBottom.Children.Count-1;i >= 0; i--)
                {
                    ElneVikCell _tempcell = SP_chatBottom.Children[i] as ElneVikCell;
                    if(_tempcell!=null&&_tempcell.message!=null&&!string.IsNullOrEmpty(_tempcell.message.messageId)&&_tempcell.message.messageId.Equals(_messagesid))
                    {
                        if (_state == MSGSTATE.OVERSEND)
                        {
                            _tempcell.SetSended();
                            break;
                        }
                    }
                }
                return true;
            }
            else return false;
        }

        #region button 控制
        /// <summary>
        /// Sending is refused while the XMPP connection state is Disconnected: a message box is
        /// shown and the draft is kept. The Enter handler also calls this method, with null
        /// arguments.
        /// </summary>
        private void btn_send_Click(object sender, RoutedEventArgs e)
        {
            if (Global.getinstance().Prestate == agsXMPP.XmppConnectionState.Disconnected)
            {
                MessageBox.Show("已经离线，请点击自己的头像恢复连接");
                return;
            }
            sendRtfData();
        }

        /// <summary>
        /// Sends the whole draft as one text message. The text comes from getRTBContent, so images
        /// without a tag add nothing and tagged ones add their tag text. Any exception is logged
        /// and written to the console, and the draft is left in place.
        /// </summary>
        private void SendText()
        {
            try {
                string messageText = getRTBContent(rtf_sendMessage);
                if (string.IsNullOrEmpty(messageText))
                {
                    return;
                }
                if (sess == null)
                    return;
                Messageobject _tempOneMsg = new Messageobject()
                {
                    content = messageText,
                    isEncrypt = 0,
                    FromId = Global.getinstance().MyAccount.userId,
                    fromUserId= Global.getinstance().MyAccount.userId,
                    fromUserName= Global.getinstance().MyAccount.nickname,
                    isMySend=1,
                    ToId = sess.Jid,
                    toUserId= sess.Jid,
                    toUserName= sess.NickName,
                    myUserId= Global.getinstance().MyAccount.userId
                };
                _tempOneMsg.isGroup = sess.isGroup ? 1 : 0;
                // isMySend is set to 1 just above, so jid always takes toUserId here, which is the
                // session Jid. ShowMessage relies on jid matching the session.
                _tempOneMsg.jid = (_tempOneMsg.isMySend == 1 ? _tempOneMsg.toUserId : _tempOneMsg.fromUserId);
               
                _tempOneMsg.timeSend = Utils.DatetimeToStamp(DateTime.Now);
                // Format "N" gives 32 hex digits with no hyphens. This id keys both history
                // dictionaries.
                _tempOneMsg.messageId = Guid.NewGuid().ToString("N");
                _tempOneMsg.type = kWCMessageType.kWCMessageTypeText;
                // The message goes out over XMPP before it is stored, so a failure during the send
                // skips the storing and clearing below.
                Global.getinstance().Xmpp.sendXml(_tempOneMsg);

                //send
                addMessageObject(_tempOneMsg,true);
                onmessageAdds?.Invoke(_tempOneMsg);
                //文本清空
                this.SendDocument.Blocks.Clear();
                // The draft is reset to one empty paragraph so the box still has a place for the
                // caret.
                this.SendMessageParas = new Paragraph(new Run(""));
                this.SendDocument.Blocks.Add(SendMessageParas);
            }
            catch(Exception _info)
            {
                LogHelper.log.Error(_info.Message, _info);
                Console.WriteLine("-----*******--------发送信息时出错："+_info.Message);
            }
        }

        /// <summary>
        /// Sends the draft as an ordered series of messages built by getMRTBContent. Text parts go
        /// through sendTxt, and image or file parts go through sendImageFile. Other types are
        /// skipped. The list is built before the first send, so the clearing each send does has no
        /// effect on the later items.
        /// </summary>
        private void sendRtfData()
        {
            List<Messageobject> _lstcontent = getMRTBContent();
            for (int i=0;i< _lstcontent.Count;i++)
            {

                if (_lstcontent[i].type == kWCMessageType.kWCMessageTypeText)
                {
                   
                    // Text part: sent over XMPP, stored, shown and announced.
                    sendTxt(_lstcontent[i]);
                }
                else if (_lstcontent[i].type == kWCMessageType.kWCMessageTypeImage|| _lstcontent[i].type == kWCMessageType.kWCMessageTypeFile)
                {
                    // Image or file part: handed to the file sending path instead of going through
                    // sendXml directly.
                    sendImageFile(_lstcontent[i]);
                }
            }
        }

        /// <summary>
        /// Sends a prebuilt text message, then stores and shows it, raises onmessageAdds, and
        /// clears the draft.
        /// </summary>
        private void sendTxt(Messageobject msg)
        {
            Global.getinstance().Xmpp.sendXml(msg);
            //send
            addMessageObject(msg, true);
            onmessageAdds?.Invoke(msg);
            //文本清空
            this.SendDocument.Blocks.Clear();
            this.SendMessageParas = new Paragraph(new Run(""));
            this.SendDocument.Blocks.Add(SendMessageParas);
        }
        /// <summary>
        /// msg is passed by ref, so SendMessageFile may replace it. The object stored and announced
        /// afterwards is whatever it left in msg.
        /// </summary>
        private void sendImageFile(Messageobject msg)
        {
            Global.getinstance().SendMessageFile(ref msg);
            //send
            addMessageObject(msg, true);
            onmessageAdds?.Invoke(msg);
            //文本清空
            this.SendDocument.Blocks.Clear();
            this.SendMessageParas = new Paragraph(new Run(""));
            this.SendDocument.Blocks.Add(SendMessageParas);
        }

        /// <summary>
        /// Flattens the draft into messages. Text gathers in one builder until an image without a
        /// tag or a tagged file link splits it. For example, "hi", a pasted picture, then "bye"
        /// gives a text "hi", an image, and a text "bye". The final text part has its trailing
        /// newlines trimmed, and an empty draft gives an empty list.
        /// </summary>
        private List<Messageobject> getMRTBContent()
        {
            List<Messageobject> _lstret = new List<Messageobject>();
            StringBuilder _tempsb = new StringBuilder();
            foreach (var item in rtf_sendMessage.Document.Blocks)
            {
                createMRTBContent(ref _tempsb, ref _lstret,item);
            }
            if(_tempsb.Length>0)
            {
                _lstret.Add(createtxtObject( _tempsb.ToString().TrimEnd('\n')));
            }
            return _lstret;
        }

        /// <summary>
        /// Recursive walker over flow elements. It appends text to sb and adds a message to _lstret
        /// whenever a picture or file interrupts the text. Each branch that emits a picture or file
        /// first flushes any pending text, which keeps the parts in order.
        /// </summary>
        private void createMRTBContent(ref StringBuilder sb, ref List<Messageobject> _lstret,  object _item)
        {
            // Each list item gets a newline, its number counted from StartIndex, and the marker
            // "<<**>>". The Paragraph branch then replaces the marker with "、". For example, items
            // "a" and "b" with StartIndex 1 give "\n1、a\n2、b".
            if (_item is List)
            {
                List _list = _item as List;
                int _nindex = _list.StartIndex;
                foreach (var _listitem in _list.ListItems)
                {
                    sb.Append("\n");
                    sb.Append(_nindex);
                    sb.Append("<<**>>");
                    createMRTBContent(ref sb, ref _lstret, _listitem);
                    _nindex += 1;
                }
            }
            else if (_item is ListItem)
            {
                // A list item's blocks, usually paragraphs, go back through this walker so that
                // the numbering marker is handled by the Paragraph branch.
                foreach (var _block in (_item as ListItem).Blocks)
                {
                    createMRTBContent(ref sb, ref _lstret, _block);
                }
            }
            else if (_item is BlockUIContainer)
            {
                // A block-level picture behaves like an inline one: a tag is sent as text, and an
                // untagged image is encoded to a temp file.
                if (((BlockUIContainer)_item).Child != null)
                {
                    UIElement _child = ((BlockUIContainer)_item).Child;
                    if (_child is Image)
                    {
                        Image _timg = (Image)_child;
                        // Emoji images carry their bracketed code in Tag (see addEmoji2), so the
                        // code travels inside the text instead of as a picture.
                        if(_timg.Tag != null)
                        {
                            sb.Append(_timg.Tag.ToString());
                        }
                        else
                        {
                            if (sb.Length > 0)
                            {
                                _lstret.Add(createtxtObject(sb.ToString().TrimEnd('\n')));
                                sb.Clear();
                            }
                            ImageSource _imgSource = _timg.Source;

                            // Untagged images, such as screenshots, are encoded as JPEG into a new
                            // temp file, which then becomes an image message through
                            // createimageObject.
                            JpegBitmapEncoder _cache = new JpegBitmapEncoder();
                            _cache.Frames.Add(BitmapFrame.Create((BitmapSource)_imgSource));
                            string sFilePath = dataInfos.getinstance().createtempfile();
                            FileStream fs = new FileStream(sFilePath, FileMode.Create, FileAccess.ReadWrite);
                            _cache.Save(fs);
                            fs.Close();
                            _lstret.Add(createimageObject(sFilePath));
                        }
                    }
                }
            }
            else if(_item is Hyperlink)
            {
                Hyperlink _tempembedfile = _item as Hyperlink;
                // Only hyperlinks tagged "file" by the paste handler become messages. The local
                // path of the link decides through createimageObject whether the message is an
                // image or a file.
                if ("file".Equals(_tempembedfile.Tag))
                {
                    if (sb.Length > 0)
                    {
                        _lstret.Add(createtxtObject(sb.ToString().TrimEnd('\n')));
                        sb.Clear();
                    }
                    string _localpath = _tempembedfile.NavigateUri.LocalPath;
                    _lstret.Add(createimageObject(_localpath));
                }
            }
            else if (_item is Run)
            {
                // Bare runs reach this branch through Span recursion. Empty text adds nothing.
                string _text = (_item as Run).Text;
                if (!string.IsNullOrEmpty(_text))
                {
                    sb.Append(_text);
                }
            }
            else if (_item is LineBreak)
            {
                // An explicit line break becomes "\n" inside the current text part.
                sb.Append("\n");
            }
            else if( _item is InlineUIContainer)
            {
                InlineUIContainer _tempItem = _item as InlineUIContainer;
                Image _tempimg = _tempItem.Child as Image;
                // An inline container holding anything other than an Image stands in the text as a
                // single space.
                if (_tempimg == null) sb.Append(" ");
                else
                {
                    if (_tempimg.Tag != null)
                    {
                        sb.Append(_tempimg.Tag.ToString());
                    }
                    else
                    {
                        if (sb.Length > 0)
                        {
                            //文本类型
                            _lstret.Add(createtxtObject(sb.ToString().TrimEnd('\n')));
                            sb.Clear();
                        }
                        ImageSource att = _tempimg.Source;
                        JpegBitmapEncoder _cache = new JpegBitmapEncoder();
                        _cache.Frames.Add(BitmapFrame.Create((BitmapSource)att));
                        string sFilePath = dataInfos.getinstance().createtempfile();
                        FileStream fs = new FileStream(sFilePath, FileMode.Create, FileAccess.ReadWrite);
                        _cache.Save(fs);
                        fs.Close();
                        _lstret.Add(createimageObject(sFilePath));
                    }
                }

            }else if(_item is Paragraph)
            {
                
                // A paragraph after earlier text is separated by a newline. When the text ends in
                // a list marker, the marker is replaced with "、" instead, so the item's text
                // follows its number on the same line. Replace hits every marker, but earlier ones
                // were already replaced when their own paragraphs started.
                if (sb.Length>0)
                {
                    string _text = sb.ToString();
                    if(_text.EndsWith("<<**>>"))
                    {
                        _text = _text.Replace("<<**>>", "、");
                        sb.Clear();
                        sb.Append(_text);
                    }
                    else
                    {
                        sb.Append("\n");
                    }
                }
                // Hyperlink is checked before Span because Hyperlink derives from Span. An
                // untagged hyperlink is therefore dropped, text included, instead of being walked
                // as a span.
                foreach (var _inline in (_item as Paragraph).Inlines)
                {
                    if (_inline is Run)
                    {
                        var _rtbrun = (_inline as Run).Text;
                        if (!string.IsNullOrEmpty(_rtbrun))
                        {
                            sb.Append(_rtbrun);
                        }
                    }else if(_inline is Hyperlink)
                    {
                        Hyperlink _tempembedfile = _inline as Hyperlink;
                        if("file".Equals(_tempembedfile.Tag))
                        {
                            if (sb.Length > 0)
                            {
                                _lstret.Add(createtxtObject(sb.ToString().TrimEnd('\n')));
                                sb.Clear();
                            }
                            string _localpath = _tempembedfile.NavigateUri.LocalPath;
                            _lstret.Add(createimageObject(_localpath));
                        }
                        
                    }
                    else if(_inline is Span)
                    {
                        // Spans such as bold or italic runs are walked through this method, so
                        // their inner runs, breaks and pictures are handled by the inline branches
                        // above.
                        foreach (var item in ((Span)_inline).Inlines)
                        {
                            createMRTBContent(ref sb, ref _lstret, item);
                        }
                    }else if(_inline is LineBreak)
                    {
                        sb.Append("\n");
                    }
                    else if (_inline is InlineUIContainer)
                    {
                        InlineUIContainer _tempItem = _inline as InlineUIContainer;
                        Image _tempimg = _tempItem.Child as Image;
                        if (_tempimg == null) sb.Append(" ");
                        else
                        {
                            if (_tempimg.Tag!=null)
                            {
                                sb.Append(_tempimg.Tag.ToString());
                            }else
                            {
                                if (sb.Length > 0)
                                {
                                    //文本类型
                                    _lstret.Add(createtxtObject(sb.ToString().TrimEnd('\n')));
                                    sb.Clear();
                                }
                                ImageSource att = _tempimg.Source;
                                // An untagged image directly inside a paragraph is encoded as PNG,
                                // while the other image branches use JPEG. Either way it goes to a
                                // fresh temp file that becomes an image message.
                                PngBitmapEncoder _cache = new PngBitmapEncoder();
                                _cache.Frames.Add(BitmapFrame.Create((BitmapSource)att));
                                string sFilePath = dataInfos.getinstance().createtempfile();
                                FileStream fs = new FileStream(sFilePath, FileMode.Create, FileAccess.ReadWrite);
                                _cache.Save(fs);
                                fs.Close();
                                _lstret.Add(createimageObject(sFilePath));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds an outgoing image or file message for a local path. The kind depends only on the
        /// extension after the last dot, lowercased. For example, "C:\a\photo.JPG" gives "jpg" and
        /// becomes an image. A path with no dot uses the whole path as the extension and becomes a
        /// file.
        /// </summary>
        private Messageobject createimageObject(string localpath)
        { 
            //判断是否是图片类型
            string _messageid = Guid.NewGuid().ToString("N");
            Messageobject _returnObj = new Messageobject();
            BitmapImage _tempbitmap = null;
            switch (localpath.Substring(localpath.LastIndexOf('.')+1).ToLower())
            {
                case "png":
                case "jpg":
                case "jpeg":
                case "bmp":
                case "gif":
                    // Only the image branch reads the file as a bitmap; its Width and Height are
                    // stored as location_x and location_y.
                    _tempbitmap = comm.FileUtil.ReadFileByteToBitmap(localpath);
                    _returnObj.location_x = _tempbitmap.Width;
                    _returnObj.location_y = _tempbitmap.Height;
                    _returnObj.fileName = localpath;
                    _returnObj.type = kWCMessageType.kWCMessageTypeImage;
                    break;
                default:
                    _returnObj.type = kWCMessageType.kWCMessageTypeFile;
                    if (localpath.LastIndexOf('\\')<0)
                    {
                        _returnObj.fileName = localpath.Substring(localpath.LastIndexOf('/'));
                    }
                    else
                    {
                        _returnObj.fileName = localpath.Substring(localpath.LastIndexOf('\\'));
                    }
                    break;
            }
            _returnObj.ToId = sess.Jid;
            _returnObj.FromId = Global.getinstance().MyAccount.userId;
            _returnObj.toUserId= sess.Jid;
            _returnObj.toUserName= sess.NickName;
            // Group status is decided here by Jid length: more than 20 characters counts as a
            // group. The text path uses sess.isGroup instead.
            if (sess.Jid.Length > 20)
                _returnObj.isGroup = 1;
            else
                _returnObj.isGroup = 0;
            _returnObj.content = localpath;
            _returnObj.fileName = System.IO.Path.GetFileName(localpath);
            _returnObj.filePath = localpath;
            _returnObj.timeSend = Utils.DatetimeToStamp(DateTime.Now);
            _returnObj.fromUserId = Global.getinstance().MyAccount.userId;
            _returnObj.fromUserName = Global.getinstance().MyAccount.nickname;
            // Convert.ToInt32 throws OverflowException for files larger than int.MaxValue bytes,
            // and FileInfo.Length throws when the file does not exist.
            _returnObj.fileSize = Convert.ToInt32(new FileInfo(localpath).Length);
            _returnObj.messageId = _messageid;
            _returnObj.jid = sess.Jid;
            _returnObj.myUserId = Global.getinstance().MyAccount.userId;
            return _returnObj;
        }

        /// <summary>
        /// Builds an outgoing text message with the same sender, recipient, jid, time and id rules
        /// as SendText.
        /// </summary>
        private Messageobject createtxtObject(string inputData)
        {
            Messageobject _tempOneMsg = new Messageobject()
            {
                content = inputData,
                isEncrypt = 0,
                FromId = Global.getinstance().MyAccount.userId,
                fromUserId = Global.getinstance().MyAccount.userId,
                fromUserName = Global.getinstance().MyAccount.nickname,
                isMySend = 1,
                ToId = sess.Jid,
                toUserId = sess.Jid,
                toUserName = sess.NickName,
                myUserId = Global.getinstance().MyAccount.userId
            };
            _tempOneMsg.isGroup = sess.isGroup ? 1 : 0;
            _tempOneMsg.jid = (_tempOneMsg.isMySend == 1 ? _tempOneMsg.toUserId : _tempOneMsg.fromUserId);

            _tempOneMsg.timeSend = Utils.DatetimeToStamp(DateTime.Now);
            _tempOneMsg.messageId = Guid.NewGuid().ToString("N");
            _tempOneMsg.type = kWCMessageType.kWCMessageTypeText;
            return _tempOneMsg;
        }
        
        /// <summary>
        /// Joins the text of each paragraph with "\n" and trims the trailing newlines. The foreach
        /// casts every block to Paragraph, so a draft holding a List or a BlockUIContainer throws
        /// InvalidCastException.
        /// </summary>
        private string getRTBContent(RichTextBox richTextBox)
        {
            StringBuilder _tempsb = new StringBuilder();
            foreach (Paragraph _item in richTextBox.Document.Blocks)
            {
                foreach (Inline _itemin in _item.Inlines)
                {
                    _tempsb.Append(SetData(_itemin));
                }
                _tempsb.Append("\n");
            }
            return _tempsb.ToString().TrimEnd('\n');
        }

        /// <summary>
        /// Converts one inline to plain text. A whitespace-only run gives "". Any Span gives a
        /// single space without reading its content. An image gives its Tag, or "" when untagged. A
        /// container without an image gives " ". Every other inline gives "".
        /// </summary>
        private string SetData(Inline item)
        {
            string _tempreturn = "";
            if (item is Run)
            {
                string _rtbrun = (item as Run).Text;
                if (string.IsNullOrWhiteSpace(_rtbrun)) return "";
               _tempreturn=_rtbrun;
            }
            else if (item is Span)
            {
               _tempreturn=" ";
            }
            else if (item is InlineUIContainer)
            {
                InlineUIContainer _tempItem = item as InlineUIContainer;
                Image _tempimg = _tempItem.Child as Image;
                if (_tempimg == null) return " ";
                _tempreturn = _tempimg.Tag == null ? "" : _tempimg.Tag.ToString();
            }
            return _tempreturn;
        }
        #endregion

        /// <summary>
        /// Draws one message into the panel. Notice and event types are drawn as centered notices,
        /// and several types draw nothing. isago true inserts at the top instead of the bottom. It
        /// returns at once for the session whose Jid is "10001", and it skips messages whose jid
        /// differs from the current session.
        /// </summary>
        internal void ShowMessage(Messageobject msg,bool isago=false)
        {
            if (this.sess.Jid == "10001") return;
            if(msg.jid==this.sess.Jid)
            {
             
                switch (msg.type)
                {
                    
                    case kWCMessageType.kWCLocalTypeNotice:
                        showShakeMsg(msg.content, isago);
                        break;
                    case kWCMessageType.kWCMessageTypeNone:
                    break;

                    case kWCMessageType.kWCMessageTypeText:
                        // A text message with no recipient is given the current account as its
                        // recipient before it is drawn.
                        if(msg.toUserId==null)
                        {
                            msg.toUserId = Global.getinstance().MyAccount.userId;
                            msg.toUserName = Global.getinstance().MyAccount.nickname;
                        }
                        showText(msg, isago);
                        break;
                    case kWCMessageType.kWCMessageTypeImage:
                        showImage(msg, isago);
                        break;
                    case kWCMessageType.kWCMessageTypeVoice:
                        showAudio(msg, isago);
                        break;
                    case kWCMessageType.kWCMessageTypeLocation:
                        showLocation(msg, isago);
                        break;
                    case kWCMessageType.kWCMessageTypeGif:
                        Application.Current.Dispatcher.Invoke(new Action(delegate ()
                       {
                       }));
                        break;
                    case kWCMessageType.kWCMessageTypeVideo:
                        showVideo(msg, isago);
                        break;
                    case kWCMessageType.kWCMessageTypeAudio:

                        break;
                    case kWCMessageType.kWCMessageTypeCard:
                        ShowCard(msg, isago);
                        break;
                    case kWCMessageType.kWCMessageTypeFile:
                        showFile(msg, isago);
                        break;
                    case kWCMessageType.kWCMessageTypeRemind:

                        break;
                    case kWCMessageType.kWCMessageTypeSystemImage1:

                        break;
                    case kWCMessageType.kWCMessageTypeSystemImage2:
                        break;
                    case kWCMessageType.kWCMessageTypeLink:
                        showLink(msg, isago);
                        break;
                    case kWCMessageType.kWCMessageTypeRelay:

                        break;
                    case kWCMessageType.kWCMessageTypeWithdraw:

                        break;
                    case kWCMessageType.kWCMessageTypeRedPacket:

                        break;
                    case kWCMessageType.kWCMessageTypeGroupFileUpload://群文件上传
                    case kWCMessageType.kWCMessageTypeGroupFileDelete://群文件删除
                    case kWCMessageType.kWCMessageTypeGroupFileDownload://群文件下载
                        break;
                    case kWCMessageType.kWCMessageTypeWeiboPraise:
                        break;
                    case kWCMessageType.kWCMessageTypeWeiboComment:
                        break;
                    case kWCMessageType.kWCMessageTypeRoomExit: //有人退出
                        // Four cases. If the current user is the target and also the sender, the
                        // user left. If the current user is the target and someone else sent it,
                        // the user was removed by the sender. Otherwise, the same rule describes
                        // the sender leaving or the sender removing another member.
                        if (msg.toUserId == Global.getinstance().MyAccount.userId)
                        {
                            if (msg.toUserId == msg.fromUserId)
                            {
                                msg.content = "你已退出此群";
                            }
                            else
                            {
                                msg.content = string.Format("你被 {0} 移出群组", msg.fromUserName);
                            }

                        }
                        else
                        {
                            if (msg.toUserId == msg.fromUserId)
                            {
                                msg.content = msg.fromUserName + "已退出群组";
                            }
                            else
                            {
                                msg.content = msg.fromUserName + " 将 " + msg.toUserName + " 移出群组";
                            }
                        }
                        showShakeMsg(msg.content, isago);
                        break;
                    case kWCMessageType.kWCMessageTypeRoomInvite: //群邀请
                        // When sender and target are the same user, the user joined. Otherwise the
                        // sender invited the target.
                        if (msg.fromUserId == msg.toUserId) msg.content = msg.fromUserName + "加入了群组";
                        else
                        msg.content = " " + msg.fromUserName + " 邀请了 " + msg.toUserName + " 进群";
                        string roomName = new Room().GetRoomNameByJid(msg.jid);
                        showShakeMsg( msg.content, isago);
                        break;
                    case kWCMessageType.kWCMessageTypeReqAgree:
                    case kWCMessageType.kWCMessageTypeGreetSb://请求认证

                        // timeSend is a stamp converted back to a local time shown as month-day
                        // and hours:minutes:seconds.
                        string m = string.Format("你们已经是朋友，开始聊天吧({0})", Utils.StampToDatetime(msg.timeSend).ToString("MM-dd HH:mm:ss"));
                        showShakeMsg(m, isago);
                        break;
                    case kWCMessageType.kWCMessageTypeDelFri:
                        break;
                    case kWCMessageType.kWCMessageTypeDefriend:
                        break;
                    case kWCMessageType.kWCMessageTypeReqRefuse:
                        break;
                    case kWCMessageType.kWCMessageTypeRoomNameChange://修改名称
                        {
                            string content = string.Format("{0} 修改群名称: {1}({2})", msg.fromUserName, msg.content, Utils.StampToDatetime(msg.timeSend).ToString("MM-dd HH:mm:ss"));
                            showShakeMsg(content, isago);
                        }
                        break;
                    case kWCMessageType.kWCMessageTypeRoomNotice://发布公告
                        {
                            string content = string.Format("新公告 {0}({1})", msg.content, Utils.StampToDatetime(msg.timeSend).ToString("MM-dd HH:mm:ss"));
                            showShakeMsg(content, isago);
                        }
                        break;
                    case kWCMessageType.kWCMessageTypeRoomDismiss:
                        {//该 您所加入的 群已被群主解散
                            string content = string.Format("该群已被群主解散({0})", Utils.StampToDatetime(msg.timeSend).ToString("MM-dd HH:mm:ss"));
                            showShakeMsg(content, isago);
                        }
                        break;
                    default:
                        break;
                }
                // Runs for every matching message, drawn or not, including history loaded by init.
                // A message from someone else that is not yet OVERREAD is marked read.
                if (msg.fromUserId != Global.getinstance().MyAccount.userId   &&!(msg.messageState==(int)MSGSTATE.OVERREAD)  )
                {
                    msg.UpdateIsRead(msg.messageId);
                }
            }
        }

        public void Toast(string text)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(new Action(delegate ()
                {
                }));
            }
            catch (Exception _info)
            {
                LogHelper.log.Error(_info.Message, _info);
                Console.WriteLine(_info.Message);
            }
        }

        public void addEmoji(string emojiCode)
        {
            Application.Current.Dispatcher.Invoke(new Action(delegate () {
                
            }));
        }

        /// <summary>
        /// show text message content
        /// </summary>
        public void showText(Messageobject msg,bool isago=false)
        {
            // Dispatcher.Invoke waits, so the cell is already in the panel when this returns, even
            // when called from another thread.
            Application.Current.Dispatcher.Invoke(new Action(delegate () {
               
                JXTextCell _msg = new JXTextCell(msg);
                if (!isago)
                {
                    SP_chatBottom.Children.Add(_msg );
                }
                else
                {
                    SP_chatBottom.Children.Insert(0, _msg);
                }
            }));
        }

        /// <summary>
        /// Centered notice line with 10 units of space above and below, inserted at the same end of
        /// the panel as the other cells.
        /// </summary>
        private void showShakeMsg(string msg,bool isago=false)
        {
            Application.Current.Dispatcher.Invoke(new Action(delegate () {

                ShakeMessage _shakemsg = new ShakeMessage();
                _shakemsg.HorizontalAlignment = HorizontalAlignment.Center;
                _shakemsg.Margin = new Thickness(0, 10, 0, 10);
                _shakemsg.prompt = msg;

                if (!isago)
                {
                    SP_chatBottom.Children.Add(_shakemsg);
                }
                else
                {
                    SP_chatBottom.Children.Insert(0, _shakemsg);
                }
            }));
        }

        /// <summary>
        /// show image message content
        /// </summary>
        public void showImage(Messageobject msg,bool isago=false)
        {
            Application.Current.Dispatcher.Invoke(new Action(delegate () {
                // ParSend gives the cell a reference back to this pane. Each image cell is also
                // registered in _lstimage.
                JXImageCell _image = new JXImageCell(false, msg);
                _image.ParSend = this;
                if (!isago)
                {
                    SP_chatBottom.Children.Add(_image);
                }
                else
                {
                    SP_chatBottom.Children.Insert(0, _image);
                }
                _lstimage.Add(_image);
            }));
        }
        /// <summary>
        /// show location message content
        /// </summary>
        public void showLocation(Messageobject msg, bool isago = false)
        {
        }
        /// <summary>
        /// show file message content
        /// </summary>
        internal void showFile(Messageobject msg,bool isago = false)
        {
            Application.Current.Dispatcher.Invoke(new Action(delegate () {
                // File cell placed at the bottom for new messages or at the top for older ones.
                JXFileChatCell _filecell = new JXFileChatCell(msg);
                if (!isago)
                {
                    SP_chatBottom.Children.Add(_filecell);
                }
                else
                {
                    SP_chatBottom.Children.Insert(0, _filecell);
                }
            }));
        }
        /// <summary>
        /// show link message content
        /// </summary>
        public void showLink(Messageobject msg, bool isago = false)
        {
        }
        /// <summary>
        /// show video message content
        /// </summary>
        internal void showVideo(Messageobject msg, bool isago = false)
        {
        }
        /// <summary>
        /// show audio message content
        /// </summary>
        public void showAudio(Messageobject msg, bool isago = false)
        {
        }
        /// <summary>
        /// show card message content
        /// </summary>
        internal void ShowCard(Messageobject msg, bool isago = false)
        {
        }
        /// <summary>
        /// show audio message content
        /// </summary>
        internal void ShowAudioChat(Messageobject msg, bool isago = false)
        {
        }

        #region 内容区域
        /// <summary>
        /// An empty draft, one empty paragraph, reads back as "\r\n". Up or Down in an empty box is
        /// passed on to Global.MessageTextKeyDown as true or false. A box holding any text keeps
        /// its normal caret movement.
        /// </summary>
        private void rtf_sendMessage_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            string _tempst = new TextRange(rtf_sendMessage.Document.ContentStart, rtf_sendMessage.Document.ContentEnd).Text;
            if("\r\n".Equals( _tempst)&&e.Key== Key.Up)
            {
                Global.getinstance().MessageTextKeyDown(true);
            }
            if ("\r\n".Equals(_tempst) && e.Key == Key.Down)
            {
                Global.getinstance().MessageTextKeyDown(false);
            }
        }

        /// <summary>
        /// Enter sends the draft, and Ctrl+Enter adds a line break instead. Ctrl+Enter inserts the
        /// break by hand and moves the caret past it, with AcceptsReturn set to false so the box
        /// does not add a second one.
        /// </summary>
        private void rtb_sendMessage_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.LeftCtrl)
            {
                rtf_sendMessage.AcceptsReturn = true;
            }
            else if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.Return)
            {
                rtf_sendMessage.AcceptsReturn = false;
                rtf_sendMessage.CaretPosition.InsertLineBreak();
                rtf_sendMessage.CaretPosition = rtf_sendMessage.CaretPosition.GetNextInsertionPosition(LogicalDirection.Forward);
            }
            else if (e.Key == Key.Return)
            {

                // When the intellisense popup has claimed this Enter through UseEnter, nothing is
                // sent. The flag is reset so the next Enter sends.
                if (!rtbIntellisense.UseEnter)
                {
                    btn_send_Click(null, null);
                }
                else
                {
                    rtbIntellisense.UseEnter = false;
                }
            }
            else
            {
                // Any other key turns AcceptsReturn off again.
                rtf_sendMessage.AcceptsReturn = false;
            }
        }

        /// <summary>
        /// Makes the pane visible and puts the caret in the input box.
        /// </summary>
        public void setRtfFocus()
        {
            this.Visibility = Visibility.Visible;
            rtf_sendMessage.Focus();
        }
        #endregion

        /// <summary>
        /// Any edit turns AcceptsReturn off, so the Ctrl state set in the KeyDown handler lasts
        /// only until the text changes.
        /// </summary>
        private void rtf_sendMessage_TextChanged(object sender, TextChangedEventArgs e)
        {
            rtf_sendMessage.AcceptsReturn = false;
        }

#region texBoxHeight
        private void rtf_sendMessage_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focused input gets a white background on both grids; losing focus makes them
            // transparent again.
            gridinput.Background= new SolidColorBrush(Colors.White);
            gd_medium.Background = new SolidColorBrush(Colors.White);
        }

        private void rtf_sendMessage_LostFocus(object sender, RoutedEventArgs e)
        {
            gridinput.Background = new SolidColorBrush(Colors.Transparent);
            gd_medium.Background = new SolidColorBrush(Colors.Transparent);
        }
        #endregion
        private void record_bd_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Takes a screenshot. The main window is minimized during capImage so it stays out of the
        /// capture, then restored. The capture window opens maximized and modal, and the chosen
        /// picture comes back through onPicOver.
        /// </summary>
        private void btn_card_Click(object sender, RoutedEventArgs e)
        {
            cappic _pic = new cappic();
            _pic.onPicOver += new cappic.PicOver(_pic_onPicOver);
            Global.getinstance().mainwindows.WindowState = WindowState.Minimized;
            _pic.capImage();
            Global.getinstance().mainwindows.WindowState = WindowState.Normal;
            _pic.WindowState = WindowState.Maximized;
            Global.getinstance().mainwindows.Activate();
            _pic.ShowDialog();
        }

        /// <summary>
        /// The screenshot is inserted at the start of the selection as an image with no Tag. When
        /// the draft is sent, it is encoded to a temp file and becomes its own image message.
        /// </summary>
        private void _pic_onPicOver(System.Drawing.Bitmap _bitmap)
        {
            Application.Current.Dispatcher.Invoke(new Action(delegate () {
                if (_bitmap != null)
                {
                    Image _image = new Image() { Source = _bitmap.convertBitmapToBitmapImage()};

                    _image.Stretch = Stretch.Uniform;
                    // The InlineUIContainer constructor that takes a TextPointer places the new
                    // container at that position, so the instance does not need to be kept.
                    new InlineUIContainer(_image, rtf_sendMessage.Selection.Start);
                }
            }));
        }

        /// <summary>
        /// Sends picked files right away instead of placing them in the draft. Sending is refused
        /// while disconnected. Cancelling the dialog leaves FileNames empty and returns, and each
        /// chosen file is sent, stored, shown and announced in turn.
        /// </summary>
        private void btn_file_Click(object sender, RoutedEventArgs e)
        {
            if (Global.getinstance().Prestate == agsXMPP.XmppConnectionState.Disconnected)
            {
                MessageBox.Show("已经离线，请点击自己的头像恢复连接");
                return;
            }
            System.Windows.Forms.OpenFileDialog _open = new System.Windows.Forms.OpenFileDialog();
            _open.Multiselect = true;
            // Two filter entries: all files, or the common image extensions.
            _open.Filter= "文件|*.*|图片|*.jpg;*.png;*.jpeg;*.bmp";
            _open.ShowDialog();
            if (_open.FileNames.Length==0 )return;
            foreach (var item in _open.FileNames)
            {
                //操作
                Messageobject _msg = Global.getinstance().SendMessageFile(sess, item);
                //显示
                addMessageObject(_msg, true);
                onmessageAdds?.Invoke(_msg);
                //文本清空
                this.SendDocument.Blocks.Clear();
                // The draft is cleared after every file, so any text typed before picking files is
                // discarded without being sent.
                this.SendMessageParas = new Paragraph(new Run(""));
                this.SendDocument.Blocks.Add(SendMessageParas);
            }
        }

        #region 表情包入
        private void Emoji_Loaded(object sender, RoutedEventArgs e)
        {
            // The emoji grid is built only once, on the first load; later loads find buttons and
            // return.
            if (gd_expression.Children.Count > 0) return;
            //生成表情包 
            for (int i = 0; i < Global.getinstance().emojiDic.Count; i++)
            {
                int _emojisize = 25;
                Button _emojiButton = new Button();
                Image _emojiImage = new Image();
                _emojiImage.Width = _emojisize;
                _emojiImage.Height = _emojisize;
                _emojiImage.Source = Global.getinstance().emojiDic.ElementAt(i).Value;
                // The button's Tag holds the emoji key that bd_mouseDown wraps in brackets.
                // Focusable false means a click does not take keyboard focus.
                _emojiButton.Tag = Global.getinstance().emojiDic.ElementAt(i).Key;
                _emojiButton.Padding = new Thickness(2);
                _emojiButton.Content = _emojiImage;
                _emojiButton.Focusable = false;
                _emojiButton.SetValue(Button.StyleProperty, Application.Current.Resources["MaterialDesignToolForegroundButton"]);
                _emojiButton.SetValue(RippleAssist.IsCenteredProperty, true);
                _emojiButton.SetValue(RippleAssist.RippleSizeMultiplierProperty, 0.5);
                _emojiButton.VerticalAlignment = VerticalAlignment.Top;
                _emojiButton.HorizontalAlignment = HorizontalAlignment.Left;
                _emojiButton.Click += new RoutedEventHandler(bd_mouseDown);
                gd_expression.Children.Add(_emojiButton);
            }
        }

        /// <summary>
        /// Toggles the emoji panel. Showing it also focuses it, so Emoji_LostFocus can hide it
        /// again.
        /// </summary>
        private void btn_emotion_Click(object sender, RoutedEventArgs e)
        {
            if (emojiView.Visibility == Visibility.Visible)
            {
                emojiView.Visibility = Visibility.Collapsed;
            }else
            {
                emojiView.Visibility = Visibility.Visible;
                emojiView.Focus();
            }
        }

        private void Emoji_LostFocus(object sender, RoutedEventArgs e)
        {
            // Hidden keeps the panel's layout space, unlike the Collapsed state set by the toggle.
            emojiView.Visibility = Visibility.Hidden;
        }

        private void bd_mouseDown(object sender, RoutedEventArgs e)
        {
            // Wraps the key in brackets, so key "smile" becomes "[smile]", the form stored in
            // image tags and sent in text.
            string _emojiCode = "[" + ((Button)sender).Tag.ToString() + "]";
            addEmoji2(_emojiCode);
            e.Handled = true;
        }

        /// <summary>
        /// Inserts an emoji at the start of the selection. addEmoji2 strips the brackets to look up
        /// the image; "[smile]" is looked up as "smile". A known key becomes a 25 by 25 image
        /// tagged with the bracketed code, so createMRTBContent sends the code as text. An unknown
        /// key is appended as plain text at the end of the draft.
        /// </summary>
        public void addEmoji2(string emojiCode)
        {
            Application.Current.Dispatcher.Invoke(new Action(delegate () {
                if (Global.getinstance().emojiDic.ContainsKey(emojiCode.TrimStart('[').TrimEnd(']')))
                {
                    Image _image = new Image() { Source = Global.getinstance().emojiDic[emojiCode.TrimStart('[').TrimEnd(']')], Width = 25, Height = 25,Tag= emojiCode };
                    _image.Stretch = Stretch.Uniform;
                    new InlineUIContainer(_image, rtf_sendMessage.Selection.Start);
                }
                else           
                    rtf_sendMessage.AppendText(emojiCode);
                rtf_sendMessage.Focus();
                if (SendDocument.Blocks != null)
                {
                    // Afterwards the caret is moved to the end of the last block, not kept beside
                    // the inserted emoji.
                    rtf_sendMessage.CaretPosition = SendDocument.Blocks.LastBlock.ContentEnd; //光标放在最后 
                }
            }));
        }
        #endregion

        #region 表情包
        private void emojiView_KeyDown(object sender, KeyEventArgs e)
        {
            // While the emoji panel itself has focus, key presses are swallowed; a key handled
            // anywhere else hides the panel.
            if(emojiView.IsFocused)
            { 
                e.Handled = true; 
            }
            else
            {
                emojiView.Visibility = Visibility.Hidden;
            }
        }

        
        #endregion

        #region "鼠标滚轮绑定动作"

        private void newMsg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void getMore_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
        }

        private void gd_chatTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void fbtn_Click(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        #region "鼠标滚轮绑定动作"


        private void SCR_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            
        }

        private void SCR_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        #endregion


        private void SCR_KeyDown(object sender, KeyEventArgs e)
        {
            // Typing in the history area sends focus to the input box; a lone Ctrl press leaves
            // focus where it is.
            if(e.Key == Key.LeftCtrl||e.Key==Key.RightCtrl)return;
            rtf_sendMessage.Focus();
        }

        /// <summary>
        /// Pasted files (folders are skipped) each become their own paragraph holding a hyperlink
        /// tagged "file" that shows the last path segment. createMRTBContent later turns these into
        /// file or image messages. Other clipboard content uses the normal paste. Handled stops the built-in
        /// paste from running a second time.
        /// </summary>
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The clipboard's file list is read again at each use instead of being kept in a
            // variable.
            if(Clipboard.GetFileDropList()!=null&&Clipboard.GetFileDropList().Count>0)
            {
                for (int i = 0; i < Clipboard.GetFileDropList().Count; i++)
                {
                    string _tempst = Clipboard.GetFileDropList()[i];
                    // A folder is not a file that can be sent, so it is left out.
                    if (!File.Exists(_tempst)) continue;
                    // The display text is the last segment of the path split on backslashes; for
                    // example, "C:\docs\a.txt" shows "a.txt".
                    string[] _tempstArray = _tempst.Split(new string[] { "\\" }, StringSplitOptions.RemoveEmptyEntries);

                    Paragraph _tempparagraph = new Paragraph();

                    Run _templink = new Run(_tempstArray[_tempstArray.Length - 1]);
                    Hyperlink _tempLink = new Hyperlink(_templink);
                    // A Uri built from an absolute local path is a file URI. Its LocalPath gives
                    // back the path that createMRTBContent passes to createimageObject.
                    _tempLink.NavigateUri = new Uri(_tempst);
                    _tempLink.Tag = "file";
                    _tempparagraph.Inlines.Add(_tempLink);
                    // Each file paragraph is appended at the end of the draft, not at the caret.
                    rtf_sendMessage.Document.Blocks.Add(_tempparagraph);
                }
            }else
            {
                rtf_sendMessage.Paste();
            }
            e.Handled = true;

        }
    }
}
