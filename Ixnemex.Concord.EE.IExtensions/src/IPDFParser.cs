/*
 * Turns the PDF at a given path into an XML document.
 */
using System.Xml.Linq;

namespace Ixnemex.Concord.EE.IExtensions
{
    public interface IPDFParser
    {
        XDocument ParsePDF(string pdfPath);
    }
}
