/*
 * Checks for an upgrade and downloads it. getinstance builds the single instance, resolves the
 * data folders and loads the local manifest; DownUpdateInfo then fetches the remote manifest,
 * whose completion handler calls StartDown only when the two Markid values differ. StartDown
 * downloads each new or changed file, and every completion decrements a shared counter under a
 * lock while collecting bytes keyed by Fnpath. When the counter reaches zero, the bytes become
 * .rar files under the base directory, a marker file is saved and onUpdateSysFileOver is raised.
 * While that marker exists, DownUpdateInfo with a handler attached raises the event at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using leap.down.core;
using alvivio.upgrade.bo;

namespace alvivio.upgrade.pro
{
    public class checkver
    {
        /// <summary>
        /// Only the first call creates the instance and runs getUpgradeFile. An instance built with
        /// the public constructor never runs it, so its paths stay empty strings.
        /// </summary>
        public static checkver getinstance()
        {
            if (_instance == null)
            {
                _instance = new checkver();
                _instance.getUpgradeFile();
            }
            return _instance;
        }

        /// <summary>
        /// Downloaded manifest, filled by cwDownLoader_Ending or loaded on demand from fxcverd.dat;
        /// StartDown reads its file list.
        /// </summary>
        private updateinfo _updateinfo = null;
        /// <summary>
        /// Manifest loaded from Data\systeminfo.dat. It is null when that file is missing or
        /// unreadable, and then StartDown downloads every remote file.
        /// </summary>
        private updateinfo _localinfo = null;
        public updateinfo Localinfo
        {
            get { return _localinfo; }
            set { _localinfo = value; }
        }

        private string _updateurl = "";
        /// <summary>
        /// Address of the remote manifest; set it before calling DownUpdateInfo. If no protocol
        /// provider matches this address, DownUpdateInfo does nothing.
        /// </summary>
        public string Updateurl
        {
            get { return _updateurl; }
            set { _updateurl = value; }
        }
        private string _upgradedir="";
        private string _localverinfo = "";
        private string _downverinfo = "";
        /// <summary>
        /// Name of the marker file written in the upgrade folder once all files are saved. Its
        /// presence lets DownUpdateInfo report completion without downloading again.
        /// </summary>
        private string _tempdownfile = "downfiles.dat";
        /// <summary>
        /// Derives the base directory by stripping a trailing Framework folder, compared
        /// case-insensitively. For C:\App\Framework\, removing the last 10 characters leaves
        /// C:\App\. The local manifest path is &lt;base&gt;Data\systeminfo.dat. The downloaded
        /// manifest and temporary files live in &lt;base&gt;Data\UpGrade\, which is created if
        /// missing.
        /// </summary>
        private void getUpgradeFile()
        {
            string _localverfilename = "systeminfo.dat";
            string _downverfilename = "fxcverd.dat";
            string _lastPath = System.AppDomain.CurrentDomain.BaseDirectory;
            if (_lastPath.ToLower().EndsWith("\\framework\\")) {
                _lastPath = _lastPath.Substring(0, _lastPath.Length - 10);
            }
            string _upgradepath = _lastPath  + "Data\\UpGrade\\";
            if (!Directory.Exists(_upgradepath))
                Directory.CreateDirectory(_upgradepath);
            _localverinfo = System.IO.Path.Combine(_lastPath,"Data\\", _localverfilename);
            _downverinfo = System.IO.Path.Combine( _upgradepath,_downverfilename);
            _upgradedir = _upgradepath;


            object _localver = SaveDataToFile.getInstance().GetData(_localverinfo);
            if (_localver != null)
            {
                _localinfo = (updateinfo)_localver;
            }
        }

        /// <summary>
        /// Maps each downloaded file's Fnpath to its bytes for the current batch; StartDown
        /// replaces it, and the completion callbacks fill it.
        /// </summary>
        Dictionary<string, byte[]> _didown = new Dictionary<string, byte[]>();
        int _requestdown = 0;
        /// <summary>
        /// Number of file downloads still outstanding in the batch; it reaches zero on the last
        /// completion.
        /// </summary>
        int _overdown = 0;
        /// <summary>
        /// When the marker file exists and a handler is attached, it loads the downloaded manifest
        /// if needed and raises onUpdateSysFileOver at once. If that manifest cannot be loaded, the
        /// marker is deleted and a fresh download follows. Without a handler, the marker is
        /// ignored. Otherwise it deletes any old fxcverd.dat and queues a download of Updateurl to
        /// that path, and cwDownLoader_Ending continues the flow.
        /// </summary>
        public void DownUpdateInfo()
        {
            string _downverinfostr = Path.Combine(_upgradedir, _tempdownfile);
            FileInfo _downfileverinfo = new FileInfo(_downverinfostr);
            if (_downfileverinfo.Exists)
            {
                if (onUpdateSysFileOver != null)
                {
                    if (_updateinfo == null)
                    {
                        object _localver = SaveDataToFile.getInstance().GetData(_downverinfo);
                        if (_localver != null)
                        {
                            _updateinfo = (updateinfo)_localver;
                        }
                    }
                    if (_updateinfo != null)
                    {
                        onUpdateSysFileOver(_updateinfo);
                        return;
                    }
                    else
                    {
                        _downfileverinfo.Delete();
                    }
                }
            }
            Downloader _down = null;
            ResourceLocation res = new ResourceLocation();
            res.URL = _updateurl;
            res.BindProtocolProviderType();
            if (res.ProtocolProviderType != null)
            {
                FileInfo _downrepverinfo = new FileInfo(_downverinfo);
                if (_downrepverinfo.Exists)
                {
                    // The old copy is removed first, so a file found by cwDownLoader_Ending was
                    // written by this download.
                    _downrepverinfo.Delete();
                }
                _down = DownloadManager.Instance.Add(res, null, _downverinfo, 1, true);
                _down.Ending += new EventHandler(cwDownLoader_Ending);
            }
        }

        /// <summary>
        /// Runs when the manifest download ends. It reads fxcverd.dat and calls StartDown unless
        /// the local manifest carries the same Markid. If the file cannot be read, a manifest
        /// already held in _updateinfo is still used; with none, nothing happens.
        /// </summary>
        void cwDownLoader_Ending(object sender, EventArgs e)
        {
            object _localver = SaveDataToFile.getInstance().GetData(_downverinfo);
            if (_localver != null)
            {
                _updateinfo = (updateinfo)_localver;
                
            }
             if (_updateinfo != null)
             {
                 bool _isdownupgrade = true;
                 if (_localinfo != null)
                 {
                     if (_updateinfo.Markid.Equals(_localinfo.Markid))
                     {
                         _isdownupgrade = false;
                     }
                 }
                 if (_isdownupgrade)
                     StartDown();
             }
            
        }

        

        /// <summary>
        /// Requires _updateinfo to be loaded. Remote entries are matched to local ones on Sysfn,
        /// and the first match wins. An entry is taken when it has no local match or its Markid
        /// differs, and all entries are taken when no local manifest exists. Example: remote {a:1,
        /// b:2, c:3} against local {a:1, b:9} selects b and c.
        /// </summary>
        public void StartDown()
        {
            List<systemfileinfo> _listdown = new List<systemfileinfo>();
            if (_localinfo == null)
            {
                _listdown.AddRange(_updateinfo.Lstfiles);
            }
            else
            {
                for (int i = 0; i < _updateinfo.Lstfiles.Count; i++)
                {
                    systemfileinfo _info = _updateinfo.Lstfiles[i];
                    systemfileinfo _localfile = null;
                    for (int j = 0; j < _localinfo.Lstfiles.Count; j++)
                    {
                        if (_localinfo.Lstfiles[j].Sysfn.Equals(_info.Sysfn))
                        {
                            _localfile = _localinfo.Lstfiles[j];
                            break;
                        }
                    }
                    if (_localfile == null)
                    {
                        _listdown.Add(_info);
                        continue;
                    }
                    else
                    {
                        if (!_localfile.Markid.Equals(_info.Markid))
                        {
                            _listdown.Add(_info);
                        }
                    }
                }
            }
            if (_listdown.Count > 0)
            {
                _didown = new Dictionary<string, byte[]>();
                // The counter is set to the full count before any download is queued, so a
                // completion that runs early cannot bring it to zero while later files are still
                // being queued.
                _overdown = _listdown.Count;
                _requestdown = _listdown.Count;
                for (int i = 0; i < _listdown.Count; i++)
                {
                    // Each file downloads to <upgradedir> plus the 32 hex digits of a new GUID
                    // plus .dat.
                    string keyname = Guid.NewGuid().ToString().Replace("-", "");
                    while (_didown.ContainsKey(keyname))
                    {
                        keyname = Guid.NewGuid().ToString().Replace("-", "");
                    }
                    string _tofilename = Path.Combine(_upgradedir, keyname + ".dat");
                    downfile(_listdown[i].Fndownpath, _tofilename);
                }
            }
            else
            {
                // Markid differed but no file did, so the downloaded manifest is saved as the
                // local one, and later checks find matching Markid values.
                if (_updateinfo != null)
                {
                    SaveDataToFile.getInstance().SaveData(_localverinfo, _updateinfo);
                }

            }
        }
        /// <summary>
        /// When no protocol provider matches the URL, the completion handler is called directly
        /// with a Downloader for the target, so the counter still drops and the batch can finish.
        /// Nothing is downloaded, so GetData returns null and no bytes are recorded for that file.
        /// </summary>
        private void downfile(string _url, string _tofile)
        {
            Downloader _down = null;
            ResourceLocation res = new ResourceLocation();
            res.URL = _url;
            res.BindProtocolProviderType();
            if (res.ProtocolProviderType == null)
            {
                cwfileDownLoader_Ending(new Downloader(res, _tofile), EventArgs.Empty);
            }
            else
            {
                _down = DownloadManager.Instance.Add(res, null, _tofile, 1, true);
                _down.Ending += new EventHandler(cwfileDownLoader_Ending);
            }
        }

        /// <summary>
        /// Completion for each file download. lock(this) makes completions update the counter and
        /// the dictionary one at a time. Each .dat file holds an updatefileinfo whose bytes are
        /// stored under Verinfo.Fnpath; when two files share a path, the first one kept wins. The
        /// .dat file is deleted whether or not it could be read.
        /// </summary>
        void cwfileDownLoader_Ending(object sender, EventArgs e)
        {
            lock (this)
            {
                _overdown--;
                string _fileupdatevername = ((Downloader)sender).LocalFile;
                object _localver = SaveDataToFile.getInstance().GetData(_fileupdatevername);
                if (_localver != null)
                {
                    updatefileinfo _updatefile = (updatefileinfo)_localver;
                    string _fnpath = _updatefile.Verinfo.Fnpath;
                    if (!_didown.ContainsKey(_fnpath))
                    {
                        _didown.Add(_fnpath, _updatefile.Filedata);
                    }
                }
                try
                {
                    FileInfo _downrepverinfo = new FileInfo(_fileupdatevername);
                    _downrepverinfo.Delete();
                }
                catch (Exception)
                {
                }
                // On the last completion the collected bytes are written out. A single failed
                // write returns before the marker is saved or the event is raised. The marker
                // stores the written Fnpath keys with null values.
                if (_overdown == 0)
                {
                    Dictionary<string, byte[]> _dutmp = new Dictionary<string, byte[]>();
                    foreach (string _fnpath in _didown.Keys)
                    {
                        if (!byteToFile(_fnpath, _didown[_fnpath]))
                            return;
                        _dutmp.Add(_fnpath, null);
                    }
                    SaveDataToFile.getInstance().SaveDataReturnLength(Path.Combine(_upgradedir,_tempdownfile), _dutmp);
                    if (onUpdateSysFileOver != null)
                    {
                        if (_updateinfo == null)
                        {
                            _localver = SaveDataToFile.getInstance().GetData(_downverinfo);
                            if (_localver != null)
                            {
                                _updateinfo = (updateinfo)_localver;
                            }
                        }
                        if (_updateinfo != null)
                        {
                            onUpdateSysFileOver(_updateinfo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the bytes to &lt;base&gt;&lt;keyname&gt;.rar, using the same Framework-stripping
        /// base directory as getUpgradeFile. keyname is a Fnpath value appended directly, so its
        /// folders must already exist or the write fails and false is returned. Null or empty data
        /// counts as success and nothing is written.
        /// </summary>
        private bool byteToFile(string keyname,byte[] _rar)
        {
            if (_rar == null || _rar.Length == 0)
                return true;
            string _lastpath = System.AppDomain.CurrentDomain.BaseDirectory;
            if (_lastpath.ToLower().EndsWith("\\framework\\")) {
                _lastpath = _lastpath.Substring(0, _lastpath.Length - 10);
            }
            string _decompresspath =  _lastpath ;
            FileStream fs = null;
            string _tofileName = _decompresspath + keyname+ ".rar";
            try
            {
                fs = new FileStream(_tofileName, FileMode.Create);
                fs.Write(_rar, 0, _rar.Length);
                fs.Flush();
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
            return true;
        }

        static checkver _instance = null;
        public checkver()
        {

        }

        /// <summary>
        /// Raised with the downloaded manifest after all files are saved, or at once by
        /// DownUpdateInfo while the marker file from an earlier run exists.
        /// </summary>
        public event UpdateSysFileOver onUpdateSysFileOver;
        /// <summary>
        /// 升级完成事件 类
        /// </summary>
        /// <param name="_info"></param>
        public delegate void UpdateSysFileOver(updateinfo _info);
    }
}
