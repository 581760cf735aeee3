using System;
using System.Collections.Specialized;
using System.ComponentModel.Composition.Hosting;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EVVALOR.Concord.DipParserPlugin;
using Ixnemex.Concord.EE.IExtensions;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Tokens;
using Xunit;
using DipSettings = EVVALOR.Concord.DipParserPlugin.Properties.Settings;

namespace Enterprise.Tests
{
    public class DipParserTests
    {
        private static string MakeDipPdf() => TestPdf.Make(Path.Combine(TestFiles.NewFolder(), "contract.pdf"), 2,
            (1, 72, 600, "Client: `dip{ id=2 ty=h ms=1 gp=Clients nm=Dana Levi}`"),
            (1, 320, 600, "`dip{ id=0 ty=h nm=Witness}`"),
            (1, 72, 500, "`dip{ id=1 ty=h nm=Yossi Cohen}`"),
            (2, 72, 700, "`dip{ id=3 ty=s sz=120:60 nm=Notary}`"),
            (2, 72, 500, "`dip{ id=4 ty=p of=10:-5 nm=Dana Levi}`"),
            (2, 72, 400, "`dip{ id=5 ty=a gp=Notes}`"));

        private static IPDFParser ComposeParser()
        {
            var container = new CompositionContainer(new AssemblyCatalog(typeof(BoxDipParser).Assembly));
            return container.GetExportedValue<IPDFParser>();
        }

        [Fact]
        public void ParsePdfThroughTheMefExportMakesTheTemplate()
        {
            XDocument template = ComposeParser().ParsePDF(MakeDipPdf());

            var signatures = template.Root.Element("Signatures").Elements("Signature").ToList();
            Assert.Equal(new[] { "1", "2", "0" }, signatures.Select(s => s.Element("ID").Value));
            var dana = signatures[1];
            Assert.Equal("Dana Levi", (string)dana.Attribute("Signer"));
            Assert.Equal("True", (string)dana.Attribute("Mandatory"));
            Assert.Equal("Clients", (string)dana.Attribute("Group"));
            Assert.Equal("1", dana.Element("PageNumber").Value);
            Assert.Equal("106", dana.Element("X").Value);
            Assert.Equal("166", dana.Element("Y").Value);   // 842 - 600 from the top, less the height
            Assert.Equal("174", dana.Element("Width").Value);

            var stamp = template.Root.Element("Stamps").Element("Stamp");
            Assert.Equal("Notary", stamp.Element("Authorizer").Value);
            Assert.Equal("2", stamp.Element("PageNumber").Value);
            Assert.Equal("120", stamp.Element("Width").Value);
            var image = template.Root.Element("Images").Element("Image");
            Assert.Equal("85", image.Element("X").Value);
            Assert.Equal("167", image.Element("Y").Value);
            Assert.Equal("Notes", (string)template.Root.Element("AnnotationFields").Element("Annotations").Attribute("Group"));
            Assert.Null(dana.Element("FX"));
        }

        [Fact]
        public void ParsePdfFromAStreamGivesTheSameTemplate()
        {
            var path = MakeDipPdf();
            var parser = new BoxDipParser();
            using (var stream = File.OpenRead(path))
            {
                Assert.Equal(parser.ParsePDF(path).ToString(), parser.ParsePDF(stream).ToString());
            }
        }

        [Fact]
        public void ParseAndEmbedWritesTheTemplateIntoTheDocumentInformation()
        {
            var path = MakeDipPdf();
            var parser = new BoxDipParser();
            var expected = parser.ParsePDF(path).ToString(SaveOptions.DisableFormatting);

            parser.ParseAndEmbedToPDF(path);

            using (var pdf = PdfDocument.Open(path))
            {
                var entry = pdf.Information.DocumentInformationDictionary.Data[@"\ConcordTemplate"];
                Assert.Equal(expected, ((StringToken)entry).Data);
                Assert.Equal(2, pdf.NumberOfPages);
                Assert.True(pdf.TryGetBookmarks(out var bookmarks));   // the rest of the document is kept
                Assert.Equal("Page 1", bookmarks.Roots[0].Title);
            }
            Assert.Contains("Dana Levi", new BoxDipParser().ParsePDF(path).ToString());
        }

        [Fact]
        public void PositionsAreTakenOnThePageAsItIsDisplayed()
        {
            var dir = TestFiles.NewFolder();
            XElement Signature(string name, PdfRectangle mediaBox, int rotation, double x, double y) =>
                new BoxDipParser().ParsePDF(TestPdf.Make(Path.Combine(dir, name), 1, mediaBox, rotation, (1, x, y, "`dip{ id=1 ty=h nm=Anne}`")))
                    .Root.Element("Signatures").Element("Signature");

            var plain = Signature("plain.pdf", new PdfRectangle(0, 0, 595, 842), 0, 100, 500);
            Assert.Equal("266", plain.Element("Y").Value);   // 842 - 500 from the top, less the height
            Assert.Equal(plain.ToString(), Signature("offset.pdf", new PdfRectangle(50, 100, 645, 942), 0, 150, 600).ToString());

            // Turned by /Rotate 90 the page is shown 842 wide and 595 high; the text runs down from 100 below its top
            var rotated = Signature("rotated.pdf", new PdfRectangle(0, 0, 595, 842), 90, 100, 500);
            Assert.Equal("500", rotated.Element("X").Value);
            Assert.Equal("27", rotated.Element("Y").Value);   // the 'd' lies 103.33 from the top, less the height
        }

        [Fact]
        public void SettingsSwitchTheRegexModeAndTheExtendedAttributes()
        {
            var path = TestPdf.Make(Path.Combine(TestFiles.NewFolder(), "letter.pdf"), 1,
                (1, 72, 200, "Client signature: ________"));
            try
            {
                DipSettings.Default["ParserMode"] = "REGEX";
                DipSettings.Default["Phrases"] = new StringCollection { "client SIGNATURE" };
                DipSettings.Default["ExtendedXMLAttributes"] = true;

                var template = new BoxDipParser().ParsePDF(path);

                var signature = template.Root.Element("Signatures").Element("Signature");
                Assert.Equal("Client", (string)signature.Attribute("Signer"));
                Assert.Equal("True", (string)signature.Attribute("Mandatory"));
                Assert.Equal("72", signature.Element("X").Value);
                Assert.Equal("566", signature.Element("Y").Value);
                Assert.NotNull(signature.Element("FTopY"));

                // the page has no /CropBox of its own: the boxes in force give the height
                DipSettings.Default["YAxisFromPageBottom"] = true;
                signature = new BoxDipParser().ParsePDF(path).Root.Element("Signatures").Element("Signature");
                Assert.Equal("642", signature.Element("Y").Value);

                DipSettings.Default["ParserMode"] = "OCR";
                Assert.Throws<ConfigurationErrorsException>(() => new BoxDipParser());
            }
            finally
            {
                DipSettings.Default.Reload();
            }
        }

        [Fact]
        public void DipAttributesAndTheirDefaults()
        {
            var full = new ParseResult { Content = "`dip{ id=7 ty=s gp=Group1 of=84:-20 sz=208:140 ms=1 ba=1 dso=1 nm=Anne\u00ADMarie}`", pageNum = 2, X = 100, Y = 300, PageH = 842 }
                .ToParsedElement();
            Assert.Equal(ParsedElement.ElementType.Stamp, full.DipType);
            Assert.Equal(7, full.Id);
            Assert.Equal("Anne-Marie", full.Signer);
            Assert.Equal("Group1", full.Group);
            Assert.Equal(208, full.Width);
            Assert.Equal(140, full.Height);
            Assert.Equal(184, full.X);
            Assert.Equal(300 + 20 - 140, full.Y);
            Assert.True(full.IsMandatory && full.IsBioAuthentication && full.IsDigitalSignatureOnly);

            var signature = new ParseResult { Content = "`dip{ DSO=1 ms=0}`", X = 10, Y = 400 }.ToParsedElement();
            Assert.Equal(ParsedElement.ElementType.Signature, signature.DipType);
            Assert.Equal(174, signature.Width);
            Assert.Equal(76, signature.Height);
            Assert.Equal(10, signature.X);
            Assert.Equal(400 - 76, signature.Y);
            Assert.False(signature.IsMandatory || signature.IsDigitalSignatureOnly);

            var image = new ParseResult { Content = "`dip{ ty=P nm=B7 V9CG6FG gp=Client}`", X = 10, Y = 400 }.ToParsedElement();
            Assert.Equal(ParsedElement.ElementType.Image, image.DipType);
            Assert.Equal("B7 V9CG6FG", image.Signer);
            Assert.Equal(240, image.Width);
            Assert.Equal(180, image.Height);
        }

        [Fact]
        public void NoDipNoPdfAndNoFile()
        {
            var dir = TestFiles.NewFolder();
            var parser = new BoxDipParser();

            Assert.Null(parser.ParsePDF(TestPdf.Make(Path.Combine(dir, "plain.pdf"), 1, (1, 72, 700, "No markup here"))).Root);

            var notPdf = Path.Combine(dir, "notes.pdf");
            File.WriteAllText(notPdf, "just text");
            Assert.Null(parser.ParsePDF(notPdf));

            Assert.Throws<FileNotFoundException>(() => parser.ParsePDF(Path.Combine(dir, "missing.pdf")));
            Assert.Throws<FileNotFoundException>(() => parser.ParseAndEmbedToPDF(Path.Combine(dir, "missing.pdf")));
        }
    }
}
