/*
 * Serialization and file helpers for the upgrade code. Objects are stored in two layers:
 * CompressedToBytes serializes the object with BinaryFormatter through a Deflate stream, and
 * SaveData or SaveDataReturnLength serializes that byte array again. GetData unwraps the outer
 * array, and DecompressToObject inflates it and deserializes the object. Other helpers hash files,
 * read whole files, byte ranges or GB2312 text lines, write bytes at an offset, and run a rar
 * executable hidden to pack or extract archives. Most methods catch their own exceptions; failure
 * shows as null, false, 0, an empty string or list, or, for void methods, not at all.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Diagnostics;
using System.Threading;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;



namespace alvivio.upgrade.pro
{
    public class SaveDataToFile
    {
        /// <summary>
        /// Holds the shared instance that getInstance returns. The constructor is public, so other
        /// instances can exist as well, but the class keeps no per-instance fields.
        /// </summary>
        private static SaveDataToFile instance;

        public SaveDataToFile()
        {
        }

        /// <summary>
        /// Creates the shared instance on the first call and returns that same instance afterwards.
        /// No lock is taken.
        /// </summary>
        public static SaveDataToFile getInstance()
        {
            if (instance == null)
                instance = new SaveDataToFile();
            return instance;
        }
        #region 文件通用类接口
        /// <summary>
        /// Hashes the whole file with MD5 and renders each of the 16 digest bytes as two lowercase
        /// hex digits, giving a 32-character string. FileShare.ReadWrite lets the file be read
        /// while another handle has it open for writing. Any failure, such as a missing file,
        /// yields an empty string.
        /// </summary>
        public string GetMD5HashFromFile(string fileName)
        {

            try
            {
                FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                MD5 md5 = new MD5CryptoServiceProvider();
                byte[] retVal = md5.ComputeHash(file);
                file.Close();

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < retVal.Length; i++)
                {
                    // The "x2" format pads each byte to two characters, so the byte 0x0A becomes
                    // "0a" and not "a".
                    sb.Append(retVal[i].ToString("x2"));
                }
                return sb.ToString();
            }
            catch (Exception)
            {

            }
            return "";
        }
        /// <summary>
        /// Reverses SaveData(object). It first deserializes the outer byte array, then
        /// DecompressToObject inflates and deserializes it. Null input returns null. Any failure
        /// also returns null, including data whose outer layer is not a byte array, because the
        /// failed cast is caught.
        /// </summary>
        public object GetData(byte[] _filedata)
        {
            if (_filedata == null)
                return null;
            Stream istream = null;
            try
            {
                istream = new MemoryStream(_filedata);
                BinaryFormatter ifm = new BinaryFormatter();
                byte[] _bytedata = (byte[])ifm.Deserialize(istream);
                return DecompressToObject(_bytedata);
            }
            catch (Exception)
            {
            }
            finally
            {
                if (istream != null)
                {
                    istream.Close();
                }
            }
            return null;
        }
        /// <summary>
        /// 对象流压缩文件输出
        /// </summary>
        /// <param name="_data"></param>
        /// <returns></returns>
        public byte[] SaveData(object _data)
        {
            MemoryStream ostream = new MemoryStream();

            try
            {
                BinaryFormatter bf = new BinaryFormatter();
                byte[] _compressedData = CompressedToBytes(_data);
                bf.Serialize(ostream, _compressedData);
                // ToArray copies the buffer before the finally block closes the stream.
                return ostream.ToArray();


            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                if (ostream != null)
                {
                    ostream.Close();
                }
            }

        }
        /// <summary>
        /// 读出一个文件流压缩文件对象
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public object GetData(String filename)
        {
            // getFullFileName returns its argument unchanged, so a relative name resolves against
            // the process's current directory.
            filename = getFullFileName(filename);
            Stream istream = null;
            try
            {
                FileInfo fileInfo = new FileInfo(filename);
                if (fileInfo.Exists)
                {
                    istream = fileInfo.OpenRead();
                    BinaryFormatter ifm = new BinaryFormatter();
                    byte[] _bytedata = (byte[])ifm.Deserialize(istream);
                    return DecompressToObject(_bytedata);
                }
                return null;
            }
            catch (Exception)
            {
            }
            finally
            {
                if (istream != null)
                {
                    istream.Close();
                }
            }
            return null;
        }
        /// <summary>
        /// 对文件夹检测并创建
        /// </summary>
        /// <param name="filename"></param>
        public void checkAndCreatepath(string filename)
        {
            try
            {
                FileInfo fileInfo = new FileInfo(filename);


                DirectoryInfo parentDirectory = fileInfo.Directory;
                List<DirectoryInfo> dislist = new List<DirectoryInfo>();
                while (!parentDirectory.Exists)
                {
                    dislist.Add(parentDirectory);
                    parentDirectory = parentDirectory.Parent;
                }
                for (int i = dislist.Count - 1; i > (-1); i--)
                {
                    dislist[i].Create();
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 数据流压缩文件SAVE
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="lstSave"></param>
        public void SaveData(string filename, object lstSave)
        {
            filename = getFullFileName(filename);
            Stream ostream = null;
            try
            {
                FileInfo fileInfo = new FileInfo(filename);

                DirectoryInfo parentDirectory = fileInfo.Directory;
                List<DirectoryInfo> dislist = new List<DirectoryInfo>();
                while (!parentDirectory.Exists)
                {
                    dislist.Add(parentDirectory);
                    parentDirectory = parentDirectory.Parent;
                }
                for (int i = dislist.Count - 1; i > (-1); i--)
                {
                    dislist[i].Create();
                }

                BinaryFormatter bf = new BinaryFormatter();
                // The payload is compressed in memory before the target file is opened and
                // truncated.
                byte[] _compressedData = CompressedToBytes(lstSave);
                ostream = fileInfo.Create();
                bf.Serialize(ostream, _compressedData);
            }
            catch (Exception)
            {
            }
            finally
            {
                if (ostream != null)
                {
                    ostream.Close();
                }
            }
        }
        /// <summary>
        /// 数据流压缩文件SAVE
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="lstSave"></param>
        public int SaveDataReturnLength(string filename, object lstSave)
        {
            filename = getFullFileName(filename);
            Stream ostream = null;
            try
            {
                FileInfo fileInfo = new FileInfo(filename);
                DirectoryInfo parentDirectory = fileInfo.Directory;
                List<DirectoryInfo> dislist = new List<DirectoryInfo>();
                while (!parentDirectory.Exists)
                {
                    dislist.Add(parentDirectory);
                    parentDirectory = parentDirectory.Parent;
                }
                for (int i = dislist.Count - 1; i > (-1); i--)
                {
                    dislist[i].Create();
                }
                BinaryFormatter bf = new BinaryFormatter();
                byte[] _compressedData = CompressedToBytes(lstSave);
                ostream = fileInfo.Create();
                bf.Serialize(ostream, _compressedData);
                return _compressedData.Length;
            }
            catch (Exception)
            {
                return 0;
            }
            finally
            {
                if (ostream != null)
                {
                    ostream.Close();
                }
            }
        }
        /// <summary>
        /// 写入缓存文件
        /// 设置比特流文件
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="lstSave"></param>
        public void SavebyteData(String filename,long offset,byte[] lstSave)
        {
            FileStream stream = null;
            try
            {
                stream = new FileStream(filename, FileMode.OpenOrCreate);
                stream.Position = offset;
                stream.Write(lstSave,0,lstSave.Length);
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }
        /// <summary>
        /// 设置比特流文件
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="lstSave"></param>
        public void SavebyteData(String filename, byte[] lstSave)
        {
            Stream stream = null;
            try
            {
                FileInfo _fileInfo = new FileInfo(filename);
                stream = _fileInfo.OpenWrite();
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(stream, lstSave);
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// Inflates ary and deserializes the single object inside it; this is the inner layer read
        /// by both GetData overloads. Returns null when the data is not valid Deflate or not a
        /// serialized object. Both streams are closed on either path.
        /// </summary>
        public object DecompressToObject(byte[] ary)
        {
            MemoryStream mem = new MemoryStream(ary);
            DeflateStream zip = new DeflateStream(mem, CompressionMode.Decompress);
            try
            {

                BinaryFormatter bf = new BinaryFormatter();
                object o1 = bf.Deserialize(zip);
                zip.Close();
                mem.Close();
                return o1;
            }
            catch (Exception)
            {
                zip.Close();
                mem.Close();
                return null;
            }
            
        }

        /// <summary>
        /// Serializes obj through a Deflate stream into memory and returns the compressed bytes.
        /// Returns null if serialization fails, for example when obj is not serializable.
        /// </summary>
        private byte[] CompressedToBytes(object obj)
        {
            MemoryStream mem = new MemoryStream();
            // leaveOpen is true so that closing zip does not also close mem, whose contents are
            // still needed.
            DeflateStream zip = new DeflateStream(mem, CompressionMode.Compress, true);
            try
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(zip, obj);
                // Closing zip flushes the final compressed block into mem. ToArray is called only
                // after this step, because bytes still buffered inside the DeflateStream would
                // otherwise be missing from the result.
                zip.Close();
                byte[] _rv = mem.ToArray();
                mem.Close();
                return _rv;
            }
            catch (Exception)
            {
                zip.Close();
                mem.Close();
                return null;
            }
        }
        /// <summary>
        /// 读取文本数据
        /// </summary>
        /// <param name="_file"></param>
        /// <returns></returns>
        public List<string> readtxtinfo(string _file)
        {
            List<string> _list = new List<string>();
            StreamReader _sr = null;
            try
            {
                _sr = new StreamReader(File.OpenRead(_file), Encoding.GetEncoding("GB2312"));
                while (!_sr.EndOfStream)
                {
                    _list.Add(_sr.ReadLine());
                }
                _sr.Close();
                // Cleared after closing so the finally block does not close the reader a second
                // time.
                _sr = null;
                return _list;
            }
            catch
            {
                return _list;
            }
            finally
            {
                if (_sr != null)
                {
                    _sr.Close();
                    _sr = null;
                }
            }

        }
        /// <summary>
        /// Returns the name unchanged, so GetData(string), SaveData(string, object) and
        /// SaveDataReturnLength use the caller's path as given.
        /// </summary>
        private string getFullFileName( string _filename)
        {
            return _filename;
        }

        /// <summary>
        /// 读取非文本文件数据
        /// </summary>
        /// <param name="strfilename"></param>
        /// <returns></returns>
        public byte[] GetFileByteSource(string strfilename)
        {
            try
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(strfilename);
                if (!fi.Exists)
                    return null;
                System.IO.FileStream fs = System.IO.File.OpenRead(strfilename);
                byte[] _filebyte = new byte[fs.Length];
                fs.Read(_filebyte, 0, (int)fs.Length);
                fs.Close();
                return _filebyte;
            }
            catch
            {
                
            }
            return null;
        }
        /// <summary>
        /// 读取文件长度
        /// </summary>
        /// <param name="strfilename"></param>
        /// <returns></returns>
        public long GetFileLength(string strfilename)
        {
            try
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(strfilename);
                if (!fi.Exists)
                    return 0;
                return fi.Length;
            }
            catch
            {

            }
            return 0;
        }

        /// <summary>
        /// 读取文件部分数据
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public byte[] GetFileBytePartSource(string strfilename, int offset, int count)
        {
            try
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(strfilename);
                if (!fi.Exists)
                    return null;
                System.IO.FileStream fs = System.IO.File.OpenRead(strfilename);
                fs.Position = offset;
                byte[] _filebyte = new byte[count];
                int readed = fs.Read(_filebyte, 0, count);
                fs.Close();
                if (readed < count) Array.Resize(ref _filebyte, readed);
                return _filebyte;
            }
            catch (Exception ex)
            {
                Debug.Write(ex); 
            }
            return null;
        }

        /// <summary>
        /// 用指定的压缩工具压缩文件
        /// </summary>
        /// <param name="rarexefile">压缩工具路径，全路径则包含可执行文件名</param>
        /// <param name="rarFilename">压缩文件</param>
        /// <param name="archfile">压缩生成文件</param>
        /// <returns></returns>
        public bool RarFile(string rarexefile,string rarFilename, string archfile)
        {
            try
            {
                // Splits on backslashes. For C:\data\app.exe, argument is app.exe and path is
                // C:\data\; the trailing backslash stays because only the last segment's length is
                // removed.
                string[] temp1 = rarFilename.Split(new char[] { '\\' });
                string path = rarFilename.Substring(0, rarFilename.Length - temp1[temp1.Length - 1].Length);
                string argument = temp1[temp1.Length - 1];
                // Any file whose name ends in rar.exe, compared case-insensitively, returns true
                // at once, without existence checks and without running the tool.
                if (argument.ToLower().EndsWith("rar.exe"))
                    return true;
                FileInfo fi = new FileInfo(rarexefile);
                if (!fi.Exists)
                    return false;
                fi = new FileInfo(rarFilename);
                if (!fi.Exists)
                    return false;

                Process p = new Process();
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;/*隐藏Rar窗口*/
                p.StartInfo.FileName = rarexefile;/*设置压缩工具*/
                p.StartInfo.WorkingDirectory = path;/*设置工作路径*/
                if (archfile.Trim().Equals(""))
                {
                    p.StartInfo.Arguments = "a \"" + argument + ".rar\" \"" + argument + "\"";/*设置压缩参数*/
                }
                else
                {
                    p.StartInfo.Arguments = "a \"" + archfile + "\" \"" + argument + "\"";/*设置压缩参数*/
                }
                p.Start();/*开始执行压缩*/
                p.WaitForExit();/*等待直到压缩完成*/
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// 解压缩文件
        /// </summary>
        /// <param name="rarFilename">带路径的文件名</param>
        /// <param name="_topath">解压缩目标路径</param>
        /// <returns>成功返回true，否则返回false</returns>
        public bool RarFile(string rarFilename, string _topath)
        {
            try
            {
                FileInfo fi = new FileInfo(System.AppDomain.CurrentDomain.BaseDirectory + "rar.exe");
                if (!fi.Exists)
                    return false;
                FileInfo rarfi = new FileInfo(rarFilename);
                if (!rarfi.Exists)
                    return false;

                Process p = new Process();
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;/*隐藏Rar窗口*/
                p.StartInfo.FileName = fi.FullName;/*设置解压缩工具*/
                p.StartInfo.WorkingDirectory = _topath;/*设置工作路径*/
                p.StartInfo.Arguments = "x \"" + rarFilename + "\" -y -v -r -o+";/*设置解压缩参数*/
                p.Start();/*开始执行解压缩*/
                p.WaitForExit();
                Thread.Sleep(1000);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// 用指定的压缩工具压缩文件夹
        /// </summary>
        /// <param name="rarexefile">压缩工具路径，全路径则包含可执行文件名</param>
        /// <param name="rarFilename">压缩文件夹</param>
        /// <param name="archfile">压缩生成文件</param>
        /// <returns></returns>
        public bool Rarpath(string rarexefile, string rarFilename, string archfile)
        {
            try
            {
                string[] temp1 = rarFilename.Split(new char[] { '\\' });
                string path = rarFilename.Substring(0, rarFilename.Length - temp1[temp1.Length - 1].Length);
                string argument = temp1[temp1.Length - 1];
                DirectoryInfo fi = new DirectoryInfo(rarFilename);
                if (!fi.Exists)
                    return false;
                FileInfo filefi = new FileInfo(rarexefile);
                if (!filefi.Exists)
                    return false;
                Process p = new Process();
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;/*隐藏Rar窗口*/
                p.StartInfo.FileName = rarexefile;/*设置压缩工具*/
                p.StartInfo.WorkingDirectory =path ;/*设置工作路径*/
                if (archfile.Trim().Equals(""))
                {
                    p.StartInfo.Arguments = " a \"" + argument + ".rar\" \"" + argument+"\"";/*设置压缩参数*/
                }
                else
                {
                    p.StartInfo.Arguments = " a -ap \"" + archfile + "\" \"" + argument + "\"";/*设置压缩参数*/
                }
                p.Start();/*开始执行压缩*/
                p.WaitForExit();/*等待直到压缩完成*/
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// 用指定的压缩工具压缩文件夹中的文件
        /// </summary>
        /// <param name="rarexefile">压缩工具路径，全路径则包含可执行文件名</param>
        /// <param name="rarFilename">压缩文件夹</param>
        /// <param name="_filefilter">文件过滤条件</param>
        /// <param name="archfile">压缩生成文件</param>
        /// <returns></returns>
        public bool Rarpathfiles(string rarexefile, string rarFilename, string _filefilter, string archfile)
        {
            try
            {
                string[] temp1 = rarFilename.Split(new char[] { '\\' });
                string path = rarFilename.Substring(0, rarFilename.Length - temp1[temp1.Length - 1].Length);
                string argument = temp1[temp1.Length - 1];
                DirectoryInfo fi = new DirectoryInfo(rarFilename);
                if (!fi.Exists)
                    return false;
                FileInfo filefi = new FileInfo(rarexefile);
                if (!filefi.Exists)
                    return false;
                
                Process p = new Process();
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;/*隐藏Rar窗口*/
                p.StartInfo.FileName = rarexefile;/*设置压缩工具*/
                p.StartInfo.WorkingDirectory = rarFilename;/*设置工作路径*/
                
                if (archfile.Trim().Equals(""))
                {
                    p.StartInfo.Arguments = " a \"" + argument + ".rar\" \"" + _filefilter + "\"";/*设置压缩参数*/
                }
                else
                {
                    p.StartInfo.Arguments = " a -ap \"" + archfile + "\" \"" + _filefilter + "\"";/*设置压缩参数*/
                }
                p.Start();/*开始执行压缩*/
                p.WaitForExit();/*等待直到压缩完成*/
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion 文件通用类接口
    }
}
