using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace CaltaVex.Classes
{
    /// <summary>
    /// Takes a picture of the whole desktop, every monitor included.
    /// </summary>
    public static class ScreenshotHelper
    {
        /// <summary>
        /// Copies the virtual screen and returns it as JPEG bytes.
        /// </summary>
        public static byte[] PrintScreenToJpeg()
        {
            // Virtual-screen coordinates can be negative when a monitor sits left of or above the
            // primary one.
            var bounds = SystemInformation.VirtualScreen;
            using (var bitmap = new Bitmap(bounds.Width, bounds.Height))
            using (var stream = new MemoryStream())
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.CopyFromScreen(bounds.Left, bounds.Top, 0, 0, bounds.Size);
                }

                bitmap.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }
    }
}
