using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SELVEZA.SharedLibrary.General.WindowsAPIs
{
    /// <summary>
    /// Header-control constants and the native memory blocks that the imaging library hands out.
    /// A block comes from AllocBuffer, which records its size, so BufferSize and GlobalFreePtr work
    /// the same on every platform.
    /// </summary>
    public class WindowsHelper
    {
        /// <summary>HDITEM mask bits.</summary>
        [Flags]
        public enum W32_HDI
        {
            HDI_WIDTH = 0x0001,
            HDI_HEIGHT = HDI_WIDTH,
            HDI_TEXT = 0x0002,
            HDI_FORMAT = 0x0004,
            HDI_LPARAM = 0x0008,
            HDI_BITMAP = 0x0010,
            HDI_IMAGE = 0x0020,
            HDI_DI_SETITEM = 0x0040,
            HDI_ORDER = 0x0080,
            HDI_FILTER = 0x0100
        }

        /// <summary>HDITEM format bits.</summary>
        [Flags]
        public enum W32_HDF
        {
            HDF_LEFT = 0x0000,
            HDF_RIGHT = 0x0001,
            HDF_CENTER = 0x0002,
            HDF_JUSTIFYMASK = 0x0003,
            HDF_RTLREADING = 0x0004,
            HDF_SORTDOWN = 0x0200,
            HDF_SORTUP = 0x0400,
            HDF_IMAGE = 0x0800,
            HDF_BITMAP_ON_RIGHT = 0x1000,
            HDF_BITMAP = 0x2000,
            HDF_STRING = 0x4000,
            HDF_OWNERDRAW = 0x8000
        }

        /// <summary>Header-control messages.</summary>
        public enum W32_HDM
        {
            HDM_FIRST = 0x1200,
            HDM_GETITEMCOUNT = HDM_FIRST + 0,
            HDM_INSERTITEMA = HDM_FIRST + 1,
            HDM_DELETEITEM = HDM_FIRST + 2,
            HDM_GETITEMA = HDM_FIRST + 3,
            HDM_SETITEMA = HDM_FIRST + 4,
            HDM_LAYOUT = HDM_FIRST + 5,
            HDM_HITTEST = HDM_FIRST + 6,
            HDM_GETITEMRECT = HDM_FIRST + 7,
            HDM_SETIMAGELIST = HDM_FIRST + 8,
            HDM_GETIMAGELIST = HDM_FIRST + 9,
            HDM_INSERTITEMW = HDM_FIRST + 10,
            HDM_GETITEMW = HDM_FIRST + 11,
            HDM_SETITEMW = HDM_FIRST + 12,
            HDM_ORDERTOINDEX = HDM_FIRST + 15,
            HDM_CREATEDRAGIMAGE = HDM_FIRST + 16,
            HDM_GETORDERARRAY = HDM_FIRST + 17,
            HDM_SETORDERARRAY = HDM_FIRST + 18,
            HDM_SETHOTDIVIDER = HDM_FIRST + 19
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
