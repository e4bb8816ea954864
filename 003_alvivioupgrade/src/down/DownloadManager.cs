using System;
using System.IO;
using System.Net;
using System.Threading;

namespace leap.down.core
{
    /// <summary>
    /// Where a file is downloaded from. BindProtocolProviderType gives an http or https URL the
    /// type that fetches it; any other URL keeps a null ProtocolProviderType.
    /// </summary>
    public class ResourceLocation
    {
        public string URL { get; set; }

        public Type ProtocolProviderType { get; private set; }

        public void BindProtocolProviderType()
        {
            Uri uri;
            ProtocolProviderType = Uri.TryCreate(URL, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) ? typeof(WebClient) : null;
        }
    }

    /// <summary>
    /// Downloads one resource to LocalFile on its own thread and raises Ending when it is done,
    /// whether it succeeded or not; a failed download leaves no file behind. A handler added after
    /// the end runs at once, so a download that ends before its caller subscribes is not lost.
    /// </summary>
    public class Downloader
    {
        private readonly ResourceLocation _location;

        public Downloader(ResourceLocation location, string localFile)
        {
            _location = location;
            LocalFile = localFile;
        }

        public string LocalFile { get; private set; }

        private EventHandler _ending;
        private bool _ended;

        public event EventHandler Ending
        {
            add
            {
                bool ended;
                lock (this) { _ending += value; ended = _ended; }
                if (ended) value(this, EventArgs.Empty);
            }
            remove { lock (this) _ending -= value; }
        }

        public void Start()
        {
            new Thread(() =>
            {
                try
                {
                    using (WebClient client = (WebClient)Activator.CreateInstance(_location.ProtocolProviderType))
                        client.DownloadFile(_location.URL, LocalFile);
                }
                catch (Exception)
                {
                    try { File.Delete(LocalFile); } catch (Exception) { }
                }
                EventHandler ending;
                lock (this) { _ended = true; ending = _ending; }
                if (ending != null)
                    ending(this, EventArgs.Empty);
            }) { IsBackground = true }.Start();
        }
    }

    /// <summary>
    /// Hands out the downloaders. Mirrors and segments are accepted for the callers' sake; each
    /// file is fetched whole from its one location.
    /// </summary>
    public class DownloadManager
    {
        public static readonly DownloadManager Instance = new DownloadManager();

        public Downloader Add(ResourceLocation rl, ResourceLocation[] mirrors, string localFile, int segments, bool autoStart)
        {
            Downloader downloader = new Downloader(rl, localFile);
            if (autoStart)
                downloader.Start();
            return downloader;
        }
    }
}
