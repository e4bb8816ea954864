/*
 * Shows an image message. drawClip first gets a 100 by 100 placeholder size. Then the picture is
 * either loaded at once from the message's file, or fetched asynchronously from the content URL
 * into a temp file. show scales the picture into a 200-pixel box and redraws the clip. Clicks do
 * nothing until show has set LocalPath.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using DRALEDEX.comm;
using DRALEDEX.dataPro;
using DRALEDEX.imbo;
using Image = System.Windows.Controls.Image;

namespace DRALEDEX.imcontrol.msginfo
{
    /// <summary>
    /// An image message. The picture is read from the sender's own file, or else downloaded from
    /// the message's URL into a temporary file; a click opens it in PhotoView.
    /// </summary>
    public class JXImageCell : ElneVikCell
    {
        private const double MaxImageSide = 200;
        private readonly Image _image = new Image { Cursor = Cursors.Hand };

        public JXImageCell(bool isSending, Messageobject message) : base(message)
        {
            msgBorder.Child = _image;
            // This placeholder size remains when there is neither a local file nor a well-formed
            // absolute URL, or when loading fails.
            drawClip(MaxImageSide / 2, MaxImageSide / 2, true);
            _image.MouseLeftButtonUp += (s, e) =>
            {
                // Before the picture has loaded, or when it could not be read, a click does
                // nothing.
                if (LocalPath == null) return;
                photoView = new PhotoView { ParSend = ParSend };
                photoView.Show();
                photoView.setResource(LocalPath);
            };
            if (FileUtil.checkFileExists(message.filePath))
            {
                show(message.filePath);
            }
            else if (Uri.IsWellFormedUriString(message.content, UriKind.Absolute))
            {
                string file = dataInfos.getinstance().createtempfile();
                // Directory.CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                var client = new WebClient();
                client.DownloadFileCompleted += (s, e) =>
                {
                    // On a download error the placeholder stays and LocalPath stays null. The
                    // client is disposed in both cases. Dispatcher.Invoke makes show touch the
                    // Image on the cell's thread.
                    if (e.Error == null) Dispatcher.Invoke(() => show(file));
                    client.Dispose();
                };
                client.DownloadFileAsync(new Uri(message.content), file);
            }
        }

        public msgsend ParSend { get; set; }

        /// <summary>The picture's file on this machine, once it is there.</summary>
        public string LocalPath { get; private set; }

        private void show(string path)
        {
            BitmapImage bitmap = FileUtil.ReadFileByteToBitmap(path);
            // A file that gives no bitmap, or one with zero width, leaves LocalPath unset.
            if (bitmap == null || bitmap.PixelWidth == 0) return;
            LocalPath = path;
            // The scale only ever shrinks. An 800 by 400 picture gives 200 / 800 = 0.25 and is
            // shown at 200 by 100, while a 150 by 90 picture keeps scale 1.
            double scale = Math.Min(1, MaxImageSide / Math.Max(bitmap.PixelWidth, bitmap.PixelHeight));
            _image.Source = bitmap;
            _image.Width = bitmap.PixelWidth * scale;
            _image.Height = bitmap.PixelHeight * scale;
            drawClip(_image.Height, _image.Width + 7, true);
        }
    }
}
