/*
 * Holds the state of one open PDF: file identity, a signature list and a delegate that supplies
 * placed elements. It derives signing progress from these. The four action methods only raise
 * matching events, so subscribers do the actual work.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Ixnemex.Concord.EE.IExtensions
{
    public abstract class DocumentInfo : IDocumentInfo
    {
        public event EventHandler OnMinimizeWindow;
        public event EventHandler OnSaveDocument;
        public event EventHandler<CloseDocumetEventArgs> OnCloseDocument;
        public event EventHandler<OpenDocumentEventArgs> OnOpenDocument;

        #region IDocumentInfo Members

        /// <summary>
        /// Each read of ElementsInfo calls this delegate again, so no element list is cached here.
        /// </summary>
        public Func<IEnumerable<ElementInfo>> GetElementsInfo { get; set; }

        public IEnumerable<ElementInfo> ElementsInfo
        {
            get
            {
                // With no provider assigned, callers get an empty sequence instead of a
                // null-delegate exception.
                if (GetElementsInfo == null)
                {
                    return Enumerable.Empty<ElementInfo>();
                }

                return GetElementsInfo();
            }
        }

        public IList<SignatureInfo> SignaturesInfo { get; set; } = new List<SignatureInfo>();


        public string PDFFilePath { get; set; }

        public bool IsStandbyPdf { get; set; }

        public Guid FileId { get; set; }

        public bool DocumentDirty { get; set; }

        /// <summary>
        /// Returns true if all mandatory elements on document are filled
        /// </summary>
        public bool AllMandatorySigned
        {
            // Reads placed elements, not SignaturesInfo. All is true on an empty set, so no
            // mandatory elements means complete.
            get { return (this.ElementsInfo.Where(si => si.IsMandatory).All(si => si.Filled)); }
        }
        /// <summary>
        /// Returns the count of un-signed mandatory signatures on document
        /// </summary>
        public int MandatorySignaturesLeft
        {
            // For example, three mandatory entries with one signed gives 2.
            get { return (SignaturesInfo.Where(si => si.IsMandatory).Count(si => !si.IsSigned)); }
        }
        /// <summary>
        /// Returns the count of un-signed signatures left for given signer
        /// </summary>
        public int SignaturesLeftFor(string signer)
        {
            // Matching is ordinal and ignores case, so "ann" and "ANN" count as one signer.
            // Mandatory status is ignored here.
            return (SignaturesInfo.Where(si => si.Signer.Equals(signer, StringComparison.OrdinalIgnoreCase)).Count(si => !si.IsSigned));
        }
        /// <summary>
        /// Returns true if all signatures on document are signed
        /// </summary>
        public bool AllSigned
        {
            // An empty list yields true.
            get { return (SignaturesInfo.All(si => si.IsSigned)); }
        }

        public void SaveDocument()
        {
            // Does nothing when there are no subscribers.
            OnSaveDocument?.Invoke(this, EventArgs.Empty);
        }

        public void CloseDocument(bool forcedClose)
        {
            OnCloseDocument?.Invoke(this, new CloseDocumetEventArgs(forcedClose));
        }

        public void OpenDocument(string pdfPath)
        {
            OnOpenDocument?.Invoke(this, new OpenDocumentEventArgs(pdfPath));
        }

        public void MinimizeMainWindow()
        {
            OnMinimizeWindow?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
