namespace Alvavex.Wrappers
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The user32 calls and the COPYDATASTRUCT used to hand files to the running instance.
    /// </summary>
    public static class User32Utils
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Copies the structure into newly allocated global memory; FreePtr releases it.
        /// </summary>
        public static IntPtr StructAlloc<T>(T Structure) where T : struct
        {
            IntPtr Ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(T)));
            Marshal.StructureToPtr(Structure, Ptr, false);
            return Ptr;
        }

        /// <summary>
        /// Frees global memory and clears the pointer; a zero pointer is left alone.
        /// </summary>
        public static void FreePtr(ref IntPtr Ptr)
        {
            if (Ptr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(Ptr);
                Ptr = IntPtr.Zero;
            }
        }
    }
}
