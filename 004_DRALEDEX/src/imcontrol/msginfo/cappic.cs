/*
 * Lets the user cut a rectangle out of a picture of the primary screen. capImage copies the screen
 * into _screen and paints it as the canvas background. Pressing the left button records _start and
 * captures the mouse, moving redraws _selection through place, and releasing calls finish. finish
 * scales the rectangle to screen pixels, clips it, raises onPicOver with a copy of that part and
 * closes the window. capImage must run before a drag ends, because finish reads _screen. A right
 * click or Esc closes the window without raising the event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using DRALEDEX.commcs;
using Bitmap = System.Drawing.Bitmap;
using Point = System.Windows.Point;

namespace DRALEDEX.imcontrol.msginfo
{
    /// <summary>
    /// A screen capture: capImage grabs the screen, the window shows it, the user drags a
    /// rectangle, and onPicOver hands that part over. Esc or a right click cancels.
    /// </summary>
    public class cappic : Window
    {
        public delegate void PicOver(Bitmap _bitmap);
        public event PicOver onPicOver;

        private Bitmap _screen;
        private readonly Canvas _canvas = new Canvas();
        private readonly Rectangle _selection = new Rectangle { Stroke = Brushes.DeepSkyBlue, StrokeThickness = 2, Fill = new SolidColorBrush(Color.FromArgb(0x30, 0xFF, 0xFF, 0xFF)) };
        /// <summary>
        /// Null while no drag is in progress, so MouseMove and finish then do nothing.
        /// </summary>
        private Point? _start;

        public cappic()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            Topmost = true;
            Cursor = Cursors.Cross;
            Content = _canvas;
            _canvas.Children.Add(_selection);
            // Capturing the mouse keeps move and release events coming when the pointer leaves the
            // window.
            MouseLeftButtonDown += (s, e) => { _start = e.GetPosition(_canvas); CaptureMouse(); };
            MouseMove += (s, e) => { if (_start != null) place(_start.Value, e.GetPosition(_canvas)); };
            MouseLeftButtonUp += (s, e) => finish(e.GetPosition(_canvas));
            MouseRightButtonUp += (s, e) => Close();
            KeyDown += (s, e) => { if (e.Key == Key.Escape) Close(); };
        }

        /// <summary>Takes a picture of the whole primary screen and shows it as the window's background.</summary>
        public void capImage()
        {
            var bounds = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            _screen = new Bitmap(bounds.Width, bounds.Height);
            using (var g = System.Drawing.Graphics.FromImage(_screen))
                g.CopyFromScreen(bounds.Left, bounds.Top, 0, 0, bounds.Size);
            _canvas.Background = new ImageBrush(_screen.convertBitmapToBitmapImage());
        }

        private void place(Point a, Point b)
        {
            // Corners are normalized so that dragging up and left works. From (100,80) to (40,30),
            // the rectangle gets left 40, top 30, width 60 and height 50.
            Canvas.SetLeft(_selection, Math.Min(a.X, b.X));
            Canvas.SetTop(_selection, Math.Min(a.Y, b.Y));
            _selection.Width = Math.Abs(a.X - b.X);
            _selection.Height = Math.Abs(a.Y - b.Y);
        }

        private void finish(Point end)
        {
            if (_start == null) return;
            ReleaseMouseCapture();
            // The window covers the screen, so its units scale to the screen's pixels.
            double sx = _screen.Width / ActualWidth, sy = _screen.Height / ActualHeight;
            // With a 1920-pixel-wide screen and an ActualWidth of 1280, sx is 1.5, so canvas x 100
            // becomes pixel 150. The int casts truncate.
            var area = new System.Drawing.Rectangle(
                (int)(Math.Min(_start.Value.X, end.X) * sx), (int)(Math.Min(_start.Value.Y, end.Y) * sy),
                (int)(Math.Abs(_start.Value.X - end.X) * sx), (int)(Math.Abs(_start.Value.Y - end.Y) * sy));
            _start = null;
            // Intersecting cuts off any part beyond the bitmap. A click without a drag gives width
            // 0, so nothing is raised and the window just closes.
            area.Intersect(new System.Drawing.Rectangle(0, 0, _screen.Width, _screen.Height));
            if (area.Width > 0 && area.Height > 0)
                onPicOver?.Invoke(_screen.Clone(area, _screen.PixelFormat));
            Close();
        }
    }
}
