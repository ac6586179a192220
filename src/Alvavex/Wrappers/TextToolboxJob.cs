/*
 * Owns one native text-toolbox job handle obtained through the shared library singleton. The
 * constructor creates it, setters and Execute act on it, and Dispose or the finalizer frees it.
 */
namespace Alvavex.Wrappers
{
    using System;

    public class TextToolboxJob : IDisposable
    {
        private bool Disposed = false;
        private TextToolboxLibrary Library;
        private IntPtr Handle = IntPtr.Zero;

        public TextToolboxJob()
        {
            Library = TextToolboxLibrary.Instance;
            
            // Both a non-zero status and a zero handle count as failure, since every later call
            // passes Handle to the library.
            if (Library.CreateJob(ref Handle) != 0)
            {
                throw new Exception("Cannot create job");
            }
            if (Handle == IntPtr.Zero)
            {
                throw new Exception("Job handle corrupted");
            }
        }

        ~TextToolboxJob()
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
            // Disposed is set only after a successful free. If FreeJob fails, the exception
            // propagates, the finalizer stays registered and a later Dispose tries again.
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
        /// Returns the library's raw status code instead of throwing, for callers that inspect it
        /// themselves.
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

        public void SetProperty(TextToolboxProperty Name, string Value)
        {
            this.SetProperty(Name.ToString(), Value);
        }
        /// <summary>
        /// The two names are joined with a dot, so names A and B address property "A.B".
        /// </summary>
        public void SetProperty(TextToolboxProperty Name1, TextToolboxProperty Name2, string Value)
        {
            this.SetProperty(Name1.ToString() + "." + Name2.ToString(), Value);
        }

        public void SetProperty(string Name, string Value)
        {
            uint result = Library.SetProperty(Handle, Name, Value);
            if (result != 0)
            {
                throw new Exception($"Cannot set property {Name} with value {Value}, error: {result}");
            }
        }

        public string GetProperty(TextToolboxProperty Name)
        {
            return this.GetProperty(Name.ToString());
        }

        public string GetProperty(TextToolboxProperty Name1, TextToolboxProperty Name2)
        {
            return this.GetProperty(Name1.ToString() + "." + Name2.ToString());
        }

        /// <summary>
        /// Failures are not thrown here; the library returns an empty string for them.
        /// </summary>
        public string GetProperty(string Name)
        {
            return Library.GetProperty(Handle, Name);
        }
    }
}
