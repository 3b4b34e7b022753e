namespace CaltaVex.Classes
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The win 32 api.
    /// </summary>
    internal class Win32Api
    {
        #region Constants

        /// <summary>
        /// The srccopy.
        /// </summary>
        public const int SRCCOPY = 0x00CC0020;

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// The bit blt.
        /// </summary>
        /// <param name="hdcDest">
        /// The hdc dest.
        /// </param>
        /// <param name="xDest">
        /// The x dest.
        /// </param>
        /// <param name="yDest">
        /// The y dest.
        /// </param>
        /// <param name="wDest">
        /// The w dest.
        /// </param>
        /// <param name="hDest">
        /// The h dest.
        /// </param>
        /// <param name="hdcSource">
        /// The hdc source.
        /// </param>
        /// <param name="xSrc">
        /// The x src.
        /// </param>
        /// <param name="ySrc">
        /// The y src.
        /// </param>
        /// <param name="dwRop">
        /// The dw rop.
        /// </param>
        /// <returns>
        /// The System.Boolean.
        /// </returns>
        [DllImport("gdi32.dll")]
        public static extern bool BitBlt(
            IntPtr hdcDest, 
            int xDest, 
            int yDest, 
            int wDest, 
            int hDest, 
            IntPtr hdcSource, 
            int xSrc, 
            int ySrc, 
            int dwRop);

        /// <summary>
        /// The create compatible bitmap.
        /// </summary>
        /// <param name="hdc">
        /// The hdc.
        /// </param>
        /// <param name="nWidth">
        /// The n width.
        /// </param>
        /// <param name="nHeight">
        /// The n height.
        /// </param>
        /// <returns>
        /// The System.IntPtr.
        /// </returns>
        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int nWidth, int nHeight);

        /// <summary>
        /// The create compatible dc.
        /// </summary>
        /// <param name="hdc">
        /// The hdc.
        /// </param>
        /// <returns>
        /// The System.IntPtr.
        /// </returns>
        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

        /// <summary>
        /// The delete object.
        /// </summary>
        /// <param name="hObject">
        /// The h object.
        /// </param>
        /// <returns>
        /// The System.Boolean.
        /// </returns>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// The get dc.
        /// </summary>
        /// <param name="hwnd">
        /// The hwnd.
        /// </param>
        /// <returns>
        /// The System.IntPtr.
        /// </returns>
        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(IntPtr hwnd);

        /// <summary>
        /// The get desktop window.
        /// </summary>
        /// <returns>
        /// The System.IntPtr.
        /// </returns>
        [DllImport("user32.dll", SetLastError = false)]
        public static extern IntPtr GetDesktopWindow();

        /// <summary>
        /// The release dc.
        /// </summary>
        /// <param name="hwnd">
        /// The hwnd.
        /// </param>
        /// <param name="dc">
        /// The dc.
        /// </param>
        /// <returns>
        /// The System.Int32.
        /// </returns>
        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hwnd, IntPtr dc);

        /// <summary>
        /// The select object.
        /// </summary>
        /// <param name="hdc">
        /// The hdc.
        /// </param>
        /// <param name="bmp">
        /// The bmp.
        /// </param>
        /// <returns>
        /// The System.IntPtr.
        /// </returns>
        [DllImport("gdi32.dll")]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr bmp);

        #endregion
    }
}
