namespace Alvavex.Wrappers
{
    using System;

    /// <summary>
    /// Owns one native job handle from the shared FairbrieftLibrary, and Dispose releases it once.
    /// </summary>
    public class FairbrieftJob : IDisposable
    {
        private bool Disposed = false;
        private FairbrieftLibrary Library;
        private IntPtr Handle = IntPtr.Zero;

        public FairbrieftJob()
        {
            Library = FairbrieftLibrary.Instance;

            if (Library.CreateJob(ref Handle) != 0)
            {
                throw new Exception("Cannot create job");
            }
            if (Handle == IntPtr.Zero)
            {
                throw new Exception("Job handle corrupted");
            }
        }

        ~FairbrieftJob()
        {
            // An exception on the finalizer thread would end the process, so a failed free is
            // ignored here.
            try
            {
                Dispose();
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            if (!Disposed && Library != null)
            {
                if (Library.FreeJob(ref Handle) != 0)
                {
                    throw new Exception("Cannot free job");
                }
                Handle = IntPtr.Zero;
                Disposed = true;
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Returns the native code unchanged: 0 is success, otherwise the job's ErrorCode.
        /// </summary>
        public uint ExecuteNoThrow()
        {
            return Library.Execute(Handle);
        }

        public void Execute()
        {
            var error = Library.Execute(Handle);
            if (error != 0)
            {
                throw new Exception($"Execute failed with error: {error}");
            }
        }

        public void SetProperty(FairbrieftProperties Name, string Value)
        {
            this.SetProperty(Name.ToString(), Value);
        }

        public void SetProperty(string Name, string Value)
        {
            uint result = Library.SetProperty(Handle, Name, Value);
            if (result != 0)
            {
                throw new Exception($"Cannot set property {Name}, error: {result}");
            }
        }

        public string GetProperty(FairbrieftProperties Name)
        {
            return this.GetProperty(Name.ToString());
        }

        /// <summary>
        /// Returns "" when the library reports an error.
        /// </summary>
        public string GetProperty(string Name)
        {
            return Library.GetProperty(Handle, Name);
        }
    }
}
