/*
 * Shows one picture in a window and lets the user step through, pan, zoom and rotate it. A picture
 * comes in through setResource, from a Uri or from a local path read fully into memory.
 * DisplayImage then sizes the window to fit the primary screen, centres it and resets the zoom.
 * _curindex tracks the picture's place in ParSend.Lstimage and is shared by the keyboard, mouse
 * and button handlers that call previousview and nextview. ParSend must be set before the first
 * setResource(string) call, or the index is never located and stepping starts from the list's
 * first entry. Dragging pans through the tlt transform, the wheel and zoom buttons scale through
 * sfr, and rotation turns imagerotate.
 */
using log4net;
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

namespace DRALEDEX.imcontrol.msginfo
{
    /// <summary>
    /// PhotoView.xaml 的交互逻辑
    /// </summary>
    public partial class PhotoView : Window
    {
        public PhotoView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set on any mouse button press over the image, not only the left one, and cleared on
        /// release or when the pointer leaves.
        /// </summary>
        bool isMouseLeftButtonDown = false;
        Point previousMousePoint = new Point(0, 0);
        private msgsend _parSend = null;
        /// <summary>
        /// -1 means the picture has not been found in ParSend.Lstimage; previousview then does
        /// nothing and nextview moves to index 0.
        /// </summary>
        private int _curindex = -1;
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Title = "图片浏览";
        }

        #region 键盘事件
        /// <summary>
        /// Left/Up and Right/Down share handlers, so either arrow pair steps through the list;
        /// stepping stops at the ends and does not wrap.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    {
                        this.Close();
                    }
                    break;
                case Key.Left:
                case Key.Up:
                    {
                        previousview();
                    }
                    break;
                case Key.Right:
                case Key.Down:
                    {
                        nextview();
                    }
                    break;
            }
        }
        #endregion
        public msgsend ParSend
        {
            get { return _parSend; }
            set { _parSend = value; }
        }
        /// <summary>
        /// Worked example on a 1920x1040 screen: a 3840x2160 image gives ratioH 0.481 and ratioW
        /// 0.5, so the window becomes about 1848x1040; an 800x600 image gives ratios above 1,
        /// clamped to 1, so the window is 800x600.
        /// </summary>
        private void DisplayImage(BitmapImage image)
        {
            //获取图片的实际宽高
            double widthImg = image.Width;
            double heightImg = image.Height;

            //屏幕可显示的宽高
            double height = System.Windows.SystemParameters.FullPrimaryScreenHeight;
            double width = System.Windows.SystemParameters.FullPrimaryScreenWidth;

            //获取可能的最小缩放比
            double ratioH = height / heightImg;
            double ratioW = width / widthImg;
            // Taking the smaller ratio makes both dimensions fit on screen while keeping the
            // aspect ratio.
            double minRatio = ratioH > ratioW ? ratioW : ratioH;

            //如果图片的宽高全小于屏幕的宽高，那么不对其进行缩放，除非在下一步手动缩放
            if (minRatio > 1)
                minRatio = 1;

            //依照等比调整窗体大小
            this.Width = widthImg * minRatio;
            this.Height = heightImg * minRatio;

            //根据屏幕大小，调整窗体启动坐标
            if (WindowState == System.Windows.WindowState.Normal)
            {
                // Only a normal window is repositioned; a maximized one keeps its place.
                this.Left = (width - this.Width) / 2;
                this.Top = (height - this.Height) / 2;
            }

            //加载图片源
            img.Source = image;


            //重置缩放
            sfr.CenterX = this.Width / 2;
            sfr.CenterY = this.Height / 2;
            // Every newly shown picture starts at 1.1 zoom around the window centre; the pan
            // offset in tlt and the rotation angle are not touched here and carry over.
            sfr.ScaleX = 1.1;
            sfr.ScaleY = 1.1;
        }

        /// <summary>
        /// Loads straight from the Uri and does not change _curindex; any failure, including a null
        /// uri, is caught and only written to the console.
        /// </summary>
        public void setResource(Uri uri)
        {
            try
            {
                if (uri.AbsoluteUri != null)
                {
                    BitmapImage imageSource = new BitmapImage(uri);
                    DisplayImage(imageSource);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// 将文件读到内存里处理，
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static BitmapImage ReadFileByteToBitmap(string filePath)
        {
            // The whole file is copied into a byte array and decoded from a MemoryStream, so the
            // file handle is released when the using block ends and the bitmap does not keep the
            // file open; on any error the method returns null.
            BitmapImage bitmapImg = new BitmapImage();
            try
            {

                using (BinaryReader stream = new BinaryReader(File.OpenRead(filePath)))
                {
                    FileInfo fi = new FileInfo(filePath);
                    // The length is cast to int, so the whole file must fit in one array.
                    byte[] fl = stream.ReadBytes((int)fi.Length);

                    stream.Close();
                    stream.Dispose();

                    bitmapImg.BeginInit();
                    bitmapImg.StreamSource = new MemoryStream(fl);
                    bitmapImg.EndInit();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("将头像复制到内存时出错：" + ex.Message);
                return null;
            }

            return bitmapImg;
        }

        /// <summary>
        /// If the lookup finds no match, _curindex stays -1. A relative path makes the Uri
        /// constructor throw. A null bitmap from ReadFileByteToBitmap makes DisplayImage throw on
        /// its Width. Both exceptions are caught and printed, and the current picture stays on
        /// screen.
        /// </summary>
        public void setResource(string localPath)
        {
            try
            {
                // The search runs only while the index is unset, so calls made from previousview
                // and nextview reuse the index they already moved. Matching uses exact,
                // case-sensitive string equality.
                if (ParSend != null && _curindex == -1)
                {
                    for (int i = 0; i < ParSend.Lstimage.Count; i++)
                    {
                        if (ParSend.Lstimage[i].LocalPath.Equals(localPath))
                        {
                            _curindex = i;
                            break;
                        }
                    }
                }
                Uri uri = new Uri(localPath, UriKind.Absolute);
                if (uri.AbsoluteUri != null)
                {
                    BitmapImage image = ReadFileByteToBitmap(localPath);
                    DisplayImage(image);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private void previousview()
        {
            // Requires _curindex > 0, so at the first picture, or before the index is known,
            // nothing happens.
            if (ParSend != null && ParSend.Lstimage.Count > 0 && _curindex > 0)
            {
                _curindex--;
                setResource(ParSend.Lstimage[_curindex].LocalPath);
            }
        }

        private void nextview()
        {
            // Stops at the last index; with three pictures, index 2 is the end.
            if (ParSend != null && ParSend.Lstimage.Count > 0 && _curindex < ParSend.Lstimage.Count - 1)
            {
                _curindex++;
                setResource(ParSend.Lstimage[_curindex].LocalPath);
            }
        }
        #region 鼠标
        private void img_MouseDown(object sender, MouseButtonEventArgs e)
        {
            isMouseLeftButtonDown = true;
            previousMousePoint = e.GetPosition(img);
            img.Cursor = Cursors.SizeAll;
        }

        private void img_MouseUp(object sender, MouseButtonEventArgs e)
        {
            isMouseLeftButtonDown = false;
            img.Cursor = Cursors.Arrow;
        }

        private void img_MouseLeave(object sender, MouseEventArgs e)
        {
            isMouseLeftButtonDown = false;
        }

        private void img_MouseMove(object sender, MouseEventArgs e)
        {
            if (isMouseLeftButtonDown)
            {
                img.Cursor = Cursors.SizeAll;
                Point point = e.GetPosition(img);
                tlt.X += (point.X - previousMousePoint.X);
                tlt.Y += (point.Y - previousMousePoint.Y);
            }

        }

        private void img_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A usual wheel notch has Delta 120, giving a step of 0.12. At a scale of 0.35, one
            // notch down reaches 0.23; after that, further zooming out is ignored, but zooming in
            // still works.
            double step = (double)e.Delta / 1000;
            if (sfr.ScaleX < 0.3 && sfr.ScaleY < 0.3 && e.Delta < 0)
            {
                return;
            }
            sfr.CenterX = img.ActualWidth / 2;
            sfr.CenterY = img.ActualHeight / 2;
            sfr.ScaleX += step;
            sfr.ScaleY += step;
        }
        #endregion

        #region 拖动窗体
        private void body_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held. Marking the event handled keeps the press from
            // bubbling further up.
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }

            e.Handled = true;
        }
        #endregion

        private void img_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        #region 最大 小化 缩放 回转
        private void btn_min_Click(object sender, RoutedEventArgs e)
        {
            // Fixed steps of 0.1, stopping below 0.3 like the wheel.
            double step = -0.1;
            // For example, 0.35 drops to 0.25, and the next click returns without change.
            if (sfr.ScaleX < 0.3 && sfr.ScaleY < 0.3)
            {
                return;
            }
            sfr.CenterX = img.ActualWidth / 2;
            sfr.CenterY = img.ActualHeight / 2;
            sfr.ScaleX += step;
            sfr.ScaleY += step;
        }

        #region 关闭
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
        }
        #endregion


        private void btn_max_Click(object sender, RoutedEventArgs e)
        {
            // No upper limit is checked, so repeated clicks keep enlarging.
            double step = 0.1;
            sfr.CenterX = img.ActualWidth / 2;
            sfr.CenterY = img.ActualHeight / 2;
            sfr.ScaleX += step;
            sfr.ScaleY += step;
        }
        #endregion
        #region 显示控件
        /// <summary>
        /// Hovering over the side regions reveals the next and previous buttons; leaving hides them
        /// again.
        /// </summary>
        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            btnNext.Visibility = Visibility.Visible;
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            btnNext.Visibility = Visibility.Hidden;
        }

        private void GridPre_MouseEnter(object sender, MouseEventArgs e)
        {
            btnPre.Visibility = Visibility.Visible;
        }

        private void GridPre_MouseLeave(object sender, MouseEventArgs e)
        {
            btnPre.Visibility = Visibility.Hidden;
        }
        #endregion

        #region 回旋
        private void btn_Rotate_Click(object sender, RoutedEventArgs e)
        {
            // Turns by 90 degrees about the image centre; the angle keeps growing (90, 180, 270,
            // 360…) rather than wrapping.
            imagerotate.CenterX = img.ActualWidth / 2;
            imagerotate.CenterY = img.ActualHeight / 2;
            imagerotate.Angle = imagerotate.Angle + 90;
        }
        #endregion

        #region 保存
        private void btn_Save_Click(object sender, RoutedEventArgs e)
        {
        }
        #endregion


        /// <summary>
        /// Any mouse button pressed on this region steps back, and on the region handled below
        /// steps forward.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            previousview();
        }

        private void Grid_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            nextview();
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            nextview();
        }

        private void btnPre_Click(object sender, RoutedEventArgs e)
        {
            previousview();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // When maximized, the image element takes the bitmap's own size instead of the
            // window-fitted size.
            if (WindowState == WindowState.Maximized && img.Source != null)
            {
                img.Width = img.Source.Width;
                img.Height = img.Source.Height;
            }
        }
    }
}
