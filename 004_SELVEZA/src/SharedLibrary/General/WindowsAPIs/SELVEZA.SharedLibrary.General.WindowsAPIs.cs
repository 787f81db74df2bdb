/*
 * Managed copies of Win32 structures for window-procedure hooks, header-control items, hit tests,
 * layout and notifications, and for window rectangles and positions. Without a StructLayout
 * attribute, C# lays these structs out sequentially, so the field order must match the native
 * definitions. The nint fields follow the pointer size of the process.
 */
namespace SELVEZA.SharedLibrary.General.WindowsAPIs
{
    /// <summary>
    /// lparam comes before wparam as in the native layout, and swapping the two would mix up the
    /// message arguments.
    /// </summary>
    public struct CWPSTRUCT
    {
        public nint lparam;
        public nint wparam;
        public int message;
        public nint hwnd;
    }
    public struct HDHITTESTINFO
    {
        public System.Drawing.Point pt;
        public uint flags;
        public int iItem;
    }
    /// <summary>
    /// Following header-control rules, mask selects which of the remaining fields are valid for a
    /// get or set call.
    /// </summary>
    public struct HDITEM
    {
        public WindowsHelper.W32_HDI mask;
        public int cxy;
        public string pszText;
        public nint hbm;
        public int cchTextMax;
        public WindowsHelper.W32_HDF fmt;
        public nint lParam;
        public int iImage;
        public int iOrder;
        public uint type;
        public nint pvFilter;
    }
    public struct HDLAYOUT
    {
        public nint prc;
        public nint pwpos;
    }
    public struct HDTEXTFILTER
    {
        public string pszText;
        public int cchTextMax;
    }
    /// <summary>
    /// NMHDR is the first field here and in NMHEADER, so a notification's lParam can be read as an
    /// NMHDR first, and its code then selects the full structure.
    /// </summary>
    public struct NMHDDISPINFO
    {
        public SELVEZA.SharedLibrary.General.WindowsAPIs.NMHDR hdr;
        public int iItem;
        public WindowsHelper.W32_HDI mask;
        public string pszText;
        public int cchTextMax;
        public int iImage;
        public nint lParam;
    }
    public struct NMHDR
    {
        public nint hwndFrom;
        public nint idFrom;
        public int code;
    }
    public struct NMHEADER
    {
        public SELVEZA.SharedLibrary.General.WindowsAPIs.NMHDR hdr;
        public int iItem;
        public int iButton;
        public nint pitem;
    }
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }
    public struct WINDOWPOS
    {
        public nint hwnd;
        public nint hwndAfter;
        public int x;
        public int y;
        public int cx;
        public int cy;
        public uint flags;
    }
}
