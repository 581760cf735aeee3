/*
 * Declares callbacks for file, signer, signature and image lifecycle events. Files are identified
 * by path and Guid, and elements by a ushort id.
 */
using System;

namespace Ixnemex.Concord.EE.IExtensions
{
    public interface IBusinessEventsNotification
    {
        void FileOpened(string filePath, Guid fileId);

        void FileSaved(string filePath, Guid fileId);

        void FileClosed(string filePath, Guid fileId);

        void SignaturesTemplateLoaded(Guid fileId);

        void newSignerAdded(string signerName);

        void NewSignatureAdded(ushort sigId);

        void SignatureSigned(ushort sigId);

        void SignatureCleared(ushort sigId);

        void SignatureRemoved(ushort sigId);

        void NewImageAdded(ushort imgId);

        void ImageUpload(ushort imgId);

        void ImageCleared(ushort imgId);

        void ImageRemoved(ushort imgId);

        /// <summary>
        /// This is the only member that returns a value. It receives the open PDF path and whether
        /// that PDF is saved.
        /// </summary>
        bool BeforeMainWindowClosing(string openPdfPath, bool isSaved);

        void ApplicationExit();

        void AfterApplicationLoaded();

    }
}
