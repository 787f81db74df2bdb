using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SELVEZA.SharedLibrary.General.WindowsAPIs
{
    /// <summary>
    /// Header-control types and the native memory blocks that the imaging library hands out.
    /// A block comes from AllocBuffer, which records its size, so BufferSize and GlobalFreePtr work
    /// the same on every platform.
    /// </summary>
    public class WindowsHelper
    {
        /// <summary>HDITEM mask bits (no value is used).</summary>
        public enum W32_HDI
        {
        }

        /// <summary>HDITEM format bits (no value is used).</summary>
        public enum W32_HDF
        {
        }

        /// <summary>Header-control messages (no value is used).</summary>
        public enum W32_HDM
        {
        }

        /// <summary>WM_COPYDATA record.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CopyDataStruct
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        private static readonly Dictionary<IntPtr, int> blockSizes = new Dictionary<IntPtr, int>();

        /// <summary>
        /// Allocates a native block of size bytes whose size BufferSize can report.
        /// </summary>
        public static IntPtr AllocBuffer(int size)
        {
            IntPtr block = Marshal.AllocHGlobal(Math.Max(size, 1));
            lock (blockSizes)
                blockSizes[block] = size;
            return block;
        }

        /// <summary>
        /// Size in bytes of a block from AllocBuffer; 0 for a pointer it did not hand out.
        /// </summary>
        public static int BufferSize(IntPtr ptr)
        {
            lock (blockSizes)
            {
                int size;
                return blockSizes.TryGetValue(ptr, out size) ? size : 0;
            }
        }

        /// <summary>
        /// Frees a block from AllocBuffer; other pointers are left alone.
        /// </summary>
        public static void GlobalFreePtr(IntPtr ptr)
        {
            lock (blockSizes)
            {
                if (!blockSizes.Remove(ptr))
                    return;
            }
            Marshal.FreeHGlobal(ptr);
        }
    }

    public static class WindowsConstant
    {
        public const int GW_HWNDNEXT = 2;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ScrollInfoStruct
    {
        public int cbSize;
        public int fMask;
        public int nMin;
        public int nMax;
        public int nPage;
        public int nPos;
        public int nTrackPos;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct LVCOLUMN
    {
        public int mask;
        public int fmt;
        public int cx;
        public string pszText;
        public int cchTextMax;
        public int iSubItem;
        public int iImage;
        public int iOrder;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DRAWITEMSTRUCT
    {
        public int CtlType;
        public int CtlID;
        public int itemID;
        public int itemAction;
        public int itemState;
        public IntPtr hwndItem;
        public IntPtr hDC;
        public RECT rcItem;
        public IntPtr itemData;
    }
}
