/*
 * Creates an invisible native window so that close, end-of-session and quit messages sent to it
 * reach the watcher, which then shuts down through WatcherContext.Shutdown.
 */
using System;
using System.Windows.Forms;

namespace PDFSignalWatcher
{
    public class ShutdownListener : NativeWindow, IDisposable
    {
        private readonly WatcherContext _context;

        public ShutdownListener(WatcherContext context)
        {
            _context = context;

            // The window handle must exist before WndProc can receive any message; Dispose
            // destroys it again.
            CreateHandle(new CreateParams { Caption = string.Empty });
        }

        protected override void WndProc(ref Message m)
        {
            const int WM_QUERYENDSESSION = 0x11;
            const int WM_QUIT = 0x12;
            const int WM_CLOSE = 0x10;

            // These three messages trigger shutdown and are not passed on to the default window
            // procedure, while every other message is.
            if (m.Msg == WM_CLOSE || m.Msg == WM_QUERYENDSESSION || m.Msg == WM_QUIT)
            {
                _context.Shutdown();
                m.Result = m.Msg == WM_QUERYENDSESSION ? (IntPtr)1 : IntPtr.Zero; // TRUE lets the session end
            }
            else
            {
                base.WndProc(ref m);
            }
        }

        // Implement IDisposable for DestroyHandle
        public void Dispose()
        {
            DestroyHandle();
        }
    }
}
