// Stands in for Telerik UI for WPF: a bitmap decoded from a stream, editable as a WriteableBitmap.
using System.IO;
using System.Windows.Media.Imaging;

namespace Telerik.Windows.Media.Imaging
{
    public class RadBitmap
    {
        public RadBitmap(Stream stream)
        {
            var decoded = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            Bitmap = new WriteableBitmap(decoded);
        }

        public WriteableBitmap Bitmap { get; }
    }
}
