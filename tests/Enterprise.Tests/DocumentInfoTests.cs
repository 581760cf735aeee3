using System.Collections.Generic;
using Ixnemex.Concord.EE.IExtensions;
using Xunit;

namespace Enterprise.Tests
{
    public class DocumentInfoTests
    {
        private class HostDocumentInfo : DocumentInfo
        {
        }

        [Fact]
        public void CountsWhatIsLeftAndRaisesTheHostsEvents()
        {
            var doc = new HostDocumentInfo();
            doc.SignaturesInfo.Add(new SignatureInfo { Signer = "Dana Levi", IsMandatory = true, IsSigned = true });
            doc.SignaturesInfo.Add(new SignatureInfo { Signer = "Dana Levi", IsMandatory = false });
            doc.SignaturesInfo.Add(new SignatureInfo { Signer = "Yossi Cohen", IsMandatory = true });
            var elements = new List<ElementInfo> { new ElementInfo { IsMandatory = true, Filled = true }, new ElementInfo { IsMandatory = false } };
            doc.GetElementsInfo = () => elements;

            Assert.Equal(1, doc.MandatorySignaturesLeft);
            Assert.Equal(1, doc.SignaturesLeftFor("dana levi"));
            Assert.False(doc.AllSigned);
            Assert.True(doc.AllMandatorySigned);
            elements.Add(new ElementInfo { IsMandatory = true });
            Assert.False(doc.AllMandatorySigned);

            var raised = new List<string>();
            doc.OnSaveDocument += (s, e) => raised.Add("save");
            doc.OnCloseDocument += (s, e) => raised.Add("close:" + e.ForcedClose);
            doc.OnOpenDocument += (s, e) => raised.Add("open:" + e.PDFPath);
            doc.OnMinimizeWindow += (s, e) => raised.Add("minimize");
            doc.SaveDocument();
            doc.CloseDocument(true);
            doc.OpenDocument("a.pdf");
            doc.MinimizeMainWindow();
            Assert.Equal(new[] { "save", "close:True", "open:a.pdf", "minimize" }, raised);
        }
    }
}
