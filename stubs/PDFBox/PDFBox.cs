// Stand-in for PDFBox 1.8 as built for .NET by IKVM (not served by any registry here): only the members
// that the DIP parser plug-in calls, handing the reading on to PdfPig and the saving on to PDFsharp.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UglyToad.PdfPig;
using Page = UglyToad.PdfPig.Content.Page;

namespace java.io
{
    public class IOException : System.Exception
    {
        public IOException(string message, System.Exception inner = null) : base(message, inner) { }
    }

    public abstract class InputStream
    {
        internal abstract Stream BaseStream { get; }
    }
}

namespace ikvm.io
{
    public class InputStreamWrapper : java.io.InputStream
    {
        private readonly Stream stream;

        public InputStreamWrapper(Stream stream)
        {
            this.stream = stream;
        }

        internal override Stream BaseStream => stream;
    }
}

namespace java.util
{
    public class List
    {
        private readonly IList<object> items;

        internal List(IEnumerable<object> items)
        {
            this.items = items.ToList();
        }

        public int size() => items.Count;

        public object get(int index) => items[index];
    }
}

namespace org.apache.pdfbox.cos
{
    public class COSStream
    {
        internal COSStream(Page page)
        {
            Page = page;
        }

        internal Page Page { get; }
    }
}

namespace org.apache.pdfbox.pdmodel.common
{
    public class PDRectangle
    {
        private readonly UglyToad.PdfPig.Core.PdfRectangle bounds;

        internal PDRectangle(UglyToad.PdfPig.Core.PdfRectangle bounds)
        {
            this.bounds = bounds;
        }

        public float getWidth() => (float)bounds.Width;

        public float getHeight() => (float)bounds.Height;
    }

    public class PDStream
    {
        private readonly cos.COSStream stream;

        internal PDStream(Page page)
        {
            stream = new cos.COSStream(page);
        }

        public cos.COSStream getStream() => stream;
    }
}

namespace org.apache.pdfbox.pdmodel
{
    using common;

    public class PDDocument
    {
        private readonly byte[] content;
        private readonly PdfDocument document;
        private readonly PDDocumentInformation information = new PDDocumentInformation();

        private PDDocument(byte[] content)
        {
            this.content = content;
            try
            {
                document = PdfDocument.Open(content);
            }
            catch (System.Exception ex)
            {
                throw new java.io.IOException("Error: can't read the PDF document: " + ex.Message, ex);
            }
        }

        public static PDDocument load(string fileName) => new PDDocument(File.ReadAllBytes(fileName));

        public static PDDocument load(string fileName, bool force) => load(fileName);

        public static PDDocument load(java.io.InputStream input)
        {
            using (var memory = new MemoryStream())
            {
                input.BaseStream.CopyTo(memory);
                return new PDDocument(memory.ToArray());
            }
        }

        public bool isEncrypted() => document.IsEncrypted;

        public PDDocumentCatalog getDocumentCatalog() => new PDDocumentCatalog(document);

        public PDDocumentInformation getDocumentInformation() => information;

        /// <summary>Writes the document as it was loaded, with the custom values set added to its information dictionary.</summary>
        public void save(string fileName)
        {
            using (var pdf = PdfSharp.Pdf.IO.PdfReader.Open(new MemoryStream(content), PdfSharp.Pdf.IO.PdfDocumentOpenMode.Modify))
            {
                foreach (var entry in information.CustomValues)
                {
                    pdf.Info.Elements.SetString("/" + entry.Key, entry.Value);
                }
                pdf.Save(fileName);
            }
        }

        public void close() => document.Dispose();
    }

    public class PDDocumentCatalog
    {
        private readonly PdfDocument document;

        internal PDDocumentCatalog(PdfDocument document)
        {
            this.document = document;
        }

        public java.util.List getAllPages() => new java.util.List(document.GetPages().Select(p => (object)new PDPage(p)));
    }

    public class PDDocumentInformation
    {
        internal IDictionary<string, string> CustomValues { get; } = new Dictionary<string, string>();

        public void setCustomMetadataValue(string fieldName, string fieldValue)
        {
            CustomValues[fieldName] = fieldValue;
        }
    }

    public class PDResources
    {
    }

    public class PDPage
    {
        private readonly Page page;

        internal PDPage(Page page)
        {
            this.page = page;
        }

        public PDStream getContents() => new PDStream(page);

        public PDRectangle findMediaBox() => new PDRectangle(page.MediaBox.Bounds);

        public PDRectangle findCropBox() => new PDRectangle(page.CropBox.Bounds);

        public int findRotation() => page.Rotation.Value;

        public PDResources findResources() => new PDResources();
    }
}

namespace org.apache.pdfbox.util
{
    using pdmodel;

    public class TextPosition
    {
        private readonly string character;
        private readonly float x;
        private readonly float y;

        internal TextPosition(string character, float x, float y)
        {
            this.character = character;
            this.x = x;
            this.y = y;
        }

        public string getCharacter() => character;

        /// <summary>Distance from the left edge of the page as it is displayed.</summary>
        public float getX() => x;

        /// <summary>Distance of the base line from the top edge of the page as it is displayed.</summary>
        public float getY() => y;
    }

    public class PDFTextStripper
    {
        /// <summary>Hands each character of the page's text, in order, to <see cref="processTextPosition"/>.</summary>
        public void processStream(PDPage page, PDResources resources, cos.COSStream stream)
        {
            // PdfPig measures the letters from the bottom left corner of the page as it is displayed (turned by /Rotate)
            foreach (var letter in stream.Page.Letters)
            {
                processTextPosition(new TextPosition(letter.Value,
                    (float)letter.StartBaseLine.X,
                    (float)(stream.Page.Height - letter.StartBaseLine.Y)));
            }
        }

        protected virtual void processTextPosition(TextPosition text)
        {
        }
    }
}
