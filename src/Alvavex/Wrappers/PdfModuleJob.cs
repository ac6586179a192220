/*
 * Gives each native PDF job a managed owner. PdfModuleJob creates the job through the shared
 * PdfModuleLibrary, forwards property reads, writes and executions to it by handle, and frees it
 * on Dispose or from the finalizer. Every call goes through getHandle, so any use after disposal
 * throws JobException. Properties are addressed by the description text of an AlvavexProperty,
 * with sub-properties joined as "Parent.Child". Native failures raise JobException with the native
 * status, while failures the wrapper detects itself use code 100.
 */
namespace Alvavex.Wrappers
{
    using FairbrieftClient.UI;
    using System;

    public class JobException : Exception {
        private uint errorCode_;
        public JobException(string error, uint errorCode) : base(error) {
            errorCode_ = errorCode;
        }

        public uint ErrorCode {
            get {
                return errorCode_;
            }
        }
    }

    public class PdfModuleJob : IDisposable {
        private bool disposed_ = false;
        private PdfModuleLibrary lib_;
        private IntPtr handle_ = IntPtr.Zero;
        /// <summary>
        /// A non-zero create status or a zero handle throws before any property is set. Every new
        /// job then receives the suffix that was used to build the DLL name.
        /// </summary>
        public PdfModuleJob() {
            lib_ = PdfModuleLibrary.Instance;
            if (lib_.createJob(ref handle_) != 0) {
                throw new JobException("Cannot create job", 100);
            }
            if(handle_ == IntPtr.Zero)
            {
                throw new JobException("Job handle corrupted", 100);
            }
            this.SetProperty(AlvavexProperty.LibraryNameSuffix, lib_.Suffix);
        }

        ~PdfModuleJob() {
            Dispose(false);
        }

        public void Dispose() {
            Dispose(true);
        }

        public void Dispose(bool explicitCall) {
            if (disposed_) {
                return;
            }
            // The finalizer frees the native job as well, but only an explicit call throws.
            if (handle_ != IntPtr.Zero && lib_.freeJob(ref handle_) != 0 && explicitCall) {
                throw new JobException("Cannot free job", 100);
            }

            // If an explicit free fails, the throw above leaves both the handle and disposed_
            // unchanged, so a later Dispose tries again; the finalizer path clears them
            // regardless.
            handle_ = IntPtr.Zero;
            disposed_ = true;
            GC.SuppressFinalize(this);
        }

        public void Execute() {
            var status = lib_.execute(getHandle());
            // status is unsigned, so any non-zero status throws. ExecuteNoThrow instead hands the
            // raw status to callers that check it themselves, such as the PdfModule test helpers.
            if (status > 0) {
                throw new JobException(getErrorText(), status);
            }
        }

        public uint ExecuteNoThrow()
        {
            return lib_.execute(getHandle());
        }

        public uint GetVersion()
        {
            return lib_.getVersion();
        }

        public string getErrorText() {
            return lib_.getErrorText(getHandle());
        }

        public void SetProperty(string key, string value) {
            var res = lib_.setProperty(getHandle(), key, value);
            if (res > 0) {
                throw new JobException(getErrorText(), res);
            }
        }

        public void SetProperty(AlvavexProperty prop, string value)
        {
            SetProperty(EnumUtils.GetEnumDescription(prop), value);
        }

        public void SetSubProperty(AlvavexProperty prop, AlvavexProperty sub, string value)
        {
            SetProperty(EnumUtils.GetEnumDescription(prop) + "." + EnumUtils.GetEnumDescription(sub), value);
        }

        /// <summary>
        /// Returns the native value only on status 0; a non-zero status throws with the job's error
        /// text.
        /// </summary>
        public string GetProperty(string key) {
            string value = "";
            var res = lib_.getProperty(getHandle(), key, out value);
            if (res > 0) {
                throw new JobException(getErrorText(), res);
            }
            return value;
        }

        public string GetProperty(AlvavexProperty prop)
        {
            return GetProperty(EnumUtils.GetEnumDescription(prop));
        }

        public string GetSubProperty(AlvavexProperty prop, AlvavexProperty subprop)
        {
            return GetProperty(EnumUtils.GetEnumDescription(prop) + "." + EnumUtils.GetEnumDescription(subprop));
        }

        /// <summary>
        /// Returns value as long if it is a long, else returns default
        /// </summary>
        /// <param name="prop"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public long GetPropertyAsLong(AlvavexProperty prop, long defaultValue = 0)
        {
            long check = -1;
            if (long.TryParse(GetProperty(EnumUtils.GetEnumDescription(prop)), out check))
            {
                return check;
            }
            return defaultValue;
        }

        /// <summary>
        /// Returns value as bool if the value is true or false, else returns default
        /// </summary>
        /// <param name="prop"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public bool GetPropertyAsBool(AlvavexProperty prop, bool defaultValue = false)
        {
            // The value is parsed as a number, not as "true"/"false": "0" gives false, "1" or "2"
            // give true, and "true" or an empty value give defaultValue. Errors while reading the
            // property still throw.
            long check = -1;
            if (long.TryParse(GetProperty(EnumUtils.GetEnumDescription(prop)), out check))
            {
                return check != 0;
            }
            return defaultValue;
        }

        public string GetVersionText() {
            return lib_.getVersionText();
        }

        private IntPtr getHandle() {
            if (disposed_) {
                throw new JobException("Object was already disposed", 100);
            }
            return handle_;
        }
    }
}
