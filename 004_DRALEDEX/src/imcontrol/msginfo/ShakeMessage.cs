using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DRALEDEX.imcontrol.msginfo
{
    /// <summary>A notice in the middle of a conversation, such as a member joining a room.</summary>
    public class ShakeMessage : Border
    {
        private readonly TextBlock _text = new TextBlock { Foreground = Brushes.White, FontSize = 11, TextWrapping = TextWrapping.Wrap };

        public ShakeMessage()
        {
            Background = new SolidColorBrush(Color.FromRgb(0xBD, 0xBD, 0xBD));
            CornerRadius = new CornerRadius(3);
            Padding = new Thickness(6, 2, 6, 2);
            Child = _text;
        }

        public string prompt
        {
            get { return _text.Text; }
            set { _text.Text = value; }
        }
    }

    /// <summary>Declared for ElneVikCell's field; no cell shows video here.</summary>
    public class MediaView
    {
    }

    /// <summary>Declared for ElneVikCell's field; no cell shows animated images here.</summary>
    public class GifImage
    {
    }
}
