/*
 * WPF binding converter that turns a user id string into an ImageBrush for display. A null or
 * non-string value yields a brush with no image; ConvertBack is not supported and throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

using DRALEDEX.commcs;

namespace DRALEDEX.comm
{
    public class ImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ImageBrush ib = new ImageBrush();
            JXHeadImgTask headTask = new JXHeadImgTask();
            if (value != null)
            {
                if (value is string)
                {
                    String id = value.ToString();
                    headTask.OnFinish += new JXBaseTask.JXHandle(() =>
                    {
                    });
                    // GetHeadImg returns its image at once, so the brush is filled before Convert
                    // returns.
                    ib.ImageSource = headTask.GetHeadImg(id);
                }
            }
            return ib;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw null;
        }
    }
}
