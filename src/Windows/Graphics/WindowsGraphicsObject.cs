using System;
using System.Runtime.InteropServices;

namespace Skybound.Windows.Graphics
{
    /// <summary>
    /// Abstract base class for graphics objects.
    /// </summary>
    internal abstract class WindowsGraphicsObject : MarshalByRefObject, IDisposable
    {
        [DllImport("gdi32", EntryPoint = "DeleteObject")]
        private static extern int DeleteObject(IntPtr hObject);

        //_Handle    _OwnsHandle    Meaning
        //---------  ------------   -------------------------------------------
        //0          false          Newly created managed struct that owns nothing
        //0          true           Newly created managed struct that can assume ownership of a handle by calling AssignHandle
        //nonzero    false          Wraps an existing system object, but doesn't own the handle
        //nonzero    true           Owns a system object that was either created or loaned to us by another object

        private IntPtr _Handle;
        private bool _OwnsHandle;

        protected WindowsGraphicsObject(IntPtr handle, bool ownsHandle)
        {
            // This virtual call runs before derived constructors, so overrides must not rely on
            // derived fields.
            AssignHandle(handle, ownsHandle);
        }

        protected WindowsGraphicsObject()
        {
        }

        ~WindowsGraphicsObject()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // The handle is already cleared, so the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Owned handles are deleted and borrowed ones are only cleared, whether called from
        /// Dispose or the finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (OwnsHandle)
                DestroyHandle();
            else
                ReleaseHandle();
        }

        protected virtual void AssignHandle(IntPtr handle, bool ownsHandle)
        {
            if (OwnsHandle)
                ReleaseHandle();

            _Handle = handle;
            _OwnsHandle = ownsHandle;
        }

        protected virtual void ReleaseHandle()
        {
            _Handle = IntPtr.Zero;
            _OwnsHandle = false;
        }

        protected virtual void DestroyHandle()
        {
            // A zero handle is skipped, and the fields are reset afterwards, so a second Dispose
            // deletes nothing.
            if (Handle != IntPtr.Zero)
            {
                DeleteObject(Handle);
                _Handle = IntPtr.Zero;
                _OwnsHandle = false;
            }
        }

        public IntPtr Handle { get { return _Handle; } }
        public bool OwnsHandle { get { return _OwnsHandle; } }
    }
}
