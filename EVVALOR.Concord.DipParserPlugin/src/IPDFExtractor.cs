/*
 * Declares what both PDF extractors share: Parse takes a loaded PDFBox document and yields one
 * located result for each match it finds in it.
 */
using System.ComponentModel.Composition;
using System.ComponentModel.Design;
using System.Collections.Generic;
using System.Xml.Linq;
using NLog;
using org.apache.pdfbox.pdmodel;
using org.apache.pdfbox.util;
using EVVALOR.Concord.DipParserPlugin.Properties;
using java.io;
using java.util;
using PDPage = org.apache.pdfbox.pdmodel.PDPage;

namespace EVVALOR.Concord.DipParserPlugin
{
    interface IPDFExtractor
    {
        IEnumerable<ParseResult> Parse(PDDocument document);
    }
}
