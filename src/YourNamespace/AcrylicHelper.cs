/*
 * Applies a window accent effect through user32: EnableAcrylic packs an AccentPolicy into a block
 * of unmanaged memory, points a WindowCompositionAttributeData at it and hands that to
 * SetWindowCompositionAttribute, then frees the block.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace YourNamespace
{
    public static class AcrylicHelper
    {
        [DllImport("user32.dll")]
        private static extern int SetWindowCompositionAttribute(IntPtr hwnd, ref WindowCompositionAttributeData data);

        /// <summary>
        /// Applies an accent effect through the undocumented SetWindowCompositionAttribute. The
        /// window needs a handle already, meaning it has been shown or had EnsureHandle called;
        /// otherwise Handle is zero. Accent state 0 turns the effect off again.
        /// </summary>
        public static void EnableAcrylic(Window window, int accentState = 2)
        {
            if (window == null)
            {
                throw new ArgumentNullException("window");
            }

            // 获取窗口的句柄
            WindowInteropHelper windowInteropHelper = new WindowInteropHelper(window);

            // 设置CompositionAttribute
            int accentFlags = 0x0003;
            AccentPolicy accentPolicy = new AccentPolicy
            {
                nAccentState = accentState,
                nFlags = accentFlags,
                nAnimationId = 0,
                nColor = 0x990000 // 使用期望的颜色值
            };

            // The block is sized from the marshalled struct, four 32-bit ints, so 16 bytes, and
            // that same size is reported in SizeOfData below.
            int accentStructSize = Marshal.SizeOf(accentPolicy);
            IntPtr accentPtr = Marshal.AllocHGlobal(accentStructSize);
            // fDeleteOld is false because the newly allocated block holds no earlier structure
            // that would need releasing.
            Marshal.StructureToPtr(accentPolicy, accentPtr, false);

            WindowCompositionAttributeData data = new WindowCompositionAttributeData
            {
                Attribute = 19, // CompositionAttribute.AccentPolicy
                SizeOfData = accentStructSize,
                Data = accentPtr
            };

            // The unmanaged block has to stay alive until this call returns, which is why
            // FreeHGlobal comes only after it.
            SetWindowCompositionAttribute(windowInteropHelper.Handle, ref data);
            Marshal.FreeHGlobal(accentPtr);
        }

        /// <summary>
        /// Sequential layout keeps the marshalled field order as written: state, flags, color,
        /// animation id.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct AccentPolicy
        {
            public int nAccentState;
            public int nFlags;
            public int nColor;
            public int nAnimationId;
        }

        /// <summary>
        /// Passed by ref, so the native side reads the attribute id, the pointer to the accent
        /// block and its byte size in this field order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WindowCompositionAttributeData
        {
            public int Attribute;
            public IntPtr Data;
            public int SizeOfData;
        }
    }
}
