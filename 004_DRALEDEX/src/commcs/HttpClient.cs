using System;
using System.Net;

namespace DRALEDEX.commcs
{
    /// <summary>A WebClient for the IM API: form posts, with the object they belong to in Tag.</summary>
    public class HttpClient : WebClient
    {
        private readonly object _lock = new object();
        private UploadDataCompletedEventArgs _completed;

        public object Tag { get; set; }

        /// <summary>Posts data as a form, asynchronously; UploadDataCompleted reports the answer.</summary>
        public void uploadDataAsync(Uri address, byte[] data)
        {
            Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            UploadDataAsync(address, "POST", data);
        }

        /// <summary>
        /// Attaches handler to UploadDataCompleted. When the upload has already finished, the
        /// handler runs at once with its result instead, so a late handler misses nothing.
        /// </summary>
        public void SetCompleteEvent(UploadDataCompletedEventHandler handler)
        {
            UploadDataCompletedEventArgs completed;
            lock (_lock)
            {
                completed = _completed;
                if (completed == null)
                    UploadDataCompleted += handler;
            }
            if (completed != null)
                handler(this, completed);
        }

        protected override void OnUploadDataCompleted(UploadDataCompletedEventArgs e)
        {
            lock (_lock)
                _completed = e;
            base.OnUploadDataCompleted(e);
        }
    }
}
