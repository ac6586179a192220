/*
 * Loads the native PDF library once per process and exposes its exported functions as methods. The
 * DLL name is built from the process bitness plus a suffix taken from the executing assembly's
 * file name. The export addresses are looked up by name at load time, and each call turns a stored
 * address into a stdcall delegate before invoking it. Property names and values cross as UTF-16
 * strings, error text as UTF-8 bytes and version text as ANSI. The job code treats status 0 as
 * success.
 */
namespace Alvavex.Wrappers
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Text;

    public class PdfModuleLibrary
    {
        private IntPtr functionGetVersion_ = IntPtr.Zero;  
        private IntPtr functionGetVersionText_ = IntPtr.Zero;  
        private IntPtr functionExecute_ = IntPtr.Zero;
        private IntPtr functionJobCreate_ = IntPtr.Zero;
        private IntPtr functionJobFree_ = IntPtr.Zero;
        private IntPtr functionGetProperty_ = IntPtr.Zero;
        private IntPtr functionSetProperty_ = IntPtr.Zero;
        private IntPtr functionJobGetError_ = IntPtr.Zero;

        /// <summary>
        /// Module handle returned by LoadLibrary. The finalizer releases it, and the static field
        /// used by Instance keeps this object alive.
        /// </summary>
        private IntPtr dllHandle_;
        private string suffix_ = "";
        public string Suffix
        {
            // Instance sets this after construction; the same suffix is also passed to the
            // constructor to build the DLL name.
            internal set
            {
                suffix_ = value;
            }
            get
            {
                return suffix_;
            }
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr LoadLibrary(string name);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool FreeLibrary(IntPtr hModule);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string name);

        /// <summary>
        /// Holds the single library object that Instance creates lazily.
        /// </summary>
        private static PdfModuleLibrary LibraryInstance = null;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate uint executeDel(IntPtr ptr);

        /// <summary>
        /// The size argument carries the value's length in UTF-16 characters, which setProperty
        /// takes from string.Length.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate uint setJobPropertyDel(IntPtr ptr,
                                                [MarshalAs(UnmanagedType.LPWStr)] string name,
                                                [MarshalAs(UnmanagedType.LPWStr)] string value,
                                                UIntPtr size);

        /// <summary>
        /// maxLength goes in as the buffer capacity and is read back after the call; getProperty
        /// uses it to resize the buffer on status 47.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate uint getJobPropertyDel(IntPtr ptr,
                                                [MarshalAs(UnmanagedType.LPWStr)] string name,
                                                [MarshalAs(UnmanagedType.LPWStr)] StringBuilder value,
                                                ref UIntPtr maxLength);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate uint createJobDel(ref IntPtr ptr);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate uint freeJobDel(ref IntPtr ptr);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate uint getVersionDel();

        /// <summary>
        /// Fills a caller-supplied byte buffer with UTF-8 text, which getErrorText decodes up to
        /// the first zero byte.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate uint getErrorTextDel(IntPtr ptr, byte[] value, UIntPtr maxLength);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate uint getVersionTextDel([MarshalAs(UnmanagedType.LPStr)] StringBuilder value, 
                                                UIntPtr maxLength);

        public static PdfModuleLibrary Instance
        {
            get
            {
                if (LibraryInstance == null)
                {
                    var libSuffix = "";
                    // The suffix runs from the first underscore in the assembly file name up to
                    // the next dot, with the underscore included. "Client_x.dll" gives "_x", so a
                    // 64-bit process loads "AlvavexPdfModule64_x.dll". An underscore at position
                    // 0, or no underscore at all, leaves the suffix empty.
                    var assemblyPath = Path.GetFileName(Uri.UnescapeDataString(new UriBuilder(Assembly.GetExecutingAssembly().CodeBase).Path));
                    var startSuffix = assemblyPath.IndexOf('_');
                    if (startSuffix > 0)
                    {
                        libSuffix = assemblyPath.Substring(startSuffix, assemblyPath.IndexOf('.', startSuffix) - startSuffix);
                    }

                    LibraryInstance = new PdfModuleLibrary(libSuffix);
                    LibraryInstance.Suffix = libSuffix;
                }
                return LibraryInstance;
            }
        }

        private PdfModuleLibrary(string librarySuffix = "")
        {
            string dllName = "AlvavexPdfModule";
            if (Environment.Is64BitProcess)
            {
                dllName += "64";
            }
            else
            {
                dllName += "32";
            }
            dllName += librarySuffix;
            dllName += @".dll";
            

            // LoadLibrary resolves the bare file name through the Windows DLL search order; a zero
            // handle throws DllNotFoundException carrying that name.
            dllHandle_ = LoadLibrary(dllName);
            if (dllHandle_ == IntPtr.Zero) {
                throw new DllNotFoundException(dllName);
            }

            // Addresses are stored unchecked. An export that isn't found stays IntPtr.Zero and
            // fails only when its wrapper converts it to a delegate.
            functionExecute_      = GetProcAddress(dllHandle_, "AlvavexPdfModuleJobExecute");
            functionGetProperty_  = GetProcAddress(dllHandle_, "AlvavexPdfModuleJobGetPropertyW");
            functionSetProperty_  = GetProcAddress(dllHandle_, "AlvavexPdfModuleJobSetPropertyW");
            functionGetVersion_   = GetProcAddress(dllHandle_, "AlvavexPdfModuleGetVersion");
            functionGetVersionText_ = GetProcAddress(dllHandle_, "AlvavexPdfModuleGetVersionText");
            functionJobCreate_    = GetProcAddress(dllHandle_, "AlvavexPdfModuleJobCreate");
            functionJobFree_      = GetProcAddress(dllHandle_, "AlvavexPdfModuleJobFree");
            functionJobGetError_  = GetProcAddress(dllHandle_, "AlvavexPdfModuleJobGetErrorUtf8");
        }

        ~PdfModuleLibrary()
        {
            if (dllHandle_ != IntPtr.Zero)
                FreeLibrary(dllHandle_);
        }

        /// <summary>
        /// Every wrapper builds a fresh delegate from the stored address on each call; no delegate
        /// is cached.
        /// </summary>
        public uint execute(IntPtr job) {
            var funct = (executeDel)Marshal.GetDelegateForFunctionPointer(functionExecute_, typeof(executeDel));
            return funct(job);
        }

        public uint setProperty(IntPtr job, string key, string value)
        {
            var funct = (setJobPropertyDel)Marshal.GetDelegateForFunctionPointer(functionSetProperty_, typeof(setJobPropertyDel));
            // value.Length counts UTF-16 characters, which matches the wide-string marshalling of
            // value.
            return funct(job, key, value, (UIntPtr)value.Length);
        }

        /// <summary>
        /// The first attempt uses a 1024-character buffer. Status 47 is treated as a buffer that is
        /// too small: the call repeats with a capacity one above the length the native call left in
        /// length, so 3000 becomes 3001. Any other non-zero status is returned with prop left
        /// empty.
        /// </summary>
        public uint getProperty(IntPtr job, string path, out string prop, int defaultCapacity = 1024)
        {
            prop = "";
            var sbd = new StringBuilder(defaultCapacity);
            UIntPtr length = (UIntPtr)sbd.Capacity;
            var funct = (getJobPropertyDel)Marshal.GetDelegateForFunctionPointer(functionGetProperty_, typeof(getJobPropertyDel));
            uint status = funct(job, path, sbd, ref length);
            if (status == 0)
            {
                prop = sbd.ToString();
            }
            else if(status == 47)
            {
                return getProperty(job, path, out prop, (int)((uint)length + 1));
            }
            return status;
        }

        /// <summary>
        /// The native status is ignored, and the text is cut at the first zero byte of the
        /// 1000-byte buffer.
        /// </summary>
        public string getErrorText(IntPtr job)
        {
            var funct = (getErrorTextDel)Marshal.GetDelegateForFunctionPointer(functionJobGetError_, typeof(getErrorTextDel));
            var buffer = new byte[1000];
            funct(job, buffer, (UIntPtr)buffer.Length);
            return Encoding.UTF8.GetString(buffer, 0, Array.IndexOf(buffer, (byte)0));
        }

        public uint createJob(ref IntPtr ptr) {
            var funct = (createJobDel)Marshal.GetDelegateForFunctionPointer(
                                                                functionJobCreate_,
                                                                typeof(createJobDel));
            return funct(ref ptr);
        }

        public uint freeJob(ref IntPtr ptr) {
            var funct = (freeJobDel)Marshal.GetDelegateForFunctionPointer(
                                                                functionJobFree_,
                                                                typeof(freeJobDel));
            return funct(ref ptr);
        }

        public uint getVersion()
        {
            var funct = (getVersionDel)Marshal.GetDelegateForFunctionPointer(
                                                                functionGetVersion_,
                                                                typeof(getVersionDel));
            return funct();
        }

        public string getVersionText()
        {
            var funct = (getVersionTextDel)Marshal.GetDelegateForFunctionPointer(
                                                                functionGetVersionText_,
                                                                typeof(getVersionTextDel));
            // Version text is read into a fixed 1000-character buffer, and the native status is
            // not checked.
            var sb = new StringBuilder(1000);
            uint length = (uint)sb.Capacity;


            funct(sb, (UIntPtr)length);
            return sb.ToString();
        }


    }
}
