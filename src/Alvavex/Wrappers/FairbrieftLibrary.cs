/*
 * Loads a native library once per process and calls its exports through delegates built from
 * addresses looked up by name. The Instance getter picks the DLL name from the running assembly's
 * file name and bitness, and the constructor resolves all exports up front. Each wrapper then
 * turns the stored address into a delegate on every call and passes handles and strings through
 * unchanged. FairbrieftJob keeps one job handle and goes through these wrappers for create, set,
 * get, execute and free.
 */
namespace Alvavex.Wrappers
{
    using System;
    using System.Runtime.InteropServices;
    using System.IO;
    using System.Reflection;
    using System.Text;

    /// <summary>
    /// Loads the native letter-service client library once per process and calls its exports
    /// through delegates built from raw function pointers, like TextToolboxLibrary.
    /// </summary>
    public class FairbrieftLibrary
    {
        #region Static Native Methods
        /// <summary>
        /// CharSet.Auto makes the marshaller call the wide-character LoadLibraryW and FreeLibrary
        /// on Windows.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern IntPtr LoadLibrary(string name);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// GetProcAddress exists only in an ANSI form, so export names are passed as ANSI strings.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
        static extern IntPtr GetProcAddress(IntPtr hModule, string name);
        #endregion

        #region Singleton
        /// <summary>
        /// Created on first use of Instance and held for the rest of the process.
        /// </summary>
        private static FairbrieftLibrary LibraryInstance = null;
        public static FairbrieftLibrary Instance
        {
            get
            {
                // The suffix is taken from this assembly's file name as in TextToolboxLibrary:
                // "App_x.exe" gives "_x".
                if (LibraryInstance == null)
                {
                    string suffix = "";
                    // CodeBase is a file URI, so its escaped path is unescaped before taking the
                    // file name.
                    var entryAssemblyName = Path.GetFileName(Uri.UnescapeDataString(new UriBuilder(Assembly.GetExecutingAssembly().CodeBase).Path));
                    var underscoreIndex = entryAssemblyName.IndexOf('_');
                    if (underscoreIndex > 0)
                    {
                        // For "App_x.exe" the underscore is at 3 and the next dot at 5, so
                        // Substring(3, 2) gives "_x". An underscore at index 0 is not used as a
                        // suffix.
                        suffix = entryAssemblyName.Substring(underscoreIndex, entryAssemblyName.IndexOf('.', underscoreIndex) - underscoreIndex);
                    }
                    LibraryInstance = new FairbrieftLibrary(suffix);
                }
                return LibraryInstance;
            }
        }
        #endregion
        private IntPtr LibraryHandle = IntPtr.Zero;

        private IntPtr FunctionJobCreate = IntPtr.Zero;
        private IntPtr FunctionJobFree = IntPtr.Zero;
        private IntPtr FunctionJobGetProperty = IntPtr.Zero;
        private IntPtr FunctionJobSetProperty = IntPtr.Zero;
        private IntPtr FunctionJobExecute = IntPtr.Zero;
        private IntPtr FunctionSetMaxThreads = IntPtr.Zero;

        private FairbrieftLibrary(string Suffix = "")
        {
            // A 64-bit process with suffix "_x" loads "AlvavexFairbrieft64_x.dll".
            string dllname = "AlvavexFairbrieft" + (Environment.Is64BitProcess ? "64" : "32") + Suffix + ".dll";
            // Loaded by bare file name, so Windows' normal DLL search order decides which file is
            // used.
            LibraryHandle = LoadLibrary(dllname);
            if (LibraryHandle == IntPtr.Zero)
            {
                throw new DllNotFoundException(dllname);
            }

            // Lookups are not checked here. A missing export leaves its address zero, and the
            // matching wrapper fails only when it is called, because GetDelegateForFunctionPointer
            // rejects a zero pointer.
            FunctionJobCreate = GetProcAddress(LibraryHandle, "AlvavexFairbrieftJobCreate");
            FunctionJobFree = GetProcAddress(LibraryHandle, "AlvavexFairbrieftJobFree");
            FunctionJobGetProperty = GetProcAddress(LibraryHandle, "AlvavexFairbrieftJobGetProperty");
            FunctionJobSetProperty = GetProcAddress(LibraryHandle, "AlvavexFairbrieftJobSetProperty");
            FunctionJobExecute = GetProcAddress(LibraryHandle, "AlvavexFairbrieftJobExecute");
            FunctionSetMaxThreads = GetProcAddress(LibraryHandle, "AlvavexFairbrieftSetMaxThreads");
        }

        /// <summary>
        /// The static field keeps the instance reachable, so in practice this runs only when the
        /// process shuts down.
        /// </summary>
        ~FairbrieftLibrary()
        {
            FreeLibrary(LibraryHandle);
        }

        public uint CreateJob(ref IntPtr JobHandle)
        {
            CreateDelegate functionDelegate = (CreateDelegate)Marshal.GetDelegateForFunctionPointer(FunctionJobCreate, typeof(CreateDelegate));
            return functionDelegate(ref JobHandle);
        }

        public uint FreeJob(ref IntPtr JobHandle)
        {
            FreeDelegate functionDelegate = (FreeDelegate)Marshal.GetDelegateForFunctionPointer(FunctionJobFree, typeof(FreeDelegate));
            return functionDelegate(ref JobHandle);
        }

        /// <summary>
        /// Max goes in as the buffer size in characters and comes back holding the length the
        /// library reports. If it reports 2000 with error 47, the retry uses a 2001-character
        /// buffer.
        /// </summary>
        public string GetProperty(IntPtr JobHandle, string Name, int MaxCapacity = 1024)
        {
            // On error 47 the call is retried with a buffer one larger than the length written
            // back; any other error yields "".
            var Value = new StringBuilder(MaxCapacity);
            UIntPtr Max = (UIntPtr)Value.Capacity;
            GetPropertyDelegate functionDelegate = (GetPropertyDelegate)Marshal.GetDelegateForFunctionPointer(FunctionJobGetProperty, typeof(GetPropertyDelegate));
            var error = functionDelegate(JobHandle, Name, Value, ref Max);
            if (error != 0)
            {
                if (error == 47)
                {
                    // Each retry is a fresh native call with a new buffer, and it can recurse
                    // again if the library asks for more.
                    return GetProperty(JobHandle, Name, (int)(UInt32)Max + 1);
                }
                return "";
            }
            return Value.ToString();
        }

        /// <summary>
        /// A null Value throws on Value.Length before the native call is made.
        /// </summary>
        public uint SetProperty(IntPtr JobHandle, string Name, string Value)
        {
            SetPropertyDelegate functionDelegate = (SetPropertyDelegate)Marshal.GetDelegateForFunctionPointer(FunctionJobSetProperty, typeof(SetPropertyDelegate));
            // Size is the value's length in UTF-16 characters.
            return functionDelegate(JobHandle, Name, Value, (UIntPtr)Value.Length);
        }

        public uint Execute(IntPtr JobHandle)
        {
            ExecuteDelegate functionDelegate = (ExecuteDelegate)Marshal.GetDelegateForFunctionPointer(FunctionJobExecute, typeof(ExecuteDelegate));
            return functionDelegate(JobHandle);
        }

        /// <summary>
        /// Passes the count through as is and returns the native status code.
        /// </summary>
        public uint SetMaxThreads(int MaxThreads)
        {
            SetMaxThreadsDelegate functionDelegate = (SetMaxThreadsDelegate)Marshal.GetDelegateForFunctionPointer(FunctionSetMaxThreads, typeof(SetMaxThreadsDelegate));
            return functionDelegate(MaxThreads);
        }

        /// <summary>
        /// Every export is called with StdCall and wide (LPWStr) strings.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate uint CreateDelegate(ref IntPtr JobHandle);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate uint ExecuteDelegate(IntPtr JobHandle);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate uint FreeDelegate(ref IntPtr JobHandle);

        /// <summary>
        /// The StringBuilder is passed as a writable wide-character buffer sized by its capacity,
        /// and MaxLength is passed by reference in both directions.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate uint GetPropertyDelegate(IntPtr JobHandle, [MarshalAs(UnmanagedType.LPWStr)] string Name, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder Value, ref UIntPtr MaxLength);

        /// <summary>
        /// UIntPtr is pointer-sized, so Size is 4 bytes in a 32-bit process and 8 in a 64-bit one.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate uint SetPropertyDelegate(IntPtr JobHandle, [MarshalAs(UnmanagedType.LPWStr)] string Name, [MarshalAs(UnmanagedType.LPWStr)] string Value, UIntPtr Size);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate uint SetMaxThreadsDelegate(int MaxThreads);
    }
}
