/*
 * Serializable record for one file in an upgrade: a name, a size, a version string, a download
 * address, a local path, a remark and a marker value. checkver pairs local and remote entries by
 * Sysfn and queues a file for download when no local entry matches or the Markid values differ.
 * Fndownpath is the address handed to the downloader.
 */
using System;

namespace alvivio.upgrade.bo
{
    /// <summary>
    /// 业务对象类
    /// </summary>
    [Serializable]
    public class systemfileinfo
    {
        public virtual string Sysfn
        {
            get { return _sysfn; }
            set { _sysfn = value; }
        }

        public virtual bool Isdllorexe
        {
            get { return _isdllorexe; }
            set { _isdllorexe = value; }
        }

        public virtual long Fnsize
        {
            get { return _fnsize; }
            set { _fnsize = value; }
        }

        public virtual string Fnver
        {
            get { return _fnver; }
            set { _fnver = value; }
        }

        public virtual string Fndownpath
        {
            get { return _fndownpath; }
            set { _fndownpath = value; }
        }

        public virtual string Fnpath
        {
            get { return _fnpath; }
            set { _fnpath = value; }
        }

        public virtual string Remark
        {
            get { return _remark; }
            set { _remark = value; }
        }

        public virtual string Markid
        {
            get { return _markid; }
            set { _markid = value; }
        }

        /// <summary>
        /// String fields start empty rather than null, so the Equals calls that checkver makes on
        /// Sysfn and Markid do not throw on a newly created instance.
        /// </summary>
        private string _sysfn = "";

        private bool _isdllorexe = true;

        private long _fnsize = 0;

        private string _fnver = "";

        private string _fndownpath = "";

        private string _fnpath = "";

        private string _remark = "";

        private string _markid = "";


    }
}
