/*
 * Runs a single-file HTTP download into fullPath and reports the outcome through parameterless
 * events. Callers set url, fullPath and isByCache, subscribe to the events, then call
 * HttpDownload. OnStart is raised on the WPF dispatcher and a cache hit ends there; otherwise
 * myWebClient fetches the file asynchronously. The completion handler raises OnFailed for HTTP
 * 404, OnError for any other failure including an empty file, and OnFinish on success. Subclasses
 * reuse the same fields and events, raising OnFinish through OnBaseFinish.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Media.Imaging;



namespace DRALEDEX.comm
{
    public class JXBaseTask
    {
        /// <summary>
        /// Both delegate types carry no sender or arguments, so a subscriber that needs to know
        /// which file finished must capture that itself.
        /// </summary>
        public delegate void JXHandle();

        public delegate void JXProgressHandle(int progress);

        public event JXHandle OnStart;//>>>>>>>>>>>线程开始

        public event JXHandle OnFinish;

        public event JXHandle OnFailed;

        public event JXHandle OnError;

        public event JXProgressHandle OnProgress;

        public string url { get; set; }

        public string filePath { get; set; }

        public string fullPath { get; set; }

        public readonly string chatFileTmpPath = "";

        private int _timeout = 1000;


        public int timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }

        /// <summary>
        /// When true, an existing file at fullPath satisfies HttpDownload with no network call;
        /// when false, that file is deleted and fetched again.
        /// </summary>
        private bool _isByCache = true;

        public bool isByCache
        {
            get { return _isByCache; }
            set { _isByCache = value; }
        }

        /// <summary>
        /// Copies the whole file into memory and decodes it from a MemoryStream, so no file handle
        /// stays open once this returns. On any failure the error is logged and the same, possibly
        /// empty, BitmapImage is returned rather than null.
        /// </summary>
        public BitmapImage ReadFileByteToBitmap(string fullPath)
        {
            var bitmap = new BitmapImage();
            try
            {
                using (FileStream fileStream = new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // This second open succeeds because the outer stream shares Read access; the
                    // bytes come from this reader, not from fileStream.
                    BinaryReader br = new BinaryReader(File.OpenRead(fullPath));
                    FileInfo info = new FileInfo(fullPath);
                    // The cast to int limits the file to int.MaxValue bytes.
                    Byte[] myByte = br.ReadBytes((int)info.Length);
                    br.Close();
                    br.Dispose();
                    bitmap.BeginInit();
                    bitmap.StreamSource = new MemoryStream(myByte);
                    bitmap.EndInit();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("BitmapImage报错" + e.Message);
            }
            return bitmap;
        }

        public void HttpDownload()
        {
            // For fullPath C:\x\Head\5.jpg this gives the folder C:\x\Head\.temp and filetemp
            // C:\x\Head\.temp\5.jpg.temp, and a leftover file of that name is removed below.
            string path = System.IO.Path.GetDirectoryName(fullPath) + "\\.temp"; //文件路径  
            Directory.CreateDirectory(path);
            string filetemp = "" + path + "\\" + System.IO.Path.GetFileName(fullPath) + ".temp";//临时文件读取路径
            // Invoke blocks until OnStart has run on the UI thread, and it runs before the cache
            // check, so subscribers see OnStart even when nothing is downloaded.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (OnStart != null)
                {
                    OnStart();
                }
            }));
            if (FileUtil.checkFileExists(fullPath))
            {
                if (isByCache)
                {
                    // A cache hit raises no OnFinish, so callers waiting on that event get only
                    // OnStart here.
                    return;
                }
                else
                {
                    File.Delete(fullPath);
                }
            }

            if (FileUtil.checkFileExists(filetemp))
            {
                File.Delete(filetemp); //存在则删除
            }
            try
            {
                myWebClient MyWebClient = new myWebClient();
                MyWebClient.DownloadFileCompleted += new AsyncCompletedEventHandler((s, o) =>
                {
                    // The file this download wrote comes back in UserState, since fullPath may
                    // already name a later download. A failed transfer raises OnFailed for a 404
                    // and OnError otherwise.
                    string _downfile = (string)o.UserState;
                    if (o.Error != null)
                    {
                        var _response = o.Error is WebException ? ((WebException)o.Error).Response as HttpWebResponse : null;
                        if (_response != null && _response.StatusCode == HttpStatusCode.NotFound)
                        {
                            if (OnFailed != null)
                            {
                                OnFailed();
                            }
                        }
                        else if (OnError != null)
                        {
                            OnError();
                        }
                        return;
                    }
                    // A zero-length result counts as an error, and the empty file is deleted so a
                    // later cached call does not accept it as a hit.
                    System.IO.FileInfo handledResult = new System.IO.FileInfo(_downfile);//图片完成后重新读取新数据后进行判断 不然的话外面永远是进行函数步骤
                    if (handledResult.Length == 0)
                    {
                        File.Delete(_downfile);
                        if (OnError != null)
                        {
                            OnError();
                        }
                    }
                    else
                        if (OnFinish != null)
                        {
                            OnFinish();
                        }
                });
                // The third argument becomes UserState, which the completion handler reads back.
                // Only failures while starting the request reach the catch blocks below; transfer
                // errors arrive in the handler instead.
                MyWebClient.DownloadFileAsync(new Uri(url), fullPath, fullPath);
            }
            catch (ArgumentNullException ane)
            {
                if (OnError != null)
                {
                    OnError();
                }
                Console.WriteLine("------------------------fileUtil下载文件时地址出错：" + ane.Message);
            }
            catch (WebException webEx)
            {
                var webResponse = webEx.Response as HttpWebResponse;
                // A 408 and any other status map to OnError; only a 404 maps to OnFailed, matching
                // the completion handler.
                if (webResponse != null && webResponse.StatusCode == HttpStatusCode.RequestTimeout)
                {
                    if (OnError != null)
                    {
                        OnError();
                    }
                }
                else if (webResponse != null && webResponse.StatusCode == HttpStatusCode.NotFound)
                {
                    if (OnFailed != null)
                    {
                        OnFailed();
                    }
                }
                else
                {
                    if (OnError != null)
                    {
                        OnError();
                    }
                }
                Console.WriteLine("------------------------fileUtil下载文件时资源出错：" + webEx.Message);
            }
            catch (Exception ex)
            {
                if (OnError != null)
                {
                    OnError();
                }
                Console.WriteLine("------------------------FileUtil下载文件时其他出错：" + ex.Message);
            }
        }

        /// <summary>
        /// Events can only be raised from their declaring class, so subclasses call this to signal
        /// completion.
        /// </summary>
        protected void OnBaseFinish()
        {
            if (OnFinish != null)
            {
                OnFinish();
            }
        }

        /// <summary>
        /// Passes WebClient's ProgressPercentage, from 0 to 100, on to OnProgress subscribers.
        /// </summary>
        private void OnProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (OnProgress != null)
            {
                OnProgress(e.ProgressPercentage);
            }
        }
    }


    /// <summary>
    /// WebClient has no timeout setting of its own, so this subclass stamps each request it creates
    /// with Timeout in milliseconds, 5000 unless changed.
    /// </summary>
    public class myWebClient : WebClient
    {
        private int _timeout = 5000;//5秒

        public int Timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var result = base.GetWebRequest(address);
            result.Timeout = _timeout;
            return result;
        }
    }
}
