using System.IO;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace Enterprise.Tests
{
    /// <summary>Makes test PDFs with PdfPig: each line is (page, x, y from the page's bottom, text).</summary>
    internal static class TestPdf
    {
        public static string Make(string path, int pages, params (int Page, double X, double Y, string Text)[] lines)
        {
            using (var builder = new PdfDocumentBuilder())
            {
                var font = builder.AddStandard14Font(Standard14Font.Helvetica);
                for (int p = 1; p <= pages; p++)
                {
                    var page = builder.AddPage(595, 842);
                    foreach (var line in lines)
                    {
                        if (line.Page == p)
                            page.AddText(line.Text, 10, new PdfPoint(line.X, line.Y), font);
                    }
                }
                File.WriteAllBytes(path, builder.Build());
            }
            return path;
        }
    }
}
