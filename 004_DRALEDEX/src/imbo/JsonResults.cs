using System;
using System.Collections.Generic;

namespace DRALEDEX.imbo
{
    /// <summary>The IM server's settings, from {imurl}/config.</summary>
    public class RtnConfigData
    {
        public ConfigData data;

        public class ConfigData
        {
            public string apiUrl;
            public string uploadUrl;
            public string downloadAvatarUrl;
            public string xMPPHost;
        }
    }

    /// <summary>The answer of an upload: the URLs of the stored files, by kind.</summary>
    public class rtnFileinfo
    {
        public Files data;

        public class Files
        {
            public List<UploadedFile> images = new List<UploadedFile>();
            public List<UploadedFile> videos = new List<UploadedFile>();
            public List<UploadedFile> audios = new List<UploadedFile>();
            public List<UploadedFile> others = new List<UploadedFile>();
        }

        public class UploadedFile
        {
            public string oUrl;
        }
    }

    /// <summary>resultCode 1 is success, 0 failure.</summary>
    public class JsonBase
    {
        public int resultCode;
        public string resultMsg;
    }

    /// <summary>An answer whose payload is in data.</summary>
    public class JsonClass<T> : JsonBase
    {
        public T data;
    }

    /// <summary>A stored avatar.</summary>
    [Serializable]
    public class imageheader
    {
        public string Jid;
        public byte[] Filedata;
        public long Rfilelength;
        public string Createtimes;
    }
}
