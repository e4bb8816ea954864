/*
 * Serializable manifest for one release: version strings, descriptive and contact text, two flags,
 * a free-form key/value map and the list of files in the release. checkver keeps two instances,
 * one loaded from the local systeminfo.dat and one downloaded from the update address. Comparing
 * their Markid values decides whether any download starts, and comparing per-file entries decides
 * which files are fetched. When no file differs, the downloaded manifest is saved over the local
 * one, so the local copy then records the installed release.
 */
using System;
using System.Collections.Generic;

namespace alvivio.upgrade.bo
{
    /// <summary>
    /// 业务对象类
    /// </summary>
    [Serializable]
    public class updateinfo
    {
        /// <summary>
        /// 更新描述信息
        /// </summary>
        public virtual string Descinfo
        {
            get { return _descinfo; }
            set { _descinfo = value; }
        }

        /// <summary>
        /// 版本号
        /// </summary>
        public virtual string Verinfo
        {
            get { return _verinfo; }
            set { _verinfo = value; }
        }

        /// <summary>
        /// 升级文件列表
        /// </summary>
        public virtual List<systemfileinfo> Lstfiles
        {
            // StartDown reads Count on this list for both the local and the downloaded manifest,
            // so assign a list and not null. It starts out as an empty list.
            get { return _lstfiles; }
            set { _lstfiles = value; }
        }

        /// <summary>
        /// 版本备注
        /// </summary>
        public virtual string Remark
        {
            get { return _remark; }
            set { _remark = value; }
        }
        /// <summary>
        /// 是否必须更新
        /// </summary>
        public virtual bool Isrequest
        {
            get { return _isrequest; }
            set { _isrequest = value; }
        }


        /// <summary>
        /// 版本信息,显示用
        /// </summary>
        public virtual string Dispverinfo
        {
            get { return _dispverinfo; }
            set { _dispverinfo = value; }
        }

        /// <summary>
        /// 其他参数信息集合
        /// </summary>
        public virtual Dictionary<string, string> Otherinfo
        {
            // Created empty, so callers can add keys without allocating the map first. Keys use
            // the default case-sensitive string comparer.
            get { return _otherinfo; }
            set { _otherinfo = value; }
        }

        /// <summary>
        /// 版本标识
        /// </summary>
        public virtual string Markid
        {
            // checkver compares this value between the downloaded and local manifests with string
            // Equals. Equal values mean the release is already installed, and no file download
            // begins.
            get { return _markid; }
            set { _markid = value; }
        }

        /// <summary>
        /// 系统名称
        /// </summary>
        public virtual string Systemname
        {
            get { return _systemname; }
            set { _systemname = value; }
        }

        /// <summary>
        /// 服务器地址
        /// </summary>
        public virtual string Serverurl
        {
            get { return _serverurl; }
            set { _serverurl = value; }
        }

        /// <summary>
        /// 网站网址
        /// </summary>
        public virtual string Webaddress
        {
            get { return _webaddress; }
            set { _webaddress = value; }
        }

        /// <summary>
        /// 联系方式
        /// </summary>
        public virtual string Serviceinfo
        {
            get { return _serviceinfo; }
            set { _serviceinfo = value; }
        }

        /// <summary>
        /// 系统版权信息
        /// </summary>
        public virtual string Systemcopyright
        {
            get { return _systemcopyright; }
            set { _systemcopyright = value; }
        }
        /// <summary>
        /// 是否测试版本
        /// </summary>
        public virtual bool Istestuse
        {
            get { return _istestuse; }
            set { _istestuse = value; }
        }


        /// <summary>
        /// Strings default to empty rather than null. Markid in particular must stay non-null on a
        /// downloaded manifest, because checkver calls Equals on it.
        /// </summary>
        private string _descinfo = "";

        private string _verinfo = "";

        private List<systemfileinfo> _lstfiles = new List<systemfileinfo>();

        private string _remark = "";

        private bool _isrequest = false;

        private string _dispverinfo = "";

        private Dictionary<string, string> _otherinfo = new Dictionary<string,string>();

        private string _markid = "";

        private string _systemname = "";

        private string _serverurl = "";

        private string _webaddress = "";

        private string _serviceinfo = "";

        private string _systemcopyright = "";
        private bool _istestuse = false;

    }
}
