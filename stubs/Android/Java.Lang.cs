// Stand-in of Mono.Android (Java.Lang): only the members the Alrerel renderers call.
using System;

namespace Java.Lang
{
    // Base of every Android object: Dispose() runs Dispose(true) once.
    public class Object : IDisposable
    {
        private bool _disposed;

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class IllegalStateException : System.Exception
    {
        public IllegalStateException(string message)
            : base(message)
        {
        }
    }
}
