/*
 * Wraps the user32 calls that list top-level windows, map a window to its owning process, read its
 * title, class name and style, and post it a message. The structs and enums mirror the native
 * types and constants these calls take, and the public wrappers turn the buffer-filling calls into
 * plain strings and arrays.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace SkypeSedator
{
    /// <summary>
    /// The user32 calls that find, read and close the client's top-level windows.
    /// </summary>
    public static class NativeMethods
    {
        /// <summary>
        /// Edges are in screen pixels, so width is Right - Left: Left 100 and Right 500 give 400.
        /// </summary>
        [StructLayout( LayoutKind.Sequential )]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// Field order and sizes follow the native WINDOWINFO, since the sequential layout is what
        /// lets GetWindowInfo fill it in place.
        /// </summary>
        [StructLayout( LayoutKind.Sequential )]
        public struct WINDOWINFO
        {
            public uint cbSize;
            public RECT rcWindow;
            public RECT rcClient;
            public uint dwStyle;
            public uint dwExStyle;
            public uint dwWindowStatus;
            public uint cxWindowBorders;
            public uint cyWindowBorders;
            public ushort atomWindowType;
            public ushort wCreatorVersion;
        }

        [Flags]
        public enum WindowStyles : uint
        {
            WS_VISIBLE = 0x10000000
        }

        public enum WM
        {
            SYSCOMMAND = 0x0112
        }

        public enum MenuSysCommand
        {
            SC_CLOSE = 0xF060
        }

        /// <summary>
        /// EnumWindows calls this once per window, and returning false ends the enumeration early.
        /// </summary>
        delegate bool EnumWindowsProc( IntPtr hWnd, IntPtr lParam );

        [DllImport( "user32.dll" )]
        [return: MarshalAs( UnmanagedType.Bool )]
        static extern bool EnumWindows( EnumWindowsProc lpEnumFunc, IntPtr lParam );

        [DllImport( "user32.dll", CharSet = CharSet.Auto )]
        [return: MarshalAs( UnmanagedType.Bool )]
        public static extern bool PostMessage( IntPtr hWnd, int Msg, int wParam, int lParam );

        [DllImport( "user32.dll" )]
        public static extern uint GetWindowThreadProcessId( IntPtr hWnd, out int lpdwProcessId );

        [DllImport( "user32.dll", CharSet = CharSet.Auto )]
        static extern int GetWindowText( IntPtr hWnd, StringBuilder lpString, int nMaxCount );

        [DllImport( "user32.dll", CharSet = CharSet.Auto )]
        static extern int GetClassName( IntPtr hWnd, StringBuilder lpClassName, int nMaxCount );

        [DllImport( "user32.dll" )]
        [return: MarshalAs( UnmanagedType.Bool )]
        public static extern bool GetWindowInfo( IntPtr hwnd, out WINDOWINFO pwi );

        public static IntPtr[] GetToplevelWindows()
        {
            List<IntPtr> windowHandles = new List<IntPtr>();
            // EnumWindows runs the callback for every window before it returns, so the list is
            // complete when it is copied. Returning true keeps the enumeration going.
            EnumWindows( ( hWnd, lParam ) => { windowHandles.Add( hWnd ); return true; }, IntPtr.Zero );
            return windowHandles.ToArray();
        }

        public static string GetWindowText( IntPtr hWnd )
        {
            StringBuilder text = new StringBuilder( 256 );
            // The 256-character buffer includes the terminator, so titles longer than 255
            // characters are cut. A failed call leaves the builder empty, which yields an empty
            // string.
            GetWindowText( hWnd, text, text.Capacity );
            return text.ToString();
        }

        public static string GetClassName( IntPtr hWnd )
        {
            StringBuilder className = new StringBuilder( 256 );
            // The buffer and truncation are the same as in GetWindowText.
            GetClassName( hWnd, className, className.Capacity );
            return className.ToString();
        }
    }
}
