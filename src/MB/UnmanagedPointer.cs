/*
 * Owns a native memory block and frees it with the Marshal call that matches how it was allocated,
 * either in Dispose or from the finalizer. It converts implicitly to IntPtr so it can be passed to
 * native calls.
 */
using System;
using System.Runtime.InteropServices;
namespace WindowsFirewallControl.MB
{
    internal sealed class UnmanagedPointer : IDisposable
    {
        private IntPtr _ptr;
        private AllocMethod _meth;
        internal UnmanagedPointer(IntPtr ptr, AllocMethod method)
        {
            _meth = method;
            _ptr = ptr;
        }

        ~UnmanagedPointer()
        {
            Dispose(false);
        }
        private void Dispose(bool disposing)
        {
            if (_ptr != IntPtr.Zero)
            {
                // For any AllocMethod other than HGlobal or CoTaskMem, nothing is freed, but the
                // pointer is still cleared.
                if (_meth == AllocMethod.HGlobal)
                {
                    Marshal.FreeHGlobal(_ptr);
                }
                else if (_meth == AllocMethod.CoTaskMem)
                {
                    Marshal.FreeCoTaskMem(_ptr);
                }
                // Zeroing the pointer turns a second Dispose, or a later finalizer run, into a
                // no-op instead of a double free.
                _ptr = IntPtr.Zero;
            }
            if (disposing)
            {
                GC.SuppressFinalize(this);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        /// <summary>
        /// After disposal this returns IntPtr.Zero.
        /// </summary>
        public static implicit operator IntPtr(UnmanagedPointer ptr)
        {
            return ptr._ptr;
        }
    }
}
