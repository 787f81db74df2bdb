/*
 * Declares P/Invoke entry points into kernel32, user32 and msvcrt40 for global and local memory
 * handles, raw memory copies, message sending and posting, scroll bar state, system menu editing,
 * window enumeration and window text. The class holds no state, and every member is a static
 * extern called directly. SendMessage and PostMessage have many overloads that differ only in how
 * the handle, message and parameters are marshaled: raw IntPtr values, a structure by reference,
 * or a string as an ANSI LPStr. A caller picks the overload that matches the argument layout the
 * message expects.
 */
#region Using

using SELVEZA.SharedLibrary.General;

using System;
using System.Runtime.InteropServices;
using System.Text;

#endregion

namespace SELVEZA.SharedLibrary.General.WindowsAPIs
{
	/// <summary>
	/// Internal APIs.
	/// </summary>
	public class WindowsInvoke
    {
        /// <summary>
        /// The Global functions are declared StdCall and the msvcrt memory functions Cdecl, while the
        /// user32 functions use the default calling convention.
        /// </summary>
        [DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Ansi,
             CallingConvention = CallingConvention.StdCall)]
        public static extern int GlobalSize(IntPtr hMem);

        /// <summary>
        /// Returns IntPtr.Zero when the handle is freed, or the same handle when it is not.
        /// </summary>
        [DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr GlobalFree(IntPtr hMem);

        /// <summary>
        /// Decrements the lock count of a global handle, and returns nonzero while the block is
        /// still locked.
        /// </summary>
        [DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Ansi,
             CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr GlobalUnlock(IntPtr hMem);

        /// <summary>
        /// Maps a pointer to a locked global block back to the handle that owns it.
        /// </summary>
        [DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr GlobalHandle(IntPtr pMem);

        /// <summary>
        /// Takes raw pointers, so callers need an unsafe context; it copies correctly even when the
        /// source and destination overlap.
        /// </summary>
        [DllImport("msvcrt40.dll", ExactSpelling = true, CharSet = CharSet.Ansi,
             CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void* memmove(void* pDest, void* pSrc, uint size);

        /// <summary>
        /// Works on IntPtr addresses; unlike memmove, the two regions must not overlap.
        /// </summary>
        [DllImport("msvcrt40.dll", ExactSpelling = true, CharSet = CharSet.Ansi,
             CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr memcpy(IntPtr pDest, IntPtr pSrc, uint size);
        
        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error read the Win32 error code after this call.
        /// </summary>
        [DllImport("User32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);


        /// <summary>
        /// HandleRef keeps the object that owns the window handle alive until the call returns.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(HandleRef hWnd, uint Msg, IntPtr wParam,
           IntPtr lParam);

        
        /// <summary>
        /// The RECT is passed by reference, so the window can fill it in before the call returns.
        /// </summary>
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg,
           Int32 wParam, ref RECT r);

        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern Int32 SendMessage(IntPtr hWnd, Int32 msg,
           Int32 wParam, ref HDHITTESTINFO hti);

        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern Int32 SendMessage(IntPtr hWnd, int msg,
           Int32 wParam, ref HDLAYOUT hdl);

        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern Int32 SendMessage(IntPtr hWnd, Int32 msg,
           Int32 wParam, ref HDITEM hdi);

        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern Int32 SendMessage(IntPtr hWnd, Int32 msg,
           Int32 wParam, ref LVCOLUMN lvc);

        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern Int32 SendMessage(IntPtr hWnd, Int32 msg,
           Int32 wParam, ref DRAWITEMSTRUCT dis);

        /// <summary>
        /// The W32_HDM enum is passed as its underlying integer value.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, WindowsHelper.W32_HDM msg,
                                              int wParam, int lParam);

        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, WindowsHelper.W32_HDM msg,
                                             int wParam, ref HDITEM hditem);

        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, WindowsHelper.W32_HDM msg,
                                                            int wParam, ref RECT rect);

        /// <summary>
        /// The string is marshaled as a null-terminated ANSI copy that exists only for the duration
        /// of the call.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern Int32 SendMessage(Int32 hWnd, Int32 Msg, Int32 wParam,
                                               [MarshalAs(UnmanagedType.LPStr)] string lParam);

        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, IntPtr wParam,
                                                     ref WindowsHelper.CopyDataStruct lParam);

        /// <summary>
        /// PostMessage queues the message and returns at once, without waiting for the target
        /// window to process it.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam,
                                                        IntPtr lParam);

        [DllImport("User32.dll", SetLastError = true)]
        public static extern bool PostMessage(Int32 hWnd, Int32 Msg, Int32 wParam,
                                               [MarshalAs(UnmanagedType.LPStr)] string lParam);

        [DllImport("user32.dll")]
        public static extern int PostMessage(IntPtr hWnd, int Msg, IntPtr wParam,
                                                            ref WindowsHelper.CopyDataStruct lParam);



        /// <summary>
        /// Under Win32 rules, the structure's size and mask fields must be set before the call to
        /// say which values to return.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern int GetScrollInfo(IntPtr hWnd, int fnBar, ref ScrollInfoStruct lpScrollInfo);

        /// <summary>
        /// The structure is passed by reference but marshaled in only; passing true for fRedraw
        /// repaints the scroll bar.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern int SetScrollInfo(IntPtr hwnd, int fnBar, [In] ref ScrollInfoStruct lpScrollInfo, bool fRedraw);

        /// <summary>
        /// The flag selects the allocation options, and a block from LocalAlloc must be released
        /// with LocalFree.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr LocalAlloc(int flag, int size);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr LocalFree(IntPtr p);

        /// <summary>
        /// Passing false for bRevert returns the window menu handle for editing; passing true
        /// resets the menu to its default.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll")]
        public static extern int GetMenuItemCount(IntPtr hMenu);

        [DllImport("user32.dll")]
        public static extern bool DrawMenuBar(IntPtr hWnd);

        /// <summary>
        /// After a menu item is removed, DrawMenuBar repaints the menu bar so the change shows.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool RemoveMenu(IntPtr hMenu, uint uPosition, uint uFlags);

        [DllImport("user32.dll")]
        public static extern int GetTopWindow(IntPtr hwnd);

        /// <summary>
        /// wFlag picks which related window is returned, such as the next sibling in z-order.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int GetWindow(IntPtr hwnd, int wFlag);

        [DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr hwnd);

        /// <summary>
        /// The text is written into lpString, whose capacity must be at least cch - 1 characters.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int GetWindowTextA(IntPtr hwnd, StringBuilder lpString, int cch);
    }
}
