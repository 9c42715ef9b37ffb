using System.IO;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace DraveRia
{
    /// <summary>
    /// Shows one decoded frame, such as a joiner's preview.
    /// </summary>
    public class ImageCanvas : Image
    {
        /// <summary>
        /// Shows the image the stream holds; a null stream clears the canvas.
        /// </summary>
        public void Render(ref MemoryStream stream)
        {
            if (stream == null)
            {
                Source = null;
                return;
            }
            BitmapImage frame = new BitmapImage();
            frame.BeginInit();
            frame.CacheOption = BitmapCacheOption.OnLoad;
            frame.StreamSource = stream;
            frame.EndInit();
            Source = frame;
        }
    }
}
