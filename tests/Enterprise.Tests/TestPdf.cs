using System.IO;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Outline;
using UglyToad.PdfPig.Outline.Destinations;
using UglyToad.PdfPig.Writer;

namespace Enterprise.Tests
{
    /// <summary>Makes test PDFs with PdfPig: each line is (page, x, y from the page's bottom, text); page 1 has a bookmark.</summary>
    internal static class TestPdf
    {
        public static string Make(string path, int pages, params (int Page, double X, double Y, string Text)[] lines) =>
            Make(path, pages, new PdfRectangle(0, 0, 595, 842), 0, lines);

        public static string Make(string path, int pages, PdfRectangle mediaBox, int rotation, params (int Page, double X, double Y, string Text)[] lines)
        {
            using (var builder = new PdfDocumentBuilder())
            {
                var font = builder.AddStandard14Font(Standard14Font.Helvetica);
                for (int p = 1; p <= pages; p++)
                {
                    var page = builder.AddPage(595, 842);
                    page.PageSize = mediaBox;
                    page.SetRotation(new PageRotationDegrees(rotation));
                    foreach (var line in lines)
                    {
                        if (line.Page == p)
                            page.AddText(line.Text, 10, new PdfPoint(line.X, line.Y), font);
                    }
                }
                var first = new ExplicitDestination(1, ExplicitDestinationType.FitPage, ExplicitDestinationCoordinates.Empty);
                builder.Bookmarks = new Bookmarks(new[] { new DocumentBookmarkNode("Page 1", 0, first, new BookmarkNode[0]) });
                File.WriteAllBytes(path, builder.Build());
            }
            return path;
        }
    }
}
