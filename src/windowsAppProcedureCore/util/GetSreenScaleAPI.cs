using System;
using System.Runtime.InteropServices;

namespace windowsAppProcedureCore.util
{
    public static class GetSreenScaleAPI
    {
        private const int VERTRES = 10;
        private const int DESKTOPVERTRES = 117;

        [DllImport("user32.dll")]
        private static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        /// <summary>
        /// The primary screen's scale, physical over logical height, rounded to two decimals.
        /// </summary>
        public static float GetSreenScale()
        {
            IntPtr hdc = GetDC(IntPtr.Zero);
            int logicalHeight = GetDeviceCaps(hdc, VERTRES);
            int physicalHeight = GetDeviceCaps(hdc, DESKTOPVERTRES);
            ReleaseDC(IntPtr.Zero, hdc);
            return (float)Math.Round((double)physicalHeight / logicalHeight, 2);
        }
    }
}
