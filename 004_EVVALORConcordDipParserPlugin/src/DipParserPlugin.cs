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
    internal struct ParseResult
    {
        public string Content { get; set; }
        public ushort pageNum { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float PageH { get; set; }
        public float PageW { get; set; }
    }

    interface IPDFExtractor
    {
        IEnumerable<ParseResult> Parse(PDDocument document);
    }
}
