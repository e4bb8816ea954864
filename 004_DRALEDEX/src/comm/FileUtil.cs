using System.IO;
using System.Windows.Media.Imaging;
using DRALEDEX.imcontrol.msginfo;

namespace DRALEDEX.comm
{
    public static class FileUtil
    {
        public static BitmapImage ReadFileByteToBitmap(string path)
        {
            return PhotoView.ReadFileByteToBitmap(path);
        }

        public static bool checkFileExists(string path)
        {
            return File.Exists(path);
        }
    }
}
