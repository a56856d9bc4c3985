/*
 * Holds a DX_Context's lock for the lifetime of the session: the constructor applies the lock and
 * Dispose releases it, so a using block scopes exclusive use of the context.
 */
using System;

namespace Dental.VisLibPP.DirectX
{
    public class DX_Session : IDisposable
    {
        public readonly DX_Context Context;

        public bool Disposed { get; private set; }

        private int _disposalProtection;

        public DX_Session(DX_Shader_Base shader) : this(shader.ExtContext)
        {

        }

        public DX_Session(DX_Context context) 
        {
            Context = context;
            Context.ApplyLock();
        }

        public void Dispose()
        {
            // Only the first Dispose call releases the lock, even when calls run concurrently.
            if(System.Threading.Interlocked.Increment(ref _disposalProtection) != 1)
            {
                return;
            }

            Context.ReleaseLock();
            Disposed = true;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }
    }
}
