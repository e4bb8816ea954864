/*
 * Fetches, supplies and uploads user avatars on top of JXBaseTask. GetHeadImgList reuses this one
 * instance for each id, rewriting url and fullPath before every HttpDownload, so each completion
 * handler identifies its file through the UserState path rather than these shared fields.
 * GetHeadImg hands back the bundled default avatar, and the HeadImg_ handlers save that default as
 * a JPEG to fullPath when a download goes wrong. Both HttpUpLoadHeadImg overloads read filePath,
 * which must be set first, and post it as a multipart form built by CreateBytes: one waits for the
 * reply, the other returns at once.
 */
using DRALEDEX.commcs;
using DRALEDEX.Properties;

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DRALEDEX.comm
{
    public class JXHeadImgTask : JXBaseTask
    {
        public ImageBrush imagebrush { get; set; }

        public void GetHeadImgList(List<String> idList)
        {
            foreach (String item in idList)
            {
                try
                {
                    // This is return, not continue: an empty or null id ends the whole loop,
                    // leaving the ids after it unfetched.
                    if (item == "" || item == null)
                    {
                        return;
                    }
                    // Ids are bucketed by their last four digits, so id 123456 gives 123456 %
                    // 10000 = 3456 and the path /avatar/o/3456/123456.jpg. A non-numeric id throws
                    // FormatException here, which the empty catch swallows before moving on to the
                    // next id.
                    url = Global.getinstance().ConfigData.data.downloadAvatarUrl + "/avatar/o/"
                        + Convert.ToInt32(item) % 10000 + "/" + item + ".jpg";
                    fullPath = chatFileTmpPath + "Head/" + item + ".jpg";
                    // Forces a fresh download each time, deleting any cached avatar first.
                    isByCache = false;
                    HttpDownload();
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// userId is not used; the result is the default avatar resource converted to a WPF bitmap.
        /// </summary>
        public BitmapSource GetHeadImg(String userId)
        {
            return Utils.convertBitmapToBitmapImage(Resources.avatar_default);
        }

        //上传头像
        internal byte[] HttpUpLoadHeadImg(string userId)
        {
            string uploadHeadUrl = Global.getinstance().ConfigData.data.uploadUrl + "upload/UploadifyAvatarServlet";
            // Reads the whole file at filePath into memory, and the stream is closed in finally
            // even if the upload throws. The form carries userId as a plain field and the file
            // under a field named by userId, and the server reply is returned as raw bytes.
            System.IO.FileStream fs = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
            byte[] responseData;
            try
            {
                string fileMime = "application/octet-stream";
                byte[] fileBytes = new byte[fs.Length];
                fs.Read(fileBytes, 0, Convert.ToInt32(fs.Length));
                CreateBytes cb = new CreateBytes();
                ArrayList sendData = new ArrayList()
                {
                    cb.CreateFieldData("userId",userId),
                    cb.CreateFieldData(userId,filePath,fileMime,fileBytes),
                };
                byte[] postData = cb.JoinBytes(sendData);
                cb.UploadData(uploadHeadUrl, postData, out responseData);
            }
            finally
            {
                fs.Close();
                fs.Dispose();
            }

            return responseData;
        }

        //异步时用的
        internal void HttpUpLoadHeadImg(string userId, System.Net.UploadDataCompletedEventHandler callBackUploadDataCompleted = null)
        {
            #region MyRegion master测试
            // Sends the same payload as the synchronous overload, but UploadDataAsync returns
            // immediately, so the server reply reaches the caller only through
            // callBackUploadDataCompleted when one is given.
            string uploadHeadUrl = Global.getinstance().ConfigData.data.uploadUrl + "upload/UploadifyAvatarServlet";

            System.IO.FileStream fs = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
            try
            {
                string fileMime = "application/octet-stream";
                byte[] fileBytes = new byte[fs.Length];
                fs.Read(fileBytes, 0, Convert.ToInt32(fs.Length));

                CreateBytes cb = new CreateBytes();
                ArrayList sendData = new ArrayList()
                {
                    cb.CreateFieldData("userId",userId),
                    cb.CreateFieldData(userId,filePath,fileMime,fileBytes),
                };

                byte[] postData = cb.JoinBytes(sendData);
                byte[] responseData;
                WebClient client = new WebClient();
                client.Headers.Add("Content-Type", cb.ContentType);
                client.Encoding = Encoding.UTF8;

                if (callBackUploadDataCompleted != null)
                    client.UploadDataCompleted += callBackUploadDataCompleted;

                try
                {
                    client.UploadDataAsync(new Uri(uploadHeadUrl), "POST", postData);
                }
                catch (WebException webEx)
                {

                    Stream stream = webEx.Response.GetResponseStream();
                    responseData = new byte[webEx.Response.ContentLength];
                    stream.Read(responseData, 0, responseData.Length);
                }
            }
            finally
            {
                // The file can be closed before the upload finishes because postData already holds
                // its bytes.
                fs.Close();
                fs.Dispose();
            }
            #endregion
        }

        public void Start()
        {
            HttpDownload();
        }

        #region 处理图片下载的错误
        /// <summary>
        /// Both failure handlers save the default avatar to whatever fullPath holds when they run,
        /// so a later lookup of that path finds a placeholder file.
        /// </summary>
        public void HeadImg_OnFailed()
        {
            DefaultImg(Resources.avatar_default, fullPath);
        }
        public void HeadImg_OnError()
        {
            DefaultImg(Resources.avatar_default, fullPath); 
        }
        public void HeadImg_OnFinish()
        {
        }
        #endregion

        /// <summary>
        /// Does nothing without an imagebrush. Otherwise the assignment runs synchronously on the
        /// UI thread, since WPF objects may only be touched there, and any error shows a message
        /// box.
        /// </summary>
        public void setImage(BitmapSource bitmapSource)
        {
            if (imagebrush != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        imagebrush.ImageSource = bitmapSource;
                    }
                    catch
                    {
                        MessageBox.Show("setImage报错");
                    }
                }));
            }
        }



        public static void DefaultImg(System.Drawing.Bitmap Bitmap, string fullPath)
        {
            // Saving runs on a thread-pool task that is not awaited, so the file may not exist yet
            // when this returns, and errors are only logged.
            Task.Factory.StartNew(new Action(() =>
            {
                try
                {
                    Bitmap.Save(fullPath, System.Drawing.Imaging.ImageFormat.Jpeg);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("图片转换错误" + ex.Message);
                }
            }));

        }
    }
}
