/*
 * Event payloads for document actions: a forced-close flag, a PDF path to open, and an optional
 * string callback for saves.
 */
using System;

namespace Ixnemex.Concord.EE.IExtensions
{
    public class CloseDocumetEventArgs : EventArgs
    {
        public CloseDocumetEventArgs(bool forcedClose)
        {
            this.ForcedClose = forcedClose;
        }

        public bool ForcedClose { get; set; }
    }

    public class OpenDocumentEventArgs : EventArgs
    {
        public OpenDocumentEventArgs(string pdfPath)
        {
            this.PDFPath = pdfPath;
        }

        public string PDFPath { get; set; }
    }

    public class SaveDocumentEventArgs : EventArgs
    {
        /// <summary>
        /// The callback defaults to null, so handlers must check it before invoking.
        /// </summary>
        public SaveDocumentEventArgs(Action<string> savedCallback = null)
        {
            this.SavedCallback = savedCallback;
        }

        public Action<string> SavedCallback { get; set; }
    }
}
