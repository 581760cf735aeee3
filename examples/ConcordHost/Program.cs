using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Ixnemex.Concord.EE.IExtensions;

namespace ConcordHost
{
    /// <summary>
    /// Does the Concord EE host's part for the DIP parser plug-in: ConcordHost PDF_FILE
    /// </summary>
    static class Program
    {
        /// <summary>The host's open document.</summary>
        class HostDocumentInfo : DocumentInfo
        {
        }

        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: ConcordHost PDF_FILE");
                return 1;
            }

            // compose the plug-in's IPDFParser export, as the host does
            var catalog = new AssemblyCatalog(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EVVALOR.Concord.DipParserPlugin.dll"));
            using (var container = new CompositionContainer(catalog))
            {
                var parser = container.GetExportedValue<IPDFParser>();

                XDocument template = parser.ParsePDF(args[0]);
                if (template?.Root == null)
                {
                    Console.WriteLine("No template: the PDF has no dip");
                    return 0;
                }
                Console.WriteLine(template);

                var document = new HostDocumentInfo { PDFFilePath = args[0] };
                foreach (var sig in template.Root.Element("Signatures").Elements("Signature"))
                {
                    document.SignaturesInfo.Add(new SignatureInfo
                    {
                        Signer = (string)sig.Attribute("Signer"),
                        IsMandatory = (bool)sig.Attribute("Mandatory"),
                        IsDigitalSignatureOnly = (bool)sig.Attribute("DigitalSigOnly"),
                        PageNumber = (ushort)(int)sig.Element("PageNumber"),
                        Position = new Rect((double)sig.Element("X"), (double)sig.Element("Y"), (double)sig.Element("Width"), (double)sig.Element("Height"))
                    });
                }

                Console.WriteLine("Mandatory signatures left: " + document.MandatorySignaturesLeft);
                foreach (var signer in document.SignaturesInfo.Select(si => si.Signer).Distinct())
                {
                    Console.WriteLine("Signatures left for " + signer + ": " + document.SignaturesLeftFor(signer));
                }
                Console.WriteLine("All signed: " + document.AllSigned);
            }
            return 0;
        }
    }
}
