// Stands in for Telerik UI for WPF: the image editor, showing its RadBitmap in a WPF Image.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Media.Imaging;

namespace Telerik.Windows.Controls
{
    public class RadImageEditor : ContentControl
    {
        /// <summary>
        /// The stub only shows the bitmap, stretched uniformly; Telerik's editor also edits and
        /// zooms it.
        /// </summary>
        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register(nameof(Image),
            typeof(RadBitmap), typeof(RadImageEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((RadImageEditor)d).Content = new System.Windows.Controls.Image
                {
                    Source = ((RadBitmap)e.NewValue)?.Bitmap,
                    Stretch = Stretch.Uniform
                }));

        public RadBitmap Image
        {
            get => (RadBitmap)GetValue(ImageProperty);
            set => SetValue(ImageProperty, value);
        }
    }
}
