/*
 * Serializable pair of a file's description and its raw bytes. checkver reads one from each
 * downloaded file and keeps the bytes under Verinfo.Fnpath.
 */
using System;

namespace alvivio.upgrade.bo
{
    /// <summary>
    /// 业务对象类
    /// </summary>
    [Serializable]
    public class updatefileinfo
    {
        public systemfileinfo Verinfo
        {
            get { return _verinfo; }
            set { _verinfo = value; }
        }
        public byte[] Filedata
        {
            get { return _filedata; }
            set { _filedata = value; }
        }
        private systemfileinfo _verinfo = null;
        private byte[] _filedata = null;
    }
}
