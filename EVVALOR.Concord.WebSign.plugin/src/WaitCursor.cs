using System;
using System.Windows.Input;

namespace EVVALOR.Concord.WebSign.plugin
{
    /// <summary>
    /// Shows the wait cursor until disposed.
    /// </summary>
    public class WaitCursor : IDisposable
    {
        private readonly Cursor previousCursor;
        private bool disposed;

        public WaitCursor()
        {
            previousCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            disposed = true;
            Mouse.OverrideCursor = previousCursor;
        }
    }
}
