/*
 * Persists objects to disk as a BinaryFormatter-serialized byte array whose bytes are a
 * deflate-compressed second BinaryFormatter payload, built by CompressedToBytes and undone by
 * DecompressToObject. The singleton from getInstance queues writes per filename in a shared
 * dictionary. SaveData2Task stores the latest object, a one-second timer calls SaveTaskData to
 * write entries whose last save is at least savespan old, and GetData(string) returns a
 * still-pending object before reading the file. Other members read and write text lines, raw bytes
 * and byte ranges, hash files, and run an external rar program to pack or unpack. Most methods
 * swallow exceptions and signal failure with null, empty, zero or false, or by doing nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Timers;

namespace DRALEDEX.dataPro
{
    public class SaveDataToFile
    {
        /// <summary>
        /// Pending writes keyed by the exact filename string given to SaveData2Task; no member here
        /// removes an entry, so a saved one stays with Saveover true and SaveData null. The
        /// dictionary itself is the lock shared by SaveTaskData, SaveTaskDataNow and SaveData2Task.
        /// </summary>
        private Dictionary<string, savefiletask> _disavetask = new Dictionary<string, savefiletask>();
        /// <summary>
        /// init replaces this timer before starting it; its Elapsed handler drives the periodic
        /// flush.
        /// </summary>
        System.Timers.Timer saveNotice = new System.Timers.Timer();
        /// <summary>
        /// 保存文件间隔时常
        /// </summary>
        private double savespan = 5000;
        static SaveDataToFile instance;
        /// <summary>
        /// Lazily creates the shared instance on the first call and runs init so its flush timer
        /// starts; every later call returns that same instance.
        /// </summary>
        public static SaveDataToFile getInstance()
        {
            if (instance == null)
            {
                instance = new SaveDataToFile();
                instance.init();

            }
            return instance;
        }

        /// <summary>
        /// Resets the task dictionary and timer, then starts a 1000 ms timer, so pending tasks are
        /// checked about once a second; System.Timers raises Elapsed on a thread-pool thread, not
        /// on the caller's thread.
        /// </summary>
        private void init()
        {
            this._disavetask = new Dictionary<string, savefiletask>();
            saveNotice = new Timer();
            saveNotice.Interval = 1000.0;
            //订阅定时器事件
            this.saveNotice.Elapsed += new System.Timers.ElapsedEventHandler(SaveNotice_Elapsed);
            saveNotice.Start();
        }

        private void SaveNotice_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopping the timer for the length of the flush keeps further ticks from starting
            // another flush while a slow write is still running; Start resumes the one-second
            // cadence afterwards.
            saveNotice.Stop();
            SaveTaskData();
            saveNotice.Start();
        }

        /// <summary>
        /// 判断任务是否到该保存到文件的时候了，保存时常可设置
        /// </summary>
        public void SaveTaskData()
        {
            try
            {
                lock (this._disavetask)
                {
                    foreach (savefiletask s in this._disavetask.Values)
                    {
                        if (s.Saveover==false)
                        {
                            // A task is written once it is at least savespan (5000 ms) past
                            // Dtsavetime, which is its creation time or its last successful write:
                            // a task added at t is written at the first tick at or after t + 5 s,
                            // so with one-second ticks it waits 5 to 6 s.
                            if ((DateTime.Now - s.Dtsavetime).TotalMilliseconds >=this.savespan)
                            {
                                // The private overload changes only the task's own fields and
                                // never the dictionary, so this enumeration stays valid.
                                SaveData(s);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes every pending task at once, ignoring savespan, under the same lock the timed
        /// flush uses; tasks already marked saved are skipped.
        /// </summary>
        public void SaveTaskDataNow()
        {
            try
            {
                lock (this._disavetask)
                {
                    foreach (savefiletask s in this._disavetask.Values)
                    {
                        if (s.Saveover == false)
                        {
                            SaveData(s);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 获取程序启动目录
        /// </summary>
        /// <returns></returns>
        public string getAppStartPath()
        {
            string path = AppDomain.CurrentDomain.BaseDirectory;
            // The test ignores case; cutting 10 characters removes "framework\" but keeps the
            // backslash before it, so C:\app\Framework\ becomes C:\app\.
            if (path.ToLower().EndsWith("\\framework\\"))
            {
                path = path.Substring(0, path.Length - 10);
            }
            return path;
        }
        /// <summary>
        /// 获取文件MD5
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public string GetMD5HashFromFile(string fileName)
        {
            try
            {
                byte[] retVal;
                // FileShare.ReadWrite lets the hash be taken while another handle still has the
                // file open for writing.
                using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                    retVal = md5.ComputeHash(file);
                }

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < retVal.Length; i++)
                {
                    // Each of the 16 digest bytes becomes two lowercase hex digits, giving a
                    // 32-character string; any failure, such as a missing file, returns an empty
                    // string instead.
                    sb.Append(retVal[i].ToString("x2"));
                }
                return sb.ToString();
            }
            catch (Exception)
            {
                return "";
            }
        }

        public object GetData(Byte[] _filedata)
        {
            // Inverse of SaveData(object): reads the outer byte array, then inflates and
            // deserializes it; null input or any failure yields null.
            if (_filedata == null) return null;
            
            Stream st = null;
            try
            {
                st = new MemoryStream(_filedata);
                BinaryFormatter bFormatter = new BinaryFormatter();
                byte[] b =(byte[])(bFormatter.Deserialize(st));
                return DecompressToObject(b);
            }
            catch (System.Exception)
            {
            }
            finally
            {
                if (st != null)
                {
                    st.Close();
                }
            }
            return null;
        }
        public Byte[] SaveData(object _data)
        {
            MemoryStream combined = new MemoryStream();
            try
            {
                BinaryFormatter bFormatter = new BinaryFormatter();
                // Compresses first, then wraps the compressed bytes as a serialized byte array;
                // ToArray copies the result out before the finally block closes the stream.
                byte[] b = CompressedToBytes(_data);
                bFormatter.Serialize(combined, b);
                return combined.ToArray();

            }
            catch (System.Exception)
            {
                return null;
            }
            finally
            {
                if (combined != null)
                {
                    combined.Close();
                }
            }
        }

        /// <summary>
        /// 根据文件名读取数据，不是压缩存储
        /// </summary>
        /// <param name="filename"></param>
        public object GetData2(string filename)
        {
            // Reads files whose outer byte array holds an uncompressed BinaryFormatter payload,
            // decoded by deserializer2; a missing file or any failure returns null.
            Stream st = null;
            try
            {
                System.IO.FileInfo fileinfo = new System.IO.FileInfo(filename);
                if (fileinfo.Exists)
                {
                    st = fileinfo.OpenRead();
                    BinaryFormatter bFormatter = new BinaryFormatter();
                    byte[] b = (byte[])(bFormatter.Deserialize(st));
                    return deserializer2(b);
                }
                else
                {
                    return null;
                }

            }
            catch (System.Exception)
            {
            }
            finally
            {
                if (st != null)
                {
                    st.Close();
                    st = null;
                }
            }
            return null;
        }
        /// <summary>
        /// Deserializes ary directly with no inflation step; returns null if that fails.
        /// </summary>
        private object deserializer2(byte[] ary)
        {
            MemoryStream memStream = null;
            try
            {
                System.Runtime.Serialization.IFormatter Formatter = new
                 System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                memStream = new MemoryStream(ary);
                Object obj = Formatter.Deserialize(memStream);
                return obj;
            
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                if (memStream != null)
                {
                    memStream.Close();
                    memStream = null;
                }
            }
        }
        public object GetData(string filename)
        {
            if (string.IsNullOrEmpty(filename)) return null;
            // A pending object in the task dictionary wins over the file, because the file holds
            // only the last completed write; after a write SaveData is null and reads fall through
            // to disk.
            if (this._disavetask.ContainsKey(filename) && this._disavetask[filename].SaveData!=null)
            {
                return this._disavetask[filename].SaveData;
            }
            else
            {
                filename = getFullFileName(filename);
                Stream st = null;
                try
                {
                    System.IO.FileInfo fileinfo = new System.IO.FileInfo(filename);
                    // Files of 100 bytes or fewer are treated as absent and give null, as does a
                    // missing file or any read or decode failure.
                    if (fileinfo.Exists&&fileinfo.Length>100)
                    {
                        st =fileinfo.OpenRead();
                        BinaryFormatter bFormatter = new BinaryFormatter();
                        byte[] b = (byte[])(bFormatter.Deserialize(st));
                        return DecompressToObject(b);
                    }
                    else
                    {
                        return null;
                    }
                   
                }
                catch (System.Exception)
                {
                }
                finally
                {
                    if (st != null)
                    {
                        st.Close();
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// 根据文件名，获取数据流，不是压缩存储
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public object GetData4(string filename)
        {
            // Returns whatever the outer BinaryFormatter layer yields, with no byte-array cast or
            // inflation, so it reads files written by SavebyteData(string, byte[]) and gives back
            // their byte array.
            Stream st = null;
            try
            {
                System.IO.FileInfo fileinfo = new System.IO.FileInfo(filename);
                if (fileinfo.Exists)
                {
                    st = fileinfo.OpenRead();
                    BinaryFormatter bFormatter = new BinaryFormatter();

                    return bFormatter.Deserialize(st);
                }
                else
                {
                    return null;
                }

            }
            catch (System.Exception)
            {
            }
            finally
            {
                if (st != null)
                {
                    st.Close();
                }
            }
            return null;
        }

        private void SaveData(savefiletask _filedata)
        {
            string filename = getFullFileName(_filedata.Filename);
            // The task has nothing to write when SaveData is null, for example after an earlier
            // successful write.
            if (_filedata.SaveData == null)
                return;
            Stream st = null;
            try
            {//创建目录
                System.IO.FileInfo fileinfo = new System.IO.FileInfo(filename);
                System.IO.DirectoryInfo dicinfo = fileinfo.Directory;
                List<System.IO.DirectoryInfo> lstdircreate = new List<DirectoryInfo>();
                // Walks up from the target folder, collecting each missing directory until one
                // exists, then creates them outermost first: for C:\a\b\c\f.dat with only C:\a
                // present, it collects c then b and creates b then c.
                while (dicinfo.Exists == false)
                {
                    lstdircreate.Add(dicinfo);
                    dicinfo = dicinfo.Parent;
                }
                for (int i = lstdircreate.Count - 1; i > -1; i--)
                {
                    lstdircreate[i].Create();
                }
                //写到文件中
                st = fileinfo.Create();
                BinaryFormatter bFormatter = new BinaryFormatter();
                byte[] b = CompressedToBytes(_filedata.SaveData);
                bFormatter.Serialize(st, b);
                // These three updates run only after Serialize returns; if any earlier step
                // throws, the task keeps its data and Saveover stays false, so the next qualifying
                // tick tries again.
                _filedata.Dtsavetime = DateTime.Now;
                _filedata.Saveover = true;
                _filedata.SaveData = null;
            }
            catch (System.Exception)
            {
            }
            finally
            {

                if (st != null)
                {
                    st.Close();
                }
            }
        }
        /// <summary>
        /// Queues lstSave for filename, and several calls within savespan collapse into one write
        /// of the latest object. Replacing an existing entry keeps its Dtsavetime, so a file last
        /// written more than savespan ago is written on the next tick, whereas a new entry waits a
        /// full savespan.
        /// </summary>
        public void SaveData2Task(string filename, object lstSave)
        {
            try
            {
                // Under the lock the timer's save runs either wholly before or after this, so it
                // never marks the new data saved or enumerates while a task is added.
                lock (this._disavetask)
                {
                    if (this._disavetask.ContainsKey(filename))
                    {
                        this._disavetask[filename].SaveData = lstSave;
                        this._disavetask[filename].Saveover = false;

                    }
                    else
                    {
                        this._disavetask.Add(filename, new savefiletask() { Filename = filename, Dtsavetime = DateTime.Now, SaveData = lstSave, Saveover = false });
                    }
                }
                if (this.saveNotice.Enabled == false)
                {
                    this.saveNotice.Start();
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Writes lstSave straight to disk in the compressed format, creating folders as the queued
        /// writer does. It bypasses the queue and leaves any pending task for the same name
        /// untouched, so that task's next timed write replaces this file.
        /// </summary>
        public void SaveData(string filename, object lstSave)
        {
            filename =getFullFileName(filename);
            Stream st = null;
            try
            {//创建目录
                System.IO.FileInfo fileinfo = new System.IO.FileInfo(filename);
                System.IO.DirectoryInfo dicinfo = fileinfo.Directory;
                List<System.IO.DirectoryInfo> lstdircreate = new List<DirectoryInfo>();
                while (dicinfo.Exists == false)
                {
                    lstdircreate.Add(dicinfo);
                    dicinfo = dicinfo.Parent;
                }
                for (int i = lstdircreate.Count - 1; i > -1; i--)
                {
                    lstdircreate[i].Create();
                }
                //写到文件中
                st = fileinfo.Create();
                BinaryFormatter bFormatter = new BinaryFormatter();
                byte[] b = CompressedToBytes(lstSave);
                bFormatter.Serialize(st, b);
            }
            catch (System.Exception)
            {
            }
            finally
            {

                if (st != null)
                {
                    st.Close();
                }
            }
        }
        /// <summary>
        /// Writes lstSave as raw bytes at offset, creating the file if needed; OpenOrCreate does
        /// not truncate, so bytes outside the written range are kept. Failures, including a null
        /// array, are swallowed.
        /// </summary>
        public void SavebyteData(string filename, long offset, byte[] lstSave)
        {
            System.IO.FileStream _stream = null;
            try
            {
                _stream = new System.IO.FileStream(filename, FileMode.OpenOrCreate);
                _stream.Position = offset;
                _stream.Write(lstSave, 0, lstSave.Length);
            }
            catch
            {
            }
            finally
            {
                if (_stream != null)
                {
                    _stream.Close();
                }
            }
        }
        /// <summary>
        /// 不是压缩存储
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="lstSave"></param>
        public void SavebyteData(string filename, byte[] lstSave)
        {
            // Stores lstSave as a serialized byte array without compression, the format GetData4
            // reads; parent folders are not created here.
            Stream st = null;
            try
            {
                System.IO.FileInfo fileinfo = new System.IO.FileInfo(filename);
                st = fileinfo.OpenWrite();
                BinaryFormatter bFormatter = new BinaryFormatter();
                bFormatter.Serialize(st, lstSave);
            }
            catch (System.Exception)
            {
            }
            finally
            {
                if (st != null)
                {
                    st.Close();
                }
            }
        }

        /// <summary>
        /// Inverse of CompressedToBytes: inflates ary and deserializes the result; both streams are
        /// closed on either path, and a failure returns null.
        /// </summary>
        public object DecompressToObject(byte[] ary)
        {
            //创建对象流
            MemoryStream memStream = new MemoryStream(ary);
            System.IO.Compression.DeflateStream zipStream = new System.IO.Compression.DeflateStream(memStream, System.IO.Compression.CompressionMode.Decompress);
            try
            {
                //创建二进制格式化程序对象
                BinaryFormatter bFormatter = new BinaryFormatter();
                //反序列化对象流
                object obj = bFormatter.Deserialize(zipStream);
                //关闭对象流，释放流占用的资源
                zipStream.Close();
                memStream.Close();
                return obj;
            }
            catch (Exception e)
            {
                zipStream.Close();
                memStream.Close();
                return null;
            }
        }
        //序列化
        private byte[] CompressedToBytes(object obj)
        {
            //创建对象流
            MemoryStream memStream = new MemoryStream();
            // leaveOpen true keeps memStream usable after zipStream is closed; closing the deflate
            // stream flushes its final block, which is why ToArray comes only after that Close.
            System.IO.Compression.DeflateStream zipStream = new System.IO.Compression.DeflateStream(memStream, System.IO.Compression.CompressionMode.Compress, true);
            try
            {
                //创建二进制格式化程序对象
                BinaryFormatter bFormatter = new BinaryFormatter();
                //序列化 对象到对象流
                bFormatter.Serialize(zipStream, obj);
                //关闭对象流，释放流占用的资源
                zipStream.Close();
                byte[] b = memStream.ToArray();
                memStream.Close();
                return b;
            }
            catch (Exception e)
            {
                zipStream.Close();
                memStream.Close();
                return null;
            }
        }
        /// <summary>
        /// 读取文件
        /// </summary>
        /// <param name="_file"></param>
        /// <returns></returns>
        public List<string> readtxtinfo(string _file)
        {
            List<string> lstret = new List<string>();
            System.IO.StreamReader sr = null;
            try
            {
                // Decodes the file as GB2312 and returns one entry per line, without line
                // terminators.
                sr = new System.IO.StreamReader(System.IO.File.OpenRead(_file), Encoding.GetEncoding("GB2312"));
                while (!sr.EndOfStream)
                {
                    lstret.Add(sr.ReadLine());
                }
                sr.Close();
                sr = null;
                return lstret;
            }
            catch
            {
                // On failure returns the lines read so far, possibly none; the result is never
                // null.
                return lstret;
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                    sr = null;
                }
            }
        }

        /// <summary>
        /// 保存文件
        /// </summary>
        /// <param name="_file"></param>
        /// <param name="_lstdata"></param>
        public void savetxtinfo(string _file, List<string> _lstdata)
        {

            // Deleting first makes AppendAllLines, which appends, rewrite the file, and each list
            // entry becomes one line. This overload writes UTF-8 and lets exceptions reach the
            // caller.
            if (new System.IO.FileInfo(_file).Exists)
            {
                new System.IO.FileInfo(_file).Delete();
            }
            System.IO.File.AppendAllLines(_file, _lstdata, Encoding.GetEncoding("utf-8"));

        }
        public void savetxtinfo(string _file, string _lstdata)
        {

            List<string> lstvalue = new List<string>();
            lstvalue.Add(_lstdata);
            // Appends one line in GB2312, creating the file if it is missing; exceptions reach the
            // caller.
            System.IO.File.AppendAllLines(_file, lstvalue, Encoding.GetEncoding("GB2312"));

        }
        /// <summary>
        /// Returns the name unchanged, so the task dictionary key and the path written are the same
        /// string.
        /// </summary>
        private string getFullFileName(string _filename)
        {
            return _filename;
        }

        public byte[] GetFileByteSource(string strfilename)
        {
            try
            {
                System.IO.FileInfo _fileinfo = new System.IO.FileInfo(strfilename);
                if (!_fileinfo.Exists)
                    return null;
                System.IO.FileStream infile = System.IO.File.OpenRead(strfilename);
                // The buffer is sized to the whole file and filled by one Read call with the
                // length cast to int; a missing file or any failure gives null.
                byte[] barry = new byte[infile.Length];
                infile.Read(barry, 0, (int)infile.Length);
                infile.Close();
                return barry;
            }
            catch
            {
                return null;
            }
        }
        public long GetFileLength(string strfilename)
        {
            try
            {
                System.IO.FileInfo _fileinfo = new System.IO.FileInfo(strfilename);
                // Returns 0 alike for a missing file, an empty file or any failure.
                if (!_fileinfo.Exists)
                    return 0;
                else
                    return _fileinfo.Length;
            }
            catch
            {
                return 0;
            }
        }
        public byte[] GetFileBytePartSource(string strfilename, int offset, int count)
        {
            try
            {
                System.IO.FileInfo _fileinfo = new System.IO.FileInfo(strfilename);
                if (!_fileinfo.Exists)
                    return null;
                System.IO.FileStream infile = System.IO.File.OpenRead(strfilename);
                infile.Position = offset;
                byte[] barry = new byte[count];
                int readed = infile.Read(barry, 0, count);
                infile.Close();
                // Trims the buffer to the bytes actually read: from a 10-byte file, offset 8 with
                // count 5 returns 2 bytes, and an offset at or past the end returns an empty
                // array.
                if (readed < count) Array.Resize(ref barry, readed);
                return barry;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.Write(ex);
                return null;
            }
        }

        public bool RarFile(string rarexefile, string rarFilename, string archfile)
        {
            try
            {

                string[] strary = rarFilename.Split('\\');
                // Splitting on backslash, path keeps everything up to and including the last
                // backslash and filename is the final segment, so D:\data\log.txt gives D:\data\
                // and log.txt.
                string path = rarFilename.Substring(0, rarFilename.Length - strary[strary.Length - 1].Length);
                string filename = strary[strary.Length - 1];
                // A name ending in rar.exe returns true without running anything.
                if (filename.ToLower().EndsWith("rar.exe")) return true;
                System.IO.FileInfo fileinfo = new System.IO.FileInfo(rarexefile);
                if (!fileinfo.Exists) return false;
                fileinfo = new System.IO.FileInfo(rarFilename);
                if (!fileinfo.Exists) return false;
                System.Diagnostics.Process process = new System.Diagnostics.Process();
                process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                process.StartInfo.FileName = rarexefile;
                process.StartInfo.WorkingDirectory = path;
                if (archfile.Trim().Equals(""))
                {
                    // The process runs in the file's own folder with a relative name. With a blank
                    // archfile the archive is the name plus .rar beside the file, e.g.
                    // log.txt.rar; otherwise it is archfile with quotes removed, resolved against
                    // that folder unless absolute. True is returned once the process exits,
                    // whatever its exit code.
                    process.StartInfo.Arguments = "a " + '\"' + filename + ".rar" + '\"' + ' ' + '\"' + filename + '\"';
                }
                else
                {
                    process.StartInfo.Arguments = "a " + '\"' + archfile.Replace("\"", "") + '\"' + ' ' + '\"' + filename + '\"';
                }
                process.Start();
                process.WaitForExit();
                return true;

            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// 解压函数
        /// </summary>
        /// <param name="rarFilename">压缩文件的全路径</param>
        /// <param name="_topath">存放解压后的路径</param>
        //x 带路径解压 r带子目录 o+覆盖已有文件
        /// <returns></returns>
        public bool RarFile(string rarFilename, string _topath)
        {
            try
            {
                // Uses rar.exe from the application base directory and extracts into _topath,
                // which becomes the working directory; returns false if either the tool or the
                // archive is missing.
                System.IO.FileInfo fileinfo = new System.IO.FileInfo(AppDomain.CurrentDomain.BaseDirectory + "rar.exe");
                if (!fileinfo.Exists) return false;
                System.IO.FileInfo rarfileinfo = new System.IO.FileInfo(rarFilename);
                if (!rarfileinfo.Exists) return false;
                System.Diagnostics.Process process = new System.Diagnostics.Process();
                process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                process.StartInfo.FileName = fileinfo.FullName;
                process.StartInfo.WorkingDirectory = _topath;
                process.StartInfo.Arguments = "x " + '\"' + rarFilename.Replace("\"", "") + '\"' + " -y -v -r -o+";
                process.Start();
                process.WaitForExit();
                // After the process exits, waits one more second before returning true; the exit
                // code is not checked.
                System.Threading.Thread.Sleep(1000);
                return true;

            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 压缩文件
        /// </summary>
        /// <param name="rarexefile">rar程序路径</param>
        /// <param name="rarFilename">要压缩的文件路径</param>
        /// <param name="archfile">压缩后的文件绝对路径</param>
        /// <returns></returns>
        public bool Rarpath(string rarexefile, string rarFilename, string archfile)
        {
            try
            {
                string[] strary = rarFilename.Split('\\');
                // rarFilename must name an existing directory; a trailing backslash would leave
                // the last segment empty, making the default archive name just .rar.
                string path = rarFilename.Substring(0, rarFilename.Length - strary[strary.Length - 1].Length);
                string filename = strary[strary.Length - 1];
                System.IO.DirectoryInfo direinfo = new System.IO.DirectoryInfo(rarFilename);
                if (!direinfo.Exists) return false;
                System.IO.FileInfo fileinfo = new System.IO.FileInfo(rarexefile);
                if (!fileinfo.Exists) return false;
                System.Diagnostics.Process process = new System.Diagnostics.Process();
                process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                process.StartInfo.FileName = rarexefile;
                process.StartInfo.WorkingDirectory = path;
                if (archfile.Trim().Equals(""))
                {
                    process.StartInfo.Arguments = " a " + '\"' + filename + ".rar" + '\"' + ' ' + '\"' + filename + '\"';
                }
                else
                {
                    // With an explicit archfile the -ap switch is added and quotes are stripped
                    // from the archive path; since the process runs from the parent folder, a
                    // relative archfile resolves there.
                    process.StartInfo.Arguments = " a -ap " + '\"' + archfile.Replace("\"", "") + '\"' + ' ' + '\"' + filename + '\"';
                }
                process.Start();
                process.WaitForExit();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 压缩文件
        /// </summary>
        /// <param name="rarexefile"></param>WinRAR.exe
        /// <param name="rarFilename"></param>C:\
        /// <param name="_filefilter"></param>*.jpg
        /// <param name="archfile"></param>C:\jpg.rar
        /// <returns></returns>
        public bool Rarpathfiles(string rarexefile, string rarFilename, string _filefilter, string archfile)
        {
            try
            {
                string[] strary = rarFilename.Split('\\');
                string path = rarFilename.Substring(0, rarFilename.Length - strary[strary.Length - 1].Length);
                string filename = strary[strary.Length - 1];
                System.IO.DirectoryInfo direinfo = new System.IO.DirectoryInfo(rarFilename);
                if (!direinfo.Exists) return false;
                System.IO.FileInfo fileinfo = new System.IO.FileInfo(rarexefile);
                if (!fileinfo.Exists) return false;
                System.Diagnostics.Process process = new System.Diagnostics.Process();
                process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                process.StartInfo.FileName = rarexefile;
                // Here the working directory is the folder itself, so _filefilter such as *.jpg
                // matches inside it and a default archive named after the folder is created inside
                // that same folder.
                process.StartInfo.WorkingDirectory = rarFilename;
                if (archfile.Trim().Equals(""))
                {
                    process.StartInfo.Arguments = " a " + '\"' + filename + ".rar" + '\"' + ' ' + '\"' + _filefilter.Replace("\"", "") + '\"';
                }
                else
                {
                    process.StartInfo.Arguments = " a -ap " + '\"' + archfile.Replace("\"", "") + '\"' + ' ' + '\"' + _filefilter.Replace("\"", "") + '\"';
                }
                process.Start();
                process.WaitForExit();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// One queued write: Filename is the target, Dtsavetime the time the entry was created or last
    /// written, Saveover true once the current data is on disk, and SaveData the object still to
    /// write, cleared to null after a successful write.
    /// </summary>
    public class savefiletask
    {
        private string _filename = "";
        DateTime _dtsavetime = DateTime.Now;
        bool _saveover = false;
        object _saveData = null;
        
        public string Filename
        {
            get { return _filename; }
            set { _filename = value; }
        }

        public DateTime Dtsavetime
        {
            get { return _dtsavetime; }
            set { _dtsavetime = value; }
        }

        public bool Saveover
        {
            get { return _saveover; }
            set { _saveover = value; }
        }

        public object SaveData
        {
            get { return _saveData; }
            set { _saveData = value; }
        }
    }
}
