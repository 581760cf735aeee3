/*
 * Contract implemented by DocumentInfo. It covers the action events, the element provider
 * delegate, file identity, state flags and the signature list.
 */
using System;
using System.Collections.Generic;

namespace Ixnemex.Concord.EE.IExtensions
{
    public interface IDocumentInfo
    {
        event EventHandler OnMinimizeWindow;
        event EventHandler OnSaveDocument;
        event EventHandler<CloseDocumetEventArgs> OnCloseDocument;
        event EventHandler<OpenDocumentEventArgs> OnOpenDocument;

        Func<IEnumerable<ElementInfo>> GetElementsInfo { get; set; }

        string PDFFilePath { get; set; }

        bool IsStandbyPdf { get; set; }

        Guid FileId { set; get; }

        bool DocumentDirty { set; get; }

        /// <summary>
        /// Get-only here, though DocumentInfo also allows setting it.
        /// </summary>
        IList<SignatureInfo> SignaturesInfo { get; }
    }
}
